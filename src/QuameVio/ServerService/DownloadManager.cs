using System.IO;
using UnityEngine;

namespace QuameVio.ServerService
{
	/// <summary>
	/// Keeps the device's copy of the CDN's content in the "downloads" folder under the persistent
	/// data. When it starts it fetches every file the CDN serves (the CDN's folder is the game
	/// constant CDN_FOLDER, under the persistent data).
	/// </summary>
	public class DownloadManager : IDownloadManager
	{
		private static DownloadManager s_instance;
		private static string s_root;

		public static IDownloadManager Instance
		{
			get
			{
				if (s_instance == null || s_root != Application.persistentDataPath)
				{
					s_root = Application.persistentDataPath;
					s_instance = new DownloadManager();
					s_instance.Sync();
				}
				return s_instance;
			}
		}

		internal static string DownloadFolder
		{
			get { return Path.Combine(Application.persistentDataPath, "downloads"); }
		}

		public string GetLocalPath(string fileName)
		{
			string path = Path.Combine(DownloadFolder, Path.GetFileName(fileName));
			return File.Exists(path) ? path : null;
		}

		/// <summary>The CDN that the constant CDN_FOLDER names; null when none is set.</summary>
		internal static Servers.Cdn OpenCdn()
		{
			string cdnFolder;
			if (!GameConstants.TryGetString("CDN_FOLDER", out cdnFolder))
			{
				LogIt.Warn("DownloadManager", "No CDN to download from");
				return null;
			}
			return new Servers.Cdn(Path.Combine(Application.persistentDataPath, cdnFolder));
		}

		private void Sync()
		{
			Servers.Cdn cdn = OpenCdn();
			if (cdn == null)
			{
				return;
			}
			Directory.CreateDirectory(DownloadFolder);
			foreach (string fileName in cdn.Files())
			{
				File.WriteAllBytes(Path.Combine(DownloadFolder, fileName), cdn.Fetch(fileName));
			}
		}
	}
}
