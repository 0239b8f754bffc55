using Oblatix.ManicTime.Shared.Teams;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

public static class PrimaryTeamExtensions
{
    /// <summary>
    /// We should check if user is in team before updating primary team cache.
    /// Units are managed teams so we can't ever have members in their teams
    /// unlike on premise where we can have users in unit managed by another
    /// unit.
    /// </summary>
    public static bool CanBePrimaryTeamForUser(this Team team, int userId) =>
        team.Members.Any(a => a.UserId == userId && a.EnvironmentId == null);
}
