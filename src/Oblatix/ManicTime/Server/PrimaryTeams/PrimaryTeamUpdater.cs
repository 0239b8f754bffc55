using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

/// <summary>
/// Gives each user a primary team: the current one while it can be the user's primary team,
/// else the first team that can, else none.
/// </summary>
public class PrimaryTeamUpdater(TeamDatabase teamDatabase, IUserDatabase userDatabase, UserService userService)
{
    public async Task UpdateAsync(CancellationToken cancellationToken)
    {
        var teams = await teamDatabase.GetTeamsAsync(cancellationToken).ConfigureAwait(false);
        var users = await userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false);

        foreach (var user in users)
        {
            var primaryTeam = teams.FirstOrDefault(a => a.TeamId == user.PrimaryTeamId && a.CanBePrimaryTeamForUser(user.UserId))
                ?? teams.FirstOrDefault(a => a.CanBePrimaryTeamForUser(user.UserId));

            if (primaryTeam?.TeamId != user.PrimaryTeamId)
                await userService.SetPrimaryTeamAsync(user.UserId, primaryTeam?.TeamId, cancellationToken).ConfigureAwait(false);
        }
    }
}
