/*
 * A WPF tab for viewing and changing a profile (client hash, user name, password) and a
 * hide-username-in-logs setting, all read from a ConfigParameters DataContext. When the tab loads,
 * it fills the fields, shows a "checking" status and runs an authentication check in the
 * background. When the check finishes, the status text is replaced by a localized message for the
 * result. Apply compares the entries with the stored values and calls the profile-change callback,
 * the log-setting callback or both. After a successful change it closes by raising Click on the
 * CloseButton supplied by the host.
 */
using System;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using ManagedWpfUI.LocalizationNamespace;

namespace ManagedWpfUI
{
    /// <summary>
    /// Interaction logic for ProfileTabContent.xaml
    /// </summary>
    public partial class ProfileTabContent : UserControl
    {
        /// <summary>
        /// Taken from DataContext in OnLoaded and null before then, so SetProfileStatusText and the
        /// Apply handler depend on Loaded having run.
        /// </summary>
        private ConfigParameters configParams;
        /// <summary>
        /// Last known authentication state. It starts at AUTH_CHECKING so the status reads
        /// "checking" until the background check reports back.
        /// </summary>
        private CHANGE_PROFILE_RESULT profileAuthResult;

        /// <summary>
        /// Set by the hosting code. DoClose focuses and clicks it, so it must be assigned before a
        /// change can succeed.
        /// </summary>
        public Button CloseButton { get; set; }

