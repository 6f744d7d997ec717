/*
 * Contract for picking a MIDI file, returning a string asynchronously.
 */
using System.Threading.Tasks;

namespace Midify.Shared.Interfaces.File
{
    public interface IMidiFilePicker
    {
        Task<string> PickMidiFileAsync();
    }
}
