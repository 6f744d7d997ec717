// Stand-in for the Android phone that runs Midify: its folders, device and app facts, browser, file
// picker and share sheet (set through MAUI Essentials' own hooks), and the program's Main, which
// launches the app and reads typed commands. The device's folder is $MIDIFY_DEVICE.
using System.Reflection;
using Android.App;
using Android.Content;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui
{
    internal static class Device
    {
        public static string Folder => System.Environment.GetEnvironmentVariable("MIDIFY_DEVICE")
            ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".midify-device");

        public static void Install()
        {
            System.Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", Path.Combine(Folder, "sdcard"));
            Hook(typeof(FileSystem), "SetCurrent", new DeviceFileSystem());
            Hook(typeof(DeviceInfo), "SetCurrent", new DeviceFacts());
            Hook(typeof(AppInfo), "SetCurrent", new DeviceAppInfo());
            Hook(typeof(Browser), "SetDefault", new DeviceBrowser());
            Hook(typeof(FilePicker), "SetDefault", new DeviceFilePicker());
            Hook(typeof(Share), "SetDefault", new DeviceShare());
        }

        private static void Hook(Type essential, string setter, object implementation) =>
            essential.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
                .Invoke(null, [implementation]);
    }

    internal sealed class DeviceFileSystem : IFileSystem
    {
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(Device.Folder, "data", "cache")).FullName;

        public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Device.Folder, "data", "files")).FullName;

        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    internal sealed class DeviceFacts : IDeviceInfo
    {
        /// <summary>
        /// Fixed facts about a virtual Android 14 phone, where MAUI reports the real device's
        /// model, maker and system version.
        /// </summary>
        public string Model => "Stand-in";
        public string Manufacturer => "Midify";
        public string Name => System.Environment.MachineName;
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    internal sealed class DeviceAppInfo : IAppInfo
    {
        public string PackageName => "com.midify.app";
        public string Name => "Midify";
        public string VersionString => "1.0";
        public Version Version => new(1, 0);
        public string BuildString => "1";
        public AppTheme RequestedTheme => AppTheme.Unspecified;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

        /// <summary>
        /// Only prints a line, where MAUI opens the app's system settings page.
        /// </summary>
        public void ShowSettingsUI() => Console.WriteLine("[settings] Midify");
    }

    internal sealed class DeviceBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            // Prints the address and reports success without opening anything, unlike MAUI, which
            // launches a browser.
            Console.WriteLine($"[browser] {uri}");
            return Task.FromResult(true);
        }
    }

    internal sealed class DeviceFilePicker : IFilePicker
    {
        public async Task<FileResult?> PickAsync(PickOptions? options = null)
        {
            // Asks on the console for a path instead of showing the system picker; a blank answer
            // gives null, as a cancelled pick does in MAUI, and the answer arrives through
            // Phone.Type.
            var path = await Phone.AskAsync($"[picker] {options?.PickerTitle}: type a file's path (an empty line cancels)");
            return string.IsNullOrWhiteSpace(path) ? null : new FileResult(Path.GetFullPath(path.Trim()));
        }

        public async Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) =>
            await PickAsync(options) is { } file ? [file] : [];
    }

    internal sealed class DeviceShare : IShare
    {
        public Task RequestAsync(ShareTextRequest request) => Show(request.Title, request.Text);

        public Task RequestAsync(ShareFileRequest request) =>
            Show(request.Title, $"{request.File?.FullPath} ({request.File?.ContentType})");

        public Task RequestAsync(ShareMultipleFilesRequest request) =>
            Show(request.Title, string.Join(", ", request.Files?.Select(file => file.FullPath) ?? []));

        private static Task Show(string? title, string? content)
        {
            // Prints the request instead of showing the system share sheet.
            Console.WriteLine($"[share] {title}: {content}");
            return Task.CompletedTask;
        }
    }

    /// <summary>The phone: launches the app declared by its attributes and acts on typed lines.</summary>
    public static class Phone
    {
        private static MauiAppCompatActivity? _activity;
        private static TaskCompletionSource<string>? _question;

        public static void Main()
        {
            Start();
            Console.WriteLine("Commands: open <path or content:// URI>, back, launch, quit");
            for (string? line; (line = Console.ReadLine()) != null && Type(line);)
            {
            }
            Type("back");
        }

        /// <summary>Creates the application and launches its main activity.</summary>
        public static void Start()
        {
            var application = (Android.App.Application)Activator.CreateInstance(Declared<ApplicationAttribute>(),
                IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
            application.OnCreate();
            Launch(new Intent(Intent.ActionMain));
        }

        /// <summary>A typed line: the open picker's answer, else a command. False for quit.</summary>
        public static bool Type(string line)
        {
            if (Interlocked.Exchange(ref _question, null) is { } question)
            {
                question.SetResult(line);
                return true;
            }
            var words = line.Trim().Split(' ', 2);
            switch (words[0])
            {
                case "open" when words.Length == 2:
                    var intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(words[1].Trim()));
                    if (_activity == null)
                        Launch(intent);
                    else
                        _activity.NewIntent(intent);
                    break;
                case "back":
                    _activity?.Destroy();
                    _activity = null;
                    break;
                case "launch" when _activity == null:
                    Launch(new Intent(Intent.ActionMain));
                    break;
                case "launch":
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("Commands: open <path or content:// URI>, back, launch, quit");
                    break;
            }
            return true;
        }

        internal static Task<string> AskAsync(string prompt)
        {
            var question = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            _question = question;
            Console.WriteLine(prompt);
            return question.Task;
        }

        private static void Launch(Intent intent)
        {
            _activity = (MauiAppCompatActivity)Activator.CreateInstance(Declared<ActivityAttribute>())!;
            _activity.Create(intent);
        }

        private static Type Declared<TAttribute>() where TAttribute : Attribute =>
            typeof(Phone).Assembly.GetTypes().Single(type => type.GetCustomAttribute<TAttribute>() is { } declared
                && (declared is not ActivityAttribute activity || activity.MainLauncher));
    }
}
