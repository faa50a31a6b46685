namespace ManagedWpfUI.LocalizationNamespace
{
    using System.ComponentModel;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Gives the text of a resource key for the chosen culture. Cultures that have no resources of
    /// their own fall back to the en_US texts. Bindings to the indexer follow a culture change.
    /// </summary>
    public class TranslationSource : INotifyPropertyChanged
    {
        private static readonly TranslationSource instance = new TranslationSource();

        private readonly ResourceManager resourceManager = Resources.Lang.en_US.Resource.ResourceManager;
        private CultureInfo currentCulture;

        public static TranslationSource Instance
        {
            get { return instance; }
        }

        public string this[string key]
        {
            get { return this.resourceManager.GetString(key, this.currentCulture); }
        }

        /// <summary>
        /// Null means the thread's current UI culture.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return this.currentCulture; }
            set
            {
                this.currentCulture = value;
                // An empty name tells bindings that every indexed value may have changed.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
