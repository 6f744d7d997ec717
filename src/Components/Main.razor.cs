/*
 * Pipes file-open events and app settings from .NET into the page's JavaScript, and renders no
 * markup itself. On init it subscribes to FileDataMessage through the weak messenger. Each message
 * is forwarded to window.handleFileFromSystem. On first render it hands the script two .NET object
 * references, one for file interop and one for app interop. It then replays any file data still
 * pending and pushes the serialized app config. Dispose removes the subscription.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Microsoft.Maui;
using Midify.Shared.Interfaces.App;
using Midify.Shared.Interfaces.File;
using Midify.Shared.JsInterop.File;

namespace Midify.Components;

[Route("/")]
public class Main : ComponentBase, IDisposable
{
    [Inject] private INativeAppService NativeAppService { get; set; }
    [Inject] private IMidiFilePicker FilePicker { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder builder) { }

    protected override async Task OnInitializedAsync()
    {
        // The registration is keyed by this instance. The weak messenger does not keep the
        // component alive, and Dispose unregisters it.
        WeakReferenceMessenger.Default.Register<FileDataMessage>(
            this,
            async (r, m) =>
            {
                // Delivered here, so the pending copy is taken and a later editor does not load it again.
                IPlatformApplication.Current?.Services.GetService<IFileHandlerInteropService>()?.GetPendingFileData();
                OnMessageReceived(m?.Value);
            }
        );
    }

    private void OnMessageReceived(FileData f)
    {
        // The script receives the base64 content, the file name and the MIME type, in that order.
        // The call is not awaited, so this method returns before the script has run.
        JSRuntime.InvokeVoidAsync("window.handleFileFromSystem", f.Base64Content, f.FileName, f.MimeType);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Setup runs only on the first render. Later re-renders do not re-register the JS helpers
        // or replay the pending file.
        if (firstRender)
        {
            // The service is built here rather than injected, and the reference wraps this one
            // instance for calls made from script.
            var fileHandlerService = new FileHandlerInteropService(JSRuntime, FilePicker);
            await JSRuntime.InvokeVoidAsync("setFileInteropHelper", DotNetObjectReference.Create(fileHandlerService));
            // Pass the DotNetObjectReference to the page's app helper
            var appInterop = IPlatformApplication.Current?.Services.GetService<IAppInteropService>();
            await JSRuntime.InvokeVoidAsync("setAppInteropHelper", DotNetObjectReference.Create(appInterop));

            // Picks up file data that was queued before this component rendered. It is forwarded
            // only when it has a file name.
            var fileData = IPlatformApplication.Current?.Services.GetService<IFileHandlerInteropService>()?.GetPendingFileData();
            if (fileData?.FileName != null)
                OnMessageReceived(fileData);
            // The script gets the config as the JSON string built by GetAppConfigAsync.
            var appConfig = await appInterop.GetAppConfigAsync();
            if (appConfig != null)
                await JSRuntime.InvokeVoidAsync("window.handleAppConfig", appConfig);
        }
    }

    public void Dispose()
    {
        WeakReferenceMessenger.Default.Unregister<FileDataMessage>(this);
    }
}
