using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

/// <summary>
/// The tracker settings handed to the clients (settings key "deploymentContent", put there by hand).
/// </summary>
public class DeploymentFileDto
{
	public ClientSettingsServerDto? Server { get; set; }

	public string? _override { get; set; }
}

public class ClientSettingsServerDto
{
	public string? Url { get; set; }

	public string? Password { get; set; }
}

public static class DeploymentContentExtensions
{
	public static DeploymentFileDto? GetDeploymentContent(this IGlobalAppSettingsSnapshot snapshot) =>
		snapshot.Get<DeploymentFileDto>("deploymentContent");
}
