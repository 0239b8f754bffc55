namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// What a user may do to another user.
/// </summary>
public enum ServerUserOperation
{
	Edit,
	ResetPassword,
	Archive,
	Unarchive,
	Delete
}

/// <summary>
/// The operations allowed on one user: under ManicTime sign-in a ManicTime user's password may be reset; nobody
/// archives or deletes themselves; an archived user comes back only below the licence's user limit.
/// </summary>
public class UserAllowedOperationsBuilder(string authenticationType, int currentUserId, bool isUserCountBelowLicenseLimit)
{
	public IReadOnlySet<ServerUserOperation> Build(ServerUser user)
	{
		var operations = new HashSet<ServerUserOperation>();
		if (user.Deleted)
			return operations;

		operations.Add(ServerUserOperation.Edit);
		if (authenticationType == "ManicTime" && user.UserType == "ManicTime")
			operations.Add(ServerUserOperation.ResetPassword);
		if (user.UserId != currentUserId)
		{
			operations.Add(ServerUserOperation.Delete);
			if (!user.Archived)
				operations.Add(ServerUserOperation.Archive);
			else if (isUserCountBelowLicenseLimit)
				operations.Add(ServerUserOperation.Unarchive);
		}

		return operations;
	}
}

public class UsersAllowedOperationsBuilder(UserAllowedOperationsBuilder userBuilder)
{
	public IReadOnlySet<ServerUserOperation> Build(ServerUser user) => userBuilder.Build(user);
}

public interface IUserService;
