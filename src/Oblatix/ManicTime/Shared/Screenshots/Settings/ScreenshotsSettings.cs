using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Screenshots.Settings;

/// <summary>
/// Screenshot settings (settings key "screenshots").
/// </summary>
/// <param name="Enabled">Whether the clients take screenshots.</param>
/// <param name="Dir">Where they are kept; null for the default folder.</param>
/// <param name="KeepSizeMb">How much space they may take; null for no limit.</param>
/// <param name="KeepDays">How many days they are kept; null for ever.</param>
/// <param name="CleanupEnabled">Whether older screenshots are deleted.</param>
public record ScreenshotsSettings(bool Enabled, string? Dir, int? KeepSizeMb, int? KeepDays, bool CleanupEnabled);

public static class ScreenshotsSettingsExtensions
{
	private const string Key = "screenshots";

	public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot snapshot) =>
		snapshot.Get<ScreenshotsSettings>(Key) ?? new ScreenshotsSettings(false, null, null, null, true);

	public static void SetScreenshotsSettings(this GlobalAppSettingsUpdater updater, ScreenshotsSettings settings) =>
		updater.Set(Key, settings);

	/// <summary>
	/// Writes only the key "screenshots.enabled".
	/// </summary>
	public static void SetScreenshotsEnabled(this GlobalAppSettingsUpdater updater, bool enabled) =>
		updater.Set(Key + ".enabled", enabled);
}
