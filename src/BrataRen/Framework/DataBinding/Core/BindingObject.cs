/*
 * Watches one path of a binding context from plain code: its listeners hear every SetValue on the path.
 */
using System;

namespace BrataRen.Framework.DataBinding.Core
{
	public class BindingObject
	{
		private string path;
		private DataContext context;

		public void Init(string path, DataContext context)
		{
			this.path = path;
			this.context = context;
		}

		public void RegisterValueChangedListener(Action<object> listener)
		{
			context.AddListener(path, listener);
		}

		public T GetValue<T>()
		{
			return context.GetValue<T>(path);
		}
	}
}
