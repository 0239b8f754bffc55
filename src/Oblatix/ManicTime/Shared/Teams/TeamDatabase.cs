using System.Reactive.Subjects;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// A member of a team; one with an EnvironmentId is a member through another environment.
/// </summary>
public record TeamMember(int UserId, int? EnvironmentId);

public record Team(int TeamId, string Name, TeamMember[] Members);

public record TeamSaved(Team Team);

public interface IAssignmentUpdater
{
	Task DeleteForObjectsAsync(int[] objectIds, CancellationToken cancellationToken);
}

/// <summary>
/// The teams: DataDir/teams.json, an array of <see cref="Team"/>. Each saved team is published as a <see cref="TeamSaved"/>.
/// </summary>
public class TeamDatabase(GlobalAppSettings appSettings) : IObservable<TeamSaved>, IAssignmentUpdater
{
	/// <summary>
	/// The data directory is read once, when the database is built; the file stays where the
	/// snapshot put it.
	/// </summary>
	private readonly JsonFileStore<List<Team>> _store = new(appSettings.GetSnapshot().DataDir(), "teams.json");
	private readonly Subject<TeamSaved> _saved = new();

	public Task<Team[]> GetTeamsAsync(CancellationToken cancellationToken) => Task.FromResult(_store.Read().ToArray());

	public async Task<Team> SaveAsync(Team team, CancellationToken cancellationToken)
	{
		await _store.UpdateAsync(teams =>
		{
			// Removing any team with the id before adding makes a save replace, never duplicate;
			// the saved team ends up last in the file.
			teams.RemoveAll(a => a.TeamId == team.TeamId);
			teams.Add(team);
			return teams;
		}, cancellationToken).ConfigureAwait(false);
		// Published only after the file is updated, so an observer that reads the teams sees the
		// change.
		_saved.OnNext(new TeamSaved(team));
		return team;
	}

	/// <summary>
	/// Removes the users from every team, saving the teams it changes.
	/// </summary>
	public async Task DeleteForObjectsAsync(int[] objectIds, CancellationToken cancellationToken)
	{
		// Works on one read of the teams, then changes each affected team in its own store update
		// and publishes the team that update returns.
		foreach (var team in await GetTeamsAsync(cancellationToken).ConfigureAwait(false))
		{
			if (team.Members.Any(a => objectIds.Contains(a.UserId)))
				_saved.OnNext(new TeamSaved(await _store.UpdateAsync(teams =>
				{
					var index = teams.FindIndex(a => a.TeamId == team.TeamId);
					return teams[index] = teams[index] with { Members = teams[index].Members.Where(a => !objectIds.Contains(a.UserId)).ToArray() };
				}, cancellationToken).ConfigureAwait(false)));
		}
	}

	public IDisposable Subscribe(IObserver<TeamSaved> observer) => _saved.Subscribe(observer);
}

/// <summary>
/// The updaters of the assignments of objects (users) to other things: team memberships.
/// </summary>
public class AssignmentUpdaterFactory(TeamDatabase teamDatabase)
{
	/// <summary>
	/// Only team memberships have an updater; every other type gives null.
	/// </summary>
	public IAssignmentUpdater? GetAssignmentUpdater<T>() => typeof(T) == typeof(TeamMember) ? teamDatabase : null;
}
