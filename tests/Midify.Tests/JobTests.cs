/*
 * Runs the editor page's jobs by evaluating script in the WebView the way its controls call them.
 * Each test then checks the value the script returns, the files written under the device folder
 * and the lines the phone prints. The constructor blocks until the platform element shows text, so
 * each test starts on a loaded page. Prompts such as the picker are answered with Phone.Type once
 * they have been printed.
 */
using Microsoft.Maui;

namespace Midify.Tests;

/// <summary>The jobs of the editor page, called as its controls call them.</summary>
public class JobTests : PhoneTests
{
    public JobTests() => ShownAsync("platform").Wait();

    private static Task<string?> Page(string script) => WebView().EvaluateJavascript(script);

    [Fact]
    public async Task OpenShowsThePickedSong()
    {
        await Page("document.getElementById('open').click()");
        // Waits for the prompt so that the typed path answers the open picker.
        await PrintedAsync("[picker] Select MIDI File");

        Phone.Type(Song("tune.mid", 7));

        Assert.Equal("tune.mid (7 bytes)", await ShownAsync("opened"));
    }

    [Fact]
    public async Task CancelledPickGivesEmptyStrings()
    {
        // Left unawaited because the call stays pending until the picker is answered, here with an
        // empty line.
        var opening = Page("fileHelper.invokeMethodAsync('OpenFile')");
        await PrintedAsync("[picker]");

        Phone.Type("");

        Assert.Equal("""{"Base64Content":"","FileName":""}""", await opening);
    }

    [Fact]
    public async Task SavingTwiceUnderOneNameKeepsBothSongs()
    {
        for (var time = 0; time < 2; time++)
            Assert.Equal("true", await Page("fileHelper.invokeMethodAsync('HandleDownloadClick', 'AQID', 'song.mid', 'audio/midi')"));

        // The second save of song.mid goes to song (1).mid beside the first, and both hold the
        // bytes 1, 2, 3 of AQID.
        var second = Path.Combine(Device.Folder, "sdcard", "Download", "Midify", "song (1).mid");
        Assert.Equal([1, 2, 3], File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(second)!, "song.mid")));
        Assert.Equal([1, 2, 3], File.ReadAllBytes(second));
        Assert.Contains($"[share] Share Midify Song: {second} (audio/midi)", Printed);
        Assert.Contains($"[alert] Download Complete: File downloaded to: {second} [OK]", Printed);
    }

    [Theory]
    [InlineData("not base64!", "song.mid")]
    [InlineData("AQID", "..")]
    public async Task SaveRefusesBadContentOrAnEscapingName(string base64, string fileName) =>
        Assert.Equal("false", await Page($"fileHelper.invokeMethodAsync('HandleDownloadClick', '{base64}', '{fileName}', 'audio/midi')"));

    [Fact]
    public async Task LinkToAnAllowedHostLoadsInTheWebView()
    {
        await Page("document.getElementById('allowed-link').click()");

        // An allowed host loads inside the WebView itself, which here ends on its chrome-error
        // page, and nothing is handed to the browser.
        Assert.Equal("chrome-error:", await WaitAsync("location.protocol == 'chrome-error:' ? location.protocol : ''"));
        Assert.DoesNotContain("[browser]", Printed);
    }

    [Fact]
    public async Task LinkToAnotherHostOpensInTheBrowser()
    {
        await Page("document.getElementById('other-link').click()");

        await PrintedAsync("[browser] https://example.com/");
        // The page itself stays where it was and still shows the platform.
        Assert.Equal("Android", await ShownAsync("platform"));
    }

    [Theory]
    [InlineData("https://example.com/songs", "true")]
    [InlineData("not a url", "false")]
    public async Task NavigateInBrowserOpensAValidUrl(string url, string opened) =>
        Assert.Equal(opened, await Page($"appHelper.invokeMethodAsync('NavigateInBrowser', '{url}')"));
}
