/*
 * Caches the WebCat API key from the "automaticCategoryAssignment.apiKey" global setting and
 * re-reads it only after a settings change. Each change notification sets a flag under the shared
 * lock. The next GetApiKeyAsync call then reloads the key, logs if it differs, and clears the
 * flag. Dispose ends the settings subscription.
 */
using Oblatix.ManicTime.Shared.AppSettings;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

public class CloudWebCatApiKeyProvider : IWebCatApiKeyProvider, IDisposable
{
    private readonly GlobalAppSettings _appSettings;
    private readonly ILogger<CloudWebCatApiKeyProvider> _logger;
    private readonly IDisposable _appSettingsSubscription;
    private string? _apiKey;
    private readonly object _syncRoot = new object();
    /// <summary>
    /// Starts true so the first call loads the key.
    /// </summary>
    private bool _refreshApiKey = true;

    public CloudWebCatApiKeyProvider(GlobalAppSettings appSettings, ILogger<CloudWebCatApiKeyProvider> logger)
    {
        _appSettings = appSettings;
        _logger = logger;
        _appSettingsSubscription = _appSettings.Subscribe(OnAppSettingsChanged);
    }

    public Task<string?> GetApiKeyAsync()
    {
        lock (_syncRoot)
        {
            if (_refreshApiKey)
            {
                var oldApiKey = _apiKey;
                _apiKey = _appSettings.GetSnapshot().Get<string?>("automaticCategoryAssignment.apiKey");
                // Only a changed value is logged, so settings changes that leave the key untouched
                // stay silent.
                if (_apiKey != oldApiKey)
                {
                    _logger.LogInformation(_apiKey == "" ? "WebCat API key is not set" : "WebCat API key has been set");
                }

                _refreshApiKey = false;
            }

            return Task.FromResult(_apiKey);
        }
    }

    public void Dispose()
    {
        _appSettingsSubscription.Dispose();
    }

    private void OnAppSettingsChanged(IGlobalAppSettingsSnapshot a)
    {
        lock (_syncRoot)
        {
            _refreshApiKey = true;
        }
    }
}
