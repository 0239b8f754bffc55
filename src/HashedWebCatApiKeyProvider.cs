/*
 * Supplies the WebCat API key based on the current license status. It returns null when there is
 * no status or the license fails validation. For licenses that are not on-premise, it returns a
 * Base64 MD5 digest of the license's web API key. For on-premise licenses, it returns the document
 * version. Both providers are resolved from the service provider when the object is constructed.
 */
using System.Security.Cryptography;
using System.Text;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Microsoft.Extensions.DependencyInjection;

internal class HashedWebCatApiKeyProvider : IWebCatApiKeyProvider
{
    private readonly LicenseStatusProvider _licenseStatusProvider;
    private readonly DocumentVersionProvider _documentVersionProvider;
    private readonly HashAlgorithm _hashAlgorithm = MD5.Create();

    public HashedWebCatApiKeyProvider(IServiceProvider sp)
    {
        _licenseStatusProvider = sp.GetRequiredService<LicenseStatusProvider>();
        _documentVersionProvider = sp.GetRequiredService<DocumentVersionProvider>();
    }

    public async Task<string?> GetApiKeyAsync()
    {
        var licenseStatus = _licenseStatusProvider.GetStatus();
        if (licenseStatus == null || licenseStatus.Validation.IsInvalid)
        {
            return null;
        }

        if (licenseStatus.License.Kind != LicenseKind.OnPremise)
        {
            // The 16-byte digest of the key's UTF-8 bytes always encodes to a 24-character Base64
            // string.
            return Convert.ToBase64String(_hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(licenseStatus.License.WebApiKey!)));
        }

        return await _documentVersionProvider.GetDocumentVersionAsync();
    }
}
