/*
 * Shares one lookup for the AppResources strings and a settable culture, which starts as the
 * culture current when first used.
 */
using System.Globalization;
using System.Resources;

namespace Midify
{
    public static class LocalizationResourceManager
    {
        public static ResourceManager ResourceManager { get; }
           = new ResourceManager("Midify.Resources.Strings.AppResources", typeof(LocalizationResourceManager).Assembly);

        public static CultureInfo CurrentCulture { get; set; }
            = CultureInfo.CurrentCulture;
    }
}
