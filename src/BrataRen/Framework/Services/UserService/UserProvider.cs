/*
 * The player's id: a device id made once and kept in PlayerPrefs, used until a data store is
 * registered; from then on the id kept in the data store (seeded with the device id), so it stays
 * the same across runs. No advertising id is available, so GetIDFA returns an empty string.
 */
using System;
using BrataRen.Framework.Services.Database;
using UnityEngine;

namespace BrataRen.Framework.Services.UserService
{
	public class UserProvider : IUserService, IHasOPDependency<IDataStore>
	{
		private const string DEVICE_ID_KEY = "device_id";
		private const string USER_ID_KEY = "user_id";

		private IDataStore dataStore;

		public void Awake() { }
		public void Start() { }
		public void Destroy() { }

		public void RegisterProvider(IDataStore provider)
		{
			dataStore = provider;
		}

		public string GetUserID()
		{
			if (dataStore == null)
			{
				return GetDeviceID();
			}
			if (!dataStore.HasKey(USER_ID_KEY))
			{
				dataStore.SetString(USER_ID_KEY, GetDeviceID());
			}
			return dataStore.GetString(USER_ID_KEY);
		}

		public string GetIDFA()
		{
			return string.Empty;
		}

		private static string GetDeviceID()
		{
			if (!PlayerPrefs.HasKey(DEVICE_ID_KEY))
			{
				PlayerPrefs.SetString(DEVICE_ID_KEY, Guid.NewGuid().ToString("N"));
				PlayerPrefs.Save();
			}
			return PlayerPrefs.GetString(DEVICE_ID_KEY);
		}
	}
}
