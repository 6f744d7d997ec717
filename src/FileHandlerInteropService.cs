/*
 * Connects the web UI to Android file storage through JavaScript-invokable methods. One method
 * returns a picked MIDI file as Base64 JSON, and another saves Base64 data sent from the page.
 * Saved files go into a Midify folder under the public Downloads directory with a name that does
 * not clash. The user is then offered the file through the share sheet and told with an alert.
 * Incoming files are read from a path or content URI, wrapped in FileData, kept in a static
 * pending slot and broadcast as a message, and the first GetPendingFileData call empties that
 * slot.
 */
using Android.OS;
using Midify.Shared.Interfaces.File;
using Microsoft.JSInterop;
using Midify.Shared.JsInterop.File;
using System.Text.Json;
using Android.Content;
using AndroidX.Core.Content;
using HeyRed.Mime;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel.DataTransfer;

public class FileHandlerInteropService : IFileHandlerInteropService
{
    private readonly IJSRuntime _jsRuntime;
    private readonly IMidiFilePicker _filePicker;
    /// <summary>
    /// Static, so a file stored before any editor exists survives until it is read; it holds one
    /// file, and a newer arrival replaces an unread one.
    /// </summary>
    private static FileData? _pendingFileData;

    public FileHandlerInteropService(IJSRuntime jsRuntime, IMidiFilePicker filePicker)
    {
        _jsRuntime = jsRuntime;
        _filePicker = filePicker;
    }

    [JSInvokable]
    public async Task<string> OpenFile()
    {
        var filePath = await _filePicker.PickMidiFileAsync();

        if (!string.IsNullOrEmpty(filePath))
        {
            // Reading goes through GetFileBytes, so a content URI returned by the picker works as
            // well as a plain path.
            return JsonSerializer.Serialize(new
            {
                Base64Content = Convert.ToBase64String(await GetFileBytes(filePath)),
                FileName = Path.GetFileName(filePath)
            });
        }

        // Nothing picked gives {"Base64Content":"","FileName":""}, so the page can test for an
        // empty name rather than null.
        return JsonSerializer.Serialize(new { Base64Content = string.Empty, FileName = string.Empty });
    }

