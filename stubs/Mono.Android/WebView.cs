// Stand-in for Android.Webkit.WebView: the page runs in Debian's Chromium, driven through the DevTools
// protocol. Its requests come to ShouldInterceptRequest, its navigations to ShouldOverrideUrlLoading,
// and the page talks to the app through window.external.sendMessage / receiveMessage.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text.Json;

namespace Android.Webkit;

public record WebResourceResponse(int StatusCode, IDictionary<string, string> ResponseHeaders, Stream Data);

public class WebView
{
    // Chromium outlives the process that started it, so every one still open is ended on exit.
    private static readonly List<WebView> Open = [];

    private const string ExternalShim = """
        (() => {
          const callbacks = [];
          Object.defineProperty(window, 'external', { value: {
            sendMessage: message => midifySendMessage(message),
            receiveMessage: callback => callbacks.push(callback) } });
          window.__dispatchMessageCallback = message => callbacks.forEach(callback => callback(message));
        })();
        """;

    private readonly Process _chromium;
    private readonly string _profile = Directory.CreateTempSubdirectory("midify-webview").FullName;
    private readonly ClientWebSocket _socket = new();
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private readonly ConcurrentDictionary<int, TaskCompletionSource<JsonElement>> _calls = new();
    private int _lastId;

    static WebView() => AppDomain.CurrentDomain.ProcessExit += (_, _) =>
    {
        lock (Open)
            foreach (var view in Open.ToArray())
                view.Destroy();
    };

    /// <summary>
    /// The context is ignored: each view starts its own Chromium process with a fresh temporary
    /// profile and blocks until the DevTools connection is set up, throwing if Chromium exits or
    /// takes over 30 seconds.
    /// </summary>
    public WebView(Android.Content.Context? context)
    {
        var start = new ProcessStartInfo("chromium") { RedirectStandardOutput = true, RedirectStandardError = true };
        if (string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("DISPLAY")))
            start.ArgumentList.Add("--headless");
        foreach (var flag in new[] { "--remote-debugging-port=0", $"--user-data-dir={_profile}",
                     "--host-resolver-rules=MAP * ~NOTFOUND", "--no-sandbox", "--disable-gpu", "--disable-quic",
                     "--no-first-run", "--disable-background-networking", "--disable-component-update",
                     "--disable-sync", "about:blank" })
            start.ArgumentList.Add(flag);
        _chromium = Process.Start(start)!;
        _chromium.OutputDataReceived += (_, _) => { };
        _chromium.ErrorDataReceived += (_, _) => { };
        _chromium.BeginOutputReadLine();
        _chromium.BeginErrorReadLine();
        lock (Open)
            Open.Add(this);
        ConnectAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Kept but never read, so it changes nothing, where Android's setting changes the view's
    /// overscroll behavior.
    /// </summary>
    public Android.Views.OverScrollMode OverScrollMode { get; set; }

    public string DevToolsUrl { get; private set; } = "";

    public event Action<string>? MessageReceived;

    /// <summary>
    /// Set directly on the view here, where Android asks these questions through a WebViewClient.
    /// </summary>
    public Func<string, WebResourceResponse?>? ShouldInterceptRequest { get; set; }

    /// <summary>Asked for each page the view navigates to; true keeps it from loading.</summary>
    public Func<string, bool>? ShouldOverrideUrlLoading { get; set; }

    public void LoadUrl(string url) => _ = SendAsync("Page.navigate", new { url });

    public async Task<string?> EvaluateJavascript(string script)
    {
        var result = await SendAsync("Runtime.evaluate", new { expression = script, awaitPromise = true, returnByValue = true });
        if (!result.GetProperty("result").TryGetProperty("value", out var value))
            return null;
        // Returns a task instead of calling a ValueCallback, and gives a string result without its
        // JSON quotes, where Android passes the JSON encoding of every result.
        return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
    }

    public void Destroy()
    {
        lock (Open)
            if (!Open.Remove(this))
                return;
        _socket.Abort();
        try
        {
            _chromium.Kill(entireProcessTree: true);
            _chromium.WaitForExit(5000);
            Directory.Delete(_profile, true);
        }
        catch (Exception e) when (e is InvalidOperationException or IOException or UnauthorizedAccessException)
        {
        }
    }

