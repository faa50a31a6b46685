/*
 * Builds the settings dialog for a native host and shows it modally. The host's pointers are
 * wrapped in ConfigParameters, whose culture is applied to the shared TranslationSource and the
 * window's flow direction. A tab control is placed above a Close button inside an IcWindow. Once
 * the window has a handle, a message hook sends the host's progress messages to the Policy and
 * System tabs. ShowDialog then blocks this thread until the window closes.
 */
namespace ManagedWpfUI
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using ManagedWpfUI.LocalizationNamespace;

    /// <summary>
    /// What the native host calls to show the settings dialog, on an STA thread. The host reports
    /// progress by sending the messages below, as (wParam, lParam), to the dialog window.
    /// </summary>
    public static class ConfigDialogStart
    {
        /// <summary>
        /// WM_APP starts the range Windows leaves for an application's private messages, so the
        /// four progress messages run from 0x8001 to 0x8004 and do not collide with system
        /// messages.
        /// </summary>
        public const int WM_APP = 0x8000;
        public const int WM_DOWNLOAD_DB_PROGRESS = WM_APP + 1;
        public const int WM_DOWNLOAD_URL_LIST_PROGRESS = WM_APP + 2;
        public const int WM_UPDATE_BINARIES_PROGRESS = WM_APP + 3;
        public const int WM_SEND_LOGS_PROGRESS = WM_APP + 4;

        /// <summary>
        /// Takes the pointers of ConfigParameters' constructor and returns when the dialog closes.
        /// </summary>
        public static bool? ShowConfigDialog(IntPtr dialogParams_ptr, IntPtr getParamsBuffer_ptr, IntPtr getParamsBool_ptr, IntPtr setCulture_ptr, IntPtr getRandomPKIndex_ptr, IntPtr getEncMsg_ptr, IntPtr verifySignature_ptr)
        {
            // Created before any window, so the host requests it starts do not wait for this
            // thread's dispatcher.
            var configParams = new ConfigParameters(dialogParams_ptr, getParamsBuffer_ptr, getParamsBool_ptr, setCulture_ptr, getRandomPKIndex_ptr, getEncMsg_ptr, verifySignature_ptr);
            // A null culture gives the empty name, which CultureInfo reads as the invariant
            // culture.
            var culture = new CultureInfo(configParams.Culture ?? "");
            // Set before any control is created, so the Close button's caption below is already
            // looked up in this culture.
            TranslationSource.Instance.CurrentCulture = culture;
            configParams.IsLanguageRightToLeft = culture.TextInfo.IsRightToLeft;
            // Any nonzero value forces software rendering for the whole process, not just this
            // window. Zero keeps WPF's default.
            if (configParams.ForceUIRenderingMode != 0)
            {
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }

            var tabs = new MainTabControl { DataContext = configParams };
            var closeButton = new Button { Content = TranslationSource.Instance["ButtonClose"], MinWidth = 75, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            // The button is added first and docked to the bottom. The tabs are added last and fill
            // the remaining space, because a DockPanel's last child fills by default.
            var panel = new DockPanel();
            DockPanel.SetDock(closeButton, Dock.Bottom);
            panel.Children.Add(closeButton);
            panel.Children.Add(tabs);

            var window = new IcWindow { Title = configParams.ApplicationName, Content = panel, IsLanguageRightToLeft = configParams.IsLanguageRightToLeft, Width = 640, Height = 480, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            // Setting DialogResult on a window shown with ShowDialog closes it, so ShowDialog
            // returns false.
            closeButton.Click += (s, e) => window.DialogResult = false;
            tabs.ControlTabUserControl.CloseButton = closeButton;
            tabs.ProfileTabUserControl.CloseButton = closeButton;

            // The hook needs the window's handle, which exists only from SourceInitialized on.
            // That event comes before the window is first shown, so no host message is missed once
            // the window is up.
            window.SourceInitialized += (s, e) => HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(
                (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    // Marked handled for the four progress messages so WPF does no further
                    // processing of them. It is reset to false for every other message.
                    handled = true;
                    switch (msg)
                    {
                        case WM_DOWNLOAD_DB_PROGRESS:
                            // The Policy tab's return value becomes the message result. The System
                            // tab's results are discarded, and zero is returned for them.
                            return tabs.PolicyTabUserControl.OnDownloadDbProgress(wParam, lParam);
                        case WM_DOWNLOAD_URL_LIST_PROGRESS:
                            return tabs.PolicyTabUserControl.OnDownloadUrlListProgress(wParam, lParam);
                        case WM_UPDATE_BINARIES_PROGRESS:
                            _ = tabs.SystemTabUserControl.OnUpdateBinariesProgress(wParam, lParam);
                            return IntPtr.Zero;
                        case WM_SEND_LOGS_PROGRESS:
                            _ = tabs.SystemTabUserControl.OnSendLogsProgress(wParam, lParam);
                            return IntPtr.Zero;
                    }
                    handled = false;
                    return IntPtr.Zero;
                });

            return window.ShowDialog();
        }
    }
}
