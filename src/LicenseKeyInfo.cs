/*
 * Read-only license record holding a key, holder name and quantity; Dispose does nothing, so there
 * is nothing to release.
 */
using System.ComponentModel;

internal class LicenseKeyInfo : License
{
    public LicenseKeyInfo(string licenseKey, int quantity, string licenseName)
    {
        LicenseKey = licenseKey;
        Quantity = quantity;
        LicenseName = licenseName;
    }

    public override string LicenseKey { get; }
    public string LicenseName { get; }
    public int Quantity { get; }

    public override void Dispose()
    {
    }
}
