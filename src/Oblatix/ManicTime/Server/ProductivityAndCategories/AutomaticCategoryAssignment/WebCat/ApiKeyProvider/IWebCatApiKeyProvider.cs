namespace Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

/// <summary>
/// The key this server uses with the WebCat service (automatic category assignment).
/// </summary>
public interface IWebCatApiKeyProvider
{
    Task<string?> GetApiKeyAsync();
}
