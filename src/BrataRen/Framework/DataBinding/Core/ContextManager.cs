/*
 * The registry of binding contexts by name. Binding components may wake before their context is
 * registered; RefreshContextComponents tells them to look their context up again.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.Framework.DataBinding.Core
{
	public class ContextManager
	{
		private static ContextManager inst;

		private readonly Dictionary<string, DataContext> contexts = new Dictionary<string, DataContext>();

		public event Action ContextsRefreshed;

		public static ContextManager Inst
		{
			get
			{
				if (inst == null)
				{
					inst = new ContextManager();
				}
				return inst;
			}
		}

		public DataContext this[string name]
		{
			get
			{
				DataContext context;
				return contexts.TryGetValue(name, out context) ? context : null;
			}
		}

		public void RegisterContext(DataContext context)
		{
			contexts[context.Name] = context;
		}

		public void RefreshContextComponents()
		{
			if (ContextsRefreshed != null)
			{
				ContextsRefreshed();
			}
		}
	}
}
