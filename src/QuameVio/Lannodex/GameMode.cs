namespace QuameVio.Lannodex
{
	/// <summary>What a level asks of the player; level files name it as text.</summary>
	public enum GameMode
	{
		PopBubbles,
		RescueMivilin,
		BossOnly,
		BossWithNpc,
	}
}
