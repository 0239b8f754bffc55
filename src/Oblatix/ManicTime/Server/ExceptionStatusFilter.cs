using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Oblatix.ManicTime.Shared;

namespace Oblatix.ManicTime.Server;

/// <summary>
/// Answers the exceptions that name a client's fault with their status code and message.
/// </summary>
public class ExceptionStatusFilter : IExceptionFilter
{
	public void OnException(ExceptionContext context)
	{
		int? status = context.Exception switch
		{
			ArgumentValidationException or OperationValidationException => StatusCodes.Status400BadRequest,
			NotFoundException => StatusCodes.Status404NotFound,
			UnauthorizedAccessException => StatusCodes.Status403Forbidden,
			_ => null
		};
		if (status == null)
			return;

		context.Result = new ObjectResult(new { message = context.Exception.Message }) { StatusCode = status };
		context.ExceptionHandled = true;
	}
}
