using Microsoft.Maui.Devices;
using Midify.Shared.Interfaces.App;
using System.Runtime.CompilerServices;

namespace Midify.Shared.Services.App;
public class NativeAppService : INativeAppService
{


    public Task<string> GetPlatformType()
    {
        var platformType = PlatformType.Unknown;
    #if ANDROID
        platformType = PlatformType.Android;
    #elif IOS
        platformType = PlatformType.iOS;
    #elif MACCATALYST
        platformType = PlatformType.MacCatalyst;
    #elif WINDOWS
        platformType = PlatformType.Windows;
    #elif TIZEN
        platformType = PlatformType.Tizen;
    #endif
        return Task.FromResult(platformType.ToString());
    }

}
