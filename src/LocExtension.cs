namespace ManagedWpfUI.LocalizationNamespace
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// A binding to the translated text of a key. Where args are given, they are split on '|' and
    /// fill the text's {0}, {1}… placeholders.
    /// </summary>
    public class LocExtension : Binding, IValueConverter
    {
        private readonly string key;
        private readonly string args;

        public LocExtension(string key) : this(key, null)
        {
        }

        public LocExtension(string key, string args) : base("[" + key + "]")
        {
            this.key = key;
            this.args = args;
            this.Source = TranslationSource.Instance;
            this.Mode = BindingMode.OneWay;
            this.Converter = this;
        }

        /// <summary>
        /// The text the binding shows now, for places that need a plain string.
        /// </summary>
        public string Text
        {
            get { return (string)this.Convert(TranslationSource.Instance[this.key], typeof(string), null, null); }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (this.args == null || value == null) ? value : string.Format((string)value, this.args.Split('|'));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
