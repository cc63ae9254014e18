/*
 * Turns a search term typed by the user into a new news pivot. The OK button, or the Enter key in
 * the text box, trims the text and wraps it in double quotes. It then URL-encodes the result and
 * appends it to a Bing News RSS query URL. The resulting pivot, with a fresh Guid, is added to
 * App's shared pivot collection. Empty or whitespace-only input adds nothing, but both paths still
 * navigate back.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using NewsReader.Core;

namespace NewsReader
{
    public partial class AddSearchPage : PhoneApplicationPage
    {


        public AddSearchPage()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            string text = SearchText.Text.Trim();
            // Trim runs first, so input of only spaces counts as empty here and no pivot is added.
            if (!string.IsNullOrEmpty(text))
            {
                // Add double quotes around text
                var query = HttpUtility.UrlEncode("\"" + text + "\"");
                // For input "mars rover", the quoted and encoded text becomes the value of the
                // otherwise empty Query= parameter, giving a date-sorted news search for that
                // exact phrase.
                string uri = "http://api.bing.com/rss.aspx?Source=News&Market=en-US&Version=2.0&News.SortBy=Date&Query=" + query;
                // A new Guid per search gives each pivot its own cached feed and refresh-time
                // files, even when two searches share the same text.
                NewsPivotItem pivot = new NewsPivotItem(text, uri, Guid.NewGuid());
                App.AddPivot(pivot);
            }
            NavigationService.GoBack();
        }

        private void SearchText_KeyUp(object sender, KeyEventArgs e)
        {
            // Other keys are ignored, so the page stays open while the user types.
            if (e.Key == Key.Enter)
            {
                string text = SearchText.Text.Trim();
                if (!string.IsNullOrEmpty(text))
                {
                    // Add double quotes around text
                    var query = HttpUtility.UrlEncode("\"" + text + "\"");
                    string uri = "http://api.bing.com/rss.aspx?Source=News&Market=en-US&Version=2.0&News.SortBy=Date&Query=" + query;
                    NewsPivotItem pivot = new NewsPivotItem(text, uri, Guid.NewGuid());
                    App.AddPivot(pivot);
                }
                NavigationService.GoBack();
            }
        }
    }
}
