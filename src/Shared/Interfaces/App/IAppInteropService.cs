/*
 * Asynchronous calls the UI makes to read config and platform type, or to request language, theme,
 * tutorial page, browser navigation and audio handling.
 */
using System.Threading.Tasks;

namespace Midify.Shared.Interfaces.App
{
    public interface IAppInteropService
    {
        Task<string> GetAppConfigAsync();
        Task<string> GetPlatformType();
        Task<bool> HandleSetLanguageAsync(string lang);
        Task<bool> HandleSetThemeAsync(string theme);
        Task<bool> HandleSetLastPageTutorialAsync(int pageId);
        Task<bool> NavigateInBrowser(string url);
        Task<bool> HandleAudioProcessAsync();
    }
}
