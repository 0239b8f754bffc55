/*
 * Request and handler contracts: each request type names its response type, and its handler
 * produces that response asynchronously.
 */
namespace Oblatix.ManicTime.Shared.Mediator;

public interface IRequest<TResponse>;

public interface IRequestHandler<in TRequest, TResponse> where TRequest : IRequest<TResponse>
{
	Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
}

public readonly record struct Unit
{
	public static readonly Unit Value = new();
}
