namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Users
{
	/// <summary>
	/// Basic data model for team.
	/// </summary>
	/// <param name="TeamId">The team identifier.</param>
	/// <param name="Name">The name.</param>
	public record TeamModel(int TeamId, string Name);
}
