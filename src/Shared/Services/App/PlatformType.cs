/*
 * Platforms the app distinguishes; Unknown comes first, so it is the zero default.
 */
using Midify.Shared.Interfaces.App;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;

namespace Midify.Shared.Services.App
{
    internal enum PlatformType
    {
        Unknown,
        Android,
        iOS,
        Windows,
        MacCatalyst,
        Tizen
    }
}
