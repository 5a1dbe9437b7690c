// Stands in for UXDivers.Artina.Shared.TranslateExtension of the Grial UI kit.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UXDivers.Artina.Shared
{
    /// <summary>
    /// {artina:Translate Key}: a binding to the text for Key. The project holds no translation
    /// table, so the text is the key itself.
    /// </summary>
    [ContentProperty("Key")]
    public class TranslateExtension : IMarkupExtension<Binding>
    {
        public string Key { get; set; }

        public Binding ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding(".", BindingMode.OneWay, source: Key);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
