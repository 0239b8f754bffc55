namespace Oblatix.ManicTime.Server.ActiveDirectory;

/// <summary>
/// The Windows directory, registered on Windows only; the code calls none of its members.
/// </summary>
public interface IActiveDirectoryApi;

public class WindowsActiveDirectoryApi : IActiveDirectoryApi;
