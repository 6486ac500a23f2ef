/*
 * A named binding context: values kept by dotted path ("achievements_item.3.displayName"). SetValue
 * stores a value and tells the listeners of that path at once; GetValue gives default for an unset
 * path and converts the value the way UIEventData does.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BrataRen.Framework.DataBinding.Core
{
	public class DataContext
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();
		private readonly Dictionary<string, List<Action<object>>> listeners = new Dictionary<string, List<Action<object>>>();

		public string Name { get; private set; }

		public DataContext(string name)
		{
			Name = name;
		}

		public T GetValue<T>(string path)
		{
			object value;
			return values.TryGetValue(path, out value) ? new UIEventData { value = value }.GetValue<T>() : default(T);
		}

		public void SetValue(string path, object value)
		{
			values[path] = value;
			List<Action<object>> pathListeners;
			if (listeners.TryGetValue(path, out pathListeners))
			{
				foreach (var listener in pathListeners.ToArray())
				{
					listener(value);
				}
			}
		}

		public void AddListener(string path, Action<object> listener)
		{
			List<Action<object>> pathListeners;
			if (!listeners.TryGetValue(path, out pathListeners))
			{
				pathListeners = new List<Action<object>>();
				listeners[path] = pathListeners;
			}
			pathListeners.Add(listener);
		}

		/// <summary>
		/// Writes each item's public fields and properties to basePath.index.name, leaving the other
		/// values under basePath as they are, and returns the item paths (basePath.0, basePath.1 ...)
		/// to be stored at the list path.
		/// </summary>
		public List<string> LoadObjectListIntoContext(List<object> items, string basePath)
		{
			var paths = new List<string>();
			for (int i = 0; i < items.Count; i++)
			{
				string itemPath = basePath + "." + i;
				var type = items[i].GetType();
				foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					SetValue(itemPath + "." + field.Name, field.GetValue(items[i]));
				}
				foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					if (property.CanRead && property.GetIndexParameters().Length == 0)
					{
						SetValue(itemPath + "." + property.Name, property.GetValue(items[i], null));
					}
				}
				paths.Add(itemPath);
			}
			return paths;
		}
	}
}
