/*
 * Reads and writes the "clientSettings" record through a settings snapshot or updater. Its Global
 * string can be parsed into ClientGlobalSettings, which maps only the licensing part.
 */
using Newtonsoft.Json;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server;

/// <summary>
/// The settings handed to the ManicTime clients (settings key "clientSettings"); Global is a JSON object held as a string.
/// </summary>
public record ClientSettingsRecord(string? Global);

public class ClientGlobalSettings
{
	/// <summary>
	/// nameof gives the class name, so the JSON property is "ClientSettingsLicensingDto", not
	/// "Licensing".
	/// </summary>
	[JsonProperty(nameof(ClientSettingsLicensingDto))]
	public ClientSettingsLicensingDto? Licensing { get; set; }
}

public static class ClientSettingsExtensions
{
	private const string Key = "clientSettings";

	/// <summary>
	/// A missing record gives a record with a null Global, never null.
	/// </summary>
	public static ClientSettingsRecord GetClientSettings(this IGlobalAppSettingsSnapshot snapshot) =>
		snapshot.Get<ClientSettingsRecord>(Key) ?? new ClientSettingsRecord((string?)null);

	public static ClientSettingsRecord GetClientSettings(this GlobalAppSettingsUpdater updater) =>
		updater.Get<ClientSettingsRecord>(Key) ?? new ClientSettingsRecord((string?)null);

	public static void SetClientSettings(this GlobalAppSettingsUpdater updater, ClientSettingsRecord clientSettings) =>
		updater.Set(Key, clientSettings);

	/// <summary>
	/// Returns null when Global is null, and otherwise parses it with Json.NET, which throws on
	/// text that is not valid JSON.
	/// </summary>
	public static ClientGlobalSettings? DeserializeGlobal(this ClientSettingsRecord clientSettings) =>
		clientSettings.Global == null ? null : JsonConvert.DeserializeObject<ClientGlobalSettings>(clientSettings.Global);
}
