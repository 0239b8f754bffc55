namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Workplace
{
	/// <summary>
	/// Data model for select options.
	/// </summary>
	/// <param name="Id">The identifier representing the option for the select item (eg ruleType or workplace).</param>
	/// <param name="TranslationKey">The translation key that can be used to get the name of the dropdown item.</param>
	public record WorkplaceOptionItem(string Id, string TranslationKey);
}
