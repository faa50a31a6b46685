/*
 * Extends the Windows Forms WebBrowser in two ways. First, a sink is connected to the ActiveX
 * control's DWebBrowserEvents2 connection point, turning NavigateError and NewWindow3 into .NET
 * events whose Cancel flag is written back to the browser. Second, the control's site is replaced
 * with one that hands out IHttpSecurity and IWindowForBindingUI through QueryService. The sink is
 * connected when the base class creates its own sink and is disconnected before the base detaches
 * its own.
 */
namespace ManagedWpfUI
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// The Windows Forms browser with a NavigateError event, taken from the browser's
    /// DWebBrowserEvents2, and a site that answers the browser's queries for the window and the
    /// security callback.
    /// </summary>
    public class WebBrowser2 : WebBrowser
    {
        /// <summary>
        /// Standard COM HRESULTs: S_OK for success, S_FALSE for success with a "no" answer, and
        /// E_NOINTERFACE for an unsupported interface.
        /// </summary>
        private const int S_OK = 0;
        private const int S_FALSE = 1;
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        /// <summary>
        /// The live connection to the control's event source. It is null when no sink is connected.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;

        public event WebBrowserNavigateErrorEventHandler NavigateError;

        /// <summary>
        /// Raised before a popup window opens, with the address the popup would load.
        /// </summary>
        public event WebBrowserNavigatingEventHandler NewWindow3;

        protected virtual void OnNavigateError(WebBrowserNavigateErrorEventArgs e)
        {
            this.NavigateError?.Invoke(this, e);
        }

        protected override void CreateSink()
        {
            // The base class's own event sink is set up first; this one is added to the same
            // control beside it.
            base.CreateSink();
            this.cookie = new AxHost.ConnectionPointCookie(this.ActiveXInstance, new EventSink(this), typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            // The null check makes DetachSink harmless when no connection was made or after it was
            // already dropped.
            if (this.cookie != null)
            {
                this.cookie.Disconnect();
                this.cookie = null;
            }
            base.DetachSink();
        }

        protected override WebBrowserSiteBase CreateWebBrowserSiteBase()
        {
            return new WebBrowser2Site(this);
        }

        /// <summary>
        /// Deriving from StandardOleMarshalObject makes COM use the standard marshaler for this
        /// object instead of the free-threaded one.
        /// </summary>
        private class EventSink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly WebBrowser2 browser;

            public EventSink(WebBrowser2 browser)
            {
                this.browser = browser;
            }

            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                // url and frame arrive as objects, and "as string" yields null for any other type.
                // The browser's cancel flag is passed in, and whatever the handlers leave in
                // Cancel is written back.
                var e = new WebBrowserNavigateErrorEventArgs(url as string, frame as string, (int)statusCode, cancel);
                this.browser.OnNavigateError(e);
                cancel = e.Cancel;
            }

            public void NewWindow3(ref object ppDisp, ref bool cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
            {
                // The popup address may be relative, so RelativeOrAbsolute is used. No target
                // frame is given.
                var e = new WebBrowserNavigatingEventArgs(new Uri(bstrUrl, UriKind.RelativeOrAbsolute), null) { Cancel = cancel };
                // Raised directly with the browser as sender; there is no virtual On method for
                // this event.
                this.browser.NewWindow3?.Invoke(this.browser, e);
                cancel = e.Cancel;
            }
        }

        /// <summary>
        /// The browser asks its site, through the service provider, for IHttpSecurity and
        /// IWindowForBindingUI.
        /// </summary>
        private class WebBrowser2Site : WebBrowserSite, UCOMIServiceProvider, IHttpSecurity, IWindowForBindingUI
        {
            private readonly WebBrowser2 browser;

            public WebBrowser2Site(WebBrowser2 browser) : base(browser)
            {
                this.browser = browser;
            }

            public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
            {
                // guidService is not examined; only the requested interface id decides the answer.
                if (riid == typeof(IHttpSecurity).GUID)
                {
                    // GetComInterfaceForObject returns a pointer with a reference already added,
                    // which the browser releases.
                    ppvObject = Marshal.GetComInterfaceForObject(this, typeof(IHttpSecurity));
                    return S_OK;
                }
                if (riid == typeof(IWindowForBindingUI).GUID)
                {
                    ppvObject = Marshal.GetComInterfaceForObject(this, typeof(IWindowForBindingUI));
                    return S_OK;
                }
                // Any other interface gets a null pointer and E_NOINTERFACE.
                ppvObject = IntPtr.Zero;
                return E_NOINTERFACE;
            }

            public int GetWindow(ref Guid rguidReason, ref IntPtr phwnd)
            {
                // The browser control's own window is given as the parent for any UI the binding
                // shows.
                phwnd = this.browser.Handle;
                return S_OK;
            }

            /// <summary>
            /// S_FALSE leaves the problem to the browser's default handling, so none is accepted
            /// here.
            /// </summary>
            public int OnSecurityProblem(uint dwProblem)
            {
                return S_FALSE;
            }
        }
    }

    /// <summary>
    /// The GUID selects the browser's event interface for the connection point. Events are
    /// delivered through IDispatch by DispId, so each DispId below must match the id the browser
    /// raises that event with.
    /// </summary>
    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface DWebBrowserEvents2
    {
        [DispId(271)]
        void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);

        [DispId(273)]
        void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool cancel, [In] uint dwFlags, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrlContext, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl);
    }
}
