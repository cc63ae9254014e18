/*
 * Shows an article in an embedded browser, taking its address from the l query parameter that
 * MainPage.VisitPage puts into the navigation URI. Reload navigates to the same address again, and
 * another button hands it to the phone's own browser. Trial builds get an ad banner above the
 * browser.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Tasks;

namespace NewsReader
{
    public partial class WebBrowserPage : PhoneApplicationPage
    {

        public WebBrowserPage()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(WebBrowserPage_Loaded);

            if (App.IsTrial)
            {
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
                // The browser is moved down 81 pixels to sit just below the 80-pixel banner.
                WBrowser.Margin = new Thickness(0, 81, 0, 0);
            }
        }

        private void WebBrowserPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The address is read only once the page has loaded, from the same parameter that
            // Reload and the external browser use.
            WBrowser.Navigate(new Uri(NavigationContext.QueryString["l"]));
        }

        private void ReloadButton_Click(object sender, EventArgs e)
        {
            WBrowser.Navigate(new Uri(NavigationContext.QueryString["l"]));
        }

        private void GoToIEBUtton_Click(object sender, EventArgs e)
        {
            WebBrowserTask task = new WebBrowserTask();
            task.URL = NavigationContext.QueryString["l"];
            task.Show();
        }
    }
}
