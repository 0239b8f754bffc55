using System.Reactive.Linq;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Teams;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

public class PrimaryTeamSavedObserver
{
    private readonly IObservable<TeamSaved> _teamSavedObservable;
    private readonly PrimaryTeamUpdaterScheduler _primaryTeamUpdaterScheduler;
    private IDisposable? _subscription;

    public PrimaryTeamSavedObserver(
        IObservable<TeamSaved> teamSavedObservable,
        PrimaryTeamUpdaterScheduler primaryTeamUpdaterScheduler)
    {
        _teamSavedObservable = teamSavedObservable;
        _primaryTeamUpdaterScheduler = primaryTeamUpdaterScheduler;
    }

    public void Start()
    {
        // A second Start keeps the existing subscription; after Stop, Start subscribes again.
        if (_subscription != null) return;
        
        // ObserveOn moves the work onto the task pool, so the thread raising TeamSaved does not
        // run the scheduling.
        _subscription = _teamSavedObservable.ObserveOn(Schedulers.TaskPool).Subscribe(a =>
        {
            // Saving a team can be unblocking so Ui can refresh.
            // If Ui gets the data before primary teams are updated then things like
            // service scheduling in primary team work on old primary teams.
            _primaryTeamUpdaterScheduler.Schedule(TimeSpan.FromSeconds(1));
        });
    }

    public void Stop()
    {
        _subscription?.Dispose();
        _subscription = null;
    }
}
