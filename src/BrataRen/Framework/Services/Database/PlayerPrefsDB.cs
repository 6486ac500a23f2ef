/*
 * An IDataStore over the engine's PlayerPrefs: bools are kept as ints 0/1. A setter with autosave
 * true saves PlayerPrefs at once; with autosave false the value stays in the PlayerPrefs cache until
 * PersistData saves. The game passes encrypt false; values are kept plain either way, since the only
 * cipher at hand (the analytics Crypter) has no usable key here and pads with random bytes.
 */
using UnityEngine;

namespace BrataRen.Framework.Services.Database
{
	public class PlayerPrefsDB : IDataStore
	{
		public PlayerPrefsDB(bool encrypt)
		{
		}

		public void Awake() { }
		public void Start() { }
		public void Destroy() { }

		public bool HasKey(string key)
		{
			return PlayerPrefs.HasKey(key);
		}

		public bool GetBool(string key, bool defaultValue = false)
		{
			return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
		}

		public float GetFloat(string key, float defaultValue = 0f)
		{
			return PlayerPrefs.GetFloat(key, defaultValue);
		}

		public string GetString(string key, string defaultValue = null)
		{
			return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : defaultValue;
		}

		public void SetBool(string key, bool value, bool autosave = true)
		{
			PlayerPrefs.SetInt(key, value ? 1 : 0);
			Save(autosave);
		}

		public void SetFloat(string key, float value, bool autosave = true)
		{
			PlayerPrefs.SetFloat(key, value);
			Save(autosave);
		}

		public void SetString(string key, string value, bool autosave = true)
		{
			PlayerPrefs.SetString(key, value);
			Save(autosave);
		}

		public void PersistData()
		{
			PlayerPrefs.Save();
		}

		private void Save(bool autosave)
		{
			if (autosave)
			{
				PlayerPrefs.Save();
			}
		}
	}
}
