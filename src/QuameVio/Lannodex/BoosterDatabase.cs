/*
 * Holds booster definitions and, on the first query, builds two lookups from them: one keyed by
 * type and one keyed by unlock level. Coin prices come from GameConstants rather than from
 * BoosterData. A missed lookup logs an error and returns a fallback value: int.MaxValue for cost,
 * -1 for level, an empty string for text, true for locked, or BoosterType.None.
 */
using UnityEngine;
using System.Collections.Generic;
using QuameVio.Frameworks;

namespace QuameVio.Lannodex
{
	public class BoosterDatabase : ScriptableObject
	{
		public BoosterData[] boosters;

		Dictionary<BoosterType, BoosterData> m_boosterDictionary;

		Dictionary<int, BoosterType> m_boostersByUnlock;


		public int GetCoinCost(BoosterType boost)
		{
			Init();

			// The key is the enum name upper-cased and appended to BOOSTERPRICE_.
			var gameConstKey = "BOOSTERPRICE_" + boost.ToString().ToUpper();

			var result = 0;
			var got = GameConstants.TryGetInt(gameConstKey, out result);
			if (got)
				return result;

			LogIt.Error("BoosterDatabase", "Cannot GetCoinCost for " + boost);
			// A missing price gives int.MaxValue, a cost no coin balance reaches.
			return int.MaxValue;

		}

		public string GetLocalizedName(BoosterType boost)
		{
			Init();

			BoosterData bData;

			if (m_boosterDictionary.TryGetValue(boost, out bData))
			{
				return Frameworks.Localization.Localization.GetText(bData.nameLocalizationId);
			}

			LogIt.Error("BoosterDatabase", "Cannot find bData for " + boost);

			return string.Empty;
		}

		public int GetRequiredLevelToComplete(BoosterType boost)
		{
			Init();

			BoosterData bData;

			if (m_boosterDictionary.TryGetValue(boost, out bData))
			{
				return bData.levelNumberCompletedToUnlock;
			}

			LogIt.Error("BoosterDatabase", "Unable to find bData for " + boost);

			return -1;

		}

		void Init()
		{
			if (boosters == null)
				return;

			// A non-null m_boosterDictionary marks the lookups as built, so this work runs once
			// per instance.
			if (m_boosterDictionary != null)
				return;

			m_boosterDictionary = new Dictionary<BoosterType, BoosterData>();

			m_boostersByUnlock = new Dictionary<int, BoosterType>();

			// Init lookups for raw data.
			if (boosters == null || boosters.Length <= 0)
			{
				LogIt.Error("BoosterDatabase", "Received null or empty boosters");
			}

			for (var i = 0; i < boosters.Length; i++)
			{

				var bData = boosters[i];

			    // Entries typed None are skipped and never become lookup keys.
			    if (bData.boosterType == BoosterType.None)
			    {
			        LogIt.Error("BoosterDatabase", "Encountered BoosterType.None");
			        continue;
			    }

			    // Duplicates overwrite: a later entry with the same type, or the same unlock
			    // level, replaces the earlier one in that map.
			    m_boosterDictionary[bData.boosterType] = bData;
				m_boostersByUnlock[bData.levelNumberCompletedToUnlock] = bData.boosterType;
			}
		}

		public string GetLocalizedDescription(BoosterType boost)
		{


			Init();

			BoosterData bData;

			if (m_boosterDictionary.TryGetValue(boost, out bData))
			{
				return Frameworks.Localization.Localization.GetText(bData.descriptionLocalizationId);
			}

			return string.Empty;
		}

		/// <summary>
		/// Whether database has a descriptor for this booster or not
		/// </summary>
		public bool HasBoosterData(BoosterType booster)
		{
			Init();

			return m_boosterDictionary.ContainsKey(booster);
		}

		/// <summary>
		/// Booster's locked or not
		/// </summary>
		public bool BoosterIsLocked(BoosterType booster, int highestLevelNumberCompleted)
		{
			Init();

			BoosterData bData = default(BoosterData);
			if (m_boosterDictionary.TryGetValue(booster, out bData))
			{
				// Example: with an unlock level of 10, a highest completed level of 9 is locked
				// and 10 is unlocked.
				return highestLevelNumberCompleted < bData.levelNumberCompletedToUnlock;
			}

			LogIt.Error("BoosterDatabase", "Cannot find bData for " + booster);

			return true;

		}

		public BoosterType GetBoosterTypeByUnlockLevel(int unlockLevel)
		{
			Init();

			BoosterType result;
			// Only an exact match on the unlock level finds a booster; any other level gives None.
			if (!m_boostersByUnlock.TryGetValue(unlockLevel, out result))
				result = BoosterType.None;

			return result;
		}
	}
}
