/*
 * Why a store request failed: the store's response code and its message.
 */
namespace BrataRen.Framework.Services.Store
{
	public class StoreError
	{
		public readonly int code;
		public readonly string message;

		public StoreError(int code, string message)
		{
			this.code = code;
			this.message = message;
		}
	}
}
