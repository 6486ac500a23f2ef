/*
 * Receives the input actions ("LeftMouseDown", "LeftMouseUp" ...) it was bound to on the InputManager.
 */
using UnityEngine.EventSystems;

namespace BrataRen.CityMerge.Controls
{
    public interface IActionReceiver
    {
        bool OnActionTrigger(string actionID, EventSystem current);
        bool OnActionEnd(string actionID, EventSystem current);
    }
}
