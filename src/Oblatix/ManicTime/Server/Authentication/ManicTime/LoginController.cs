/*
 * Checks a posted username and password against the ManicTime users and, on success, signs the
 * user in with the cookie scheme.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime;

public record LoginModel(string Username, string Password);

[Route("ui-api/login")]
public class LoginController(IUserDatabase userDatabase, PasswordHasher passwordHasher) : Controller
{
	/// <summary>
	/// Signs a ManicTime user in with its password and sets the sign-in cookie.
	/// </summary>
	[HttpPost]
	public async Task<IActionResult> Login([FromBody] LoginModel model, CancellationToken cancellationToken)
	{
		// Looks the user up by type "ManicTime" and lowercased username, with a null name sent as
		// "". If more than one user matches, SingleOrDefault throws.
		var user = (await userDatabase.GetAsync(
				UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", model.Username?.ToLowerInvariant() ?? ""),
				cancellationToken).ConfigureAwait(false))
			.SingleOrDefault();

		// An unknown, archived, disabled or locked user (LockSecret set) and a wrong password all
		// get the same 401, so the caller cannot tell them apart.
		if (user == null || user.Archived || !user.IsEnabled || user.LockSecret != null || !passwordHasher.VerifyPassword(user.Password, model.Password ?? ""))
			return Unauthorized();

		// The identity's authentication type is the cookie scheme, so the principal counts as
		// authenticated. NameIdentifier holds the user id as text.
		var identity = new ClaimsIdentity(
			[new Claim(ClaimTypes.NameIdentifier, user.UserId.ToString()), new Claim(ClaimTypes.Name, user.Username)],
			CookieAuthenticationDefaults.AuthenticationScheme);
		// The cookie handler writes the sign-in cookie into this response.
		await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity)).ConfigureAwait(false);
		return Ok();
	}
}
