namespace QuameVio.GameplayInputManager
{
	/// <summary>
	/// The shooter's input manager. The launcher reads the input itself; the gameplay files only
	/// name this type in an alias.
	/// </summary>
	public static class BubbleShooterInputManager
	{
	}
}
