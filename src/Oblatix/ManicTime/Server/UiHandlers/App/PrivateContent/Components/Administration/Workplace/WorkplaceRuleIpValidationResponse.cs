namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Workplace
{
	/// <summary>
	/// Validate ip Address response.
	/// </summary>
	/// <param name="IsValid">Whether Ip address is valid.</param>
	public record WorkplaceRuleIpValidationResponse(bool IsValid);
}
