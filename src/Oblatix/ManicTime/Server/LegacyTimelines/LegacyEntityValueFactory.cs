/*
 * Builds the EntityValues for legacy folders, groups, group lists and activities from their server
 * resources. References to other entities are resolved through dictionaries that map a resource id
 * to its Change, and the Change's EntityId is used as the value. A missing id throws
 * KeyNotFoundException. Groups and activities also merge in the pairs parsed from their TextData
 * by LegacyEntityTextDataHelper. All results go through EntityValues.CreateNonNullValues.
 */
using Oblatix.ManicTime.Server.Resources;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.ManicTime.Server.LegacyTimelines;

public static class LegacyEntityValueFactory
{
    public static EntityValues CreateFolder(FolderResource folder)
    {
        return EntityValues.CreateNonNullValues(
            new KeyValuePair<string, object>("name", folder.DisplayName),
            new KeyValuePair<string, object>("color", folder.Color),
            new KeyValuePair<string, object>("key", folder.DisplayKey));
    }

    public static EntityValues CreateGroup(GroupResource group, Dictionary<string, Change> folders)
    {
        // ToArray forces the lazy parse once, so malformed XML throws here, and the array is
        // reused by both All and Append.
        IEnumerable<KeyValuePair<string, object>> textDataValues = LegacyEntityTextDataHelper
            .GetValuesFromTextData(group.TextData)
            .ToArray();

        // DisplayName is added only when the text data has no "name" entry with a value. When the
        // text data supplies a name, it takes precedence.
        if (textDataValues.All(it => it.Key != "name" || it.Value == null))
        {
            textDataValues = textDataValues.Append(
                new KeyValuePair<string, object>("name", group.DisplayName));
        }

        // The text data pairs come first, followed by the fixed resource fields in this order.
        return EntityValues.CreateNonNullValues(textDataValues
            .Append(new KeyValuePair<string, object>("color", group.Color))
            .Append(new KeyValuePair<string, object>("skipColor", group.SkipColor))
            .Append(new KeyValuePair<string, object>("icon16", group.Icon16))
            .Append(new KeyValuePair<string, object>("icon32", group.Icon32))
            .Append(new KeyValuePair<string, object>("folderId",
                group.FolderId == null
                    ? null
                    : folders[group.FolderId].EntityId))
            .Append(new KeyValuePair<string, object>("key", group.DisplayKey))
            .ToArray());
    }
        
    public static EntityValues CreateGroupList(
        GroupListResource groupList,
        Dictionary<string, Change> groups)
    {
        // Each group id is swapped for the EntityId of its Change, keeping list order. An id that
        // is missing from groups throws.
        return EntityValues.CreateNonNullValues(
            new KeyValuePair<string, object>("color", groupList.Color),
            new KeyValuePair<string, object>("groupIds", groupList.GroupIds
                .Select(it => groups[it].EntityId)
                .ToArray()));
    }

    public static EntityValues CreateActivity(
        ActivityResource activity,
        bool setName,
        Dictionary<string, Change> groups,
        Dictionary<string, Change> groupLists)
    {
        // An activity whose start and end do not form a valid interval gets no values at all
        // (null).
        ActivityTimeInterval interval = ActivityTimeInterval.CreateValidOrNull(activity.StartTime, activity.EndTime);

        if (interval == null)
        {
            return null;
        }

        // The pair lists are flattened in order: text data, name, group, group list, isActive,
        // interval. When setName is false, name is passed as null.
        return EntityValues.CreateNonNullValues(new[]
        {
                LegacyEntityTextDataHelper.GetValuesFromTextData(activity.TextData),
                new[] { new KeyValuePair<string, object>("name", setName ? activity.DisplayName : null) },
                new[] { new KeyValuePair<string, object>("groupId", activity.GroupId == null ? null : groups[activity.GroupId].EntityId) },
                new[] { new KeyValuePair<string, object>("groupListId", activity.GroupListId == null ? null : groupLists[activity.GroupListId].EntityId) },
                new[] { new KeyValuePair<string, object>("isActive", activity.IsActive) },
                new[] { interval.CreateFieldValue() }
            }
                .SelectMany(it => it)
                .ToArray());
    }
}
