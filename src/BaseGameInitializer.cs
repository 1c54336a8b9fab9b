using System.Collections.Generic;
using QuameVio.Lannodex;
using UnityEngine;

/// <summary>
/// The configuration of the level about to be played (its index, its mode, the boosters it starts
/// with); it also starts the services that the first scene holds, once the player has started.
/// </summary>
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

	/// <summary>
	/// Starts the services that the first scene holds, once the player has started: the rewarded
	/// videos with the constants' rules, the deeplinks, and the save's cloud sync.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	private static void StartServices()
	{
		Sony.Advertising advertising = Object.FindObjectOfType<Sony.Advertising>();
		if (advertising != null)
		{
			advertising.Init();
			Sony.Advertising.SetDisplayRulesAndInitRewardedVideo(Sony.AdDisplayRules.FromConstants());
		}
		Sony.Deeplinks deeplinks = Object.FindObjectOfType<Sony.Deeplinks>();
		if (deeplinks != null)
		{
			deeplinks.Init();
		}
		if (LannodexSaveService.Instance != null)
		{
			LannodexSaveService.Instance.SyncPlayerData();
		}
	}

	/// <summary>Loads the gameplay scene, which plays the configured level.</summary>
	public static void PlayLevel(string gameplaySceneName)
	{
		QuameVio.BubbleShooter.LoadingScreen.LoadLevel(gameplaySceneName);
	}
}
