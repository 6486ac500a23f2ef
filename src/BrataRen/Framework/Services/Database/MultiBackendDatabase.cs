/*
 * One IDataStore over several backends: a read comes from the first backend that has the key (else
 * the default), a write and PersistData go to every backend.
 */
namespace BrataRen.Framework.Services.Database
{
	public class MultiBackendDatabase : IDataStore
	{
		/// <summary>
		/// Order matters: for reads, an earlier backend that has a key wins over a later one.
		/// </summary>
		private readonly IDataStore[] backends;

		/// <summary>
		/// With no backends, HasKey is false, reads give the default and writes do nothing.
		/// </summary>
		public MultiBackendDatabase(params IDataStore[] backends)
		{
			this.backends = backends;
		}

		/// <summary>
		/// Lifecycle calls reach the backends in array order.
		/// </summary>
		public void Awake()
		{
			foreach (var backend in backends) backend.Awake();
		}

		public void Start()
		{
			foreach (var backend in backends) backend.Start();
		}

		public void Destroy()
		{
			foreach (var backend in backends) backend.Destroy();
		}

		/// <summary>
		/// Returns the first backend whose HasKey is true, or null; with backends A and B and the
		/// key only in B, B answers.
		/// </summary>
		private IDataStore Find(string key)
		{
			foreach (var backend in backends)
			{
				if (backend.HasKey(key)) return backend;
			}
			return null;
		}

		public bool HasKey(string key)
		{
			return Find(key) != null;
		}

		public bool GetBool(string key, bool defaultValue = false)
		{
			var backend = Find(key);
			return backend != null ? backend.GetBool(key, defaultValue) : defaultValue;
		}

		public float GetFloat(string key, float defaultValue = 0f)
		{
			var backend = Find(key);
			return backend != null ? backend.GetFloat(key, defaultValue) : defaultValue;
		}

		public string GetString(string key, string defaultValue = null)
		{
			var backend = Find(key);
			return backend != null ? backend.GetString(key, defaultValue) : defaultValue;
		}

		public void SetBool(string key, bool value, bool autosave = true)
		{
			// The same value and autosave flag go to every backend, so each follows its own saving
			// rule.
			foreach (var backend in backends) backend.SetBool(key, value, autosave);
		}

		public void SetFloat(string key, float value, bool autosave = true)
		{
			foreach (var backend in backends) backend.SetFloat(key, value, autosave);
		}

		public void SetString(string key, string value, bool autosave = true)
		{
			foreach (var backend in backends) backend.SetString(key, value, autosave);
		}

		public void PersistData()
		{
			foreach (var backend in backends) backend.PersistData();
		}
	}
}
