/*
 * Dashboard record for one person's work time violations; Create copies the display name and day
 * count unchanged from the team report row.
 */
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

public record TeamDashboardWorkTimeViolationsModel(string DisplayName, int Days)
{
    public static TeamDashboardWorkTimeViolationsModel Create(TeamReportWorkTimeViolations violations)
    {
        return new TeamDashboardWorkTimeViolationsModel(violations.DisplayName, violations.Days);
    }
}
