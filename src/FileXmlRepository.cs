/*
 * Persists data protection key elements as one file per element under a "keys" folder in the
 * configured data directory, and reads back every top-level .xml file on request. StoreElement
 * turns each element into bytes with SecretProtector.Encrypt, and GetAllElements feeds each file
 * through SecretProtector.Decrypt. Any file that fails to read or decrypt is logged, deleted and
 * left out of the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.Logging;

/// <summary>
/// An XML repository which stores the data protection keys in the dataDir/keys directory on disk
/// </summary>
internal class FileXmlRepository : IXmlRepository
{
	private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
	private readonly ILogger _logger;

	public FileXmlRepository(IGlobalAppSettingsSnapshot appSettingsSnapshot, ILoggerFactory loggerFactory)
	{
		_appSettingsSnapshot = appSettingsSnapshot;
		_logger = loggerFactory.CreateLogger<ManicTimeAuthenticationModule>();
	}

	/// <summary>
	/// Returns an empty array while the folder does not exist; within this class it is created only
	/// by StoreElement.
	/// </summary>
	public IReadOnlyCollection<XElement> GetAllElements()
	{
		var dirInfo = GetDirInfo();
		if (!dirInfo.Exists)
		{
			return Array.Empty<XElement>();
		}

		return dirInfo.EnumerateFileSystemInfos("*.xml", SearchOption.TopDirectoryOnly)
			.Select(ReadFromFile)
			.Where(c => c != null)
			.Cast<XElement>().ToArray();
	}

	/// <summary>
	/// Stores an element as an encrypted file on disk.
	/// </summary>
	public void StoreElement(XElement element, string name)
	{
		if (element is null)
			throw new ArgumentNullException(nameof(element));
		// The name becomes the file name, so only letters, digits and hyphens pass. For example,
		// "key-1a2b" is stored as key-1a2b.xml, while a name containing a slash or a dot is
		// rejected.
		if (string.IsNullOrEmpty(name) || !name.All(c => char.IsLetterOrDigit(c) || c == '-'))
		{
			throw new InvalidOperationException($"Element name '{name}' is invalid.");
		}

		var dirInfo = GetDirInfo();
		dirInfo.Create();

		var filePath = Path.Combine(dirInfo.FullName, name + ".xml");
		_logger.LogInformation($"Storing DataProtection element '{name}' in file '{filePath}'");
		File.WriteAllBytes(filePath, SecretProtector.Encrypt(element));
	}

	private XElement? ReadFromFile(FileSystemInfo f) => ReadFromFile(f.FullName);

	private XElement? ReadFromFile(string path)
	{
		XElement? result = null;
		try
		{
			result = SecretProtector.Decrypt(File.ReadAllBytes(path));
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "DataProtection XML element '{path}' is invalid - should be deleted.", path);
			File.Delete(path);
		}
		return result;
	}

	private DirectoryInfo GetDirInfo()
	{
		return new DirectoryInfo(Path.Combine(_appSettingsSnapshot.DataDir(), "keys"));
	}
}
