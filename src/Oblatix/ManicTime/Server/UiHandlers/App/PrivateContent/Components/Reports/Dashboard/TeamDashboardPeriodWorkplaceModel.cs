/*
 * Office and remote shares of a dashboard period, as whole percents.
 */
namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

public record TeamDashboardPeriodWorkplaceModel(int OfficePct, int RemotePct);
