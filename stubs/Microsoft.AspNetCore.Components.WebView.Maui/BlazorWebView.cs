// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui (not served): MAUI's BlazorWebView on Android.
// Its handler runs the real WebViewManager of Microsoft.AspNetCore.Components.WebView in the Android
// web view stand-in, serving the app's origin itself.
using Android.Webkit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebView : View
{
    public string? HostPage { get; set; }

    public List<RootComponent> RootComponents { get; } = [];

    public JSComponentConfigurationStore JSComponents { get; } = new();

    public event EventHandler<UrlLoadingEventArgs>? UrlLoading;

    internal void OnUrlLoading(UrlLoadingEventArgs args) => UrlLoading?.Invoke(this, args);
}

public class RootComponent
{
    public string? Selector { get; set; }

    public Type? ComponentType { get; set; }
}

public enum UrlLoadingStrategy { OpenExternally, OpenInWebView, CancelLoad }

public class UrlLoadingEventArgs(Uri url, UrlLoadingStrategy urlLoadingStrategy) : EventArgs
{
    public Uri Url => url;

    public UrlLoadingStrategy UrlLoadingStrategy { get; set; } = urlLoadingStrategy;
}

public class BlazorWebViewHandler() : ViewHandler<BlazorWebView, Android.Webkit.WebView>(BlazorWebViewMapper)
{
    // A name under the reserved .invalid domain, so nothing the page asks for can leave the machine.
    internal static readonly Uri AppOrigin = new("https://0.0.0.1.invalid/");

    public static PropertyMapper<BlazorWebView, BlazorWebViewHandler> BlazorWebViewMapper = new();

    private AndroidWebViewManager? _manager;

    protected override Android.Webkit.WebView CreatePlatformView() => new(Android.App.Application.Context);

    protected override void ConnectHandler(Android.Webkit.WebView platformView)
    {
        base.ConnectHandler(platformView);
        var hostPage = VirtualView.HostPage ?? throw new InvalidOperationException("The BlazorWebView has no HostPage.");
        var contentRoot = Path.GetDirectoryName(hostPage) ?? "";
        var files = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, contentRoot));
        _manager = new AndroidWebViewManager(platformView, MauiContext!.Services, files, VirtualView.JSComponents,
            Path.GetRelativePath(contentRoot, hostPage));
        platformView.ShouldOverrideUrlLoading = ShouldOverrideUrlLoading;
        // Root components are added once, on connect; ones added to the list later are not
        // rendered, unlike MAUI, which follows changes to the collection.
        foreach (var root in VirtualView.RootComponents)
            _ = _manager.AddRootComponentAsync(root.ComponentType!, root.Selector!, ParameterView.Empty);
        _manager.Navigate("/");
        // Developer tools only print the DevTools address here, where MAUI on Android turns on web
        // contents debugging.
        if (MauiContext.Services.GetService<BlazorWebViewDeveloperTools>()?.Enabled == true)
            Console.WriteLine($"[webview] DevTools: {platformView.DevToolsUrl}");
    }

    protected override void DisconnectHandler(Android.Webkit.WebView platformView)
    {
        _manager?.DisposeAsync().AsTask().Wait(TimeSpan.FromSeconds(5));
        platformView.Destroy();
        base.DisconnectHandler(platformView);
    }

    private bool ShouldOverrideUrlLoading(string url)
    {
        var uri = new Uri(url);
        if (AppOrigin.IsBaseOf(uri))
            return false;
        var args = new UrlLoadingEventArgs(uri, UrlLoadingStrategy.OpenExternally);
        VirtualView.OnUrlLoading(args);
        if (args.UrlLoadingStrategy == UrlLoadingStrategy.OpenExternally)
            _ = Browser.Default.OpenAsync(uri);
        return args.UrlLoadingStrategy != UrlLoadingStrategy.OpenInWebView;
    }

    private sealed class AndroidWebViewManager : WebViewManager
    {
        private readonly Android.Webkit.WebView _webView;

        public AndroidWebViewManager(Android.Webkit.WebView webView, IServiceProvider services, IFileProvider files,
            JSComponentConfigurationStore jsComponents, string hostPage)
            : base(services, Dispatcher.CreateDefault(), AppOrigin, files, jsComponents, hostPage)
        {
            _webView = webView;
            webView.MessageReceived += message => MessageReceived(AppOrigin, message);
            webView.ShouldInterceptRequest = Respond;
        }

        protected override void NavigateCore(Uri absoluteUri) => _webView.LoadUrl(absoluteUri.ToString());

        protected override void SendMessage(string message) =>
            _ = _webView.EvaluateJavascript($"__dispatchMessageCallback({System.Text.Json.JsonSerializer.Serialize(message)})");

        // A path without an extension is a page of the app, so it falls back on the host page.
        private WebResourceResponse? Respond(string url) =>
            TryGetResponseContent(url, !Path.HasExtension(new Uri(url).AbsolutePath), out var status, out _,
                out var content, out var headers)
                ? new WebResourceResponse(status, headers, content)
                : null;
    }
}

internal sealed class BlazorWebViewDeveloperTools
{
    public bool Enabled { get; init; }
}

public static class BlazorWebViewServiceCollectionExtensions
{
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
    {
        services.AddBlazorWebView();
        services.ConfigureMauiHandlers(handlers => handlers.AddHandler<BlazorWebView, BlazorWebViewHandler>());
        return services;
    }

    public static IServiceCollection AddBlazorWebViewDeveloperTools(this IServiceCollection services) =>
        services.AddSingleton(new BlazorWebViewDeveloperTools { Enabled = true });
}
