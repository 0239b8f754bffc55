/*
 * Answers a UI check of one IP address string by running the same TryParseIpAddress the save
 * handler uses. The parsed address and network are discarded and no logger is passed, so nothing
 * is stored.
 */
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Workplaces.Settings;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Workplace
{
	/// <summary>
	/// Request handler for <see cref="WorkplaceRuleIpValidationRequest"/>.
	/// </summary>
	public class WorkplaceRuleIpValidationRequestHandler
		: IRequestHandler<WorkplaceRuleIpValidationRequest, WorkplaceRuleIpValidationResponse>
	{
		public Task<WorkplaceRuleIpValidationResponse> Handle(WorkplaceRuleIpValidationRequest request, CancellationToken cancellationToken)
		{
			return Task.FromResult(new WorkplaceRuleIpValidationResponse(WorkplaceSettingsFormatter.TryParseIpAddress(request.IpAddress, out _, out _, null)));
		}
	}
}
