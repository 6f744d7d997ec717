/*
 * File interop contract: open a file, accept an incoming path, download base64 content and read
 * pending data.
 */
using Midify.Shared.JsInterop.File;
using System.IO;
using System.Threading.Tasks;

namespace Midify.Shared.Interfaces.File
{
    public interface IFileHandlerInteropService
    {
        Task<string> OpenFile();
        Task HandleIncomingFile(string filePath);
        Task<bool> HandleDownloadClick(string base64, string fileName, string mimeType);
        /// <summary>
        /// The only synchronous member here.
        /// </summary>
        FileData GetPendingFileData();
    }
}
