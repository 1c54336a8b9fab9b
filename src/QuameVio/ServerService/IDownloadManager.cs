namespace QuameVio.ServerService
{
	/// <summary>The content downloaded from the CDN to the device.</summary>
	public interface IDownloadManager
	{
		/// <summary>Where the file lies on the device; null when it has not been downloaded.</summary>
		string GetLocalPath(string fileName);
	}
}
