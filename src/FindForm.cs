/*
 * Provides a find dialog over the parent ScrapingForm's richTextBox1 that steps through matches
 * one at a time, paints every match yellow, and removes that paint. findNext caches the start of
 * every match from GetAllMatchPositions and moves an index through that list, reusing it until the
 * keyword changes. The highlight and clear buttons share highlightRanges, so clearing resets
 * exactly what was painted. The up and down buttons, F3 and Enter all set the direction, then call
 * findNext. Two checkboxes mirror fields on the parent form, and closing only hides the dialog
 * after saving its location.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NewsReader
{
    public class FindForm : Form
    {
        /// <summary>
        /// Records one painted range, as a character start and length in richTextBox1, so
        /// btnClearHighlight_Click can restore the background of exactly those characters.
        /// </summary>
        public struct HighlightRange
        {
            public int Start;
            public int Length;

            public HighlightRange(int start, int length)
            {
                Start = start;
                Length = length;
            }
        }
        /// <summary>
        /// Start offsets of the matches of lastKeyword, ascending and non-overlapping, rebuilt by
        /// findNext only when the list is empty or the keyword changed.
        /// </summary>
        private List<int> matchPositions = new List<int>();
        private List<HighlightRange> highlightRanges = new List<HighlightRange>();
        /// <summary>
        /// Index into matchPositions of the match now shown; -1 means none yet, so the first step
        /// lands on the first match going down or the last going up.
        /// </summary>
        private int currentMatchIndex = -1;
        private string lastKeyword = "";
        /// <summary>
        /// Direction for the next findNext call, set by each caller just before it calls.
        /// </summary>
        private bool findUp;
        /// <summary>
        /// Stays true until FindForm_Load has copied the parent's values into the checkboxes, so
        /// setting chkRowsDuplicate there does not start RemoveDuplicates.
        /// </summary>
        private bool isInitializing = true;
        private ScrapingForm scrapingForm;

        /// <summary>
        /// Designer constructor; it leaves scrapingForm null and the arrow buttons without
        /// handlers.
        /// </summary>
        public FindForm()
        {
            InitializeComponent();
        }

        public FindForm(ScrapingForm parent)
        {
            InitializeComponent();

            scrapingForm = parent;

            // Each arrow button fixes the direction before findNext reads it.
            btnFindUp.Click += (sender, e) =>
            {
                findUp = true;
                findNext();
            };
            btnFindDown.Click += (sender, e) =>
            {
                findUp = false;
                findNext();
            };
        }

        /// <summary>
        /// Load runs only on the first show, and closing hides rather than disposes the form, so
        /// the KeyDown handlers added here are attached once.
        /// </summary>
        private void FindForm_Load(object sender, EventArgs e)
        {
            Location = Properties.Settings.Default.FindFormLocation;

            cmbKeyword.KeyDown += cmbKeyword_KeyDown;

            // Selected text in the parent box seeds the keyword after trimming; an empty or
            // all-whitespace selection keeps the previous keyword.
            string keyword = scrapingForm.richTextBox1.SelectedText.Trim();
            if (!string.IsNullOrEmpty(keyword))
            {
                cmbKeyword.Text = keyword;
            }

            // KeyPreview lets the form see F3 before the focused control does.
            this.KeyPreview = true;
            this.KeyDown += FindForm_KeyDown;

            this.chkMatchCase.Checked = this.scrapingForm.chkMatchCase;
            this.chkRowsDuplicate.Checked = this.scrapingForm.chkRowsDuplicate;
            // Cleared last, so the CheckedChanged events raised by the two lines above only copy
            // the same values back to the parent.
            isInitializing = false;
        }

        private void FindForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F3)
            {
                e.SuppressKeyPress = true;
                // Plain F3 searches downward, Shift+F3 upward.
                findUp = e.Shift;
                findNext();
            }
        }

        private void cmbKeyword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                this.findNext();
                // Suppressing the key keeps Enter from being handled further by the combo box.
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        ///  Find検索機能
        ///  Enter押下後や検索ボタンをクリックした場合でも同様
        /// </summary>
        private void findNext()
        {
            string keyword = cmbKeyword.Text;
            if (string.IsNullOrEmpty(keyword)) return;

            AddKeywordHistory(keyword);

            var options = RichTextBoxFinds.None;
            if (this.chkMatchCase.Checked)
                options |= RichTextBoxFinds.MatchCase;

            // With an empty list this rebuilds on every call; otherwise the cached positions are
            // reused while the keyword is unchanged.
            if (matchPositions.Count == 0 || keyword != lastKeyword)
            {
                matchPositions = GetAllMatchPositions(this.scrapingForm.richTextBox1, keyword, options);
                lastKeyword = keyword;
                currentMatchIndex = -1; // リセット
            }

            // With no match, the status shows "0 / 0" and the parent's selection is left alone.
            if (matchPositions.Count == 0)
            {
                this.lblStatus.Text = "0 / 0";
                return;
            }

            // インデックスを移動
            if (findUp)
            {
                // With no match shown yet, upward search starts from the last match.
                if (currentMatchIndex < 0)
                    currentMatchIndex = matchPositions.Count;
                currentMatchIndex--;

                // Upward search stops at the first match instead of wrapping: the index clamps to
                // 0 and the method returns without reselecting or updating the status.
                if (currentMatchIndex < 0)
                {
                    currentMatchIndex = 0;
                    return;
                }
            }
            else
            {
                // Example with 3 matches: from -1, down gives 0 and status "1 / 3"; from 2 the
                // index becomes 3, is clamped back to 2, and the method returns with the last
                // match still selected.
                currentMatchIndex++;

                if (currentMatchIndex >= matchPositions.Count)
                {
                    currentMatchIndex = matchPositions.Count - 1;
                    return;
                }
            }

            // 現在位置を選択して表示
            int position = matchPositions[currentMatchIndex];
            this.scrapingForm.richTextBox1.Select(position, keyword.Length);
            this.scrapingForm.richTextBox1.ScrollToCaret();
            // Focus moves to the parent box so the selection is shown.
            this.scrapingForm.richTextBox1.Focus();

            // 現在位置 / 全件数 表示
            this.lblStatus.Text = $"{currentMatchIndex + 1} / {matchPositions.Count}";
        }

        private void btnHighlightAll_Click(object sender, EventArgs e)
        {
            string keyword = cmbKeyword.Text;

            if (string.IsNullOrEmpty(keyword))
            {
                return;
            }

            AddKeywordHistory(keyword);

            // Find below moves the selection, so the user's selection is saved first and restored
            // at the end.
            int originalStart = this.scrapingForm.richTextBox1.SelectionStart;
            int originalLength = this.scrapingForm.richTextBox1.SelectionLength;

            this.scrapingForm.richTextBox1.SelectionLength = 0; // 選択文字のハイライトを解除する。

            highlightRanges.Clear();

            // 初期化
            int start = 0;

            // 一旦0選択
            this.scrapingForm.richTextBox1.Select(0, 0);

            // Find selects each match it returns, which is what the next line colors. This search
            // passes no options, so the Match case box does not apply here. Advancing by the
            // keyword length skips overlaps: "aaa" with "aa" paints only at 0.
            while ((start = this.scrapingForm.richTextBox1.Find(keyword, start, RichTextBoxFinds.None)) != -1)
            {
                this.scrapingForm.richTextBox1.SelectionBackColor = Color.Yellow;

                // ハイライトの状態を記録
                highlightRanges.Add(new HighlightRange(start, keyword.Length));

                start += keyword.Length;
            }

            // findNext selects a match and updates lblStatus; the lines below then put the saved
            // selection back, so what remains visible is the count.
            findNext();

            // 元の選択状態に戻す
            this.scrapingForm.richTextBox1.Select(originalStart, originalLength);
            this.scrapingForm.richTextBox1.ScrollToCaret();
            this.scrapingForm.richTextBox1.Focus();
        }

        /// <summary>
        /// Keeps at most 10 keywords, newest first; a keyword already present in any casing is
        /// neither added nor moved.
        /// </summary>
        private void AddKeywordHistory(string keyword)
        {
            // 既に存在していなければ追加
            if (!cmbKeyword.Items.Cast<string>().Any(item => item.Equals(keyword, StringComparison.InvariantCultureIgnoreCase)))
            {
                cmbKeyword.Items.Insert(0, keyword); // 新しい語句を先頭に追加

                // 最大10件まで保持して古いものから消す
                while (cmbKeyword.Items.Count > 10)
                {
                    cmbKeyword.Items.RemoveAt(cmbKeyword.Items.Count - 1);
                }
            }
        }

        /// <summary>
        /// Repaints the recorded ranges with the box background, restores the selection, forgets
        /// the ranges, then calls the parent's ApplyHighlightWithScrollPreserved.
        /// </summary>
        private void btnClearHighlight_Click(object sender, EventArgs e)
        {
            // 元の選択状態を保存する
            int orgStart = scrapingForm.richTextBox1.SelectionStart;
            int orgLength = scrapingForm.richTextBox1.SelectionLength;

            this.lblStatus.Text = "";
            // With the keyword blank, the next search with a new keyword rebuilds matchPositions.
            this.cmbKeyword.Text = "";
            foreach (var range in highlightRanges)
            {
                this.scrapingForm.richTextBox1.Select(range.Start, range.Length);
                // Only ranges painted by btnHighlightAll_Click are reset; other background colors
                // in the text stay.
                this.scrapingForm.richTextBox1.SelectionBackColor = this.scrapingForm.richTextBox1.BackColor;
            }

            scrapingForm.richTextBox1.Select(orgStart, orgLength);
            scrapingForm.richTextBox1.Focus();

            highlightRanges.Clear();
            this.scrapingForm.ApplyHighlightWithScrollPreserved();
        }

        /// <summary>
        /// 検索にヒットした文字位置リストを作る
        /// </summary>
        /// <param name="rtb"></param>
        /// <param name="keyword"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        private List<int> GetAllMatchPositions(RichTextBox rtb, string keyword, RichTextBoxFinds options)
        {
            var result = new List<int>();
            int start = 0;

            // Each search resumes just past the previous match, so matches never overlap: "aaaa"
            // with "aa" gives 0 and 2. The loop ends at the first miss or when start reaches the
            // end.
            while (start < rtb.TextLength)
            {
                int index = rtb.Find(keyword, start, options);
                if (index < 0)
                    break;

                result.Add(index);
                start = index + keyword.Length;
            }

            return result;
        }

        /// <summary>
        /// Cancelling and hiding keeps this instance, with its match list and keyword history, for
        /// the next show; the location is saved on every close.
        /// </summary>
        private void FindForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Properties.Settings.Default.FindFormLocation = this.Location;
            Properties.Settings.Default.Save();

            e.Cancel = true;
            this.Hide();
        }

        /// <summary>
        /// Only the parent's field is updated here; findNext reads the checkbox itself.
        /// </summary>
        private void chkMatchCase_CheckedChanged(object sender, EventArgs e)
        {
            this.scrapingForm.chkMatchCase = chkMatchCase.Checked;
        }

        private void chkRowsDuplicate_CheckedChanged(object sender, EventArgs e)
        {
            this.scrapingForm.chkRowsDuplicate = chkRowsDuplicate.Checked;
            // Only checking the box outside Load runs RemoveDuplicates; unchecking just updates
            // the parent's field.
            if (chkRowsDuplicate.Checked && !isInitializing)
            {
                this.scrapingForm.RemoveDuplicates(true);
            }
        }
        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindForm));
            this.btnHighlightAll = new System.Windows.Forms.Button();
            this.chkMatchCase = new System.Windows.Forms.CheckBox();
            this.cmbKeyword = new System.Windows.Forms.ComboBox();
            this.btnClearHighlight = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnFindUp = new System.Windows.Forms.Button();
            this.btnFindDown = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.chkRowsDuplicate = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btnHighlightAll
            // 
            this.btnHighlightAll.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnHighlightAll.Location = new System.Drawing.Point(22, 107);
            this.btnHighlightAll.Name = "btnHighlightAll";
            this.btnHighlightAll.Size = new System.Drawing.Size(140, 34);
            this.btnHighlightAll.TabIndex = 2;
            this.btnHighlightAll.Text = "ハイライト";
            this.btnHighlightAll.UseVisualStyleBackColor = true;
            this.btnHighlightAll.Click += new System.EventHandler(this.btnHighlightAll_Click);
            // 
            // chkMatchCase
            // 
            this.chkMatchCase.AutoSize = true;
            this.chkMatchCase.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.chkMatchCase.Location = new System.Drawing.Point(63, 168);
            this.chkMatchCase.Name = "chkMatchCase";
            this.chkMatchCase.Size = new System.Drawing.Size(196, 23);
            this.chkMatchCase.TabIndex = 3;
            this.chkMatchCase.Text = "大文字小文字の区別";
            this.chkMatchCase.UseVisualStyleBackColor = true;
            this.chkMatchCase.CheckedChanged += new System.EventHandler(this.chkMatchCase_CheckedChanged);
            // 
            // cmbKeyword
            // 
            this.cmbKeyword.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.cmbKeyword.FormattingEnabled = true;
            this.cmbKeyword.Location = new System.Drawing.Point(22, 51);
            this.cmbKeyword.Name = "cmbKeyword";
            this.cmbKeyword.Size = new System.Drawing.Size(196, 27);
            this.cmbKeyword.TabIndex = 5;
            // 
            // btnClearHighlight
            // 
            this.btnClearHighlight.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnClearHighlight.Location = new System.Drawing.Point(176, 107);
            this.btnClearHighlight.Name = "btnClearHighlight";
            this.btnClearHighlight.Size = new System.Drawing.Size(140, 34);
            this.btnClearHighlight.TabIndex = 6;
            this.btnClearHighlight.Text = "解除";
            this.btnClearHighlight.UseVisualStyleBackColor = true;
            this.btnClearHighlight.Click += new System.EventHandler(this.btnClearHighlight_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblStatus.Location = new System.Drawing.Point(239, 15);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(0, 19);
            this.lblStatus.TabIndex = 7;
            // 
            // btnFindUp
            // 
            this.btnFindUp.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnFindUp.Image = ((System.Drawing.Image)(resources.GetObject("btnFindUp.Image")));
            this.btnFindUp.Location = new System.Drawing.Point(234, 48);
            this.btnFindUp.Name = "btnFindUp";
            this.btnFindUp.Size = new System.Drawing.Size(36, 32);
            this.btnFindUp.TabIndex = 8;
            this.btnFindUp.UseVisualStyleBackColor = true;
            // 
            // btnFindDown
            // 
            this.btnFindDown.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnFindDown.Image = ((System.Drawing.Image)(resources.GetObject("btnFindDown.Image")));
            this.btnFindDown.Location = new System.Drawing.Point(280, 48);
            this.btnFindDown.Name = "btnFindDown";
            this.btnFindDown.Size = new System.Drawing.Size(36, 32);
            this.btnFindDown.TabIndex = 9;
            this.btnFindDown.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(22, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(85, 19);
            this.label1.TabIndex = 10;
            this.label1.Text = "検索文字";
            // 
            // chkRowsDuplicate
            // 
            this.chkRowsDuplicate.AutoSize = true;
            this.chkRowsDuplicate.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.chkRowsDuplicate.Location = new System.Drawing.Point(63, 206);
            this.chkRowsDuplicate.Name = "chkRowsDuplicate";
            this.chkRowsDuplicate.Size = new System.Drawing.Size(169, 23);
            this.chkRowsDuplicate.TabIndex = 11;
            this.chkRowsDuplicate.Text = "重複行は削除する";
            this.chkRowsDuplicate.UseVisualStyleBackColor = true;
            this.chkRowsDuplicate.CheckedChanged += new System.EventHandler(this.chkRowsDuplicate_CheckedChanged);
            // 
            // FindForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(338, 251);
            this.Controls.Add(this.chkRowsDuplicate);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnFindDown);
            this.Controls.Add(this.btnFindUp);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnClearHighlight);
            this.Controls.Add(this.cmbKeyword);
            this.Controls.Add(this.chkMatchCase);
            this.Controls.Add(this.btnHighlightAll);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FindForm";
            this.Text = "検索";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FindForm_FormClosing);
            this.Load += new System.EventHandler(this.FindForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private Button btnHighlightAll;
        private CheckBox chkMatchCase;
        private Button btnClearHighlight;
        private Label lblStatus;
        private Button btnFindUp;
        private Button btnFindDown;
        private Label label1;
        /// <summary>
        /// Unlike the other controls, the keyword box is public, so code outside this form can
        /// reach it.
        /// </summary>
        public ComboBox cmbKeyword;
        private CheckBox chkRowsDuplicate;
    }
}
