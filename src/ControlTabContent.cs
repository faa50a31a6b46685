/*
 * Runs a password-protected panel that turns internet blocking on or off and changes the control
 * password. Each toggle event goes through InternetEnableChangeState, which calls ControlTraffic
 * to compare the entered password with ConfigParameters.ControlPassword and then invoke the host
 * callback. The toggle is then set to match the outcome, and on success the panel closes by
 * raising a Click on CloseButton. The change-password section expands and collapses through paired
 * storyboards, and a successful change collapses it again through the same click handler.
 * configParams is read from DataContext on the first Loaded event, so the handlers depend on that
 * having run.
 */
using System;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
// Additional content for describing network information access.
using System.Net.NetworkInformation;
// Used for Time Conversion
// Filesystem access
// Regex
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Json;

using ManagedWpfUI.LocalizationNamespace;
//for dynamic themes
using System.Windows;
using System.Resources;

namespace ManagedWpfUI
{
	/// <summary>
	/// Interaction logic for ControlTabContent.xaml
	/// </summary>
	public partial class ControlTabContent : UserControl
	{
		public ControlTabContent()
		{
			InitializeComponent();
			// The grid starts collapsed to match changePasswordIsExpanded being false.
			ChangePasswordGrid.Height = 0;
			this.Loaded += new System.Windows.RoutedEventHandler(OnLoaded);
		}
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			configParams = (ConfigParameters)DataContext;
			// A checked toggle means blocked, so it is checked only when InternetEnabled is false;
			// a null configParams gives null, which is not false, so the toggle stays unchecked.
			InternetToggleButton.SilentIsChecked = configParams?.InternetEnabled == false;
			// Unsubscribing means the DataContext read and the toggle sync run only on the first
			// Loaded.
			this.Loaded -= new System.Windows.RoutedEventHandler(OnLoaded);
		}
		public Button CloseButton { get; set; }
		private ConfigParameters configParams;
		// Ação de validação: em caso de sucesso termina o método de chamada com 'true'. Caso contrário 'false'
		private bool ControlTraffic(bool blockTraffic)
		{
			if (pbPassword.Password != configParams.ControlPassword)
			{
				IcMessageBox.ShowAndWait(this, TranslationSource.Instance["MsgIncorrectPassword"], TranslationSource.Instance["MsgIncorrectPasswordTitle"], System.Windows.MessageBoxImage.Error, configParams.IsLanguageRightToLeft);
				return false;
			}

			// Passes 1 to block and 0 to allow; a callback result of 0 counts as failure.
			if (configParams.CallbackControlInternetChange(blockTraffic ? 1 : 0) == 0)
			{
				string msgError = TranslationSource.Instance["MsgControlInternetChangeError"];
				IcMessageBox.ShowAndWait(this, msgError, TranslationSource.Instance["MsgControlInternetChangeErrorTitle"], System.Windows.MessageBoxImage.Error, configParams.IsLanguageRightToLeft);
				return false;
			}

			if (blockTraffic)
				IcMessageBox.ShowAndWait(this, TranslationSource.Instance["MsgControlInternetChangeBlocks"], TranslationSource.Instance["MsgControlInternetChangeBlocksTitle"], System.Windows.MessageBoxImage.Information, configParams.IsLanguageRightToLeft);
			else
				IcMessageBox.ShowAndWait(this, TranslationSource.Instance["MsgControlInternetChangeFilters"], TranslationSource.Instance["MsgControlInternetChangeFiltersTitle"], System.Windows.MessageBoxImage.Information, configParams.IsLanguageRightToLeft);
			return true;
		}
		
