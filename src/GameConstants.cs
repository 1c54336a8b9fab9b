using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The game's tuning values, by name, as the server delivers them. They arrive once the player
/// starts (from the GameConstants data file); until then nothing can be read and ConstantsLoaded is
/// false. ConstantsLoadedEvent tells when they have arrived.
/// </summary>
public static class GameConstants
{
	public static class ConstantName
	{
		public const string SECOND_CHANCE_BUBBLES_GIVEN = "SECOND_CHANCE_BUBBLES_GIVEN";
	}

	private const string CONSTANTS_FILE = "GameConstants";

	private static Dictionary<string, string> s_constants = new Dictionary<string, string>();

	public static bool ConstantsLoaded { get; private set; }

	public static event Action ConstantsLoadedEvent;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	private static void Load()
	{
		TextAsset file = Resources.Load<TextAsset>(CONSTANTS_FILE);
		if (file == null)
		{
			LogIt.Error("GameConstants", "No constants were delivered");
			return;
		}
		s_constants = JsonConvert.DeserializeObject<Dictionary<string, string>>(file.text);
		ConstantsLoaded = true;
		if (ConstantsLoadedEvent != null)
		{
			ConstantsLoadedEvent();
		}
	}

	public static bool TryGetInt(string key, out int value)
	{
		string text;
		value = 0;
		return s_constants.TryGetValue(key, out text) && int.TryParse(text, out value);
	}
}
