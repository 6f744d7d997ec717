/*
 * Reports, as a string, which native platform the app runs on.
 */
using System.Threading.Tasks;

namespace Midify.Shared.Interfaces.App
{
    public interface INativeAppService
    {
        Task<string> GetPlatformType();
    }
}
