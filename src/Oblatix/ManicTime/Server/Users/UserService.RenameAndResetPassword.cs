using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
    /// <summary>
    /// Service for managing Users.
    /// </summary>
    public partial class UserService : IUserService
    {
        /// <summary>
        /// Go over all users and if more then one user has same username, rename it.
        /// User is renamed by adding "_old" to the end of its username. Further users with
        /// the same username get "_old1", "_old2" etc. This
        /// occurs multiple times on windows authentication when different computers are connected
        /// to same database with different users. With windows authentication the user that matches
        /// the windows user stays active, otherwise the first user is used as active.
        /// </summary>
        /// <param name="cancellationToken"></param>
        public async Task RenameDuplicateUsernames(CancellationToken cancellationToken)
		{
			using (Profiler.Task("UserService.RenameDuplicateUsernames"))
			{
				var dbUsers = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
                // The type test also drops null entries.
                var serverUsers = dbUsers.Where(c => c is ServerUser);

				// Usernames are grouped ignoring case, so "Ann" and "ann" are duplicates. Only
				// groups of two or more are kept.
				var usersByUsername = serverUsers.GroupBy(c => c.Username, StringComparer.OrdinalIgnoreCase)
					.ToDictionary(c => c.Key, c => c.ToArray()).Where(c => c.Value.Length > 1);

				foreach (var (username, users) in usersByUsername)
				{
					var windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows"
						? _windowsUserFinder.Find(username) : null;

					ServerUser activeUser;
					if(windowsUser != null)
					{
						// Throws if two users in the group share the matching Windows user key. No
						// match falls back to the first user.
						activeUser = users.SingleOrDefault(presenceUser => presenceUser.UserKey == windowsUser.UserKey);
                        if (activeUser == null)
						    activeUser = users[0];
					}
					else
						activeUser = users[0];

				    var index = 0;
					foreach (var user in users.Where(c => !Equals(c, activeUser)))
					{
						// Every user but the active one is renamed from its own username. With
						// three "ann" users, one stays "ann" and the others become "ann_old" and
						// "ann_old1".
						var newUsername = user.Username + "_old" + (index != 0 ? index.ToString() : "");
						await _userDatabase.SaveAsync(user.Update(newUsername, user.Name, user.UserKey, null), cancellationToken).ConfigureAwait(false);
						ApplicationLog.WriteInfo("User with id " + user.UserId + " renamed from " + user.Username + " to " + newUsername + ".");
					    index++;
					}
				}
			}
		}

		/// <summary>
		/// Reset password.
		/// </summary>
		/// <param name="manicTimeUser"></param>
		/// <param name="cancellationToken"></param>
		/// <returns>Updated user.</returns>
		public async Task<ServerUser> ResetPasswordAsync(ManicTimeUser manicTimeUser,CancellationToken cancellationToken)
		{

			using (Profiler.Task("UserService.ResetPasswordAsync"))
			{
				// All four values are required.
				if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret) ||
					string.IsNullOrEmpty(manicTimeUser.Password) ||
					string.IsNullOrEmpty(manicTimeUser.Token) ||
					string.IsNullOrEmpty(manicTimeUser.CookieSecret))
				{
					throw new ArgumentException("ResetPassword arguments are missing.");
				}

                var dbUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken).ConfigureAwait(false);

                var dbUser = dbUsers.SingleOrDefault();

			    // Returns null when the user is missing, has no pending reset, or the given secret
			    // differs from the stored one after unprotecting.
			    if (dbUser == null || dbUser.PasswordResetSecret == null ||
				    SecretHasher.Unprotect(dbUser.PasswordResetSecret) != manicTimeUser.PasswordResetSecret)
			    {
				    return null;
			    }

				// The password is hashed, while the token and cookie secret are stored protected
				// so they can be unprotected later.
				var hashedPassword = _passwordHasher.HashPassword(manicTimeUser.Password);

                var token = SecretHasher.Protect(manicTimeUser.Token);
			    var cookieSecret = SecretHasher.Protect(manicTimeUser.CookieSecret);

			    var updatedUser = dbUser.ResetPassword(hashedPassword, token, cookieSecret);

                await _userDatabase.SaveAsync(updatedUser, cancellationToken).ConfigureAwait(false);

			    return updatedUser;
			}
		}

		/// <summary>
		/// Reset password hard. Use it if you can't recover user password otherwise.
		/// </summary>
		/// <param name="manicTimeUser"></param>
		/// <param name="cancellationToken"></param>
		/// <returns>Updated user.</returns>
		public async Task<ServerUser> ResetPasswordHardAsync(ManicTimeUser manicTimeUser,CancellationToken cancellationToken)
		{
			// Unlike ResetPasswordAsync, no reset secret is checked. Returns null only when the
			// user is missing.
			using (Profiler.Task("UserService.ResetPasswordHardAsync"))
			{
				if (string.IsNullOrEmpty(manicTimeUser.Password) || string.IsNullOrEmpty(manicTimeUser.Token) || string.IsNullOrEmpty(manicTimeUser.CookieSecret))
				{
					throw new ArgumentException("ResetPasswordHard arguments are missing.");
				}

                var dbUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken).ConfigureAwait(false);
                var dbUser = dbUsers.SingleOrDefault();
                if (dbUser == null)
			    {
				    return null;
			    }

				var hashedPassword = _passwordHasher.HashPassword(manicTimeUser.Password);

			    var token = SecretHasher.Protect(manicTimeUser.Token);
			    var cookieSecret = SecretHasher.Protect(manicTimeUser.CookieSecret);

			    var updatedUser = dbUser.ResetPasswordHard(hashedPassword, token, cookieSecret);

                await _userDatabase.SaveAsync(updatedUser, cancellationToken).ConfigureAwait(false);

				return updatedUser;
			}
		}
    }
}
