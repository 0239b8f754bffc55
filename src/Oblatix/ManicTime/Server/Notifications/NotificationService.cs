namespace Oblatix.ManicTime.Server.Notifications;

/// <summary>
/// A dependency of UserService that its kept code calls nothing on.
/// </summary>
public class NotificationService;
