namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

public class ClientSettingsLicensingDto
{
	/// <summary>
	/// The formatted licence key (<c>LicenseKey.Format</c>).
	/// </summary>
	public string? License { get; set; }
}
