using System.Windows;
using System.Windows.Controls;

using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;

using System.Windows.Documents;	// for TabStopInfo

using System.Net.NetworkInformation;	// MAC Address information


using ManagedWpfUI.LocalizationNamespace;

namespace ManagedWpfUI
{
	/// <summary>A messagebox window</summary>
	public partial class IcMessageBox : IcWindow
	{
		public IcMessageBox()
		{
			InitializeComponent();
		}
		/// <summary>A messagebox window to show</summary>
		/// <param name="Message">Message of the messagebox</param>
		/// <param name="Title">Title of the messagebox</param>
		/// <param name="hasOk">Wether it has a Close button as well as an Ok button</param>
		/// <param name="messageBoxImage">Defines the image of the control (checkmark or error)</param>
		public IcMessageBox(string Message, string Title, bool hasOk, MessageBoxImage messageBoxImage)
		{
			InitializeComponent();

			HasOkButton = hasOk;

			// We need to give this values after InitializeComponent method because the first time if we do 
			//,for example,  MessageBoxWindow.Title = Title then the default value of Title property 
			//will be overridden by Title property value

			this.Title = Title;
			DisplayMessageText = Message;

			// Error also covers Hand, and Exclamation also covers Warning. Every other value, such
			// as Question or None, shows the OK image.
			switch (messageBoxImage)
			{
				case MessageBoxImage.Error:
				case MessageBoxImage.Exclamation:
					ImageError.Visibility = System.Windows.Visibility.Visible;
					ImageOk.Visibility = System.Windows.Visibility.Collapsed;
					break;
				case MessageBoxImage.Information:
				default:
					ImageError.Visibility = System.Windows.Visibility.Collapsed;
					ImageOk.Visibility = System.Windows.Visibility.Visible;
					break;
			}

			// Captions are read once here, so a later language change does not affect a box
			// already created.
			EndButtonContent = TranslationSource.Instance["ButtonClose"];
			OkButtonContent = TranslationSource.Instance["ButtonOk"];
		}
		public string DisplayMessageText { get; set; } = "";
		/// <summary>
		/// Always includes the OK button. Right-to-left is applied after construction, and the
		/// result comes from ShowDialogAndWait.
		/// </summary>
		public static bool? ShowAndWait(UserControl parent, string Message, string Title, MessageBoxImage messageBoxImage, bool isLanguageRightToLeft = false)
		{
			IcMessageBox messageBox = new IcMessageBox(Message, Title, true, messageBoxImage);
			messageBox.IsLanguageRightToLeft = isLanguageRightToLeft;
			return messageBox.ShowDialogAndWait(parent);
		}
	}
}
