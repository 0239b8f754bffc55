/*
 * Groups items by their user's primary team. The first overload resolves the team through a
 * dictionary lookup and hands off to the second. The second drops items whose team is null before
 * grouping by it.
 */
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

/// <summary>
/// Extension methods for performance critical calculations,
/// they're optimized by using non-indexed dictionary for looking up primary teams.
/// </summary>
public static class PrimaryTeamAggregationExtensions
{
    public static IEnumerable<IGrouping<Team, T>> GroupByPrimaryTeam<T>(
        this IEnumerable<T> source,
        Func<T, ServerUser?> getUser,
        IReadOnlyDictionary<int, Team> teamById)
    {
        return source.GroupByPrimaryTeam(
            a =>
            {
                var user = getUser(a);
                // Null when the user is null, has no primary team id, or that id is missing from
                // teamById.
                return user?.PrimaryTeamId is { } primaryTeamId
                    ? teamById.GetValueOrDefault(primaryTeamId)
                    : null;
            });
    }
    
    public static IEnumerable<IGrouping<Team, T>> GroupByPrimaryTeam<T>(
        this IEnumerable<T> source,
        Func<T, Team?> getPrimaryTeam)
    {
        return source
            .Select(a => new { Item = a, Team = getPrimaryTeam(a) })
            .Where(a => a.Team != null)
            .GroupBy(a => a.Team!, a => a.Item);
    }
}
