/*
 * Lets a signed-in user list their own timelines and ask for one to be merged into the server tag
 * timeline. The merge itself is done by MyTimelinesControllerService.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Timelines;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines
{
    /// <summary>
    /// [Authorize] requires a signed-in user for both actions.
    /// </summary>
    [Route("ui-api/myTimelines")]
    [Authorize]
    public class MyTimelinesController : Controller
    {
        private readonly MyTimelinesControllerService _myTimelinesControllerService;
        private readonly ITimelineService _timelineService;
        private readonly IUserAccessor _userAccessor;

        public MyTimelinesController(MyTimelinesControllerService myTimelinesControllerService, ITimelineService timelineService, IUserAccessor userAccessor)
        {
            _myTimelinesControllerService = myTimelinesControllerService;
            _timelineService = timelineService;
            _userAccessor = userAccessor;
        }

        [HttpGet]
        [Route("")]
        public async Task<TimelineViewModel[]> Get(CancellationToken cancellationToken)
        {
            // Relies on [Authorize] for the user to be set.
            var user = _userAccessor.User!;
            // Fetches every timeline and keeps only the caller's in memory, so each item's
            // Username is the caller's own.
            var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);

            // CanMerge is true only for the "ManicTime/Tags" schema.
            return timelines
                .Where(a => a.OwnerId == user.UserId)
                .Select(a => new TimelineViewModel
                {
                    Username = user.Username,
                    TimelineKey = a.TimelineKey.Key,
                    SchemaName = a.SchemaName,
                    DisplayName = a.DisplayName,
                    UpdatedUtcTime = a.UpdatedUtcTime,
                    CurrentChangeId = a.CurrentChangeId,
                    Version = a.Version,
                    DeviceDisplayName = a.DeviceDisplayName,
                    CanMerge = a.SchemaName == "ManicTime/Tags"
                })
                .ToArray();
        }

        /// <summary>
        /// timelineKey is a simple parameter, so it binds from the route, query string or form, not
        /// from the body.
        /// </summary>
        [HttpPost]
        [Route("merge")]
        public Task Merge(string timelineKey, CancellationToken cancellationToken)
        {
            // Returns the service's task without awaiting it here.
            return _myTimelinesControllerService.MergeTimelineIntoServerTagTimelineAsync(timelineKey, cancellationToken);
        }
    }
}
