namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Users
{
	/// <summary>
	/// The teams of the given user.
	/// </summary>
	/// <param name="Teams">The teams where the user belongs.</param>
	/// <param name="PrimaryTeamId">The primary team identifier of the user.</param>
	public record GetUserTeamsResponse(TeamModel[] Teams, int? PrimaryTeamId);
}
