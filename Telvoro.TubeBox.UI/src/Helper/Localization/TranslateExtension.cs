using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace Telvoro.TubeBox.UI.Helper.Localization
{
    /// <summary>
    /// XAML: {loc:Translate Key} binds to the key's translation, which follows the language.
    /// </summary>
    public class TranslateExtension : MarkupExtension
    {
        private readonly string _key;

        public TranslateExtension(string key)
        {
            _key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding("Value") { Source = new TranslationData(_key) }.ProvideValue(serviceProvider);
        }
    }
}
