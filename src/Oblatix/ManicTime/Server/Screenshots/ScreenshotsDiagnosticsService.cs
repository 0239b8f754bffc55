namespace Oblatix.ManicTime.Server.Screenshots;

/// <summary>
/// A dependency of UserService that its kept code calls nothing on.
/// </summary>
public class ScreenshotsDiagnosticsService;
