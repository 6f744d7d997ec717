/*
 * Runs the app interop service of a freshly started application, and each test uses its own new
 * device folder so saved settings never carry over. Tests change settings through the service and
 * read them back by parsing the JSON text of GetAppConfigAsync. Some tests rewrite the saved
 * config file on disk between calls, to check that an edited file yields the restricted Free
 * config and that conversions stay refused.
 */
using System.Text.Json;
using Microsoft.Maui;
using Microsoft.Extensions.DependencyInjection;
using Midify.Shared.Interfaces.App;

namespace Midify.Tests;

public class AppTests
{
    private readonly IAppInteropService _app;

    public AppTests()
    {
        // New must come first, because StartApp builds the application on whatever device folder
        // is current.
        Device.New();
        _app = Device.StartApp();
    }

    private async Task<JsonElement> ConfigAsync(IAppInteropService app) =>
        JsonDocument.Parse(await app.GetAppConfigAsync()).RootElement;

    private static void TamperSettingsFile()
    {
        var file = Path.Combine(Device.Folder, "data", "files", "app_config.json");
        // Swaps the level inside the saved JSON text, but Replace matches only this exact unspaced
        // form and otherwise leaves the file unchanged.
        File.WriteAllText(file, File.ReadAllText(file).Replace("\"SubscriptionLevel\":\"Free\"", "\"SubscriptionLevel\":\"Pro\""));
    }

    [Fact]
    public async Task SettingsAreSavedAndSurviveANewStart()
    {
        Assert.True(await _app.HandleSetLanguageAsync("ja"));
        Assert.True(await _app.HandleSetThemeAsync("light"));
        Assert.True(await _app.HandleSetLastPageTutorialAsync(4));

        // Reads through a second application started on the same folder, so the values must have
        // come from disk.
        var config = await ConfigAsync(Device.StartApp());
        Assert.Equal("ja", config.GetProperty("SystemLanguage").GetString());
        Assert.Equal("light", config.GetProperty("SystemTheme").GetString());
        Assert.Equal(4, config.GetProperty("LastPageTutorial").GetInt32());
    }

    [Fact]
    public async Task HandEditedSettingsFileGivesTheRestrictedConfig()
    {
        // Saving a language first makes sure the file exists. After the edit it reads back as en
        // rather than de, which shows the whole config was replaced.
        await _app.HandleSetLanguageAsync("de");
        TamperSettingsFile();

        var config = await ConfigAsync(_app);
        Assert.Equal("Free", config.GetProperty("SubscriptionLevel").GetString());
        Assert.Equal(0, config.GetProperty("AudioConversionUses").GetInt32());
        Assert.Equal("en", config.GetProperty("SystemLanguage").GetString());
    }

    [Fact]
    public async Task ThreeConversionsADayThenRefused()
    {
        Assert.True(await _app.HandleAudioProcessAsync());
        Assert.True(await _app.HandleAudioProcessAsync());
        Assert.True(await _app.HandleAudioProcessAsync());
        // On a fresh folder the fourth call is refused, because only three conversions are allowed
        // a day.
        Assert.False(await _app.HandleAudioProcessAsync());
    }

    [Fact]
    public async Task QuotaComesBackOnceItsResetTimeHasPassed()
    {
        var settings = IPlatformApplication.Current!.Services.GetRequiredService<IAppConfigService>();
        // Zero uses with a reset time one minute in the past makes the quota available again.
        await settings.SaveConfigAsync(new AppConfig { AudioConversionUses = 0, LastResetDate = DateTime.UtcNow.AddMinutes(-1) });

        Assert.True(await _app.HandleAudioProcessAsync());
    }

    [Fact]
    public async Task RestrictedConfigSavedByASettingChangeStillRefuses()
    {
        await _app.HandleSetLanguageAsync("de");
        TamperSettingsFile();
        // The theme change saves the restricted config back, and that config must still refuse a
        // conversion.
        await _app.HandleSetThemeAsync("light");

        Assert.False(await _app.HandleAudioProcessAsync());
    }

    [Fact]
    public async Task PlatformIsAndroid() => Assert.Equal("Android", await _app.GetPlatformType());
}

public class TranslateTests
{
    [Theory]
    [InlineData("AppName", "Midify")]
    [InlineData("NoSuchKey", "NoSuchKey")]
    [InlineData(null, "")]
    public void TranslateGivesTheStringElseTheKey(string? key, string text) =>
        Assert.Equal(text, new TranslateExtension { Text = key! }.ProvideValue(null!));
}
