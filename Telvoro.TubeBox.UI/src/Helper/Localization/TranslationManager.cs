using System;
using System.Globalization;
using Telvoro.TubeBox.Setting;
using ResX = Telvoro.TubeBox.UI.Resources.Resources.Resources;

namespace Telvoro.TubeBox.UI.Helper.Localization
{
    /// <summary>
    /// Holds the program's language and translates resource keys into it. Starts with the stored
    /// language, or en-US (the configuration's fallback) when none is stored.
    /// </summary>
    public class TranslationManager
    {
        private static readonly TranslationManager instance = new TranslationManager();

        private CultureInfo _currentLanguage;

        public static TranslationManager Instance
        {
            get { return instance; }
        }

        public TranslationManager()
        {
            CurrentLanguage = string.IsNullOrEmpty(AppSettings.Instance.Language)
                                  ? new CultureInfo("en-US")
                                  : new CultureInfo(AppSettings.Instance.Language);
        }

        public event EventHandler LanguageChanged;

        /// <summary>
        /// Also sets the culture of the generated resource class, so its properties follow.
        /// </summary>
        public CultureInfo CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                _currentLanguage = value;
                ResX.Culture = value;
                if (LanguageChanged != null)
                {
                    LanguageChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The resource text for the current language, or the key itself when there is none.
        /// </summary>
        public object Translate(string key)
        {
            return ResX.ResourceManager.GetString(key, _currentLanguage) ?? key;
        }
    }
}
