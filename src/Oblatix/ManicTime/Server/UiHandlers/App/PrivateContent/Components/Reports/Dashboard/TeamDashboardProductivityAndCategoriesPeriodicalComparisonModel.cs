/*
 * Dashboard models comparing productivity between a current and a previous period, built from
 * report periods by copying their productive and unproductive percents.
 */
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

public record TeamDashboardProductivityAndCategoriesPeriodicalComparisonModel(
    TeamDashboardProductivityAndCategoriesPeriodicalComparisonPeriodModel CurrentPeriod,
    TeamDashboardProductivityAndCategoriesPeriodicalComparisonPeriodModel PreviousPeriod);

public record TeamDashboardPeriodProductivityModel(int ProductivePct, int UnproductivePct);

public record TeamDashboardProductivityAndCategoriesPeriodicalComparisonPeriodModel(TeamDashboardPeriodProductivityModel? Productivity)
{
    public static TeamDashboardProductivityAndCategoriesPeriodicalComparisonPeriodModel Create(
        TeamDashboardProductivityAndCategoriesPeriodicalComparisonPeriod? period)
    {
        // A null period and a period without productivity both give a model whose Productivity is
        // null, rather than one with zero percents.
        return new(
            period?.Productivity is null
                ? null
                : new TeamDashboardPeriodProductivityModel(period.Productivity.ProductivePct, period.Productivity.UnproductivePct));
    }
}
