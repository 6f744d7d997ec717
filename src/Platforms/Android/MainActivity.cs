/*
 * Android activity that starts the app and is offered to other apps for files of the listed MIDI,
 * SF2 and octet-stream types; on first creation and on each later intent it passes the intent's
 * data URI string to the file handler service.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Midify.Shared.Interfaces.File;

namespace Midify
{
    /// <summary>
    /// SingleTop sends an intent that arrives while this activity is on top to OnNewIntent rather
    /// than to a new instance, so both paths must hand the file on.
    /// </summary>
    [Activity(MainLauncher = true, LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault },
        DataMimeTypes = new[] { "audio/midi", "audio/x-midi", "audio/sf2", "application/octet-stream" })]
    public class MainActivity : MauiAppCompatActivity
    {
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HandleIntent(Intent);
        }

        protected override void OnNewIntent(Intent? intent)
        {
            base.OnNewIntent(intent);
            HandleIntent(intent);
        }

        // Another app opened a file with Midify: its data goes to the file service, which keeps it
        // for the editor.
        private static void HandleIntent(Intent? intent)
        {
            // A launch with no data, or a missing platform app or service, does nothing.
            if (intent?.DataString is { } file)
                _ = IPlatformApplication.Current?.Services.GetService<IFileHandlerInteropService>()?.HandleIncomingFile(file);
        }
    }
}