        public ProfileTabContent()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this.profileAuthResult = CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_AUTH_CHECKING;

            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// Fills the controls from configParams before hooking the change handlers, then starts the
        /// background authentication check unless no profile name is shown.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.configParams = (ConfigParameters)this.DataContext;
            this.cbUsername.ItemsSource = this.configParams.ListOfUsers;
            this.cbAnonymousLogs.IsChecked = this.ParseHideUsernameInLogs() == 1;
            // The translated name is shown only when a translation exists and its Name equals
            // ClientHash. btnApply_Click maps the translated text back to Name before comparing.
            this.tbProfileName.Text = (this.configParams.IsPresent_profileNameTranslation && (this.configParams.Name_profileNameTranslation == this.configParams.ClientHash))
                ? this.configParams.Translation_profileNameTranslation
                : this.configParams.ClientHash;
            // With no profile name there is nothing to authenticate. The EMPTY_USER status is
            // shown instead, which also unlocks the fields when profile changes are not allowed.
            if(this.tbProfileName.Text == "")
            {
                this.profileAuthResult = CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_EMPTY_USER;
                this.SetProfileStatusText();
            }
            else
            {
                this.cbUsername.Text = this.configParams.ProfileName;
                this.pbProfilePassword.Password = this.configParams.ProfilePassword;
                // When changes are not allowed and both a password and a client hash exist, the
                // fields are locked. SetProfileStatusText unlocks them again for results that mean
                // the stored profile data is unusable.
                if (!this.configParams.CanChangeProfile)
                {
                    if ((this.configParams.ProfilePassword.Length > 0) && (this.configParams.ClientHash.Length > 0))
                    {
                        this.tbProfileName.IsEnabled = false;
                        this.pbProfilePassword.IsEnabled = false;
                        this.cbUsername.IsEnabled = false;
                    }
                }
                // Shows "StatusChecking", because profileAuthResult is still AUTH_CHECKING at this
                // point.
                this.SetProfileStatusText();
                // The check runs off the UI thread. Its int result is cast to the enum, and the
                // continuation is scheduled on the UI synchronization context because it updates
                // controls.
                Task.Factory.StartNew(() => {
                    return (CHANGE_PROFILE_RESULT)(this.configParams.CheckProfileAuthentication(
                        this.configParams.ClientHash,
                        this.configParams.ProfileName,
                        this.configParams.ProfilePassword,
                        true));
                }).ContinueWith(authResult => {
                    this.profileAuthResult = authResult.Result;
                    this.SetProfileStatusText();
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            // Enables Apply straight away so the user can submit the values that were just loaded.
            if (this.configParams.UserNeedsValidating)
                this.OnProfileParameterChange();
            // Hooked only now, so filling the fields above does not count as an edit.
            this.tbProfileName.TextChanged += (s, args) => this.OnProfileParameterChange();
            this.pbProfilePassword.PasswordChanged += (s, args) => this.OnProfileParameterChange();
            this.cbAnonymousLogs.Click += (s, args) => this.OnProfileParameterChange();
            // WPF can raise Loaded more than once, for example when the control re-enters the
            // visual tree. Detaching prevents the fields from being refilled and the handlers from
            // being attached a second time.
            this.Loaded -= this.OnLoaded;
        }

        /// <summary>
        /// Apply becomes enabled only through an edit, a user selection or UserNeedsValidating.
        /// </summary>
        private void OnProfileParameterChange()
        {
            this.btnApply.IsEnabled = true;
        }

        /// <summary>
        /// Maps profileAuthResult to a localization key and rebinds tbStatus.Text through a
        /// LocExtension, replacing the previous status binding. Results that point to bad or
        /// missing profile data set needToEnableProfileField.
        /// </summary>
        private void SetProfileStatusText()
        {
            bool needToEnableProfileField = false;
            string statusKey;
            switch(this.profileAuthResult)
            {
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_AUTH_CHECKING:
                    statusKey = "StatusChecking";
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_AUTH_OK:
                    statusKey = "StatusOK";
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_AD_CREDENTIALS_ERROR:
                    statusKey = "StatusADcredentialsError";
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_AUTH_ERROR:
                    statusKey = "StatusAuthError";
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_PIPE_RECEIVE_FAIL:
                    statusKey = "StatusPipeReceiveFail";
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_PIPE_INVALID_COMAND:
                    statusKey = "StatusPipeInvalidCommand";
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_PIPE_INVALID_RECEIVE:
                    statusKey = "StatusPipeInvalidReceive";
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_SAVE_FAIL:
                    statusKey = "StatusSaveFail";
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_NO_CLIENT_KEY:
                    statusKey = "StatusEmptyProfile";
                    needToEnableProfileField = true;
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_INVALID_CLIENT_KEY:
                    statusKey = "StatusInvalidProfile";
                    needToEnableProfileField = true;
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_NOT_YOUR_MACHINE:
                    statusKey = "StatusBadMachine";
                    needToEnableProfileField = true;
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_INVALID_AD_CREDENTIALS:
                    // The AD-credentials case switches to its "Error" key only when
                    // BlockConnectionsOnAuthFailure is 2 or more. The next two cases switch at 1
                    // or more. For example, with the value 1, a bad profile password shows
                    // ErrorInvalidProfilePassword, but bad AD credentials still show
                    // StatusADCredentialsInvalid.
                    statusKey = this.configParams.BlockConnectionsOnAuthFailure >=2 ? "ErrorADCredentialsInvalid" : "StatusADCredentialsInvalid";
                    needToEnableProfileField = true;
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_INVALID_PASS_FOR_PROFILE:
                    statusKey = this.configParams.BlockConnectionsOnAuthFailure >= 1 ? "ErrorInvalidProfilePassword" : "StatusInvalidProfilePassword";
                    needToEnableProfileField = true;
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_NO_MACHINE_FOR_CLIENT:
                    statusKey = this.configParams.BlockConnectionsOnAuthFailure >= 1 ? "ErrorInexistentProfile" : "StatusInexistentProfile";
                    needToEnableProfileField = true;
                    break;
                case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_EMPTY_USER:
                    statusKey = "StatusEmptyUser";
                    needToEnableProfileField = true;
                    break;
                default:
                    statusKey = "StatusInternalError";
                    break;
            }
            var newBinding = new LocExtension(statusKey);
            BindingOperations.SetBinding(this.tbStatus, TextBlock.TextProperty, newBinding);
            if (needToEnableProfileField)
            {
                // The fields can only have been locked when CanChangeProfile is false, so they are
                // unlocked only in that case.
                if (!this.configParams.CanChangeProfile)
                {
                    this.tbProfileName.IsEnabled = true;
                    this.pbProfilePassword.IsEnabled = true;
                    this.cbUsername.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Decides between a full profile change and a change to the log setting alone, validating
        /// the entries before calling the profile callback.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            string enteredProfileName = tbProfileName.Text;
            // Undoes the display translation, so showing the translated name does not count as a
            // change of ClientHash.
            enteredProfileName = (this.configParams.IsPresent_profileNameTranslation && 
                (this.configParams.Translation_profileNameTranslation == enteredProfileName))
                ? this.configParams.Name_profileNameTranslation
                : enteredProfileName;
            string enteredUserName = cbUsername.Text;
            string enteredProfilePassword = pbProfilePassword.Password;
            // The name and user are trimmed before comparing, but the password is compared exactly
            // as typed.
            enteredProfileName = enteredProfileName.Trim();
            enteredUserName = enteredUserName.Trim();
            int newHideUsernameState = ((bool)cbAnonymousLogs.IsChecked) ? 1 : 0;

            // If any of the three values differs, this is a profile change. Otherwise only the
            // hide-username setting can have changed.
            if((configParams.ClientHash != enteredProfileName) || 
                (configParams.ProfileName != enteredUserName) || 
                (configParams.ProfilePassword != enteredProfilePassword) )
            {
                // An empty profile name is always rejected. An empty user is rejected only when a
                // password was given, so a name with both user and password empty goes through.
                if (enteredProfileName.Length == 0)
                {
                    IcMessageBox.ShowAndWait(this, TranslationSource.Instance["MsgProfileNameEmpty"],
                        TranslationSource.Instance["MsgProfileNotChangedTitle"],
                        MessageBoxImage.Error, this.configParams.IsLanguageRightToLeft);
                }
                else if ((enteredUserName.Length == 0) && (enteredProfilePassword.Length > 0))
                {
                    IcMessageBox.ShowAndWait(this, TranslationSource.Instance["MsgUserNameEmpty"],
                        TranslationSource.Instance["MsgProfileNotChangedTitle"],
                        MessageBoxImage.Error, this.configParams.IsLanguageRightToLeft);
                }
                else
                {
                    string resultMsg;
                    var returnValue = ChangeProfile(configParams.MachineHash, enteredProfileName, enteredUserName, enteredProfilePassword);
                    switch (returnValue)
                    {
                        case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_AUTH_OK:
                            resultMsg = TranslationSource.Instance["MsgProfileChanged"];
                            break;
                        // AUTH_CHECKING returned from a change is reported as an authentication
                        // error.
                        case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_AUTH_CHECKING:
                            resultMsg = TranslationSource.Instance["MsgProfileAuthError"];
                            break;
                        case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_INVALID_AD_CREDENTIALS:
                            resultMsg = TranslationSource.Instance["MsgADCredendialsInvalid"];
                            break;
                        case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_INVALID_PASS_FOR_PROFILE:
                            resultMsg = TranslationSource.Instance["MsgProfilePasswordInvalid"];
                            break;
                        case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_NO_MACHINE_FOR_CLIENT:
                            resultMsg = TranslationSource.Instance["MsgInexistentProfile"];
                            break;
                        case CHANGE_PROFILE_RESULT.CHANGE_PROFILE_RESULT_NOT_YOUR_MACHINE:
                            resultMsg = TranslationSource.Instance["MsgBadMachine"];
                            break;
                        default:
                            // Values without their own message fall through here, with the enum
                            // value formatted into the text.
                            resultMsg = string.Format(TranslationSource.Instance["MsgUnknownErrorFormat"], returnValue);
                            break;
                    }
                    // Success is decided by the sign of the numeric result, not by the switch
                    // above. On a positive result, a pending checkbox change is applied and the
                    // tab closes. On failure the checkbox change is not saved.
                    if ((int)returnValue > 0)
                    {
                        IcMessageBox.ShowAndWait(this, resultMsg,
                            TranslationSource.Instance["MsgProfileChangedTitle"],
                            MessageBoxImage.Asterisk, this.configParams.IsLanguageRightToLeft);
                        if (newHideUsernameState != this.ParseHideUsernameInLogs())
                            this.ChangeHideUsernameForLogs(newHideUsernameState);
                        this.DoClose();
                    }
                    else
                    {
                        IcMessageBox.ShowAndWait(this, resultMsg,
                            TranslationSource.Instance["MsgProfileNotChangedTitle"],
                            MessageBoxImage.Error, this.configParams.IsLanguageRightToLeft);
                    }
                }
            }
            else
            {
                // If neither the profile nor the setting changed, nothing happens and no message
                // is shown. The tab closes only when the setting callback succeeds, because the
                // failure message comes from ChangeHideUsernameForLogs.
                if(newHideUsernameState != this.ParseHideUsernameInLogs())
                {
                    if (this.ChangeHideUsernameForLogs(newHideUsernameState) != 0)
                    {
                        IcMessageBox.ShowAndWait(this, TranslationSource.Instance["MsgProfileConfigChanged"],
                            TranslationSource.Instance["MsgProfileConfigChangedTitle"],
                            MessageBoxImage.Asterisk, this.configParams.IsLanguageRightToLeft);
                        this.DoClose();
                    }
                }
            }
        }

        /// <summary>
        /// Closes by raising Click on the host's CloseButton, so whatever the host wired to that
        /// button runs.
        /// </summary>
        private void DoClose()
        {
            this.CloseButton.Focus();
            this.CloseButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        /// <summary>
        /// Returns -1 when the stored text is not an integer. That never equals the checkbox state
        /// of 0 or 1, so Apply always tries to write the setting in that case, and OnLoaded leaves
        /// the box unchecked.
        /// </summary>
        private int ParseHideUsernameInLogs()
        {
            int value;
            if(!Int32.TryParse(this.configParams.HideUsernameInLogs.Result, out value))
            {
                return -1;
            }
            return value;
        }

        /// <summary>
        /// The callback reports failure with a result of zero or less. That code is formatted into
        /// an error message, and the method returns 0 for failure and 1 for success.
        /// </summary>
        private int ChangeHideUsernameForLogs(int newState)
        {
            int result = this.configParams.CallbackChangeHideUsername(newState);
            if (result <= 0)
            {
                string msg = string.Format(TranslationSource.Instance["MsgHideUsernameErrorFormat"], result);
                IcMessageBox.ShowAndWait(this, msg,
                    TranslationSource.Instance["MsgHideUsernameErrorTitle"],
                    MessageBoxImage.Error, this.configParams.IsLanguageRightToLeft);
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// The callback's int is cast straight to the enum, so values outside the named members
        /// reach the default message in btnApply_Click.
        /// </summary>
        private CHANGE_PROFILE_RESULT ChangeProfile(string machineHash, string profile, string user, string pass)
        {
            int result = this.configParams.CallbackProfileChange(profile, user, pass, true);
            return (CHANGE_PROFILE_RESULT)result;
        }

        private void cbUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.OnProfileParameterChange();
        }

        /// <summary>
        /// Picking another user from the list clears the password, so an earlier password is not
        /// sent with the new user name.
        /// </summary>
        private void cbUsername_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.pbProfilePassword.Password = "";
            this.OnProfileParameterChange();
        }

        /// <summary>
        /// Forces cbAnonymousLogs to re-render and lay out. Unlike OnLoaded, this handler is never
        /// detached here.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.cbAnonymousLogs.InvalidateVisual();
            this.cbAnonymousLogs.UpdateLayout();
        }
    }
}
