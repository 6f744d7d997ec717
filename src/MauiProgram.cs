using Android.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Logging;
using Midify.Shared.Interfaces.App;
using Midify.Shared.Interfaces.File;
using Midify.Shared.JsInterop.App;
using Midify.Shared.Services;
using Midify.Shared.Services.App;
using Midify.Shared.Services.File;

namespace Midify
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                });

            builder.Services.AddMauiBlazorWebView();
            builder.Services.AddTransient<IMidiFilePicker, FilePickerService>();
            builder.Services.AddSingleton<IFileHandlerInteropService, FileHandlerInteropService>();
            builder.Services.AddSingleton<IAppInteropService, AppInteropService>();
            builder.Services.AddSingleton<INativeAppService, NativeAppService>();
            builder.Services.AddSingleton<IAppConfigService, AppConfigService>();
#if DEBUG
            builder.Services.AddBlazorWebViewDeveloperTools();
#endif


            BlazorWebViewHandler.BlazorWebViewMapper.AppendToMapping(
    "Disable_Bounce",
    (handler, view) =>
    {
        handler.PlatformView.OverScrollMode = OverScrollMode.Never;
    });
            return builder.Build();
        }
    }
}
