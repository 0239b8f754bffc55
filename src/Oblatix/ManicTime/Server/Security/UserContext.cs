namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Who a change is made for; null for the system.
/// </summary>
public record UserContext(int? UserId);

public interface IUserContextScopeFactory
{
	Task CreateForSystemUserAsync(Func<UserContext, Task> action);
}

public class UserContextScopeFactory : IUserContextScopeFactory
{
	public Task CreateForSystemUserAsync(Func<UserContext, Task> action) => action(new UserContext(null));
}
