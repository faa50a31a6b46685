using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace ManagedWpfUI
{
    /// <summary>
    /// AboutTabContent ia a container of About Us apge isnide EE WPF UI
    /// </summary>
    public partial class AboutTabContent : UserControl
    {
        ConfigParameters configParams;
        private const string ABOUT_PAGE = "about:blank";

        /// <summary>
        /// Constructor
        /// </summary>
        public AboutTabContent()
        {
            InitializeComponent();
            WebBrowser1.NavigateError += new WebBrowserNavigateErrorEventHandler(WebBrowser1_NavigateError);
            // Loaded fires again each time the tab re-enters the visual tree, so OnLoaded detaches
            // itself after its first run and navigation happens once.
            Loaded += new RoutedEventHandler(OnLoaded);
        }

        /// <summary>
        /// The WebBrowser2 component with about page cannot open popup windows.
        /// We have to open all of them in default browser through code below.
        /// </summary>
        void WebBrowser1_NewWindow(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            configParams = (ConfigParameters)DataContext;
            string url = e.Url.ToString();
            if (url != configParams.AboutUrl && url != ABOUT_PAGE)
            {
                if (IsWebUrl(e.Url))
                {
                    Process.Start(url);
                }
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Returns true for absolute http and https addresses, which are handed to the default browser
        /// </summary>
        private static bool IsWebUrl(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri &&
                (string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// If redirect happens to external URL - we have to open in external browser to ensure proper
        /// look&feel
        /// </summary>
        private void WebBrowser1_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            configParams = (ConfigParameters)DataContext;
            if (e.Url.ToString() != configParams.AboutUrl && e.Url.ToString() != ABOUT_PAGE)
            {
                // Only absolute http and https addresses are started. Any other address is
                // cancelled without opening anything.
                if (IsWebUrl(e.Url))
                {
                    Process.Start(e.Url.ToString());
                }
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Navigates About controll to provided about page and remocves event handler
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already be a ConfigParameters here, or the cast or the AboutUrl
            // access throws.
            configParams = (ConfigParameters)DataContext;
            // This is a workaround for WebBrowser control bug. It tries to pass the url to the control
            // and repeatedly fails because message loop is not started at that time.
            try
            {
                // A failure here is logged and does not stop the about page navigation below.
                WebBrowser1.Navigate(ABOUT_PAGE);
            }
            catch (Exception ex)
            {
                Logger.Instance.LoggerError("Failed to navigate in about browser to blank page because of error:" + ex.Message, "OnLoaded", 60);
            }

            try
            {
                WebBrowser1.Navigate(configParams.AboutUrl);
            }
            catch (Exception ex)
            {
                Logger.Instance.LoggerError("Failed to navigate in about browser to about page because of error:" + ex.Message, "OnLoaded", 70);
            }
            // The filters are attached after the about page navigation starts, whether or not it failed.
            WebBrowser1.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(WebBrowser1_Navigating);
            WebBrowser1.NewWindow3 += new System.Windows.Forms.WebBrowserNavigatingEventHandler(WebBrowser1_NewWindow);
            // unregister from the event handler to prevent double attempts to navigate
            Loaded -= new RoutedEventHandler(OnLoaded);
        }

        /// <summary>
        /// Renders an error page in the webbrowser component
        /// </summary>
        void WebBrowser1_NavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            try
            {
                Logger.Instance.LoggerError(string.Format("Navigate error! Url: {0},StatusCode:{1}, Frame:{2}", e.Url, e.StatusCode, e.Frame), "WebBrowser1_NavigateError", 83);
                // For an integer status, 404 renders as "404 (0x00000194)".
                WebBrowser1.DocumentText = string.Format("<html><body>There was an error navigating to the about page. The error was {0} (0x{0:x8}).</body></html>", e.StatusCode);
            }
            catch (Exception ex)
            {
                Logger.Instance.LoggerError("Failed to navigate to empty about page on error: " + ex.Message, "WebBrowser1_NavigateError", 89);
            }
        }
    }
}
