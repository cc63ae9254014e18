/*
 * Downloads an RSS feed with WebClient, turns each item into an ItemViewModel with a relative age
 * label, and puts the items newest first into the shared DataSource collection. FetchNews starts a
 * request, cancelling and replacing one still in flight. webClient_OpenReadCompleted ignores any
 * client that has been replaced, parses the response, saves the list through StateManager under
 * the owner's id and raises CompletedFetching. The _lock guards the pair of webClient and
 * isFetchingData between the calling thread and the completion callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Net;
using System.Collections.ObjectModel;
using NewsReader.Core;

namespace NewsReader.DAL
{
    public class NewsFetcher
    {
        /// <summary>
        /// Raised with the success flag as sender and null event args; listeners read the flag back
        /// with Convert.ToBoolean.
        /// </summary>
        public event EventHandler CompletedFetching;
        /// <summary>
        /// True from a FetchNews call until the callback of the current client clears it.
        /// </summary>
        private bool isFetchingData = false;
        private WebClient webClient;
        private Guid id;
        private readonly Object _lock = new Object();

        /// <summary>
        /// Public and created once, so views bound to it see every Clear and Add made here and by
        /// NewsPivotItem.
        /// </summary>
        public ObservableCollection<ItemViewModel> DataSource;

        public NewsFetcher(Guid pivotID)
        {
            id = pivotID; //for save/restore
            DataSource = new ObservableCollection<ItemViewModel>();

            webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
        }


        public void FetchNews(string key, string feedUrl)
        {
            lock (_lock)
            {
                if (isFetchingData)
                {
                    webClient.CancelAsync();
                    // The cancelled client stays busy until its callback, so the new request gets
                    // a client of its own.
                    webClient = new WebClient();
                    webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
                }
                isFetchingData = true;
            }
            // Started outside the lock; key, the feed header, travels as user state and is not
            // read in the callback.
            webClient.OpenReadAsync(new Uri(feedUrl), key);
        }



        private void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {

            lock (_lock)
            {
                // A request replaced by a newer one in FetchNews reports nothing.
                if (sender != webClient)
                {
                    return;
                }
                // Cleared only for the current client, so a replaced client's late callback cannot
                // mark a newer request as finished.
                isFetchingData = false;
            }


            // A cancelled request, including one stopped by Abort, takes the else branch and
            // reports failure.
            if (!e.Cancelled && e.Error == null)
            {
                try
                {
                    using (e.Result)
                    {
                        XDocument xdoc = XDocument.Load(e.Result);
                        BuildNewsList(xdoc); //modifies datasource
                    }
                }
                catch (Exception)
                {
                    // Malformed XML, or an item without a title, link, description or date.
                    OnComplete(false);
                    return;
                }
                // Saving happens only after a parse that threw nothing, so storage keeps the last
                // list that parsed fully.
                StateManager.SaveNewsFeed(DataSource, id);

                OnComplete(true);
            }
            else
            {
                OnComplete(false);
            }
        }

        private void OnComplete(bool success)
        {
            if (CompletedFetching != null)
            {
                CompletedFetching.Invoke(success, null);
            }
        }

        private void BuildNewsList(XDocument doc)
        {

            // Expects the RSS layout of a root element, a channel child, then item elements; a
            // missing channel makes Element return null and this line throw, which the caller
            // reports as failure.
            List<XElement> items = new List<XElement>(doc.Root.Element("channel").Elements("item"));
            // The list is cleared only when the feed has items, so an empty feed leaves the
            // previous entries in place. Because clearing comes before parsing, an item that
            // throws partway leaves DataSource empty.
            if (items != null && items.Count > 0)
            {
                DataSource.Clear();
            }

            List<ItemViewModel> newsItems = new List<ItemViewModel>();

            foreach (XElement xmlEntry in items)
            {
                if (xmlEntry != null)
                {
                    ItemViewModel ivm = new ItemViewModel();
                    ivm.Title = xmlEntry.Element("title").Value;
                    ivm.Permalink = xmlEntry.Element("link").Value;
                    ivm.Description = xmlEntry.Element("description").Value;
                    ivm.Pubdate = Convert.ToDateTime(xmlEntry.Element("pubDate").Value);
                    // Age is measured against local now. For example, a Pubdate 5 h 40 min old has
                    // TotalHours 5.67 and gets "5 hours ago", and one 10 days old gets "over a
                    // week ago".
                    TimeSpan ts = DateTime.Now - ivm.Pubdate;
                    if (ts.TotalDays >= 364)
                    {
                        ivm.Source = "over a year ago";
                    }
                    else if (ts.TotalDays >= 32)
                    {
                        ivm.Source = "over a month ago";
                    }
                    else if (ts.TotalDays >= 22)
                    {
                        ivm.Source = "over three weeks ago";
                    }
                    else if (ts.TotalDays >= 15)
                    {
                        ivm.Source = "over two weeks ago";
                    }
                    else if (ts.TotalDays >= 8)
                    {
                        ivm.Source = "over a week ago";
                    }
                    else if (ts.TotalDays >= 3)
                    {
                        ivm.Source = "a few days ago";
                    }
                    else if (ts.TotalDays >= 1)
                    {
                        ivm.Source = "one day ago";
                    }
                    else if (ts.TotalHours >= 2)
                    {
                        ivm.Source = ((int)ts.TotalHours).ToString() + " hours ago";
                    }
                    else if (ts.TotalHours >= 1)
                    {
                        ivm.Source = "1 hour ago";
                    }
                    else if (ts.TotalMinutes >= 2)
                    {
                        ivm.Source = ((int)ts.TotalMinutes).ToString() + " minutes ago";
                    }
                    else if (ts.TotalMinutes >= 1)
                    {
                        ivm.Source = "1 minutes ago";
                    }
                    else
                    {
                        ivm.Source = "just now";
                    }
                    //for menu
                    ivm.Tag = ivm.Title + ":::" + ivm.Permalink + ":::" + ivm.Description;
                    // The Tag joins title, link and description with ":::" so the context menu
                    // handlers in MainPage can split them back by position.
                    newsItems.Add(ivm);
                }
            }

            //sort from old -> new then reverse, so newest are first in view
            IEnumerable<ItemViewModel> sortedItems = newsItems.OrderBy((i) => { return i.Pubdate; }).Reverse();
            foreach (ItemViewModel item in sortedItems)
            {
                DataSource.Add(item);
            }
        }

        internal void Abort()
        {
            // Cancels only the current client; its callback then reports failure through
            // CompletedFetching.
            webClient.CancelAsync();
        }
    }
}
