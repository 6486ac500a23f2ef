/*
 * Polls the mouse each frame and sends "LeftMouseDown" when the left button goes down and
 * "LeftMouseUp" when it comes up to every receiver bound to that action, in binding order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrataRen.CityMerge.Controls
{
    public class InputManager : Singleton<InputManager>
    {
        readonly Dictionary<string, List<IActionReceiver>> receivers = new Dictionary<string, List<IActionReceiver>>();

        public void BindReceiver(string actionID, IActionReceiver receiver)
        {
            List<IActionReceiver> list;
            if (!receivers.TryGetValue(actionID, out list))
                receivers[actionID] = list = new List<IActionReceiver>();
            if (!list.Contains(receiver))
                list.Add(receiver);
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0))
                Send("LeftMouseDown");
            if (Input.GetMouseButtonUp(0))
                Send("LeftMouseUp");
        }

        void Send(string actionID)
        {
            List<IActionReceiver> list;
            if (!receivers.TryGetValue(actionID, out list))
                return;
            var current = EventSystem.current;
            if (current == null)
                current = FindObjectOfType<EventSystem>();
            if (current == null)
                current = new GameObject("EventSystem").AddComponent<EventSystem>();
            foreach (var receiver in list.ToArray())
                receiver.OnActionTrigger(actionID, current);
        }
    }
}
