/*
 * Converts between key/value pairs and the legacy XML text data of timeline entities.
 * GetValuesFromTextData reads an XML string and yields one pair for each child element of the
 * root. GetTextDataFromActivity and GetTextDataFromGroup go the other way through GetTextData:
 * they merge an ExpandoObject with an optional related activity id and notes, write each pair as a
 * child element, and wrap the elements in a root named from the schema and entity type. Both
 * builders return null when there is nothing to write or when the schema has no root prefix.
 */
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;

namespace Oblatix.ManicTime.Server.LegacyTimelines;

public static class LegacyEntityTextDataHelper
{
    /// <summary>
    /// Maps a schema name to the first part of the XML root name. A schema that is not listed here
    /// produces no text data.
    /// </summary>
    private static readonly Dictionary<string, string> TextDataRootPrefixBySchemaName = new Dictionary<string, string>
    {
        [ChangeLogSchemas.Application.Type.Name] = nameof(Application),
        [ChangeLogSchemas.Document.Type.Name] = nameof(Document),
        [ChangeLogSchemas.ComputerUsage.Type.Name] = nameof(ComputerUsage),
        [ChangeLogSchemas.Tag.Type.Name] = nameof(Tag),
    };

    /// <summary>
    /// Because this is an iterator, the string is parsed only when the result is first enumerated.
    /// Malformed XML therefore throws at that point, not at the call.
    /// </summary>
    public static IEnumerable<KeyValuePair<string, object>> GetValuesFromTextData(string textData)
    {
        // A leading U+FEFF character is removed before parsing. A null or empty string yields no
        // pairs.
        if (!string.IsNullOrEmpty(textData) && textData[0] == '\ufeff')
        {
            textData = textData.Substring(1);
        }

        XElement root = string.IsNullOrEmpty(textData)
            ? null
            : XDocument.Parse(textData).Root;

        if (root != null)
        {
            foreach (XElement element in root.Elements())
            {
                // A self-closing element such as <X/> is skipped, but <X></X> is not IsEmpty and
                // yields an empty string. IsOvernightActivity is never returned.
                if (!element.IsEmpty && element.Name.LocalName != nameof(ActivityChangeMetadata.IsOvernightActivity))
                {
                    object value;
                    // RelatedActivityId becomes an int when it parses, so "42" gives 42, while
                    // "abc" stays the string "abc".
                    if (element.Name.LocalName == nameof(ActivityChangeMetadata.RelatedActivityId) && 
                        int.TryParse(element.Value, out int parsedValue))
                    {
                        value = parsedValue;
                    }
                    else
                    {
                        value = element.Value;
                    }
                        
                    // Keys pass through ToCamelCase here, and GetTextData applies ToPascalCase to
                    // keys when writing.
                    yield return new KeyValuePair<string, object>(element.Name.LocalName.ToCamelCase(), value);
                }
            }
        }
    }

    public static string GetTextDataFromActivity(
        string schemaName,
        string entityTypeName,
        int? relatedActivityId,
        string activityNotes,
        ExpandoObject other) => GetTextData(schemaName, entityTypeName, relatedActivityId, activityNotes, other);

    public static string GetTextDataFromGroup(string schemaName, string entityTypeName, ExpandoObject other) =>
        GetTextData(schemaName, entityTypeName, null, null, other);

    private static string GetTextData(string schemaName, string entityTypeName, int? relatedActivityId,
        string activityNotes, ExpandoObject other)
    {
        // With no expando entries, no related id and null notes, there is nothing to write. Empty
        // notes ("") are not null, so they are still written.
        if ((other == null || !other.Any()) && !relatedActivityId.HasValue && activityNotes == null)
        {
            return null;
        }

        if (!TextDataRootPrefixBySchemaName.ContainsKey(schemaName))
        {
            return null;
        }

        // Element order is the expando entries first, then RelatedActivityId, then Notes.
        IEnumerable<KeyValuePair<string, object>> values = other ?? Enumerable.Empty<KeyValuePair<string, object>>();

        if (relatedActivityId.HasValue)
        {
            values = values.Append(new KeyValuePair<string, object>(
                nameof(ActivityChangeMetadata.RelatedActivityId),
                relatedActivityId.Value));
        }

        if (activityNotes != null)
        {
            values = values.Append(new KeyValuePair<string, object>(
                nameof(ActivityChangeMetadata.Notes),
                activityNotes));
        }

        // Each key becomes an element name via ToPascalCase, and its value becomes the element
        // content. A null value gives an empty element.
        XElement[] nodes = values
            .Select(it => new XElement(it.Key.ToPascalCase(), it.Value))
            .ToArray();

        if (!nodes.Any())
        {
            return null;
        }

        XName xmlRoot = GetTextDataRootName(schemaName, entityTypeName);

        // The output is a single line with no indentation. For example, a schema mapped to "Tag"
        // with entity type "Activity" and notes "hi" gives
        // <TagActivityTextData><Notes>hi</Notes></TagActivityTextData>.
        return new XElement(xmlRoot, nodes).ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// Builds the root name as prefix + entityTypeName + "TextData", for example "Application" +
    /// "Group" gives "ApplicationGroupTextData".
    /// </summary>
    private static XName GetTextDataRootName(string schemaName, string entityTypeName)
    {
        string rootPrefix = TextDataRootPrefixBySchemaName.GetValueOrDefault(schemaName);

        if (rootPrefix == null)
        {
            throw new System.InvalidOperationException($"Unknown text data schema name: {schemaName}");
        }

        return rootPrefix + entityTypeName + nameof(TextData);
    }
}
