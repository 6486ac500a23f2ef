/*
 * Boot-time configuration: named contexts, each a table of keyed values, filled once through
 * ContextBuilder before the services are built and read back by them.
 */
using System.Collections.Generic;

namespace BrataRen.Framework.Context
{
	public class Context
	{
		private static Context instance;

		private readonly Dictionary<string, Dictionary<string, object>> contexts = new Dictionary<string, Dictionary<string, object>>();

		public static Context GetInstance()
		{
			if (instance == null)
			{
				instance = new Context();
			}
			return instance;
		}

		public bool HasContext(string contextName)
		{
			return contexts.ContainsKey(contextName);
		}

		public bool ContainsData(string contextName, string key)
		{
			return HasContext(contextName) && contexts[contextName].ContainsKey(key);
		}

		public object GetData(string contextName, string key)
		{
			return ContainsData(contextName, key) ? contexts[contextName][key] : null;
		}

		internal Dictionary<string, object> OpenContext(string contextName)
		{
			if (!HasContext(contextName))
			{
				contexts[contextName] = new Dictionary<string, object>();
			}
			return contexts[contextName];
		}
	}

	public class ContextBuilder
	{
		private Dictionary<string, object> current;

		public static ContextBuilder Create()
		{
			return new ContextBuilder();
		}

		public ContextBuilder BeginContext(string contextName)
		{
			current = Context.GetInstance().OpenContext(contextName);
			return this;
		}

		/// <summary>
		/// With overwrite false a key that is already set keeps its value.
		/// </summary>
		public ContextBuilder PutData(string key, object value, bool overwrite)
		{
			if (overwrite || !current.ContainsKey(key))
			{
				current[key] = value;
			}
			return this;
		}

		public ContextBuilder EndContext()
		{
			current = null;
			return this;
		}
	}
}
