/*
 * Edits the Instapaper credentials, the MobileSites switch and the list of news feeds. Current
 * values are read from Settings.Instance on Loaded, and each credential is written back as its box
 * loses focus. On the back key, all settings are saved along with the pivot list through
 * StateManager. The feed list shows PivotHelper rows, rebuilt from App.MainPivots after every
 * removal or reset.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using NewsReader.Core;
using System.Collections.ObjectModel;
using NewsReader.DAL;

namespace NewsReader
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        /// <summary>
        /// Snapshot of the feeds for FeedList; it holds copies of each header and Id, not the pivot
        /// items themselves.
        /// </summary>
        private ObservableCollection<PivotHelper> datasource = new ObservableCollection<PivotHelper>();

        // Constructor
        public SettingsPage()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(SettingsPage_Loaded);
            PivotContainer.SelectionChanged += new SelectionChangedEventHandler(PivotContainer_SelectionChanged);
            FeedList.SelectionChanged += new SelectionChangedEventHandler(FeedList_SelectionChanged);
        }
        
        void MobileSites_CheckedChanged(object sender, RoutedEventArgs e)
        {
            Settings.Instance.MobileSites = MobileSites.IsChecked.Value;
        }

        void FeedList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rows act only as hosts for their context menu, so any selection is cleared straight
            // away.
            FeedList.SelectedItem = null;
        }

        private void PivotContainer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The application bar is shown only on the second pivot, index 1.
            ApplicationBar.IsVisible = PivotContainer.SelectedIndex == 1;
        }

        private void SettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            InstapaperUser.Text = Settings.Instance.InstapaperUser ?? ""; //avoid a nullreferenceexception
            InstapaperPass.Password = Settings.Instance.InstapaperPass ?? ""; //avoid a nullreferenceexception
            MobileSites.IsChecked = Settings.Instance.MobileSites;

            InitDataSource();
            // Setting ItemsSource to null before assigning the same collection forces the list to
            // rebind.
            FeedList.ItemsSource = null;  //trick - no DataBind or INotifyPropertyChanged available or implemented here
            FeedList.ItemsSource = datasource;

            // The handlers are attached after IsChecked is set above, so filling in the saved
            // value does not write it back.
            MobileSites.Unchecked += new EventHandler<RoutedEventArgs>(MobileSites_CheckedChanged);
            MobileSites.Checked += new EventHandler<RoutedEventArgs>(MobileSites_CheckedChanged);
        }

        private void InitDataSource()
        {
            datasource.Clear();
            if (App.MainPivots.Count < 1)
            {
                // Loads the pivot list first when App.MainPivots is empty, so the loop below has
                // feeds to copy.
                StateManager.GetPivotsToShow();
            }
            foreach (NewsPivotItem np in App.MainPivots)
            {
                datasource.Add(new PivotHelper() { Header = np.Header.ToString(), Id = np.Id });
            }
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Settings.Instance.InstapaperUser = InstapaperUser.Text;
            Settings.Instance.InstapaperPass = InstapaperPass.Password;
            // Values are written again here so that an edit still in focus, which has not raised
            // LostFocus, is saved too.
            Settings.Instance.MobileSites = MobileSites.IsChecked.Value;
            Settings.Instance.Save();

            StateManager.SaveNewsPivots();
            base.OnBackKeyPress(e); 
        }


        private void RemoveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Remove this news feed?", "Remove", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                Microsoft.Phone.Controls.MenuItem m = (Microsoft.Phone.Controls.MenuItem)sender;
                // The menu item's Tag holds the feed Id as text; First throws if no pivot has that
                // Id.
                Guid tag = new Guid(m.Tag.ToString());
                App.RemovePivot(App.MainPivots.First((p) => { return p.Id == tag; }));
                InitDataSource();
            }
        }

        private void ResetFeedsButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Reset news feeds back to default?", "Reset", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // After the reset, the list is rebuilt from App.MainPivots as StateManager left
                // it.
                StateManager.DefaultPivots();
                InitDataSource();
            }
        }

        private void AddFeedButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/AddSearchPage.xaml", UriKind.Relative));
        }

        private void InstapaperUser_LostFocus(object sender, RoutedEventArgs e)
        {
            Settings.Instance.InstapaperUser = InstapaperUser.Text;
        }

        private void InstapaperPass_LostFocus(object sender, RoutedEventArgs e)
        {
            Settings.Instance.InstapaperPass = InstapaperPass.Password;
        }


        /// <summary>
        /// Plain row type for FeedList, carrying the header text and the Id used by the remove menu
        /// item's Tag.
        /// </summary>
        public class PivotHelper
        {
            public string Header { get; set; }
            public Guid Id { get; set; }
        }

    }
}
