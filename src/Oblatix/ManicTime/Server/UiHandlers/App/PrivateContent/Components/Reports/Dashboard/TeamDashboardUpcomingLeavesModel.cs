/*
 * Dashboard record for one upcoming leave; Create copies the display name and the from-to text
 * from the team report row without reformatting.
 */
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;


public record TeamDashboardUpcomingLeavesModel(string DisplayName, string FromTo)
{
    public static TeamDashboardUpcomingLeavesModel Create(TeamReportUpcomingLeave upcomingLeave)
    {
        return new TeamDashboardUpcomingLeavesModel(upcomingLeave.DisplayName, upcomingLeave.FromTo);
    }
}
