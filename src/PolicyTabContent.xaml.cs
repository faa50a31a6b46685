/*
 * Hosts the policy tab, where the user asks for a policy refresh or a URL-list download and
 * watches their progress. Each click handler disables its button, calls a callback taken from the
 * ConfigParameters data context, and reports the integer result through message boxes or a bound
 * status text. OnDownloadDbProgress and OnDownloadUrlListProgress then take (total, current) pairs
 * or negative error codes and update the same status boxes, re-enabling buttons when a run ends.
 * Both depend on configParams, which is assigned only when the control first loads.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ManagedWpfUI.LocalizationNamespace;
using System.Windows.Threading;
using System.Diagnostics;
using Microsoft.Win32;

#pragma warning disable 1591

namespace ManagedWpfUI
{
  public partial class PolicyTabContent : UserControl
  {
    /// <summary>
    /// Taken from DataContext in OnLoaded and null until then, which is why the completion branch
    /// of OnDownloadDbProgress checks it.
    /// </summary>
    private ConfigParameters configParams;

    public PolicyTabContent()
    {
      InitializeComponent();
      // OnLoaded removes itself after its first run, so the setup below happens once even if the
      // control is loaded again.
      this.Loaded += new RoutedEventHandler(OnLoaded);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      configParams = (ConfigParameters)DataContext;
      // Hidden rather than Collapsed, so the URL-list controls keep their layout space while
      // unseen.
      if (configParams.SpyProxyEnabled)
      {
        this.DownloadUrlListsBtn.Visibility = Visibility.Hidden;
        this.DownloadUrlListsStatus.Visibility = Visibility.Hidden;
        this.DownloadUrlListsStatusLabel.Visibility = Visibility.Hidden;
      }
      // Refreshes the last-modified data before the two bindings below read PoliciesLastUpdated
      // and PoliciesLastStatus.
      configParams.UpdateLastPoliciesModified();
      BindingOperations.SetBinding(PolicyRefreshUpdated, TextBlock.TextProperty, configParams.PoliciesLastUpdated);
      BindingOperations.SetBinding(PolicyLastStatus, TextBox.TextProperty, configParams.PoliciesLastStatus);
      this.Loaded -= new RoutedEventHandler(OnLoaded);
    }

    private void RefreshPolicy_Click(object sender, RoutedEventArgs e)
    {
      Button b = sender as Button;
      // On success the button is left disabled here; OnDownloadDbProgress re-enables it when it
      // sees completion or a negative code.
      b.IsEnabled = false;

      var cmd = configParams.CallbackUpdatePolicies;
      var result = cmd(0);
      if (result > 0)
      {
        IcMessageBox.ShowAndWait(this, TranslationSource.Instance["MsgRefreshPolicyRequested"],
          TranslationSource.Instance["MsgRefreshPolicyRequestedTitle"], MessageBoxImage.Information,
          configParams.IsLanguageRightToLeft);
      }
      else
      {
        // A result of exactly -1 gets one more call with the same argument; any other non-positive
        // result goes straight to the error path.
        if (result == -1)
        {
          result = cmd(0);
        }
        if (result > 0)
        {
          IcMessageBox.ShowAndWait(this, TranslationSource.Instance["MsgRefreshPolicyRequested"],
            TranslationSource.Instance["MsgRefreshPolicyRequestedTitle"], MessageBoxImage.Information,
            configParams.IsLanguageRightToLeft);
        }
        else
        {
          var msgImg = MessageBoxImage.Error;
          string msgStr = TranslationSource.Instance["MsgRefreshPolicyErrorFormat"];

          string msgErrStr;
          // The two known codes get their own text, and in-progress is shown as a warning. Any
          // other value is placed into the same format string as a number, e.g. -7 shows up as the
          // digits -7.
          switch ((UpdatePolicyOrUrlReturn) result)
          {
            case UpdatePolicyOrUrlReturn.ERR_OP_IN_PROGRESS:
              msgErrStr = String.Format(msgStr, TranslationSource.Instance["MsgRefreshPolicyErrorInProgress"]);
              msgImg = MessageBoxImage.Warning;
              break;

            case UpdatePolicyOrUrlReturn.ERR_DISABLED:
              msgErrStr = String.Format(msgStr, TranslationSource.Instance["MsgRefreshPolicyErrorDownloadDisabled"]);
              break;

            default:
              msgErrStr = String.Format(msgStr, result);
              break;
          }

          IcMessageBox.ShowAndWait(this, 
                          msgErrStr, 
                          TranslationSource.Instance["MsgRefreshPolicyFailedRequestTitle"], 
                          msgImg,
                          configParams.IsLanguageRightToLeft);
          BindingOperations.SetBinding(PolicyRefreshStatus, TextBox.TextProperty, new LocExtension("LabelPolicyRefreshFailed"));
          BindingOperations.SetBinding(PolicyRefreshUpdated, TextBlock.TextProperty, configParams.PoliciesLastUpdated);
          // Only the failure path re-enables the button, since no progress notification will
          // follow to do it.
          b.IsEnabled = true;
        }
      }
    }

    private void DownloadUrlListsBtn_Click(object sender, RoutedEventArgs e)
    {
      Button b = sender as Button;
      b.IsEnabled = false;

      var cmd = configParams.CallbackUpdateUrlLists;
      var result = cmd(0);

      // Buttons stay disabled after NO_ERR, after a positive result and in the message-box-only
      // cases, because the click disabled them and nothing here enables them again.
      // NO_REMOTE_RULES and the last fallback branch re-enable the button.
      switch ((UpdatePolicyOrUrlReturn)result)
      {
        case UpdatePolicyOrUrlReturn.NO_ERR:
          BindingOperations.SetBinding(DownloadUrlListsStatus, TextBox.TextProperty,
            new LocExtension("LabelDownloadUrlNoError"));
          this.DownloadUrlListsBtn.IsEnabled = false;
          break;
        case UpdatePolicyOrUrlReturn.NO_REMOTE_RULES:
          BindingOperations.SetBinding(DownloadUrlListsStatus, TextBox.TextProperty,
            new LocExtension("LabelDownloadUrlNoRemoteRules"));
          this.DownloadUrlListsBtn.IsEnabled = true;
          break;
        case UpdatePolicyOrUrlReturn.ERR_DISABLED:
          IcMessageBox.ShowAndWait(this,
            TranslationSource.Instance["MsgDownloadUrlDisabled"],
            TranslationSource.Instance["MsgDownloadUrlNotSupportedTitle"], MessageBoxImage.Error,
            configParams.IsLanguageRightToLeft);
          break;
        case UpdatePolicyOrUrlReturn.ERR_OP_IN_PROGRESS:
          IcMessageBox.ShowAndWait(this,
            TranslationSource.Instance["MsgDownloadUrlInProgress"],
            TranslationSource.Instance["MsgDownloadUrlInProgressTitle"], MessageBoxImage.Information,
            configParams.IsLanguageRightToLeft);
          break;
        case UpdatePolicyOrUrlReturn.ERR_NO_PROFILE:
          IcMessageBox.ShowAndWait(this,
            TranslationSource.Instance["MsgDownloadUrlNoProfile"],
            TranslationSource.Instance["MsgDownloadUrlNotSupportedTitle"], MessageBoxImage.Error,
            configParams.IsLanguageRightToLeft);
          break;
        case UpdatePolicyOrUrlReturn.ERR_SPY_PROXY_ENABLED:
          IcMessageBox.ShowAndWait(this,
            TranslationSource.Instance["MsgDownloadUrlSpyProxyEnabled"],
            TranslationSource.Instance["MsgDownloadUrlNotSupportedTitle"], MessageBoxImage.Error,
            configParams.IsLanguageRightToLeft);
          break;

        default:
          // Results of -3, -4 or -5 show the numeric code in the status box, but the message box
          // uses a fixed text with no number in it.
          int[] errArray = {-3, -4, -5}; 
          if (errArray.Contains(result))
          {
            BindingOperations.SetBinding(DownloadUrlListsStatus, TextBox.TextProperty,
              new LocExtension("LabelDownloadUrlFailedFormat", result.ToString()));
            IcMessageBox.ShowAndWait(this,
              TranslationSource.Instance["MsgDownloadUrlFailed"],
              TranslationSource.Instance["MsgDownloadUrlFailedTitle"], MessageBoxImage.Error,
              configParams.IsLanguageRightToLeft);
          }
          else if (result > 0)
          {
            BindingOperations.SetBinding(DownloadUrlListsStatus, TextBox.TextProperty,
              new LocExtension("LabelDownloadUrlNoError"));
            this.DownloadUrlListsBtn.IsEnabled = false;
          }
          else
          {
            // Any other non-positive code re-enables the button and puts the number both in the
            // status box and in the message text.
            this.DownloadUrlListsBtn.IsEnabled = true;
            BindingOperations.SetBinding(DownloadUrlListsStatus, TextBox.TextProperty,
              new LocExtension("LabelDownloadUrlFailedFormat", result.ToString()));
            
            var msg = String.Format(TranslationSource.Instance["MsgDownloadUrlFailedFormat"], result);
            IcMessageBox.ShowAndWait(this, msg, TranslationSource.Instance["MsgDownloadUrlFailedTitle"], MessageBoxImage.Error,
              configParams.IsLanguageRightToLeft);
          }
          break;
      }
    }

    /// <summary>
    /// wParam carries the total and lParam the current amount, or a negative ErrorCodes value. The
    /// return value is always zero.
    /// </summary>
    public IntPtr OnDownloadDbProgress(IntPtr wParam, IntPtr lParam)
    {
      // Negative values are error codes, so this is checked before the equality test. Any error
      // re-enables the refresh button.
      if (lParam.ToInt32() < 0)
      {
        RefreshPolicyBtn.IsEnabled = true;

        var errCode = (ErrorCodes)lParam.ToInt32();
        var errVar = Utils.MapErrorCode(errCode);

        switch (errCode)
        {
          case ErrorCodes.ERROR_UNCHANGED_DB:
            BindingOperations.SetBinding(PolicyRefreshStatus, TextBox.TextProperty,
              new LocExtension("LabelDownloadPolicyLatest"));
            break;
          case ErrorCodes.ERROR_DOWNLOAD_RULES:
          case ErrorCodes.ERROR_NO_FALLBACK_DB:
            // For these two codes wParam is read as a pointer to a COPYDATASTRUCT instead of a
            // total. Its lpData holds an ANSI string, and only the text after the first colon is
            // shown, so "a:b c" displays "b c".
            var data = (COPYDATASTRUCT)Marshal.PtrToStructure(wParam, typeof(COPYDATASTRUCT));
            string msg = Marshal.PtrToStringAnsi(data.lpData);
            Debug.Assert(msg.IndexOf(':') > 0);
            string content = msg.Substring(msg.IndexOf(':')+1);
            BindingOperations.SetBinding(PolicyRefreshStatus, TextBox.TextProperty,
              new LocExtension("LabelPolicyRefreshFailedRulesFormat", content));
            break;
          default:
            BindingOperations.SetBinding(PolicyRefreshStatus, TextBox.TextProperty,
              new LocExtension(errVar));
            break;
        }
      }
      else if (lParam.ToInt32() == wParam.ToInt32()) // 100% completion
      {
        BindingOperations.SetBinding(PolicyRefreshStatus, TextBox.TextProperty,
          new LocExtension("LabelDownloadPolicyFinished"));
        RefreshPolicyBtn.IsEnabled = true;
        if (configParams != null)
        {
          // Reloads the last-modified data so the "last updated" binding shows the new policy
          // time.
          configParams.UpdateLastPoliciesModified();
          BindingOperations.SetBinding(PolicyRefreshUpdated, TextBlock.TextProperty, configParams.PoliciesLastUpdated);
        }
      }
      else
      {
        RefreshPolicyBtn.IsEnabled = false;
        // The percentage is current / total * 100, so lParam 25 with wParam 200 gives 12.5. It is
        // passed to the localized label unrounded, using the default ToString.
        var percent = (((double)lParam.ToInt32() / (double)wParam.ToInt32())) * 100.00;
          BindingOperations.SetBinding(PolicyRefreshStatus, TextBox.TextProperty,
            new LocExtension("LabelDownloadPolicyProgress", percent.ToString()));
      }
      return IntPtr.Zero;
    }

    /// <summary>
    /// Follows the same protocol as OnDownloadDbProgress, but every negative code is shown through
    /// Utils.MapErrorCode and no data structure is read from wParam.
    /// </summary>
    public IntPtr OnDownloadUrlListProgress(IntPtr wParam, IntPtr lParam)
    {
      if (lParam.ToInt32() < 0)
      {
        DownloadUrlListsBtn.IsEnabled = true;

        var errCode = (ErrorCodes)lParam.ToInt32();
        var errVar = Utils.MapErrorCode(errCode);

        BindingOperations.SetBinding(DownloadUrlListsStatus, TextBox.TextProperty,
          new LocExtension(errVar));
      }
      else if (lParam.ToInt32() == wParam.ToInt32()) // 100% completion
      {
        DownloadUrlListsBtn.IsEnabled = true;
        BindingOperations.SetBinding(DownloadUrlListsStatus, TextBox.TextProperty,
          new LocExtension("LabelDownloadUrlFinished"));
      }
      else
      {
        DownloadUrlListsBtn.IsEnabled = false;
        // With lParam 3 and wParam 4 this gives 75.
        var percent = (((double)lParam.ToInt32() / (double)wParam.ToInt32())) * 100.00;
        BindingOperations.SetBinding(DownloadUrlListsStatus, TextBox.TextProperty,
          new LocExtension("LabelDownloadUrlProgress", percent.ToString()));
      }
      return IntPtr.Zero;
    }

    /// <summary>
    /// The field order and types follow the Win32 COPYDATASTRUCT layout, because
    /// Marshal.PtrToStructure copies the fields by position from unmanaged memory.
    /// </summary>
    struct COPYDATASTRUCT
    {
      public IntPtr dwData;
      public int cbData;
      public IntPtr lpData;
    }
  }
}
