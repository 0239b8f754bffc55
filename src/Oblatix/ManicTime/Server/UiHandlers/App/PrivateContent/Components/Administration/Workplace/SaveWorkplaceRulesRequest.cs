using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Ui;
using Oblatix.ManicTime.Shared.Workplaces.Settings;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Mediator;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Workplace
{
	/// <summary>
	/// Request to save workplace rules.
	/// </summary>
	/// <param name="Rules">Rules to be saved.</param>
	[UiRequest(UiRequestAccess.EditWorktimeSettings)]
	public record SaveWorkplaceRulesRequest(WorkplaceRuleSettingsModel[] Rules)
		: IRequest<Unit>;
}