		/// <summary>
		/// Chooses which storyboard pair the next click runs and whether the new-password fields
		/// and Apply are enabled.
		/// </summary>
		private bool changePasswordIsExpanded = false;
		private void ChangePassword_Click(object sender, RoutedEventArgs e)
		{
			if (changePasswordIsExpanded)
			{
				Storyboard sb = this.FindResource("ChangePasswordCollapseGridAnimation") as Storyboard;
				if (sb != null)
				{
					this.BeginStoryboard(sb);
				}
				sb = this.FindResource("ChangePasswordCollapseLineAnimation") as Storyboard;
				if (sb != null)
				{
					this.BeginStoryboard(sb);
				}
				// Altera o link
				ChangePasswordStateDown.Visibility = Visibility.Visible;
				ChangePasswordStateUp.Visibility = Visibility.Collapsed;
				// Memoriza o Estado
				changePasswordIsExpanded = false;
				// Desabilita campos de texto
				btnApply.IsEnabled = false;
				TypePassword.IsEnabled = false;
				RetypePassword.IsEnabled = false;
			}
			else
			{
				Storyboard sb = this.FindResource("ChangePasswordExpandGridAnimation") as Storyboard;
				if (sb != null)
				{
					this.BeginStoryboard(sb);
				}
				sb = this.FindResource("ChangePasswordExpandLineAnimation") as Storyboard;
				if (sb != null)
				{
					this.BeginStoryboard(sb);
				}
				// Altera o link
				ChangePasswordStateDown.Visibility = Visibility.Collapsed;
				ChangePasswordStateUp.Visibility = Visibility.Visible;
				// Memoriza o Estado
				changePasswordIsExpanded = true;
				// Habilita campos de texto
				btnApply.IsEnabled = true;
				TypePassword.IsEnabled = true;
				RetypePassword.IsEnabled = true;
			}
		}

		private void btnApply_Click(object sender, RoutedEventArgs e)
		{
			// Checks run in order: current password first, then an empty new password, then
			// whether the retyped copy matches.
			if (configParams.ControlPassword != pbPassword.Password)
			{
				IcMessageBox.ShowAndWait(this, TranslationSource.Instance["MsgChangePasswordIncorrect"], TranslationSource.Instance["MsgPasswordNotChangedTitle"], System.Windows.MessageBoxImage.Error, configParams.IsLanguageRightToLeft);
			}
			else if (TypePassword.Password.Length == 0)
			{
				IcMessageBox.ShowAndWait(this, TranslationSource.Instance["MsgChangePasswordEmpty"], TranslationSource.Instance["MsgPasswordNotChangedTitle"], System.Windows.MessageBoxImage.Error, configParams.IsLanguageRightToLeft);
			}
			else if (TypePassword.Password.Length > 0 && TypePassword.Password == RetypePassword.Password)
			{
				// A nonzero result counts as success; a result of 0 leaves the stored password
				// unchanged.
				int result = configParams.CallbackChangeControlPassword(TypePassword.Password, pbPassword.Password, "", true);

				if (result == 0) 
				{ 
					IcMessageBox.ShowAndWait(this, TranslationSource.Instance["MsgChangePasswordFailed"], TranslationSource.Instance["MsgPasswordNotChangedTitle"], System.Windows.MessageBoxImage.Error, configParams.IsLanguageRightToLeft); 
				}
				else
				{
					IcMessageBox.ShowAndWait(this, TranslationSource.Instance["MsgChangePasswordSucceded"], TranslationSource.Instance["MsgPasswordChangedTitle"], System.Windows.MessageBoxImage.Information, configParams.IsLanguageRightToLeft);
					// Updates the local copy so later ControlTraffic checks accept the new
					// password.
					configParams.ControlPassword = TypePassword.Password;
					TypePassword.Clear();
					RetypePassword.Clear();
					pbPassword.Clear();
					// changePasswordIsExpanded is true here, so calling the toggle handler
					// collapses the section and disables its fields.
					ChangePassword_Click(sender, e);
				}
			}
			else IcMessageBox.ShowAndWait(this, TranslationSource.Instance["MsgChangePasswordNoMatch"], TranslationSource.Instance["MsgPasswordNotChangedTitle"], System.Windows.MessageBoxImage.Error, configParams.IsLanguageRightToLeft);
		}

		private void InternetEnableChangeState(object sender, bool block)
		{
			MyToggleButton s = sender as MyToggleButton;
			// On success the toggle keeps the requested state; on failure it is set back to the
			// opposite, undoing the user's click.
			if (ControlTraffic(block))
			{
				s.SilentIsChecked = block;
				pbPassword.Clear();
				DoClose();
			}
			else
			{
				s.SilentIsChecked = !block;
			}
		}

		void DoClose()
		{
			// CloseButton is assigned by the code that hosts this control; raising its Click
			// reuses that button's own close handling.
			CloseButton.Focus();
			CloseButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
		}

		private void InternetToggleButton_MyToggleButtonChecked(object sender, EventArgs e)
		{
			// Checking the toggle asks to block traffic; unchecking it asks to allow traffic
			// again.
			InternetEnableChangeState(sender, true);
		}

		private void InternetToggleButton_MyToggleButtonUnchecked(object sender, EventArgs e)
		{
			InternetEnableChangeState(sender, false);
		}
	}
}
