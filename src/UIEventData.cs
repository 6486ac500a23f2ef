/*
 * Payload passed through UIEventSystem, holding a sender and a value that can each be read back as
 * a requested type.
 */
using UnityEngine.Events;

public class UIEventData
{
	public object sender;
	public object value;

	/// <summary>
	/// Returns the object directly when it already is T and default(T) for null. Otherwise it tries
	/// Convert.ChangeType, so an int 5 read as float gives 5f. A failed cast is rethrown as
	/// InvalidCastException naming the value and the target type.
	/// </summary>
	private T TryConvert <T>(object target){

		//Unboxing will cause exception below
		if(target is T) {
			return (T)target;
		}

		try{
			if(target == null)
				return default(T);
					
			return (T)System.Convert.ChangeType(target, typeof(T));
		}
		catch(System.InvalidCastException){
			throw new System.InvalidCastException(string.Format("Can't cast value '{0}' of event to type '{1}'", target, typeof(T)));
		}
	}

	public T GetSender<T>() {
		return TryConvert<T>(this.sender);
	}

	public T GetValue<T>() {
		return TryConvert<T>(this.value);
	}
}

public class UIEvent : UnityEvent<UIEventData> {

}
