namespace Oblatix.ManicTime.Server.Client;

/// <summary>
/// The context of the client's request: its current time.
/// </summary>
public record ClientContext(DateTime Time);

public interface IClientContextAccessor
{
	ClientContext Context { get; }
}

public class ClientContextAccessor(TimeProvider timeProvider) : IClientContextAccessor
{
	public ClientContext Context => new(timeProvider.GetLocalNow().DateTime);
}
