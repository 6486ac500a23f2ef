/*
 * Routes string-named UI events to UnityEvent listeners. Each event name gets one UIEvent, created
 * on its first registration, and SendEvent wraps the sender and payload in a UIEventData before
 * invoking it.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.Events;

public class UIEventSystem : MonoBehaviour {

	private Dictionary<string, UIEvent> eventDictionary = new Dictionary<string, UIEvent>();

	public void RegisterListener(string eventName, UnityAction<UIEventData> listener) {
		UIEvent thisEvent = null;
		if (eventDictionary.TryGetValue (eventName, out thisEvent)) {
			thisEvent.AddListener (listener);
		} else {
			thisEvent = new UIEvent ();
			thisEvent.AddListener (listener);
			eventDictionary.Add (eventName, thisEvent);
		}
	}

	/// <summary>
	/// Removing from an unknown name does nothing; an emptied UIEvent stays in the dictionary.
	/// </summary>
	public void DeregisterListener(string eventName, UnityAction<UIEventData> listener) {
		UIEvent thisEvent = null;
		if(eventDictionary.TryGetValue(eventName, out thisEvent) ) {
			thisEvent.RemoveListener (listener);
		}
	}

	/// <summary>
	/// An event with no registered listeners is dropped without notice.
	/// </summary>
	public void SendEvent(string eventName, object senderObj, object payload) {
		UIEvent thisEvent = null;
		if(eventDictionary.TryGetValue(eventName, out thisEvent)) {
			thisEvent.Invoke (new UIEventData(){ sender = senderObj, value = payload});
		}
	}
}
