/*
 * Static option lists for the workplace administration select boxes. Each item pairs a value with
 * a localization key.
 */
using Oblatix.ManicTime.Shared.Workplaces.Settings;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Workplace
{
	/// <summary>
	/// Default values for the ruleType and workplace select items.
	/// </summary>
	public class WorkplaceUiSettingsOptionValues
	{
		public static WorkplaceOptionItem[] DefaultWorkplaceOptions = new[]
		{
			new WorkplaceOptionItem("Office", "administration.workplace.office"),
			new WorkplaceOptionItem("Remote", "administration.workplace.remote"),
		};

		/// <summary>
		/// Refers to the same array instance as DefaultWorkplaceOptions, so changing an element
		/// through either field affects both.
		/// </summary>
		public static WorkplaceOptionItem[] RuleWorkplaceOption = DefaultWorkplaceOptions;

		/// <summary>
		/// Values come from WorkplaceSettingsFormatter, the class whose ParseWorkplaceRuleType the
		/// save handler uses to read rule types back.
		/// </summary>
		public static WorkplaceOptionItem[] RuleWorkplaceTypeOption = new[]
		{
			new WorkplaceOptionItem(WorkplaceSettingsFormatter.FormatWorkplaceRuleType(WorkplaceRuleType.Remote), "administration.workplace.externalIp"),
			new WorkplaceOptionItem(WorkplaceSettingsFormatter.FormatWorkplaceRuleType(WorkplaceRuleType.Office), "administration.workplace.localIp"),
		};
	}
}
