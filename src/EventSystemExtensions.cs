/*
 * current.IsUIObject(): whether the pointer is over an object on the UI layer (see Utils.IsUIObject).
 */
using UnityEngine.EventSystems;

public static class EventSystemExtensions
{
    public static bool IsUIObject(this EventSystem current)
    {
        return Utils.IsUIObject(current);
    }
}
