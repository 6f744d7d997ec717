// Stand-in for MAUI's Android host (Microsoft.Maui on net10.0-android, not buildable here): the
// application and activity base classes, which build the app, make its window and give the page's
// web views their handlers, as MAUI does on a device.
using Android.OS;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;

namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        public static Android.App.Activity? CurrentActivity { get; internal set; }
    }
}

namespace Microsoft.Maui
{
    public abstract class MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
        : Android.App.Application(handle, ownership), IPlatformApplication
    {
        public IServiceProvider Services { get; private set; } = null!;

        public IApplication Application { get; private set; } = null!;

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Device.Install();
            Services = CreateMauiApp().Services;
            IPlatformApplication.Current = this;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        private MauiContext? _context;
        private IWindow? _window;

        internal void Create(Android.Content.Intent intent)
        {
            Intent = intent;
            OnCreate(null);
        }

        internal void NewIntent(Android.Content.Intent intent) => OnNewIntent(intent);

        internal void Destroy() => OnDestroy();

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ApplicationModel.Platform.CurrentActivity = this;
            _context = new MauiContext(new DeviceServices(IPlatformApplication.Current!.Services));
            _window = IPlatformApplication.Current.Application.CreateWindow(new ActivationState(_context));
            var windowHandler = new HostWindowHandler();
            windowHandler.SetMauiContext(_context);
            _window.Handler = windowHandler;
            _window.Content!.Handler = new HostPageHandler();
            _window.Created();
            _window.Activated();
            foreach (var view in WebViews().Where(view => view.Handler == null))
                view.ToHandler(_context);
        }

        protected override void OnDestroy()
        {
            var views = WebViews();
            _window?.Destroying();
            foreach (var view in views)
                view.Handler?.DisconnectHandler();
            base.OnDestroy();
        }

        private List<BlazorWebView> WebViews() =>
            ((IVisualTreeElement?)_window?.Content)?.GetVisualTreeDescendants().OfType<BlazorWebView>().ToList() ?? [];
    }

    internal sealed class HostWindowHandler() : ElementHandler<IElement, object>(new PropertyMapper<IElement>())
    {
        /// <summary>
        /// The window and the page get bare objects instead of Android views, so nothing is drawn
        /// for them; only the web views below get platform views, in OnCreate.
        /// </summary>
        protected override object CreatePlatformElement() => new();
    }

    internal sealed class HostPageHandler() : ViewHandler<IView, object>(new PropertyMapper<IView>())
    {
        protected override object CreatePlatformView() => new();
    }

    // The window's services: the app's, and the device's alert dialog under MAUI's key for it.
    internal sealed class DeviceServices(IServiceProvider app) : IKeyedServiceProvider
    {
        private const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";

        /// <summary>
        /// Every alert is printed and answered with true at once, where MAUI shows a dialog and
        /// waits for the user's choice.
        /// </summary>
        private static readonly Func<Page, AlertArguments, Task<bool>> Alert = (_, alert) =>
        {
            Console.WriteLine($"[alert] {alert.Title}: {alert.Message} [{alert.Cancel ?? alert.Accept}]");
            return Task.FromResult(true);
        };

        public object? GetService(Type serviceType) => app.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            AlertKey.Equals(serviceKey) ? Alert : ((IKeyedServiceProvider)app).GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey)
            ?? throw new InvalidOperationException($"No service {serviceType} for the key {serviceKey}.");
    }
}
