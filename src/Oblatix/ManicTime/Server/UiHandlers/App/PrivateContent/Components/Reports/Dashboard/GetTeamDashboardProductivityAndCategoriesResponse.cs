/*
 * Response whose two parts are both null when no report exists; Empty builds a new such instance
 * on each read.
 */
namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

public record GetTeamDashboardProductivityAndCategoriesResponse(
	TeamDashboardProductivityAndCategoriesPeriodicalComparisonModel? PeriodicalComparisonData,
	TeamDashboardTopCategoryModel[]? Top3Categories)
{
	public static GetTeamDashboardProductivityAndCategoriesResponse Empty => new(null, null);
}
