namespace ManagedWpfUI
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The dialog windows' base: the captions and the OK button that the window's view binds, the
    /// right-to-left layout, and showing it modal over the window of a tab.
    /// </summary>
    public class IcWindow : Window
    {
        public bool HasOkButton { get; set; }

        public string OkButtonContent { get; set; }

        public string EndButtonContent { get; set; }

        public bool IsLanguageRightToLeft
        {
            get { return this.FlowDirection == FlowDirection.RightToLeft; }
            set { this.FlowDirection = value ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }
        }

        /// <summary>
        /// Modal over the window that holds parent and centred on it. The view binds to the
        /// window's properties from here on, when they are all set.
        /// </summary>
        public bool? ShowDialogAndWait(UserControl parent)
        {
            this.Owner = Window.GetWindow(parent);
            this.WindowStartupLocation = this.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            this.DataContext = this;
            return this.ShowDialog();
        }

        protected void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        protected void EndButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
