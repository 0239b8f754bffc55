/*
 * Pairs current and previous period workplace figures so the dashboard can compare them.
 */
namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;


public record TeamDashboardWorkplacePeriodicalComparisonModel(
    TeamDashboardWorkplacePeriodicalComparisonPeriodModel CurrentPeriod,
    TeamDashboardWorkplacePeriodicalComparisonPeriodModel PreviousPeriod);
