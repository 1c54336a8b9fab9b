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

	/// <summary>Which transactional pushes to friends are allowed (PUSH_... constants set to 1).</summary>
	public static class NotificationRules
	{
		public static bool allowNewFriendPlaying { get { return GetInt("PUSH_NEW_FRIEND_PLAYING") == 1; } }
		public static bool allowSendHearts { get { return GetInt("PUSH_SEND_HEARTS") == 1; } }
		public static bool allowHeartsRequested { get { return GetInt("PUSH_HEARTS_REQUESTED") == 1; } }
		public static bool allowUnlockedMivilin { get { return GetInt("PUSH_UNLOCKED_MIVILIN") == 1; } }
	}

	public static bool TryGetInt(string key, out int value)
	{
		string text;
		value = 0;
		return s_constants.TryGetValue(key, out text) && int.TryParse(text, out value);
	}

	/// <summary>The value, or 0 (with an error) when there is none.</summary>
	public static int GetInt(string key)
	{
		int value;
		if (!TryGetInt(key, out value))
		{
			LogIt.Error("GameConstants", "No int constant " + key);
		}
		return value;
	}

	public static bool TryGetString(string key, out string value)
	{
		return s_constants.TryGetValue(key, out value);
	}

	/// <summary>The value, or null (with an error) when there is none.</summary>
	public static string GetString(string key)
	{
		string value;
		if (!TryGetString(key, out value))
		{
			LogIt.Error("GameConstants", "No string constant " + key);
		}
		return value;
	}

	/// <summary>The number of the last level the game holds; 0 until the constants arrive.</summary>
	public static int GetMaxLevel()
	{
		int maxLevel;
		return TryGetInt("MAX_LEVEL", out maxLevel) ? maxLevel : 0;
	}

	/// <summary>The coins that the in-app product gives (constant "IAP_" + its id); 0 when unknown, with an error if asked for.</summary>
	public static int GetCoinQuantityForIap(string iapId, bool logMissing = true)
	{
		int coins;
		if (!TryGetInt("IAP_" + iapId, out coins) && logMissing)
		{
			LogIt.Error("GameConstants", "No coin quantity for " + iapId);
		}
		return coins;
	}

	/// <summary>The sale on offer, from the constants "IAM_SALE_ID", "IAM_SALE_TRIGGER", "IAM_SALE_SKU", "IAM_SALE_MAX_PURCHASES" and "IAM_SALE_END" (a UTC date).</summary>
	public static IamSaleInfo iamSaleInfo
	{
		get
		{
			var info = new IamSaleInfo();
			string endDate;
			TryGetString("IAM_SALE_ID", out info.saleId);
			TryGetString("IAM_SALE_TRIGGER", out info.triggerName);
			TryGetString("IAM_SALE_SKU", out info.saleSku);
			TryGetInt("IAM_SALE_MAX_PURCHASES", out info.maxPurchases);
			if (TryGetString("IAM_SALE_END", out endDate))
			{
				DateTimeOffset.TryParse(endDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out info.endDate);
			}
			return info;
		}
	}
}
