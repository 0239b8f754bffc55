/*
 * Carries the dashboard query: current and previous date ranges, an optional team id, and user ids
 * as strings that the handler parses to integers.
 */
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

[UiRequest(UiRequestAccess.Manager)]
public record GetTeamDashboardProductivityAndCategoriesRequest(
	DateOnly CurrentPeriodFrom,
	DateOnly CurrentPeriodTo,
	DateOnly PreviousPeriodFrom,
	DateOnly PreviousPeriodTo,
	int? TeamId,
	string[] UserIds) : IRequest<GetTeamDashboardProductivityAndCategoriesResponse>;
