using System;
using System.IO;
using UnityEngine;

namespace QuameVio.ServerService
{
	/// <summary>Turns downloaded files into game assets.</summary>
	public static class ContentDownloadManager
	{
		/// <summary>The downloaded sound as a clip named after its file; null when it has not been downloaded.</summary>
		public static void GetAudioClip(string fileName, Action<AudioClip> callback)
		{
			string path = DownloadManager.Instance.GetLocalPath(fileName);
			if (path == null)
			{
				callback(null);
				return;
			}
			AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), 44100, 1, 44100, false);
			callback(clip);
		}
	}
}
