/*
 * Answers which teams a user belongs to and which team is the user's primary one. It loads all
 * teams and the user by id, keeps the teams whose members include that id, and returns them as
 * id-and-name models.
 */
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Users
{
	/// <summary>
	/// Request handler for <see cref="GetUserTeamsRequest"/>.
	/// </summary>
	public class GetUserTeamsRequestHandler
		: IRequestHandler<GetUserTeamsRequest, GetUserTeamsResponse>
	{
		private readonly TeamDatabase _teamDatabase;
		private readonly IUserDatabase _userDatabase;

		public GetUserTeamsRequestHandler(TeamDatabase teamDatabase, IUserDatabase userDatabase)
		{
			_teamDatabase = teamDatabase;
			_userDatabase = userDatabase;
		}

		/// <inheritdoc />
		public async Task<GetUserTeamsResponse> Handle(GetUserTeamsRequest request, CancellationToken cancellationToken)
		{
			var teams = await _teamDatabase.GetTeamsAsync(cancellationToken).ConfigureAwait(false);
			// SingleOrDefault gives null when no user has the id, so the primary team is then null
			// while the team list still comes from membership alone.
			var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(request.UserId), cancellationToken).ConfigureAwait(false))
				.SingleOrDefault();

			return new GetUserTeamsResponse(
				teams.Where(a => a.Members.Any(m => m.UserId == request.UserId)).Select(a => new TeamModel(a.TeamId, a.Name)).ToArray(),
				user?.PrimaryTeamId);
		}
	}
}
