/*
 * Dashboard record for one top category; Create carries the name, color, usage percentage and
 * total time string over unchanged from the team report row.
 */
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;


public record TeamDashboardTopCategoryModel(string Name, string Color, int UsagePct, string TotalTime)
{
    public static TeamDashboardTopCategoryModel Create(TeamReportTopCategory category)
    {
        return new TeamDashboardTopCategoryModel(category.Name, category.Color, category.UsagePct, category.TotalTime);
    }
}
