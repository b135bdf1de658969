using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Victoria.DelegateApp.Portable.Infrastructure
{
    /// <summary>
    /// The app's strings (Resources/AppResources*.resx) in the current culture. The neutral
    /// resources are Dutch; French and German come from their satellite assemblies, so any
    /// other culture falls back to Dutch.
    /// </summary>
    public class LocalizedResources : INotifyPropertyChanged
    {
        #region Fields

        static readonly ResourceManager _resourceManager =
            new ResourceManager("Victoria.DelegateApp.Portable.Resources.AppResources", typeof(LocalizedResources).Assembly);

        #endregion Fields

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        public CultureInfo CurrentCulture { get; private set; }

        /// <summary>
        /// The string for the key in the current culture, or null when no resource has that key.
        /// </summary>
        public string this[string key] => key == null ? null : _resourceManager.GetString(key, CurrentCulture);

        #endregion Properties

        #region Constructors

        /// <param name="culture">null: the device's UI culture.</param>
        public LocalizedResources(CultureInfo culture)
        {
            CurrentCulture = culture ?? CultureInfo.CurrentUICulture;
        }

        #endregion Constructors

        #region Methods

        public void ChangeCulture(CultureInfo culture)
        {
            CurrentCulture = culture ?? CultureInfo.CurrentUICulture;

            // Xamarin.Forms re-reads every binding on this object, indexer ones included, for an
            // empty property name ("Item[]" would only match a binding to the key "[]").
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        #endregion Methods
    }
}
