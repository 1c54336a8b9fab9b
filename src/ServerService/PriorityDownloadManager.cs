using System.Collections;
using System.IO;
using QuameVio.ServerService;

namespace ServerService
{
	/// <summary>
	/// Hands back a file that is already on the device at once; else downloads it from the CDN into
	/// the download folder and calls back on the next frame with its local path.
	/// </summary>
	public class PriorityDownloadManager : IPriorityDownloadManager
	{
		private static readonly PriorityDownloadManager s_instance = new PriorityDownloadManager();

		public static IPriorityDownloadManager Instance
		{
			get { return s_instance; }
		}

		public void GetLocalPathAsync(DownloadRequest request)
		{
			string local = DownloadManager.Instance.GetLocalPath(request.fileName);
			if (local != null)
			{
				request.callback(new CdnResult { Success = true, LocalPath = local });
				return;
			}
			CoroutineRunner.Instance.StartCoroutine(Download(request));
		}

		private static IEnumerator Download(DownloadRequest request)
		{
			yield return null;
			CdnResult result = new CdnResult();
			Servers.Cdn cdn = DownloadManager.OpenCdn();
			byte[] bytes = cdn != null ? cdn.Fetch(request.fileName) : null;
			if (bytes == null)
			{
				result.Error = "The CDN has no " + request.fileName;
			}
			else
			{
				Directory.CreateDirectory(DownloadManager.DownloadFolder);
				result.LocalPath = Path.Combine(DownloadManager.DownloadFolder, Path.GetFileName(request.fileName));
				File.WriteAllBytes(result.LocalPath, bytes);
				result.Success = true;
			}
			request.callback(result);
		}
	}
}
