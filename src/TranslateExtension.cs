/*
 * XAML markup extension that looks up Text as a resource key for the current culture and falls
 * back to showing the key itself.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Midify;

[ContentProperty(nameof(Text))]
public class TranslateExtension : IMarkupExtension
{
    public string Text { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        if (Text == null)
            return "";

        string translation = LocalizationResourceManager.ResourceManager.GetString(Text, LocalizationResourceManager.CurrentCulture);

        if (translation == null)
            translation = Text;

        return translation;
    }
}
