using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;

/// <summary>
/// A category of applications, and its colour.
/// </summary>
public record Category(string Name, string Color, string[] Applications);

/// <summary>
/// Categories and productivity of applications (settings key "productivityAndCategories").
/// </summary>
public record ProductivityAndCategoriesSettings(Category[]? Categories, string[]? ProductiveApplications, string[]? UnproductiveApplications)
{
	public bool IsCategoriesDefined => Categories?.Length > 0;

	public bool IsProductivityDefined => ProductiveApplications?.Length > 0 || UnproductiveApplications?.Length > 0;
}

public static class ProductivityAndCategoriesSettingsExtensions
{
	public static ProductivityAndCategoriesSettings GetProductivityAndCategoriesSettings(this IGlobalAppSettingsSnapshot snapshot) =>
		snapshot.Get<ProductivityAndCategoriesSettings>("productivityAndCategories") ?? new ProductivityAndCategoriesSettings(null, null, null);
}
