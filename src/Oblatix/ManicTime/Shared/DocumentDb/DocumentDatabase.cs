/*
 * Keeps a list of version metadata for each document id in a JSON file store in the data
 * directory. Reading flattens the versions of matching entries. Saving replaces the document's
 * entry with one whose versions end with the new version.
 */
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.DocumentDb;

public record DocumentMetadata(DateTime UpdatedUtcTime);

public record Document(string DocumentId, DocumentMetadata[] Versions);

public record DocumentQuery
{
	public static readonly DocumentQuery All = new();
}

/// <summary>
/// Documents and the metadata of their versions: DataDir/documents.json, an array of <see cref="Document"/>.
/// </summary>
public class DocumentDatabase(GlobalAppSettings appSettings)
{
	/// <summary>
	/// The data directory is read once, when the database is constructed.
	/// </summary>
	private readonly JsonFileStore<List<Document>> _store = new(appSettings.GetSnapshot().DataDir(), "documents.json");

	/// <summary>
	/// An unknown id gives an empty sequence.
	/// </summary>
	public IAsyncEnumerable<DocumentMetadata> GetMetadataAsync(string documentId, DocumentQuery query, CancellationToken cancellationToken) =>
		_store.Read().Where(a => a.DocumentId == documentId).SelectMany(a => a.Versions).ToAsyncEnumerable();

	/// <summary>
	/// Stores a new version of the document.
	/// </summary>
	public Task SaveVersionAsync(string documentId, DateTime updatedUtcTime, CancellationToken cancellationToken) =>
		_store.UpdateAsync(documents =>
		{
			var versions = documents.FirstOrDefault(a => a.DocumentId == documentId)?.Versions ?? [];
			// Removing and then re-adding keeps one entry per id, but moves that document to the
			// end of the list.
			documents.RemoveAll(a => a.DocumentId == documentId);
			documents.Add(new Document(documentId, [.. versions, new DocumentMetadata(updatedUtcTime)]));
			return documents;
		}, cancellationToken);
}
