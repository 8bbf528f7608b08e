/*
 * These tests check TranslationManager. Switching CurrentLanguage changes what Translate returns,
 * and a bound TranslationData raises a Value change before the manager raises LanguageChanged. A
 * new manager with no stored language starts in en-US even under a French UI culture. Each test
 * sets the shared language back afterwards.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Telvoro.TubeBox.Setting;
using Telvoro.TubeBox.UI.Helper.Localization;
using Xunit;

namespace Telvoro.TubeBox.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void SwitchingTheLanguageChangesTranslationsAndTellsTheLabels()
        {
            var manager = TranslationManager.Instance;
            var label = new TranslationData("back");
            var changes = new List<string>();
            manager.LanguageChanged += (sender, args) => changes.Add("LanguageChanged");
            label.PropertyChanged += (sender, args) => changes.Add(args.PropertyName);

            // Set first so the language left by earlier code doesn't decide the first asserts.
            manager.CurrentLanguage = new CultureInfo("en-US");
            Assert.Equal("Back", manager.Translate("back"));
            Assert.Equal("Back", label.Value);

            manager.CurrentLanguage = new CultureInfo("de-DE");
            Assert.Equal("Zurück", manager.Translate("back"));
            Assert.Equal("Zurück", label.Value);

            // A neutral culture with no region still finds its translation.
            manager.CurrentLanguage = new CultureInfo("pt");
            Assert.Equal("Voltar", manager.Translate("back"));
            Assert.Equal("Voltar", label.Value);
            // Each of the three switches adds the label's Value change first and the manager's
            // LanguageChanged second.
            Assert.Equal(new[] { "Value", "LanguageChanged", "Value", "LanguageChanged", "Value", "LanguageChanged" }, changes);

            // Puts English back on the singleton for later tests.
            manager.CurrentLanguage = new CultureInfo("en-US");
        }

        [Fact]
        public void WithNoStoredLanguageTheProgramStartsInEnglishWhateverTheSystemsLanguage()
        {
            string stored = AppSettings.Instance.Language;
            CultureInfo system = Thread.CurrentThread.CurrentUICulture;
            AppSettings.Instance.Language = null;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            try
            {
                // A new instance, not the singleton, so its constructor sees the null stored
                // language and the French UI culture.
                var manager = new TranslationManager();

                Assert.Equal("en-US", manager.CurrentLanguage.Name);
                Assert.Equal("Back", manager.Translate("back"));
            }
            finally
            {
                // Runs in finally, so the stored language and the thread culture come back even
                // when an assert fails.
                AppSettings.Instance.Language = stored;
                Thread.CurrentThread.CurrentUICulture = system;
                TranslationManager.Instance.CurrentLanguage = TranslationManager.Instance.CurrentLanguage;
            }
        }
    }
}
