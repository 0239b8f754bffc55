namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// A dependency of UserService that its kept code calls nothing on.
/// </summary>
public class LeaveTypeDatabase;
