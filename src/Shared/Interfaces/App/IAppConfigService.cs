/*
 * Contract for loading and saving the app's AppConfig settings asynchronously.
 */
using Midify.Shared.Services.App;
using System.Threading.Tasks;

namespace Midify.Shared.Interfaces.App
{
    public interface IAppConfigService
    {
        Task<AppConfig> LoadConfigAsync();
        Task SaveConfigAsync(AppConfig config);
    }
}
