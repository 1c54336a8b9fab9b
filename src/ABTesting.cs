/// <summary>
/// The A/B test values the player is in, read from the game constants. A level's shot count is
/// overridden by the constant AB_LEVEL_BUBBLES_ followed by the level number, when there is one.
/// </summary>
public class ABTesting
{
	public static ABTesting Instance { get; } = new ABTesting();

	public int? GetBubbles(int levelNumber)
	{
		int bubbles;
		return GameConstants.TryGetInt("AB_LEVEL_BUBBLES_" + levelNumber, out bubbles) ? bubbles : (int?)null;
	}
}
