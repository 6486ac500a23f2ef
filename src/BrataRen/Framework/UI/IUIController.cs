/*
 * A panel controller: told by UINavigationController when its view is pushed and when it is closed.
 */
namespace BrataRen.Framework.UI
{
	public interface IUIController
	{
		void OnViewAppear();
		void OnViewDisappear();
	}
}
