namespace Oblatix.ManicTime.Server.Security.ServerRoles;

/// <summary>
/// The server's roles. Being an administrator is holding the administrators' role.
/// </summary>
public class ServerRoleDatabase
{
	public const string AdministratorsRole = "Administrators";

	public Task<string[]> GetAdministratorsRolesAsync(CancellationToken cancellationToken) => Task.FromResult(new[] { AdministratorsRole });
}
