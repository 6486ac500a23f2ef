/*
 * The service that names the player: a stable user id, and the advertising id where the platform has one.
 */
namespace BrataRen.Framework.Services.UserService
{
	public interface IUserService : IProvider
	{
		string GetUserID();
		string GetIDFA();
	}
}
