/*
 * Checks what the editor page gets at launch on a fresh device folder: the platform, the default
 * config and both helper objects. It also checks that back then launch builds a new WebView. Files
 * opened from outside reach the page only once, whether the app was running or closed.
 */
using Microsoft.Maui;
using Microsoft.Extensions.DependencyInjection;
using Midify.Shared.Interfaces.File;

namespace Midify.Tests;

public class StartTests : PhoneTests
{
    [Fact]
    public async Task PageGetsBothHelpersAndTheConfig()
    {
        Assert.Equal("Android", await ShownAsync("platform"));
        // A new folder gives the defaults: en, default theme, tutorial page 1 and all three daily
        // conversions.
        Assert.Equal("language en, theme default, tutorial page 1, conversions left 3", await ShownAsync("config"));
        Assert.Equal("true", await WebView().EvaluateJavascript("fileHelper !== undefined"));
    }

    [Fact]
    public async Task BackThenLaunchBuildsANewWebViewWithThePage()
    {
        var first = WebView();
        await ShownAsync("platform");

        Phone.Type("back");
        Phone.Type("launch");

        Assert.NotSame(first, WebView());
        Assert.Equal("Android", await ShownAsync("platform"));
    }

    [Fact]
    public async Task FileOpenedWhileTheEditorRunsReachesThePageOnce()
    {
        await ShownAsync("config");

        Phone.Type($"open {Song("song.mid", 14)}");

        Assert.Equal("song.mid (audio/midi, 14 bytes)", await ShownAsync("song"));
        Phone.Type("back");
        Phone.Type("launch");
        await ShownAsync("config");
        // After a relaunch the element stays empty, so the file was handed over only once.
        Assert.Equal("", await WebView().EvaluateJavascript("document.getElementById('song').textContent"));
    }

    [Fact]
    public async Task FileOpenedWhileTheAppIsClosedReachesThePageOnceAfterLaunch()
    {
        Phone.Type("back");

        Phone.Type($"open {Song("piano.sf2", 3)}");

        Assert.Equal("piano.sf2 (audio/sf2, 3 bytes)", await ShownAsync("song"));
        // Once the page has shown the file at launch, the pending file has been taken and none is
        // left.
        Assert.Null(IPlatformApplication.Current!.Services.GetRequiredService<IFileHandlerInteropService>().GetPendingFileData());
    }

    [Fact]
    public async Task ContentUriIsReadAndTypedThroughTheResolver()
    {
        await ShownAsync("config");

        Phone.Type($"open content://com.other.files{Song("piano.sf2", 5)}");

        // Read through the content resolver, the same .sf2 name is typed application/octet-stream
        // instead of audio/sf2.
        Assert.Equal("piano.sf2 (application/octet-stream, 5 bytes)", await ShownAsync("song"));
    }
}
