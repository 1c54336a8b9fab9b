namespace QuameVio.Lannodex
{
	/// <summary>Steps of the new-player funnel, for analytics.</summary>
	public enum FunnelEvents
	{
		COLLECTION_SCREEN_LOADED,
		PRELEVELPOPUP_LOADED,
		PRELEVELPOPUP_PLAYCLICKED,
		WIN_FIRST_LEVEL,
	}
}
