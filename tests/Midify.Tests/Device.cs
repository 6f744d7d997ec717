using Android.Runtime;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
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

/// <summary>The phone with the app launched on a new device folder, and what its editor page shows.</summary>
public abstract class PhoneTests : IDisposable
{
    private static readonly StringWriter Output = new();
    private static readonly TextWriter Console = TextWriter.Synchronized(Output);

    static PhoneTests() => System.Console.SetOut(Console);

    protected PhoneTests()
    {
        lock (Console)
            Output.GetStringBuilder().Clear();
        Device.New();
        new FileHandlerInteropService(null!, null!).GetPendingFileData();
        Phone.Start();
    }

    public void Dispose() => Phone.Type("back");

    protected static Android.Webkit.WebView WebView() =>
        (Android.Webkit.WebView)((IVisualTreeElement)Application.Current!.Windows[^1].Page!)
            .GetVisualTreeDescendants().OfType<BlazorWebView>().Single().Handler!.PlatformView!;

    /// <summary>What the phone has printed since the test began.</summary>
    protected static string Printed
    {
        get
        {
            lock (Console)
                return Output.ToString();
        }
    }

    /// <summary>The text of the page's element once it has some.</summary>
    protected static Task<string> ShownAsync(string id) => WaitAsync($"document.getElementById('{id}')?.textContent ?? ''");

    /// <summary>The script's value in the page once it is not empty.</summary>
    protected static async Task<string> WaitAsync(string script)
    {
        for (var tries = 0; tries < 300; tries++, await Task.Delay(100))
        {
            try
            {
                if (await WebView().EvaluateJavascript(script) is { Length: > 0 } text)
                    return text;
            }
            catch (InvalidOperationException)
            {
                // The page is being replaced.
            }
        }
        return "";
    }

    protected static async Task PrintedAsync(string text)
    {
        for (var tries = 0; tries < 300 && !Printed.Contains(text); tries++)
            await Task.Delay(100);
        Assert.Contains(text, Printed);
    }

    protected static string Song(string name, int size)
    {
        var file = Path.Combine(Device.Folder, name);
        File.WriteAllBytes(file, new byte[size]);
        return file;
    }
}
