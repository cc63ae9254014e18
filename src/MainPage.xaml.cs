/*
 * The app's main page: a Pivot whose items are the NewsPivotItem instances in App.MainPivots, plus
 * handlers for the app bar and the item context menus. The page sets App.ItemTemplate and
 * App.VisitPageAction on construction and again on every Loaded, since the pivot items reach the
 * page only through those two values. Loaded fills the pivot if needed, restores the last selected
 * pivot and loads its data when that pivot is the first one; other pivots load their data through
 * PivotContainer_LoadedPivotItem. Item links open in WebBrowserPage, and menu items send an
 * article to Instapaper or by email using the Tag built by NewsFetcher.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using NewsReader.Core;
using NewsReader.DAL;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Advertising.Mobile.UI;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using System.Windows.Threading;

namespace NewsReader
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Constructor
        public MainPage()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(MainPage_Loaded);
            // Each time a pivot item finishes loading, its index is remembered and its feed is
            // loaded from storage or refreshed.
            PivotContainer.LoadedPivotItem += new EventHandler<PivotItemEventArgs>(PivotContainer_LoadedPivotItem);

            //these 2 values are reused throughout the app --> so just init at startup
            App.ItemTemplate = Resources["MyItemtemplate"] as DataTemplate;
            App.VisitPageAction = VisitPage;

            // In trial mode a "remove ads" menu item is added and an 80-pixel ad banner is
            // inserted above the pivot.
            if (App.IsTrial)
            {
                ApplicationBarMenuItem unlockLink = new ApplicationBarMenuItem();
                unlockLink.Text = "remove ads";
                unlockLink.Click += new EventHandler(RemoveAds_Click);
                this.ApplicationBar.MenuItems.Add(unlockLink);


                // Ad Control
                AdControl.TestMode = false;
                AdControl adControl = new AdControl("YOUR_APPLICATION_ID", "YOUR_AD_UNIT_ID", AdModel.Contextual, true)
                {
                    Width = 480,
                    Margin = new Thickness(0, 0, 0, 0),
                    Height = 80,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top
                };
                LayoutRoot.Children.Insert(0, adControl);
                // The pivot is pushed down by 81 pixels so it starts just below the 80-pixel
                // banner.
                PivotContainer.Margin = new Thickness(0, 81, 0, 0);
            }
        }

        void PivotContainer_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            if (e.Item != null)
            {
                // Saved so MainPage_Loaded can reselect this pivot next time.
                Settings.Instance.LastPivotSelected = PivotContainer.SelectedIndex;

                NewsPivotItem np = (NewsPivotItem)e.Item;
                // AddChildren copied App.ItemTemplate at construction, and MainPage_Loaded may
                // have replaced it since, so it is applied again.
                np.listBox.ItemTemplate = App.ItemTemplate; // our one global item template

                np.LoadSavedData();
            }
        }
        
        private void RemoveAds_Click(object sender, EventArgs e)
        {
            MarketplaceDetailTask task = new MarketplaceDetailTask();
            task.Show();
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            //because the pivot items are created at startup and referred to by string, 
            //there is no other way to update the VisitPageAction of the NewsFeeds to point to THIS instance again
            //if you navigate away from the main page and come back to it, but the app was not closed

            App.VisitPageAction = VisitPage;
            App.ItemTemplate = Resources["MyItemtemplate"] as DataTemplate;

            // Items are bound only once; on a return to this page the pivot keeps its existing
            // ItemsSource.
            if (PivotContainer.Items.Count < 1)
            {
                LoadPivotItems();
            }
            PivotContainer.UpdateLayout();

            // The saved index is clamped to the last pivot. For example, a saved 4 with 3 pivots
            // gives 2, and with no pivots Math.Max yields 0, so a non-negative saved index becomes
            // 0.
            int targetIndex = Math.Min(Settings.Instance.LastPivotSelected, Math.Max(0, App.MainPivots.Count - 1));
            PivotContainer.SelectedIndex = targetIndex;

            //this is the only way we get loaded pivot items after the first pivot at startup
            if (targetIndex == 0)
            {
                NewsPivotItem np = ((NewsPivotItem)PivotContainer.Items[PivotContainer.SelectedIndex]);
                np.listBox.ItemTemplate = App.ItemTemplate; // our one global item template

                np.LoadSavedData();
            }
        }

        private void LoadPivotItems()
        {
            if (App.MainPivots.Count < 1)
            {
                // Called only for its effect on App.MainPivots; no return value is used.
                StateManager.GetPivotsToShow();
            }
            PivotContainer.ItemsSource = App.MainPivots;
        }

        private void ReloadButton_Click(object sender, EventArgs e)
        {
            // Refreshes only the pivot currently shown.
            int selectedIndex = PivotContainer.SelectedIndex;
            ((NewsPivotItem)PivotContainer.Items[selectedIndex]).RefreshNews();
        }

        private void VisitPage(string link)
        {
            // The link is escaped into the l query parameter, which WebBrowserPage reads back.
            NavigationService.Navigate(new Uri("/WebBrowserPage.xaml?l=" + Uri.EscapeDataString(link), UriKind.Relative));
        }


        private void SettingsButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
        }

        private void RateAppLink_Click(object sender, EventArgs e)
        {
            var task = new MarketplaceReviewTask();
            task.Show();
        }


        private void Instapaper_Click(object sender, RoutedEventArgs e)
        {

            Microsoft.Phone.Controls.MenuItem mi = (Microsoft.Phone.Controls.MenuItem)sender;
            string tag = mi.Tag.ToString();
            // The Tag has the form "title:::link:::description", so index 0 is the title and index
            // 1 the link.
            string[] taginfo = tag.Split(new string[] { ":::" }, StringSplitOptions.RemoveEmptyEntries);

            // Each value, including the stored credentials, is URL-encoded before it goes into the
            // query string of the add request.
            var url = string.Format("https://www.instapaper.com/api/add?username={0}&password={1}&url={2}&title={3}",
                    System.Net.HttpUtility.UrlEncode(Settings.Instance.InstapaperUser),
                    System.Net.HttpUtility.UrlEncode(Settings.Instance.InstapaperPass),
                    System.Net.HttpUtility.UrlEncode(taginfo[1]),
                    System.Net.HttpUtility.UrlEncode(taginfo[0]));


            System.Net.WebClient wc = new System.Net.WebClient();
            // Success is silent; only an error or a cancellation shows a message, posted through
            // the Dispatcher onto the UI thread.
            wc.DownloadStringCompleted += (s, a) =>
            {
                if (!a.Cancelled && a.Error == null)
                {
                    return;
                }
                this.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("Unable to send article to instapaper. Please check your network connectivity, and make sure your credentials are valid.");
                });
            };
            wc.DownloadStringAsync(new Uri(url));
        }


        private void Email_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Phone.Controls.MenuItem mi = (Microsoft.Phone.Controls.MenuItem)sender;
            string tag = mi.Tag.ToString();
            string[] taginfo = tag.Split(new string[] { ":::" }, StringSplitOptions.RemoveEmptyEntries);

            EmailComposeTask email = new EmailComposeTask();
            email.Subject = taginfo[0];
            // The body starts with the link, then a blank line, the title followed by a colon, the
            // description, a blank line and a closing signature line.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(taginfo[1]);
            sb.AppendLine().AppendLine().Append(taginfo[0]).AppendLine(":")
            .AppendLine(taginfo[2]).AppendLine().AppendLine("- shared via NewsReader for WP7");
            email.Body = sb.ToString();
            email.Show();
        }

    }
}
