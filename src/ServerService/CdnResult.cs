namespace ServerService
{
	/// <summary>The outcome of a CDN download: the local copy's path, or the error.</summary>
	public class CdnResult
	{
		public bool Success;
		public string LocalPath;
		public string Error;
	}
}
