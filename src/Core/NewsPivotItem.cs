/*
 * A pivot page that shows one news feed as a list, backed by a NewsFetcher whose DataSource
 * collection is bound to that list. LoadSavedData either fills the list from storage or starts a
 * download, depending on how old the last refresh is. RefreshNews starts a download directly and
 * swaps the list for a "fetching..." message. When the fetcher reports back,
 * fetcher_CompletedFetching swaps them back, records the refresh time and reports a failed
 * download. Tapping an item hands its link, optionally wrapped in a text-only view, to
 * App.VisitPageAction.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using NewsReader.DAL;

namespace NewsReader.Core
{
    public class NewsPivotItem : PivotItem
    {
        public Guid Id { get; set; }
        public ListBox listBox;
        private TextBlock loadingMessage;
        private NewsFetcher fetcher;
        public string FeedUrl { get; set; }
        /// <summary>
        /// Set on the first LoadSavedData call so storage is read at most once per item; later
        /// calls only check staleness.
        /// </summary>
        private bool hasLoadedSavedData = false;
        /// <summary>
        /// Time of the last download start, first taken from storage in LoadSavedData and compared
        /// against a five-minute limit.
        /// </summary>
        private DateTime lastRefresh;

        public NewsPivotItem(string header, string feedUrl, Guid id)
        {
            Id = id;
            Header = header;
            FeedUrl = feedUrl;
            // The fetcher gets the same Id so StateManager can find its saved copy of the feed
            // again.
            fetcher = new NewsFetcher(id);
            fetcher.CompletedFetching += new EventHandler(fetcher_CompletedFetching);
            AddChildren();
        }

        void fetcher_CompletedFetching(object sender, EventArgs e)
        {
            listBox.Visibility = System.Windows.Visibility.Visible;
            loadingMessage.Visibility = System.Windows.Visibility.Collapsed;
            // The refresh time is saved on every completion, whether the download succeeded or
            // not.
            StateManager.SaveLastRefreshForFeed(Id);

            // sender carries the boxed success flag passed by NewsFetcher.OnComplete, not the
            // fetcher itself.
            if (!Convert.ToBoolean(sender)) //if unable to complete - connection error, data turned off, etc
            {
                // The message box is posted through the Dispatcher so it is shown on the UI
                // thread.
                Dispatcher.BeginInvoke(() =>
                {
                    System.Windows.MessageBox.Show("Unable to retrieve news. Is your data connection and wifi turned off?");
                });
            }
        }

        private void AddChildren()
        {
            Grid grid = new Grid();

            loadingMessage = new TextBlock();
            loadingMessage.Text = "fetching...";
            loadingMessage.Visibility = System.Windows.Visibility.Collapsed;
            loadingMessage.Margin = new System.Windows.Thickness(8, 0, 0, 0);
            grid.Children.Add(loadingMessage);

            listBox = new ListBox();
            // Because the list is bound to the fetcher's collection, both loading from storage and
            // downloads update the list without touching listBox.
            listBox.ItemsSource = fetcher.DataSource;
            listBox.SelectionMode = SelectionMode.Single;
            listBox.SelectionChanged += new SelectionChangedEventHandler(listBox_SelectionChanged);
            listBox.ItemTemplate = App.ItemTemplate; // our one global item template
            grid.Children.Add(listBox);

            Content = grid;
        }

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                string link = ((ItemViewModel)e.AddedItems[0]).Permalink;
                // With MobileSites on, the article link is escaped and passed to the Instapaper
                // text view instead of being opened directly.
                if (Settings.Instance.MobileSites)
                {
                    link = "http://www.instapaper.com/text?u=" + Uri.EscapeDataString(link);
                }
                App.VisitPageAction(link);
                // Clearing the selection lets the same item be tapped again; the SelectionChanged
                // this raises has no added items and so does nothing.
                listBox.SelectedItem = null;
            }
        }

        /// <summary>
        /// Fetch from internet
        /// </summary>
        public void RefreshNews()
        {
            listBox.Visibility = System.Windows.Visibility.Collapsed;
            loadingMessage.Visibility = System.Windows.Visibility.Visible;

            fetcher.FetchNews(Header.ToString(), FeedUrl);
            // Stamped when the download starts, not when it ends, so the five-minute check in
            // LoadSavedData counts from the request.
            lastRefresh = DateTime.Now;
        }

        /// <summary>
        /// Tries to load data from storage. If unsuccessful, refreshes data (asynchronous operation)
        /// </summary>
        public void LoadSavedData()
        {
            if (hasLoadedSavedData)
            {
                // Example: a refresh 7 minutes ago triggers a new download, while one 3 minutes
                // ago leaves the current list as it is.
                if ((DateTime.Now - lastRefresh).TotalMinutes >= 5)
                {
                    RefreshNews();
                }
                return;
            }

            hasLoadedSavedData = true;
            lastRefresh = StateManager.GetLastRefreshForFeed(Id);
            if ((DateTime.Now - lastRefresh).TotalMinutes >= 5)
            {
                RefreshNews(); //if old, fetch new
                return;
            }

            // Clearing before reading storage keeps items from an earlier load from being doubled.
            this.fetcher.DataSource.Clear();
            var list = StateManager.GetSavedNewsFeed(Id);
            if (list.Count == 0) //new install or err - fetch it
            {
                RefreshNews();
                return;
            }
            foreach (ItemViewModel ivm in list)
            {
                this.fetcher.DataSource.Add(ivm);
            }
        }

        public void AbortRefresh()
        {
            fetcher.Abort();
        }
    }
}
