// Stand-in for Mono.Android (and the AndroidX and resource-designer types the app names): the Android
// APIs Midify calls, on this machine's file system. Only the members the app and its host call.
using HeyRed.Mime;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }
}

namespace Android.OS
{
    public class Bundle { }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        // External storage is where EXTERNAL_STORAGE points, as on a device.
        public static Java.IO.File? GetExternalStoragePublicDirectory(string type) =>
            new(Path.Combine(System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") ?? "/sdcard", type));
    }
}

namespace Java.IO
{
    public class File(string path)
    {
        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }

        public string AbsolutePath => System.IO.Path.GetFullPath(path);
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _text;

        private Uri(string text) => _text = text;

        public static Uri Parse(string uriString) => new(uriString);

        public string? Scheme => _text.Contains("://") ? _text[.._text.IndexOf("://")] : null;

        // content://authority/some/file.mid has the path /some/file.mid.
        public string? Path => Scheme == null ? _text : System.Uri.UnescapeDataString(new System.Uri(_text).AbsolutePath);

        public override string ToString() => _text;
    }
}

namespace Android.Content
{
    using Android.Net;

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1 }

    public class Context
    {
        public string PackageName => "com.midify.app";

        public ContentResolver? ContentResolver { get; } = new();

        /// <summary>
        /// Prints the intent instead of starting another app.
        /// </summary>
        public void StartActivity(Intent intent) =>
            Console.WriteLine($"[activity] {intent.Action} {intent.Data} {intent.Type}");
    }

    // Resolves a content:// URI to the file at its path, typed by the file's name.
    public class ContentResolver
    {
        /// <summary>
        /// Opens the path on this machine's disk whatever the authority, where Android asks the
        /// content provider that the authority names.
        /// </summary>
        public Stream? OpenInputStream(Uri uri) => System.IO.File.OpenRead(uri.Path!);

        public string? GetType(Uri uri) => MimeTypesMap.GetMimeType(System.IO.Path.GetFileName(uri.Path));
    }

    public class Intent(string? action)
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public string? Action => action;
        public Uri? Data { get; private set; }
        public string? DataString => Data?.ToString();
        public string? Type { get; private set; }

        public Intent SetData(Uri? data)
        {
            Data = data;
            return this;
        }

        public Intent SetDataAndType(Uri? data, string? type)
        {
            Type = type;
            return SetData(data);
        }

        /// <summary>
        /// Ignores the flags and returns the intent unchanged, where Android adds them to it.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions => actions;
        public string[]? Categories { get; set; }
        public string[]? DataMimeTypes { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    public class Application : Context
    {
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) => Context = this;

        public static Context Context { get; private set; } = new();

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        public Intent? Intent { get; set; }

        protected virtual void OnCreate(Bundle? savedInstanceState) { }

        protected virtual void OnNewIntent(Intent? intent) { }

        protected virtual void OnDestroy() { }
    }
}

namespace Android.Views
{
    public enum OverScrollMode { Always, IfContentScrolls, Never }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        /// <summary>
        /// Puts the file's full path right after the authority and checks nothing, where AndroidX
        /// maps it through the provider's configured paths and throws for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse($"content://{authority}{file.AbsolutePath}");
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant { }
}
