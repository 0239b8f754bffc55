/*
 * Immutable flags telling the team dashboard which sections have data defined or enabled.
 */
namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

public record TeamDashboardSettingsModel(
    bool IsProductivityDefined,
    bool IsCategoriesDefined,
    bool IsWorkplacesEnabled);
