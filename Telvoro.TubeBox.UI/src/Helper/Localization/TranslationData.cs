/*
 * Wraps one resource key for binding: each LanguageChanged raises PropertyChanged for Value, whose
 * getter asks TranslationManager for the key's text in the current language.
 */
using System.ComponentModel;

namespace Telvoro.TubeBox.UI.Helper.Localization
{
    /// <summary>
    /// A bindable translation of one key: Value changes with the language.
    /// </summary>
    public class TranslationData : INotifyPropertyChanged
    {
        private readonly string _key;

        public TranslationData(string key)
        {
            _key = key;
            // Value caches nothing, so this notice alone makes bindings reread the new
            // translation.
            TranslationManager.Instance.LanguageChanged += (sender, args) => OnPropertyChanged("Value");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Value
        {
            get { return TranslationManager.Instance.Translate(_key); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
