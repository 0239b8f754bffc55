namespace Oblatix.ManicTime.Server.Security.ServerRoles;

/// <summary>
/// Adds the roles to the users with the given directory name.
/// </summary>
public record AddServerUserRolesByIdRequest(string? SourceName, string[] RoleIds);
