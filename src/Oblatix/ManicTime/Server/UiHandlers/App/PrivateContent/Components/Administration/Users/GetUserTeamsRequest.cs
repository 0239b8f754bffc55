using Oblatix.ManicTime.Shared.Ui;
using Oblatix.ManicTime.Shared.Mediator;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Users
{
	/// <summary>
	/// Gets the teams of the given user.
	/// </summary>
	[UiRequest(UiRequestAccess.EditWorktimeSettings)]
	public record GetUserTeamsRequest(int UserId)
		: IRequest<GetUserTeamsResponse>;
}
