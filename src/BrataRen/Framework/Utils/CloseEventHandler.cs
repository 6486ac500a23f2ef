/*
 * A one-shot handler run when a panel is closed (InfoPanelController.AddCloseEventHandler).
 */
namespace BrataRen.Framework.Utils
{
    public delegate void CloseEventHandler();
}
