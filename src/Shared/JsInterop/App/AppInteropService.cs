/*
 * Exposes app settings and platform actions to JavaScript through [JSInvokable] methods. Each
 * setter loads the whole config through the config service, changes one field and saves it back,
 * so every call is its own load-modify-save round trip. GetAppConfigAsync is not script-invokable;
 * .NET callers use it to get the config as JSON.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.JSInterop;
using Midify.Shared.Interfaces.App;

namespace Midify.Shared.JsInterop.App;

public class AppInteropService(INativeAppService nativeAppService, IAppConfigService configService) : IAppInteropService
{
    [JSInvokable]
    public Task<string> GetPlatformType()
    {
        return nativeAppService.GetPlatformType();
    }

    public async Task<string?> GetAppConfigAsync()
    {
        var config = await configService.LoadConfigAsync();
        return System.Text.Json.JsonSerializer.Serialize(config);
    }

    [JSInvokable]
    public async Task<bool> HandleAudioProcessAsync()
    {
        var config = await configService.LoadConfigAsync();
        // Loading runs Initialize, which can restore the daily count before this decrement. With 1
        // use left, the call returns true and saves 0. The next call returns false and saves
        // nothing.
        if (config.DecrementAudioConversionUses()){
            await configService.SaveConfigAsync(config);
            return true;
        }
        return false;
    }

    [JSInvokable]
    public async Task<bool> HandleSetLanguageAsync(string lang)
    {
        var config = await configService.LoadConfigAsync();
        // The value is stored as given. Initialize fills the language only when it is null, so
        // this choice survives later loads.
        config.SystemLanguage = lang;
        await configService.SaveConfigAsync(config);
        return true;
    }

    [JSInvokable]
    public async Task<bool> HandleSetThemeAsync(string theme)
    {
        var config = await configService.LoadConfigAsync();
        config.SystemTheme = theme;
        await configService.SaveConfigAsync(config);
        return true;
    }

    [JSInvokable]
    public async Task<bool> HandleSetLastPageTutorialAsync(int pageId)
    {
        var config = await configService.LoadConfigAsync();
        config.LastPageTutorial = pageId;
        await configService.SaveConfigAsync(config);
        return true;
    }

    [JSInvokable]
    public async Task<bool> NavigateInBrowser(string url)
    {
        try
        {
            // Any exception is logged and reported to the script as false rather than thrown.
            await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(url);
            return true; // Return true if opening the URL was successful
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to open URL: {ex.Message}");
            return false; // Return false if there a problem
        }
    }
}
