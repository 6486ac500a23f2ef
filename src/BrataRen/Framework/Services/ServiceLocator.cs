/*
 * Keeps the booted game services by the type they were registered under. Boot registers every
 * provider first, then calls Awake on all of them and Start on all of them, in insertion order, so
 * a provider's Start can already look up any other service.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.Framework.Services
{
	public interface IProvider
	{
		void Awake();
		void Start();
		void Destroy();
	}

	public interface IHasOPDependency<T>
	{
		void RegisterProvider(T provider);
	}

	public class ServiceLocator
	{
		public static ServiceLocator Instance { get; private set; }

		private readonly Dictionary<Type, IProvider> providers = new Dictionary<Type, IProvider>();
		private readonly List<IProvider> bootOrder = new List<IProvider>();

		public static void Boot(Dictionary<Type, IProvider> serviceProviders)
		{
			Instance = new ServiceLocator();
			foreach (var pair in serviceProviders)
			{
				Instance.providers[pair.Key] = pair.Value;
				Instance.bootOrder.Add(pair.Value);
			}
			foreach (var provider in Instance.bootOrder)
			{
				provider.Awake();
			}
			foreach (var provider in Instance.bootOrder)
			{
				provider.Start();
			}
		}

		public T GetService<T>()
		{
			IProvider provider;
			return providers.TryGetValue(typeof(T), out provider) ? (T)provider : default(T);
		}

		public bool HasService<T>()
		{
			return providers.ContainsKey(typeof(T));
		}
	}
}
