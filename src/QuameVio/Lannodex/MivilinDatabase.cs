/*
 * Singleton NPC catalogue loaded from the Resources asset NpcDatabase and instantiated as a
 * runtime copy. It keeps three serialized lists, for collectible NPCs, decorations and other NPCs.
 * npcDictionary merges all three by mivilinId and is rebuilt lazily whenever it is null or empty.
 * Most queries read that merged map, while the list getters and GetAllNpcs read the raw lists.
 * JSON save and load overwrite the lists and drop the cached map.
 */
using System.Collections.ObjectModel;
using QuameVio.Frameworks;
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace QuameVio.Lannodex
{
	public class MivilinDatabase : ScriptableObject
	{
	    public List<MivilinData> mivilinDataList = new List<MivilinData>();
        public List<MivilinData> decorationDataList = new List<MivilinData>();
        public List<MivilinData> otherNpcsList = new List<MivilinData>();

		static MivilinDatabase MInstance;

		Dictionary<string, MivilinData> m_npcDictionary;

		/// <summary>
		/// The lists are merged in order mivilin, decoration, other, so an id repeated in a later
		/// list replaces the earlier entry. If all three lists are empty, the map stays empty and
		/// is rebuilt on every access.
		/// </summary>
		Dictionary<string, MivilinData> npcDictionary
		{
			get
			{

				if (m_npcDictionary == null || m_npcDictionary.Count <= 0)
				{
					if (m_npcDictionary == null)
					{
						m_npcDictionary = new Dictionary<string, MivilinData>();
					}
					else
					{
                        Debug.LogWarning("This is very unexpected");
                        m_npcDictionary.Clear();
					}                   

                    if (mivilinDataList != null && mivilinDataList.Count > 0)
                    {
                        for (var i = 0; i < mivilinDataList.Count; i++)
                        {
                            m_npcDictionary[mivilinDataList[i].mivilinId] = mivilinDataList[i];
                        }
                    }

                    if (decorationDataList != null && decorationDataList.Count > 0)
                    {
                        for (var i = 0; i < decorationDataList.Count; i++)
                        {
                            m_npcDictionary[decorationDataList[i].mivilinId] = decorationDataList[i];
                        }
                    }

                    if (otherNpcsList != null && otherNpcsList.Count > 0)
                    {
                        for (var i = 0; i < otherNpcsList.Count; i++)
                        {
                            m_npcDictionary[otherNpcsList[i].mivilinId] = otherNpcsList[i];
                        }
                    }

				}


				return m_npcDictionary;
			}

		}

		public static MivilinDatabase Instance
		{
			get
			{

				if (MInstance == null)
				{
					// Instantiate makes a copy, so changes through Instance, such as LoadFromJson,
					// apply to the copy and not to the loaded asset.
					var instanceResource = Resources.Load<MivilinDatabase>("NpcDatabase");

					if (instanceResource == null)
					{
						LogIt.Error("MivilinDatabase", "error loading from Resources.");
						// MInstance stays null here, so the next access tries the load again.
						return null;
					}

					MInstance = Instantiate(instanceResource);

					if (MInstance == null)
					{
						LogIt.Error("MivilinDatabase", "error Instantiating MInstance.");
					}
				}

				return MInstance;
			}
		}

		/// <summary>
		/// The read-only wrappers are views over the live lists, so later changes to the lists show
		/// through them.
		/// </summary>
		public ReadOnlyCollection<MivilinData> GetAllLannodex()
		{
            return mivilinDataList.AsReadOnly();
        }

        public ReadOnlyCollection<MivilinData> GetAllDecorations()
        {
            return decorationDataList.AsReadOnly();            
        }

        public ReadOnlyCollection<MivilinData> GetAllOtherNpcs()
        {
            return otherNpcsList.AsReadOnly();
        }

        public MivilinData[] GetAllNpcs()
        {
            // Plain concatenation without removing duplicates. Example: with 5 NPCs, 3 decorations
            // and 2 others, the array length is 10, decorations start at 5 and the others at 8.
            var result = new MivilinData[mivilinDataList.Count + decorationDataList.Count + otherNpcsList.Count];

            this.mivilinDataList.CopyTo(result, 0);
            this.decorationDataList.CopyTo(result, this.mivilinDataList.Count);
            this.otherNpcsList.CopyTo(result, this.decorationDataList.Count + this.mivilinDataList.Count);
            return result;
        }

		public bool TryGetData(string npcId, out MivilinData dataToGet)
		{
			if (string.IsNullOrEmpty(npcId))
			{
				LogIt.Error("MivilinDatabase", "Should not be attempting to TryGetData a null or empty npcId");

				// On failure the out value is a new empty MivilinData, never null.
				dataToGet = new MivilinData();
				return false;
			}
            
			if (npcDictionary == null || npcDictionary.Count <= 0)
			{
				LogIt.Error("MivilinDatabase", "TryGetData cannot find any Lannodex");

				dataToGet = new MivilinData();
				return false;
			}

			var found = npcDictionary.ContainsKey(npcId);
			if (found)
			{
				dataToGet = npcDictionary[npcId];
                return true;
            }
			
			dataToGet = new MivilinData();
			return false;
		}

		/// <summary>
		/// Iterates dictionary values, so the order of the result is not tied to list order.
		/// </summary>
		public List<string> GetCollectedNpcIds(int completedLevelNumber, string excludeThisNpcId = null)
		{
			var result = new List<string>();
            foreach (var npcData in npcDictionary.Values)
			{
				// Example: an NPC needing level 4 is included for completedLevelNumber 4 or
				// higher. It is still excluded if it is the excluded id, has ignoreRequiredLevel
				// set, or is PURCHASEONLY.
				var shouldHave =
					npcData.requiredLevelNumberCompleted <= completedLevelNumber &&
                    !string.IsNullOrEmpty(npcData.mivilinId) && 
					npcData.mivilinId != excludeThisNpcId && 
					!npcData.ignoreRequiredLevel &&
					npcData.mivilinUnlockType != UnlockType.PURCHASEONLY;
				if (shouldHave)
				{
					result.Add(npcData.mivilinId);
				}
			}
			return result;
		}

		/// <summary>
		/// Just dumps back all decoration ids w/ specified unlock type.
		/// </summary>
		public List<string> GetBuyableNpcIds(List<string> unlockedLocationIds)
		{
			var result = new List<string>();
			foreach (var npcData in npcDictionary.Values)
			{
			    // Only priced PURCHASEONLY decorations whose unlock location is in the given list
			    // qualify.
			    bool shouldHave = npcData.npcType == NpcType.DECORATION && npcData.price > 0 &&
			                      npcData.mivilinUnlockType == UnlockType.PURCHASEONLY &&
			                      unlockedLocationIds.Contains(npcData.npcUnlockLocation);
				if (shouldHave)
				{
					result.Add(npcData.mivilinId);
				}
			}

			return result;
		}

		public int GetCollectedNpcCount(int highestLevelNumberCompleted)
		{
			if (npcDictionary == null || npcDictionary.Count <= 0)
			{
				LogIt.Error("MivilinDatabase", "GetUnlockedNpcCount has no Lannodex");
				return 0;
			}

			var count = 0;
            foreach (var npcData in npcDictionary.Values)
			{
				// Unlike GetCollectedNpcIds, this counts every entry that meets the level,
				// including ignoreRequiredLevel, PURCHASEONLY and decoration entries.
				if (npcData.requiredLevelNumberCompleted <= highestLevelNumberCompleted)
					count++;
			}


			return count;

		}

		public bool NpcExists(string npcId)
		{
			if (this.npcDictionary == null || string.IsNullOrEmpty(npcId))
				return false;

			var returnVal = npcDictionary.ContainsKey(npcId);
			if (returnVal)
				return true;

			return false;
		}

		public CollectionNpcAnimationData? GetAnimData(string npcId)
		{
			MivilinData npcData;
			// Returns null for an unknown id; otherwise it returns the stored struct value.
			if (npcDictionary.TryGetValue(npcId, out npcData))
			{
				return npcData.npcAnimationData;
			}

			return null;
		}

		public string GetLocalizedName(string npcId)
		{
			var mivilinData = new MivilinData();
			if (npcDictionary.TryGetValue(npcId, out mivilinData))
			{
				// prettyName is treated as a localization id. When no text exists for it, the raw
				// prettyName is returned, so null comes back only for an unknown npcId.
				if (Frameworks.Localization.Localization.HasTextId(mivilinData.prettyName))
				{
					return Frameworks.Localization.Localization.GetText(mivilinData.prettyName);
				}
				if (mivilinData.npcType == NpcType.GOLDENGIFTBOX)
				{
					LogIt.Warn("Golden gift boxes dont have names");
					return mivilinData.prettyName;
				}

				LogIt.Error("MivilinDatabase", "GetName can't find localized text for " + mivilinData.prettyName);

                return mivilinData.prettyName;
			}
			return null;
			
		}

		public string GetBubbleIconName(string npcId)
		{
			var mivilinData = new MivilinData();
			if (npcDictionary.TryGetValue(npcId, out mivilinData))
			{
				if (!string.IsNullOrEmpty(mivilinData.bubbleIconName))
				{
					return mivilinData.bubbleIconName;
				}
				// Any type other than SMURFTYPE0 without an icon name gets RainbowBox. SMURFTYPE0
				// without one falls through to prettyName.
				if (mivilinData.npcType != NpcType.SMURFTYPE0)
				{
					return "RainbowBox";
				}

				LogIt.Error("MivilinDatabase", "GetName can't find icon text for " + mivilinData.prettyName);

				return mivilinData.prettyName;
			}
			return null;
		}

		//returns the mivilin type enum based on the mivilin string name    
		public NpcType GetNpcType(string mivilinId)
		{
			MivilinData mivilinData = null;

			if (npcDictionary.TryGetValue(mivilinId, out mivilinData))
			{
				{
					return mivilinData.npcType;
				}
			}
			
			LogIt.Error(this, "Mivilin does not exist in the dictionary. MivilinId:" + mivilinId);
			// An unknown id gives OTHER after logging.
			return NpcType.OTHER;
		}

		public UnlockType GetNpcUnlockType(string npcId)
		{
			MivilinData npcData;

			if (npcDictionary.TryGetValue(npcId, out npcData))
			{
				{
					return npcData.mivilinUnlockType;
				}
			}


			LogIt.Error(this, "NPC does not exist in the dictionary. npcId:" + npcId);
			// An unknown id gives MISSION after logging.
			return UnlockType.MISSION;
		}

		public string GetNpcDecorationUnlockLocation(string decorationId)
		{
			MivilinData decoData;

			if (this.npcDictionary.TryGetValue(decorationId, out decoData))
			{
				return decoData.npcUnlockLocation;
			}


			LogIt.Error(this, "Decoration does not exist in the dictionary. Decoration Id:" + decorationId);
			return string.Empty;
		}

		public HashSet<string> GetUnlockedNpcIds(LannodexPlayerData data)
		{
           	LogIt.Error("MivilinDatabase", "GetUnlockedNpcIds is getting called.");

			// The result is the union of the saved unlockedNPCs and the NPCs earned by level
			// completion.
			var result = new HashSet<string>();
			try
			{
				if (data == null)
				{
					LogIt.Error("MivilinDatabase", "Cannot get default placemat npc positions of a null data");
					return result;
				}

				if (data.unlockedNPCs != null)
				{
					result = new HashSet<string>(data.unlockedNPCs);
				}

				// Example: highestLevelCompletedIndex 4 passes 5, so NPCs requiring up to level 5
				// count. missionNpcNotYetAwarded is held back.
				var completedLevelNumber = data.highestLevelCompletedIndex + 1;
				var collectedNpcIdsViaLevelCompletion = GetCollectedNpcIds(completedLevelNumber, data.missionNpcNotYetAwarded);
				if (collectedNpcIdsViaLevelCompletion == null)
				{
					LogIt.Error("MivilinDatabase", "null collectedNpcIdsViaLevelCompletion");
					return result;
				}

				for (var i = 0; i < collectedNpcIdsViaLevelCompletion.Count; i++)
				{
					var npcId = collectedNpcIdsViaLevelCompletion[i];
					if (string.IsNullOrEmpty(npcId))
					{
						LogIt.Error("MivilinDatabase", "Received null npcId");
						continue;
					}

					// Add returns false when the id already came from the saved unlockedNPCs,
					// which is only logged.
					var didAdd = result.Add(npcId);
					if (!didAdd)
						LogIt.Warn("MivilinDatabase", "Double adding npcId " + npcId);
				}
			}
			catch (Exception err)
			{
				LogIt.Error("MivilinDatabase", "GetUnlockedNpcIds received " + err + ": " + err.Message);
				// Any exception yields an empty set rather than a partial one.
				return new HashSet<string>();
			}


			return result;
		}

		public void SaveToJson(string filename)
		{
			var str = UnityEngine.JsonUtility.ToJson(this);

			// .json is appended to the given name, while LoadFromJson reads the path exactly as
			// given.
			File.WriteAllText(filename + ".json", str);
		}

		public void LoadFromJson(string filename)
		{
            var str = File.ReadAllText(filename);
            // This overwrites the lists on this instance; the cached dictionary is dropped so the
            // next lookup rebuilds it from the loaded lists.
            UnityEngine.JsonUtility.FromJsonOverwrite(str, this);
            m_npcDictionary = null;
		}

	}

    

}
