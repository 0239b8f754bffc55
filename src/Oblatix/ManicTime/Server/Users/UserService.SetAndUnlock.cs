/*
 * Updates single stored user records: a mail error, the primary team, and unlocking a locked
 * account with new credentials, plus a per-user Active Directory name refresh. Each method loads
 * the user from _userDatabase, applies the change through the user's own Set or Unlock method, and
 * saves the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
	public partial class UserService : IUserService
	{
		public async Task SetMailErrorAsync(int userId, string mailError, CancellationToken cancellationToken)
		{
			using var p = Profiler.Task("UserService.SetMailErrorAsync");

			var u = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
			// A missing user throws, and only users of type "ManicTime" that still hold a lock
			// secret may receive a mail error.
			if (u == null) throw new ArgumentException($"User with id {userId} could not be found.");
			if (u.UserType != "ManicTime") throw new InvalidOperationException("Invalid user type");
			if (string.IsNullOrEmpty(u.LockSecret)) throw new InvalidOperationException("Invalid user active status.");

			u = u.SetMailError(mailError);
			await _userDatabase.SaveAsync(u, cancellationToken).ConfigureAwait(false);
		}
		
		public async Task<ServerUser> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken)
		{
			using var p = Profiler.Task("UserService.SetPrimaryTeamAsync");
			
			var u = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
			// Unlike SetMailErrorAsync, a missing user yields null rather than an exception.
			if (u == null) return null;

			u = u.SetPrimaryTeamId(primaryTeamId);
			return await _userDatabase.SaveAsync(u, cancellationToken).ConfigureAwait(false);
		}

		public async Task<ServerUser> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken)
		{
			using var p = Profiler.Task("UserService.UnlockUserAsync");
			
			// The cast throws InvalidCastException if the source is not a ManicTimeUser.
			var loginModel = (ManicTimeUser)user;
			if (string.IsNullOrEmpty(loginModel.LockSecret) || string.IsNullOrEmpty(loginModel.Password) || string.IsNullOrEmpty(loginModel.Token) || string.IsNullOrEmpty(loginModel.CookieSecret))
				throw new ArgumentException("UnlockUser arguments are missing.");

			// This lookup passes CancellationToken.None, so only the later save honours the
			// caller's token.
			var dbUser = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(loginModel.UserType, loginModel.UserKey), CancellationToken.None).ConfigureAwait(false)).SingleOrDefault();
			// Returns null both when no user matches and when the stored user has no lock secret.
			if (dbUser?.LockSecret == null) return null;

			// The stored lock secret is protected, so it is unprotected before comparison with the
			// plain value; a mismatch returns null.
			if (SecretHasher.Unprotect(dbUser.LockSecret) != loginModel.LockSecret) return null;
			
			var hashedPassword = _passwordHasher.HashPassword(loginModel.Password);
			var token = SecretHasher.Protect(loginModel.Token);
			var cookieSecret = SecretHasher.Protect(loginModel.CookieSecret);
			
			var savedUser = dbUser.Unlock(hashedPassword, token, cookieSecret);
			return await _userDatabase.SaveAsync(savedUser, cancellationToken).ConfigureAwait(false);
		}

		public async Task UpdateNamesFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
		{
			using var p = Profiler.Task("UserService.UpdateNamesFromActiveDirectory");

			// Each user goes through its own single-element call, awaited in turn, so updates run
			// one after another.
			foreach (var user in users)
				await UpdateUserDetailsFromActiveDirectoryAsync([user], cancellationToken).ConfigureAwait(false);
		}
	}
}
