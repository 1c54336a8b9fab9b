using System;

namespace ServerService
{
	/// <summary>A file to fetch from the CDN and who to tell when it is there.</summary>
	public class DownloadRequest
	{
		public readonly string fileName;
		public readonly Action<CdnResult> callback;

		public DownloadRequest(string fileName, Action<CdnResult> callback)
		{
			this.fileName = fileName;
			this.callback = callback;
		}
	}
}
