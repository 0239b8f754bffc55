/*
 * Serves UI requests through one POST endpoint. The request type is found by its class name among
 * this assembly's attributed types, and its access is checked. The body is then deserialized into
 * that type. The handler registered for the request and response types is resolved and called by
 * reflection, and its result is returned as the response body.
 */
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers;

/// <summary>
/// Hands a UI request (a record marked with <see cref="UiRequestAttribute"/>, named by its class name)
/// to its <see cref="IRequestHandler{TRequest,TResponse}"/>, after checking the access it names.
/// </summary>
[Authorize]
[Route("ui-api/request")]
public class UiRequestController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor) : Controller
{
	/// <summary>
	/// Built once per process. ToDictionary throws during type initialization if two attributed
	/// types share a class name.
	/// </summary>
	private static readonly Dictionary<string, Type> RequestTypes = typeof(UiRequestController).Assembly.GetTypes()
		.Where(a => a.GetCustomAttribute<UiRequestAttribute>() != null)
		.ToDictionary(a => a.Name);

	[HttpPost("{requestName}")]
	public async Task<IActionResult> Handle(string requestName, CancellationToken cancellationToken)
	{
		if (!RequestTypes.TryGetValue(requestName, out var requestType))
			return NotFound();

		var access = requestType.GetCustomAttribute<UiRequestAttribute>()!.Access;
		// Only requests marked CanDetermineUser are open to non-administrators; any other access
		// value needs the administrators' role.
		if (access != UiRequestAccess.CanDetermineUser && !authorizationTokenAccessor.Token.IsAdministrator)
			return Forbid();

		using var reader = new StreamReader(Request.Body);
		var request = JsonConvert.DeserializeObject(await reader.ReadToEndAsync(cancellationToken).ConfigureAwait(false), requestType)
			?? throw new ArgumentValidationException("The request is empty.");

		// The response type comes from the request's single IRequest<T> interface. Single throws
		// when the type implements it none or several times.
		var responseType = requestType.GetInterfaces()
			.Single(a => a.IsGenericType && a.GetGenericTypeDefinition() == typeof(IRequest<>))
			.GetGenericArguments()[0];
		var handlerType = typeof(IRequestHandler<,>).MakeGenericType(requestType, responseType);
		var handler = serviceProvider.GetRequiredService(handlerType);

		// DoNotWrapExceptions lets a handler's exception surface as its own type rather than
		// inside a TargetInvocationException.
		var task = (Task)handlerType.GetMethod(nameof(IRequestHandler<IRequest<Unit>, Unit>.Handle))!.Invoke(handler, BindingFlags.DoNotWrapExceptions, null, [request, cancellationToken], null)!;
		await task.ConfigureAwait(false);
		// Result is read by reflection because T is only known at run time. The task has already
		// completed, so reading it does not block.
		return Ok(task.GetType().GetProperty(nameof(Task<object>.Result))!.GetValue(task));
	}
}
