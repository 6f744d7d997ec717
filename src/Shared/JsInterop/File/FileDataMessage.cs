/*
 * Carries a file's base64 content, name and MIME type through the MVVM messenger as a
 * ValueChangedMessage.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Midify.Shared.JsInterop.File
{
    public class FileData
    {
        public string Base64Content { get; set; }
        public string FileName { get; set; }
        public string MimeType { get; set; }
    }

    public class FileDataMessage : ValueChangedMessage<FileData>
    {
        public FileDataMessage(FileData value) : base(value) { }
    }

}
