/*
 * Persists AppConfig as JSON in the app data directory, with an HMAC-SHA256 tag stored in a second
 * file. The key is a SHA-256 hash of the device name, model, manufacturer and OS version. The tag
 * covers the JSON plus the config file's last-write time. A static semaphore serializes loads and
 * saves. Load returns the parsed config when the tag matches, a restricted config when it does
 * not, and a fresh default when either file is missing.
 */
using Midify.Shared.Interfaces.App;
using System.Text.Json;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using System.Threading;
using System.IO;


namespace Midify.Shared.Services.App;

public class AppConfigService : IAppConfigService
{
    private const string ConfigFileName = "app_config.json";
    private const string HmacFileName = "config_hmac.bin";
    private readonly string _secretKey;
    /// <summary>
    /// The lock is static, so every service instance shares one lock over the same two files.
    /// </summary>
    private static readonly SemaphoreSlim _fileLock = new SemaphoreSlim(1, 1);
    public AppConfigService()
    {
        // Generate secret key based on device attributes
        _secretKey = GenerateSecretKey();
        
    }
    /// <summary>
    /// The same device attributes always produce the same key, so earlier tags still verify after a
    /// restart. If any attribute changes, such as the OS version, the stored tag stops matching.
    /// </summary>
    private string GenerateSecretKey()
    {
        // Use device name, model, manufacturer and OS version as a secret key base
        var deviceInfo = DeviceInfo.Name 
                     + DeviceInfo.Model 
                     + DeviceInfo.Manufacturer 
                     + DeviceInfo.VersionString;
        using (var sha256 = SHA256.Create())
        {
            byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(deviceInfo));
            return Convert.ToBase64String(hash);
        }
    }
    public async Task SaveConfigAsync(AppConfig config)
    {
        var configJson = JsonSerializer.Serialize(config);
        var configFilePath = GetConfigFilePath();
        var hmacFilePath = GetHmacFilePath();

        await _fileLock.WaitAsync();
        try
        {
            // The writer is disposed before the timestamp is read, so the HMAC uses the time of
            // the finished write.
            await using (var writer = new StreamWriter(configFilePath, false))
            {
                await writer.WriteAsync(configJson);
            }

            // The tag binds to the file's on-disk timestamp. Any later write to the config file
            // outside SaveConfigAsync, even with identical JSON, changes that time and fails the
            // check.
            var hmac = ComputeHmac(configJson, System.IO.File.GetLastWriteTimeUtc(configFilePath));
            await System.IO.File.WriteAllBytesAsync(hmacFilePath, hmac);
        }
        finally
        {
            _fileLock.Release();
        }
    }

    public async Task<AppConfig> LoadConfigAsync()
    {
        var configFilePath = GetConfigFilePath();
        var hmacFilePath = GetHmacFilePath();

        await _fileLock.WaitAsync();
        try
        {
            if (System.IO.File.Exists(configFilePath) && System.IO.File.Exists(hmacFilePath))
            {
                var configJson = await System.IO.File.ReadAllTextAsync(configFilePath);
                var storedHmac = await System.IO.File.ReadAllBytesAsync(hmacFilePath);
                var lastModified = System.IO.File.GetLastWriteTimeUtc(configFilePath);
                var computedHmac = ComputeHmac(configJson, lastModified);

                // The two tags are compared byte by byte. Any difference in length or content
                // falls through to the restricted config.
                if (computedHmac.SequenceEqual(storedHmac))
                {
                    // Initialize applies the daily reset and the language and theme defaults on
                    // every load. If the file holds the JSON literal null, Deserialize yields null
                    // and null is returned.
                    var config = JsonSerializer.Deserialize<AppConfig>(configJson);
                    config?.Initialize();
                    return config;
                }
                else
                {
                    // HMAC mismatch, reset with restricted values
                    return CreateRestrictedConfig();
                }
            }
            else
            {
                // This config starts with 3 uses. Initialize moves its reset date to the next UTC
                // midnight and fills language and theme from the system.
                var defaultConfig = new AppConfig();
                defaultConfig?.Initialize();
                return defaultConfig; // Return default config if no file exists
            }
        }
        finally
        {
            _fileLock.Release();
        }
    }

    // Method to create a restricted config when integrity check fails
    #nullable disable
    private AppConfig CreateRestrictedConfig()
    {
        // This config is not saved here. If a caller saves it, the new tag matches, and once the
        // hour has passed, Initialize on load restores 3 uses.
        return new AppConfig
        {
            SubscriptionLevel = "Free",
            AudioConversionUses = 0, // No allowed conversions
            LastResetDate = DateTime.UtcNow.AddHours(1), // Delay reset by 1 hour
            SystemLanguage = "en", // Default language
            SystemTheme = "default", // Default theme
            LastPageTutorial = 1
        };
    }

    private byte[] ComputeHmac(string data, DateTime lastModified)
    {
        // Combine the config data and last modified time as input for HMAC
        var combinedData = $"{data}{lastModified.Ticks}";

        using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_secretKey)))
        {
            return hmac.ComputeHash(Encoding.UTF8.GetBytes(combinedData));
        }
    }

    private string GetConfigFilePath()
    {
        return Path.Combine(FileSystem.AppDataDirectory, ConfigFileName);
    }

    private string GetHmacFilePath()
    {
        return Path.Combine(FileSystem.AppDataDirectory, HmacFileName);
    }
}
