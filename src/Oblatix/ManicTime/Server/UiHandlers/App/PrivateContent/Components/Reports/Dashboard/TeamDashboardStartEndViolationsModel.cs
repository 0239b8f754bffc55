/*
 * Dashboard record for one person's start/end violations; Create copies the display name and the
 * late-arrival and early-leave counts unchanged from a team report row.
 */
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;


public record TeamDashboardStartEndViolationsModel(string DisplayName, int LateArrivals, int EarlyLeaves)
{
    public static TeamDashboardStartEndViolationsModel Create(TeamReportStartEndViolations violation)
    {
        return new TeamDashboardStartEndViolationsModel(violation.DisplayName, violation.LateArrivals, violation.EarlyLeaves);
    }
}
