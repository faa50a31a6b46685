/*
 * Delegate for a navigation error event, following the sender plus event-arguments pattern.
 */
namespace ManagedWpfUI
{
    public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);
}
