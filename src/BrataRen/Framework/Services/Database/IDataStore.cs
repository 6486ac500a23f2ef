/*
 * The key-value store of player flags and scalars. Setters write through to the backend at once
 * unless autosave is false, in which case the value waits in memory for PersistData.
 */
namespace BrataRen.Framework.Services.Database
{
	public interface IWDataStore
	{
		void SetBool(string key, bool value, bool autosave = true);
		void SetFloat(string key, float value, bool autosave = true);
		void SetString(string key, string value, bool autosave = true);
	}

	public interface IDataStore : IProvider, IWDataStore
	{
		bool HasKey(string key);
		bool GetBool(string key, bool defaultValue = false);
		float GetFloat(string key, float defaultValue = 0f);
		string GetString(string key, string defaultValue = null);
		void PersistData();
	}
}
