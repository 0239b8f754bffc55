/*
 * Derives a signed key from the day on which the ServerApiKey document was first stored.
 * StartAsync saves a first version when none exists. The first GetDocumentVersionAsync call reads
 * the earliest version's day, signs it with HMAC-SHA256 under a fixed secret and caches the
 * result. If that call runs before any version is stored, null is cached and never retried.
 */
using System.Security.Cryptography;
using System.Text;
using Oblatix.ManicTime.Shared.DocumentDb;

internal class DocumentVersionProvider : Oblatix.ManicTime.Shared.StartupServices.IStartupService
{
    private const string ApiKeyDocumentId = "ServerApiKey";

    private readonly DocumentDatabase _documentDatabase;
    private string? _apiKey;
    /// <summary>
    /// Set after the first lookup, even when it found nothing, so the database is read at most once
    /// per instance.
    /// </summary>
    private bool _apiKeyInitialized;
    private string _webCatApiKeyGenerationSecret;

    public DocumentVersionProvider(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
        _webCatApiKeyGenerationSecret = WebCatLicenceKey();
    }
    
    private static string WebCatLicenceKey() => "PvADsj4Bc3q9AIr0LzYDjRvUANrI8Gk6Y44AdObEUqED6p9j1K5YYt1Ma4ZrEdtkpYlLP1ZhyU7loniIb3X8vA08kexzcM9osmCQRHYLWshR";

    public async Task<string?> GetDocumentVersionAsync()
    {
        if (!_apiKeyInitialized)
        {
            // MinBy picks the earliest UpdatedUtcTime, so the key stays tied to the first stored
            // version even after later saves; with no versions it yields null.
            var latestMetadata = (await _documentDatabase.GetMetadataAsync(ApiKeyDocumentId, DocumentQuery.All, CancellationToken.None)
                .ToArrayAsync().ConfigureAwait(false)).MinBy(a => a.UpdatedUtcTime);
            // Dropping the time of day means every instant on the same UTC day gives the same key.
            DateOnly? dayNumber = latestMetadata?.UpdatedUtcTime == null
                ? null
                : DateOnly.FromDateTime(latestMetadata.UpdatedUtcTime);
            if (dayNumber == null)
            {
                _apiKey = null;
            }
            else
            {
                // DayNumber counts days from 0001-01-01; BitConverter gives 4 bytes in machine
                // byte order, e.g. day 1 becomes 01 00 00 00 on little-endian hosts.
                var dayNumberBytes = BitConverter.GetBytes(dayNumber.Value.DayNumber);
                _apiKey = CreateApiKey(dayNumberBytes);
            }
            
            _apiKeyInitialized = true;
        }

        return _apiKey;
    }

    /// <summary>
    /// Stores the first version of the ServerApiKey document on the first start, so that the key has its day.
    /// </summary>
    public async Task<Oblatix.ManicTime.Shared.StartupServices.StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // Saving only when no version exists keeps the first start's day fixed.
        if (!await _documentDatabase.GetMetadataAsync(ApiKeyDocumentId, DocumentQuery.All, cancellationToken).AnyAsync(cancellationToken).ConfigureAwait(false))
            await _documentDatabase.SaveVersionAsync(ApiKeyDocumentId, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);

        return Oblatix.ManicTime.Shared.StartupServices.StartupServiceStartResult.Success;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private string CreateApiKey(byte[] plainApiKey)
    {
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_webCatApiKeyGenerationSecret));
        
        var signature = hmac.ComputeHash(plainApiKey);
        // Gives base64(payload).base64(signature), e.g. "AQAAAA==" for day 1, then a 44-character
        // signature from its 32 bytes.
        var result = Convert.ToBase64String(plainApiKey) + "." + Convert.ToBase64String(signature);
        return result;
    }
}
