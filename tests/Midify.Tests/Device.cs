using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Midify.Shared.Interfaces.App;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Midify.Tests;

/// <summary>The app on a new stand-in device folder, as MainApplication joins it.</summary>
internal static class Device
{
    public static string Folder => Environment.GetEnvironmentVariable("MIDIFY_DEVICE")!;

    public static void New() =>
        Environment.SetEnvironmentVariable("MIDIFY_DEVICE", Directory.CreateTempSubdirectory("midify-test").FullName);

    /// <summary>Creates the application on the current device folder and gives its app interop service.</summary>
    public static IAppInteropService StartApp()
    {
        var application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        application.OnCreate();
        return application.Services.GetRequiredService<IAppInteropService>();
    }
}
