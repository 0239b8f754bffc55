using Oblatix.ManicTime.Shared.Ui;
using Oblatix.ManicTime.Shared.Workplaces.Settings;
using Oblatix.ManicTime.Shared.Mediator;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Workplace
{
	/// <summary>
	/// Request to validate an IP address. Used when use changes IP address in workplace page.
	/// </summary>
	/// <param name="IpAddress">Ip address.</param>
	[UiRequest(UiRequestAccess.EditWorktimeSettings)]
	public record WorkplaceRuleIpValidationRequest(string IpAddress)
	: IRequest<WorkplaceRuleIpValidationResponse>;
}