    private async Task ConnectAsync()
    {
        var portFile = Path.Combine(_profile, "DevToolsActivePort");
        var deadline = DateTime.UtcNow.AddSeconds(30);
        string[] lines;
        while ((lines = File.Exists(portFile) ? await File.ReadAllLinesAsync(portFile) : []).Length < 2)
        {
            if (_chromium.HasExited || DateTime.UtcNow > deadline)
                throw new InvalidOperationException("Chromium did not open its DevTools port.");
            await Task.Delay(50);
        }
        DevToolsUrl = $"http://127.0.0.1:{lines[0]}";
        using var http = new HttpClient();
        var targets = JsonDocument.Parse(await http.GetStringAsync($"{DevToolsUrl}/json/list")).RootElement;
        var page = targets.EnumerateArray().First(t => t.GetProperty("type").GetString() == "page");
        await _socket.ConnectAsync(new Uri(page.GetProperty("webSocketDebuggerUrl").GetString()!), default);
        _ = Task.Run(ReceiveAsync);
        await SendAsync("Page.enable");
        await SendAsync("Runtime.enable");
        await SendAsync("Runtime.addBinding", new { name = "midifySendMessage" });
        await SendAsync("Page.addScriptToEvaluateOnNewDocument", new { source = ExternalShim });
        await SendAsync("Fetch.enable", new { patterns = new[] { new { urlPattern = "*" } } });
    }

    private async Task<JsonElement> SendAsync(string method, object? parameters = null)
    {
        var id = Interlocked.Increment(ref _lastId);
        var call = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        _calls[id] = call;
        var bytes = JsonSerializer.SerializeToUtf8Bytes(new { id, method, @params = parameters ?? new { } });
        await _sendLock.WaitAsync();
        try
        {
            await _socket.SendAsync(bytes, WebSocketMessageType.Text, true, default);
        }
        finally
        {
            _sendLock.Release();
        }
        return await call.Task;
    }

    private async Task ReceiveAsync()
    {
        var buffer = new byte[64 * 1024];
        try
        {
            while (_socket.State == WebSocketState.Open)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult part;
                do
                {
                    part = await _socket.ReceiveAsync(buffer, default);
                    message.Write(buffer, 0, part.Count);
                } while (!part.EndOfMessage);
                var root = JsonDocument.Parse(message.ToArray()).RootElement;
                if (root.TryGetProperty("id", out var id) && _calls.TryRemove(id.GetInt32(), out var call))
                {
                    if (root.TryGetProperty("error", out var error))
                        call.SetException(new InvalidOperationException(error.ToString()));
                    else
                        call.SetResult(root.GetProperty("result"));
                }
                else if (root.TryGetProperty("method", out var method))
                {
                    var parameters = root.GetProperty("params");
                    // Messages keep their order; requests are answered on their own.
                    if (method.GetString() == "Runtime.bindingCalled")
                        MessageReceived?.Invoke(parameters.GetProperty("payload").GetString()!);
                    else if (method.GetString() == "Fetch.requestPaused")
                        _ = Task.Run(() => AnswerRequestAsync(parameters));
                }
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException or ObjectDisposedException)
        {
        }
        foreach (var call in _calls.Values)
            call.TrySetCanceled();
    }

    private async Task AnswerRequestAsync(JsonElement paused)
    {
        var requestId = paused.GetProperty("requestId").GetString();
        var url = paused.GetProperty("request").GetProperty("url").GetString()!;
        try
        {
            if (paused.GetProperty("resourceType").GetString() == "Document" && ShouldOverrideUrlLoading?.Invoke(url) == true)
                await SendAsync("Fetch.failRequest", new { requestId, errorReason = "Aborted" });
            else if (ShouldInterceptRequest?.Invoke(url) is { } response)
            {
                using var body = new MemoryStream();
                await response.Data.CopyToAsync(body);
                await SendAsync("Fetch.fulfillRequest", new
                {
                    requestId,
                    responseCode = response.StatusCode,
                    responseHeaders = response.ResponseHeaders.Select(h => new { name = h.Key, value = h.Value }),
                    body = Convert.ToBase64String(body.ToArray())
                });
            }
            else
                await SendAsync("Fetch.continueRequest", new { requestId });
        }
        catch (Exception e) when (e is InvalidOperationException or TaskCanceledException or WebSocketException)
        {
            // The view was destroyed, or the page went away, while the request was answered.
        }
    }
}
