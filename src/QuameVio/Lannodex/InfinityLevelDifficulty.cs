namespace QuameVio.Lannodex
{
	/// <summary>How hard a challenge (infinity) level is.</summary>
	public enum InfinityLevelDifficulty
	{
		Easy,
		Medium,
		Hard,
	}
}
