using System.IO;
using Newtonsoft.Json;
using QuameVio.ExampleProject;
using UnityEngine;

namespace QuameVio
{
	/// <summary>
	/// Keeps a player's save on the device: one file per user under the persistent data folder. The
	/// save is read when the service wakes (a new one is made when there is none) and written by Save.
	/// The user is the device until SetUser names another.
	/// </summary>
	public abstract class BaseSaveService<T> : MonoBehaviour where T : PlayerData
	{
		private const string USER_KEY = "SaveService_UserId";

		private T m_playerData;

		public string userId { get; private set; }

		public T playerData
		{
			get
			{
				if (m_playerData == null)
				{
					Load();
				}
				return m_playerData;
			}
			protected set { m_playerData = value; }
		}

		public abstract T GetNewSave();

		private void Awake()
		{
			Load();
		}

		/// <summary>From now on the save belongs to this user: the file on the device moves to their name.</summary>
		public void SetUser(string id)
		{
			string previousPath = SavePath();
			userId = id;
			PlayerPrefs.SetString(USER_KEY, id);
			PlayerPrefs.Save();
			if (File.Exists(previousPath) && previousPath != SavePath())
			{
				File.Move(previousPath, SavePath(), true);
			}
		}

		/// <summary>Writes the save to the device.</summary>
		public virtual void Save()
		{
			File.WriteAllText(SavePath(), JsonConvert.SerializeObject(playerData, Formatting.Indented));
		}

		private void Load()
		{
			userId = PlayerPrefs.GetString(USER_KEY, SystemInfo.deviceUniqueIdentifier);
			string path = SavePath();
			m_playerData = File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : GetNewSave();
		}

		private string SavePath()
		{
			return Path.Combine(Application.persistentDataPath, "save_" + userId + ".json");
		}
	}
}
