/*
 * Reads the stored licence string from the global client settings and parses it. Paid keys are
 * then validated through the client settings service, which yields a status, or null when nothing
 * is stored or validation returns no details.
 */
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Shared.AppSettings;

internal class LicenseStatusProvider
{
    private readonly GlobalAppSettings globalAppSettings;
    private readonly ClientSettingsService clientSettingsService;

    public LicenseStatusProvider(GlobalAppSettings globalAppSettings, ClientSettingsService clientSettingsService)
    {
        this.globalAppSettings = globalAppSettings;
        this.clientSettingsService = clientSettingsService;
    }

    /// <summary>
    /// Free licences return the shared free status without calling validation.
    /// </summary>
    public LicenseStatus GetStatus()
    {
        // If the deserialized settings or their licensing section is null, the licence string is
        // null, and Parse then returns a null key.
        var clientSettings = globalAppSettings.GetSnapshotForGlobalScope(null, false).GetClientSettings().DeserializeGlobal();
        var licensing = clientSettings?.Licensing;
        var licenseKey = LicenseKey.Parse(licensing?.License);
        if (licenseKey == null)
        {
            return null;
        }
        if (licenseKey.Kind == LicenseType.Free)
        {
            return LicenseStatus.Free;
        }
        var details = clientSettingsService.ValidateLicense(licenseKey.First, licenseKey.Second);
        if (details == null)
        {
            return null;
        }
        return new LicenseStatus(licenseKey, details);
    }

    /// <summary>
    /// The current licence (key, quantity, name), or null without one.
    /// </summary>
    public LicenseKeyInfo RawLicense()
    {
        var status = GetStatus();
        // The quantity falls back to 0 when the upgrade limit is null, and the third argument is
        // the key's trimmed first part.
        return status == null ? null : new LicenseKeyInfo(status.SourceData.Format(), status.FreeUpgradeInfo.Limit ?? 0, status.SourceData.First);
    }
}
