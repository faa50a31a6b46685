namespace ManagedWpfUI
{
    using System;

    /// <summary>
    /// A failed navigation of WebBrowser2. Setting Cancel stops the browser from showing its own
    /// error page.
    /// </summary>
    public class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        public WebBrowserNavigateErrorEventArgs(string url, string frame, int statusCode, bool cancel)
        {
            this.Url = url;
            this.Frame = frame;
            this.StatusCode = statusCode;
            this.Cancel = cancel;
        }

        public string Url { get; private set; }

        public string Frame { get; private set; }

        public int StatusCode { get; private set; }

        public bool Cancel { get; set; }
    }
}
