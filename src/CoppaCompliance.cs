using UnityEngine;

/// <summary>
/// The player's age answer, kept in the player prefs: whether it was given, and whether the player
/// is under thirteen (children's rules apply then: no ads tracking, no sales, age-gated parts hidden).
/// </summary>
public static class CoppaCompliance
{
	private const string AGE_SET_KEY = "Coppa_AgeSet";
	private const string UNDER_THIRTEEN_KEY = "Coppa_UnderThirteen";

	public static bool ageSet
	{
		get { return PlayerPrefs.GetInt(AGE_SET_KEY, 0) == 1; }
	}

	public static bool underThirteen
	{
		get { return PlayerPrefs.GetInt(UNDER_THIRTEEN_KEY, 0) == 1; }
	}

	public static bool thirteenOrOver
	{
		get { return ageSet && !underThirteen; }
	}
}
