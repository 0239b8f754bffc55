/*
 * Wraps one period's office and remote percentages for the workplace comparison; Create accepts a
 * missing period.
 */
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

public record TeamDashboardWorkplacePeriodicalComparisonPeriodModel(TeamDashboardPeriodWorkplaceModel Workplace)
{
    public static TeamDashboardWorkplacePeriodicalComparisonPeriodModel Create(
        TeamDashboardWorkplacePeriodicalComparisonPeriod? period)
    {
        // A null period or null workplace still yields a record, holding a null Workplace rather
        // than throwing.
        return new(
            period?.Workplace is null
                ? null
                : new TeamDashboardPeriodWorkplaceModel(period.Workplace.OfficePct, period.Workplace.RemotePct));
    }
}
