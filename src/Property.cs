namespace ManagedWpfUI
{
    using System.Windows;
    using ManagedWpfUI.LocalizationNamespace;

    /// <summary>
    /// One row of the System tab: a translated name and description, a value that may still be
    /// loading, and what the row's details offer.
    /// </summary>
    public class Property : DependencyObject
    {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(Property));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(Property));

        private bool convertToSeconds;

        public string Name
        {
            get { return (string)this.GetValue(NameProperty); }
            set { this.SetValue(NameProperty, value); }
        }

        public string Description
        {
            get { return (string)this.GetValue(DescriptionProperty); }
            set { this.SetValue(DescriptionProperty, value); }
        }

        public NotifyTaskCompletion<string> Value { get; set; }

        public bool HasExpander { get; set; }

        public string CurrentVersion { get; set; }

        public bool HasVersion { get; set; }

        public bool HasLogs { get; set; }

        /// <summary>
        /// Set once Value is given: the value, seconds since the Unix epoch, is then shown as the
        /// time since then.
        /// </summary>
        public bool ConvertToSeconds
        {
            get { return this.convertToSeconds; }
            set
            {
                this.convertToSeconds = value;
                if (value)
                {
                    this.Value = new NotifyTaskCompletion<string>(this.Value.Task.ContinueWith(
                        seconds => ((LocExtension)Utils.SecondsToReadable(seconds.Result)).Text));
                }
            }
        }
    }
}
