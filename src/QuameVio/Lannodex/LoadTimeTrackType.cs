namespace QuameVio.Lannodex
{
	/// <summary>A scene change whose load time is tracked: from scene, to scene.</summary>
	public enum LoadTimeTrackType
	{
		COLLECTION_FRIEND,
		COLLECTION_GAME,
		FRIEND_COLLECTION,
		GAME_COLLECTION,
		GAME_GAME,
		GAME_MINIMAP,
	}
}
