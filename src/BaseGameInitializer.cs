using System.Collections.Generic;

/// <summary>The configuration of the level about to be played (its index, its mode, the boosters it starts with).</summary>
public class BaseGameInitializer
{
	private static readonly Dictionary<string, object> s_levelConfiguration = new Dictionary<string, object>();

	public static void SetLevelConfiguration(string key, object value)
	{
		s_levelConfiguration[key] = value;
	}

	/// <summary>The value set under the key, or the default when none of that type is.</summary>
	public static T GetLevelConfiguration<T>(string key, T defaultValue = default(T))
	{
		object value;
		return s_levelConfiguration.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
	}

	/// <summary>Loads the gameplay scene, which plays the configured level.</summary>
	public static void PlayLevel(string gameplaySceneName)
	{
		QuameVio.BubbleShooter.LoadingScreen.LoadLevel(gameplaySceneName);
	}
}