    [JSInvokable]
    public async Task<bool> HandleDownloadClick(string base64, string fileName, string mimeType)
    {
        try
        {
            // Bad Base64 throws here, and the catch turns it and any later failure into false;
            // false can still follow a written file if sharing or the alert fails.
            var fileBytes = Convert.FromBase64String(base64);

            // Get platform-specific download location
            var filePath = GetPlatformSpecificDownloadPath(fileName);

            // Ensure directory exists
            Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);

            await File.WriteAllBytesAsync(filePath, fileBytes);

            // Share file with user
            await ShareFileWithUser(filePath, mimeType);

            // Show download notification
            await ShowDownloadNotification(filePath, fileName);

            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    private string GetPlatformSpecificDownloadPath(string fileName)
    {
        // Save to public Downloads folder
        var downloadsFolder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads)!.AbsolutePath;
        var appDownloadsFolder = Path.Combine(downloadsFolder, "Midify");

        // Ensure app-specific directory exists
        Directory.CreateDirectory(appDownloadsFolder);

        // Only the last segment is kept, so "../x.mid" becomes "x.mid"; an empty name or a path
        // that still resolves outside the folder is rejected below.
        fileName = Path.GetFileName(fileName);
        var filePath = Path.Combine(appDownloadsFolder, fileName);

        // Exactly one trailing separator is forced so that a sibling folder such as "Midify2"
        // cannot pass the prefix test.
        var fullFolder = Path.GetFullPath(appDownloadsFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (string.IsNullOrEmpty(fileName) || !Path.GetFullPath(filePath).StartsWith(fullFolder, StringComparison.Ordinal))
        {
            throw new ArgumentException("Invalid file name.", nameof(fileName));
        }

        // Handle duplicate filenames
        if (File.Exists(filePath))
        {
            // Numbering starts at 1 and climbs until a name is free; with song.mid and song
            // (1).mid present, the result is song (2).mid.
            var nameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            var index = 1;
            do
            {
                var newName = $"{nameWithoutExt} ({index}){extension}";
                filePath = Path.Combine(appDownloadsFolder, newName);
                index++;
            } while (File.Exists(filePath));
        }

        return filePath;
    }

    private async Task ShowDownloadNotification(string filePath, string fileName)
    {
        var message = $"File downloaded to: {filePath}";
        // Awaiting the alert keeps HandleDownloadClick from returning until the user dismisses it.
        await Application.Current.MainPage.DisplayAlert(
            "Download Complete",
            message,
            "OK");
    }

    private async Task OpenFolder(string folderPath, String fileName)
    {
        try
        {
            var context = Platform.CurrentActivity;
            var intent = new Intent(Intent.ActionView);
            // GetUriForFile resolves this authority against the app's FileProvider registration
            // and throws if none matches, which lands in the catch below.
            var authority = $"{context.PackageName}.fileprovider";
            var file = new Java.IO.File(folderPath, fileName);
            // Create proper URI using FileProvider
            var uri = FileProvider.GetUriForFile(context, authority, file);


            intent.SetDataAndType(uri,
                context.ContentResolver.GetType(uri));

            // Add read permission URI

            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            context.StartActivity(intent);
        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert(
                "Error",
                "Unable to open folder",
                "OK");
        }
    }

    private async Task ShareFileWithUser(string filePath, string mimeType)
    {
        var file = new ShareFileRequest
        {
            Title = "Share Midify Song",
            File = new ShareFile(filePath, mimeType)
        };

        await Share.RequestAsync(file);
    }

    /// <summary>
    /// Stores the file as pending and also broadcasts it: a listening editor takes the pending copy
    /// when the message reaches it, else one that loads later receives it.
    /// </summary>
    public async Task HandleIncomingFile(string filePath)
    {
        // A null or empty path is ignored: nothing is stored and no message is sent.
        if (!string.IsNullOrEmpty(filePath))
        {
            var base64 = Convert.ToBase64String(await GetFileBytes(filePath));
            var mimeType = GetMimeType(filePath);
            FileData fileData = new()
            {
                Base64Content = base64,
                FileName = Path.GetFileName(filePath),
                MimeType = mimeType
            };
            // The slot is filled before Send because the messenger calls recipients synchronously,
            // and they may read the pending data at that moment.
            UpdatePendingFileData(fileData);
            WeakReferenceMessenger.Default.Send(new FileDataMessage(fileData));
        }
    }

    private async Task<byte[]> GetFileBytes(string filePath)
    {
        // Content URIs are not file system paths, so they are streamed through the
        // ContentResolver; anything else is read as a local file.
        if (filePath.StartsWith("content://"))
        {
            var context = global::Android.App.Application.Context;
            var uri = global::Android.Net.Uri.Parse(filePath);

            using var inputStream = context.ContentResolver.OpenInputStream(uri);
            using var memoryStream = new MemoryStream();
            await inputStream.CopyToAsync(memoryStream);
            return memoryStream.ToArray();
        }

        return await File.ReadAllBytesAsync(filePath);
    }
    private string? GetMimeType(string? filePath)
    {
        // For a content URI the provider reports the type, which may be null; for a path the
        // lowercased extension decides, with .sf2 mapped here and the rest looked up in
        // MimeTypesMap.
        if (filePath.StartsWith("content://"))
        {
            var context = global::Android.App.Application.Context;
            Android.Net.Uri uri = Android.Net.Uri.Parse(filePath);
            return context?.ContentResolver?.GetType(uri);
        }

        string extension = Path.GetExtension(filePath)?.ToLowerInvariant()!;

        return extension switch
        {
            ".sf2" => "audio/sf2",
            _ => MimeTypesMap.GetMimeType(extension)
        };
    }
    /// <summary>
    /// Take-once read: a second call returns null until HandleIncomingFile stores another file.
    /// </summary>
    public FileData? GetPendingFileData()
    {
        var data = _pendingFileData;
        _pendingFileData = null; // Clear after retrieval
        return data;
    }
    private static void UpdatePendingFileData(FileData fileData)
    {
        _pendingFileData = fileData;
    }
}
