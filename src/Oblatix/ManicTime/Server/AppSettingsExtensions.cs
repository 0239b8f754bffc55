using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server;

public static class AppSettingsExtensions
{
	/// <summary>
	/// How users sign in: "ManicTime" (the default), "Windows" or "OpenIdConnect".
	/// </summary>
	public static string AuthenticationType(this IGlobalAppSettingsSnapshot snapshot) =>
		snapshot.Get<string>("authenticationType") ?? "ManicTime";
}

/// <summary>
/// The requested item does not exist (answered with 404).
/// </summary>
public class NotFoundException(string message) : Exception(message);
