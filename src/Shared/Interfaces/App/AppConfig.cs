using System.Globalization;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using System.Security.Cryptography;

namespace Midify.Shared.Interfaces.App;

/// <summary>
/// Persisted settings plus the daily audio conversion quota. Initialize must run after construction
/// or load so resets and system defaults apply.
/// </summary>
public class AppConfig
{ 
    // Configuration properties that will only be stored as readable/writable in device on secure mode 
    public string SubscriptionLevel { get; set; } = "Free";
    public int AudioConversionUses { get; set; } = 3;
    public DateTime LastResetDate { get; set; } = DateTime.UtcNow.Date;
    // Configuration properties that will only be stored as readable in device on secure mode 
    public string? SystemLanguage { get; set; }
    public string? SystemTheme { get; set; }

    public int? LastPageTutorial { get; set; } = 1;
    private void ResetAudioConversionUses()
    {
        // LastResetDate holds the next reset point, not the last one. A reset at 14:00 UTC
        // restores 3 uses and moves it to 00:00 UTC the next day. A fresh config, dated today's
        // midnight, resets at once.
        if (LastResetDate < DateTime.UtcNow)
        {
            AudioConversionUses = 3;
            LastResetDate = DateTime.UtcNow.Date.AddDays(1);
        }
    }
    /// <summary>
    /// When no uses remain it returns false and changes nothing, so the count never goes below
    /// zero.
    /// </summary>
    public bool DecrementAudioConversionUses()
    {
        if (AudioConversionUses > 0)
        {
            AudioConversionUses--;
            return true;
        }
        return false;
    }
    public void Initialize()
    {
        ResetAudioConversionUses();
        // Set the system language and theme only if they are not already set
        SystemLanguage = SystemLanguage ?? GetSystemLanguage();
        SystemTheme = SystemTheme ?? GetSystemTheme();
    }

    private string GetSystemLanguage()
    {
        var culture = CultureInfo.CurrentUICulture;
        // Traditional Chinese (zh-Hant, zh-TW, zh-HK, ...) is region-tagged so it maps apart from Simplified.
        var language = culture.Name == "zh-Hant" || culture.Parent.Name == "zh-Hant" ? "zh-TW" : culture.TwoLetterISOLanguageName;
        return MapLanguage(language);
    }

    private string GetSystemTheme()
    {
        var theme = AppInfo.RequestedTheme;
        // Only Light maps to "light"; Dark and Unspecified both map to "default".
        return theme == AppTheme.Light ? "light" :
            theme == AppTheme.Dark ? "default" :
                "default";
    }

    /// <summary>
    /// Any unlisted language falls back to "en". The "zh-TW" marker becomes "zh-Hant" and plain
    /// "zh" becomes "zh-Hans".
    /// </summary>
    private string MapLanguage(string language)
    {
        return 
        language == "en" ? "en" :
        language == "ja" ? "ja" :
        language == "zh" ? "zh-Hans" :
        language == "zh-TW" ? "zh-Hant" :
        language == "es" ? "es" :
        language == "pt" ? "pt" :
        language == "uk" ? "uk" :
        language == "ar" ? "ar" :
        language == "de" ? "de" :
        language == "hi" ? "hi" :
        language == "fr" ? "fr" :
            "en";
    }
}
