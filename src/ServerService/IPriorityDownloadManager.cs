namespace ServerService
{
	/// <summary>Fetches one file from the CDN ahead of the rest and reports where it is.</summary>
	public interface IPriorityDownloadManager
	{
		void GetLocalPathAsync(DownloadRequest request);
	}
}
