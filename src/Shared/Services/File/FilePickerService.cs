/*
 * Shows the platform file picker, limited to MIDI files, and returns the chosen file's full path,
 * or null when nothing is picked.
 */
namespace Midify.Shared.Services.File;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Midify.Shared.Interfaces.File;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public class FilePickerService : IMidiFilePicker
{
    public async Task<string?> PickMidiFileAsync()
    {
        // Filters differ by platform: a MIME type on Android and Tizen, uniform type identifiers
        // plus extensions on iOS and Mac Catalyst, and extensions alone on Windows.
        var options = new PickOptions
        {
            PickerTitle = "Select MIDI File",
            FileTypes = new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.Android, new[] { "audio/midi" } },
                    { DevicePlatform.iOS, new[] { "public.audio", ".mid", ".midi" } },
                    { DevicePlatform.MacCatalyst, new[] { "public.audio", ".mid", ".midi" } },
                    { DevicePlatform.WinUI, new[] { ".mid", ".midi" } },
                    { DevicePlatform.Tizen, new[] { "audio/midi" } }
                }
            )
        };

        var result = await FilePicker.Default.PickAsync(options);
        // A null pick result gives a null path instead of an exception.
        return result?.FullPath;
    }
}
