/*
 * Records that a legacy timeline upload is read into. Groups name a folder id, group lists name
 * group ids, and activities name a group or group list id.
 */
namespace Oblatix.ManicTime.Server.Resources;

/// <summary>
/// The resources of a legacy timeline upload.
/// </summary>
public record FolderResource(string? DisplayName, string? Color, string? DisplayKey);

public record GroupResource(string? TextData, string? DisplayName, string? Color, bool? SkipColor, string? Icon16, string? Icon32, string? FolderId, string? DisplayKey);

public record GroupListResource(string? Color, string[] GroupIds);

public record ActivityResource(DateTime? StartTime, DateTime? EndTime, string? TextData, string? DisplayName, string? GroupId, string? GroupListId, bool? IsActive);
