/// <summary>The version of the game's build.</summary>
public static class CurrentBundleVersion
{
	public const string version = "1.0.0";
}
