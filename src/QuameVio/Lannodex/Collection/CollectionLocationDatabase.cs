/*
 * Holds the ordered list of collection locations as a ScriptableObject singleton. It is loaded
 * from Resources on first use and then overwritten by a downloaded JSON copy when DownloadManager
 * has one locally. A location counts as unlocked when the player's level,
 * highestLevelCompletedIndex + 1, is at least its RequiredLevelNumber. GetNextLocation cycles
 * through unlocked locations in array order and wraps at the end, while GetPrevLocation steps back
 * through the full array and ignores unlock state. Lookups return nullable values or a fresh
 * array, so callers cannot reorder the stored list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Lannodex.Collection
{
    public class CollectionLocationDatabase : ScriptableObject
    {
        /// <summary>
        /// Array order is the travel order used by GetNextLocation, GetPrevLocation and
        /// GetAllUnlockedLocationIds.
        /// </summary>
        [SerializeField] private CollectionLocationData[] m_locations;

        public const string INVENTORYLOCATION = "INVENTORY";
        /// <summary>
        /// Cached singleton; it stays null after a failed load, so the next access tries
        /// Resources.Load again.
        /// </summary>
        private static CollectionLocationDatabase MInstance;

        /// <summary>
        /// Name looked up in DownloadManager to find the downloaded JSON; the asset's serialized
        /// value replaces this default.
        /// </summary>
        [SerializeField] private string m_cdnFilename = "CollectionLocationDatabase.json";

        /// <summary>
        /// A private constructor leaves Resources.Load, through Instance, as the way this class
        /// obtains an instance.
        /// </summary>
        private CollectionLocationDatabase() { }

        public static CollectionLocationDatabase Instance
        {
            get
            {
                if (MInstance == null)
                {
                    MInstance = Resources.Load<CollectionLocationDatabase>("CollectionLocationDatabase");
                    if (MInstance == null)
                    {
                        LogIt.Error("CollectionLocationDatabase", "Unable to load CollectionLocationDatabase from Resources.");
                        return MInstance;
                    }
                    // Goes back through Instance, which now returns the just-assigned MInstance
                    // without loading again.
                    string latestJson = Instance.GetLatestJson();
                    if (!string.IsNullOrEmpty(latestJson))
                    {
                        // With no downloaded file, the values serialized in the Resources asset
                        // remain in use.
                        Instance.LoadJson(latestJson);
                    }

                }
                return MInstance;
            }
        }

        private string GetLatestJson()
        {
            if (string.IsNullOrEmpty(m_cdnFilename))
            {
                LogIt.Error(this, "Cannot GetLatestJson of a null or empty filename");
                return null;
            }
            string localPath = DownloadManager.Instance.GetLocalPath(m_cdnFilename);

            if (string.IsNullOrEmpty(localPath))
            {
                LogIt.Warn(this, "DownloadManager does not have a local path for m_cdnFilename " + m_cdnFilename);
                return null;
            }

            // If the file cannot be read, File.ReadAllText throws, and the exception reaches
            // whoever first read Instance.
            return File.ReadAllText(localPath);
        }

        public void LoadJson(string json)
        {
            // Overwrites the fields present in the JSON on this same object; fields the JSON omits
            // keep their current values.
            JsonUtility.FromJsonOverwrite(json, this);
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        /// <summary>
        /// Example: A needs 1, B needs 3, C needs 5, and highestLevelCompletedIndex is 3, so the
        /// level is 4 and A and B are unlocked. From A the result is B, and from B it wraps to A.
        /// From C, which is locked and so never matched, the error is logged and A is returned.
        /// With nothing unlocked, as with null pData, m_locations[0] is returned.
        /// </summary>
        public string GetNextLocation(string currentLocation, LannodexPlayerData pData)
        {
            if (m_locations == null || m_locations.Length <= 0)
            {
                LogIt.Error(this, "Missing m_locations");
                return null;
            }

            //Grab ids of unlocked locations
            List<CollectionLocationData> unlockedLocations = new List<CollectionLocationData>();
            for(int i = 0; i < m_locations.Length; i++)
            {
                if(IsUnlocked(m_locations[i], pData))
                {
                    unlockedLocations.Add(m_locations[i]);
                }               
            }

            //Find the location following the currentLocation
            for (int i = 0; i < unlockedLocations.Count; i++)
            {
                CollectionLocationData location = unlockedLocations[i];
                if (location.Id == currentLocation)
                {
                    if (i + 1 < unlockedLocations.Count)
                    {
                        CollectionLocationData nextLocation = unlockedLocations[i + 1];
                        return nextLocation.Id;
                    }
                    else
                    {
                        CollectionLocationData loopedLocation = unlockedLocations[0];
                        return loopedLocation.Id;
                    }
                }
            }

            LogIt.Error(this, "Unable to find location following " + currentLocation);

            if (unlockedLocations.Count > 0)
                return unlockedLocations[0].Id;
            else
                return m_locations[0].Id;
        }

        /// <summary>
        /// Adds 1 to the zero-based highestLevelCompletedIndex to get a level number; index 4 gives
        /// level 5, which unlocks RequiredLevelNumber 5 or lower. Null pData logs and returns
        /// false.
        /// </summary>
        public static bool IsUnlocked(CollectionLocationData location, LannodexPlayerData pData)
        {
            if (pData == null)
            {
                LogIt.Error("CollectionLocationDatabase", "unable to find player data");
                return false;
            }

            int playerLevel = pData.highestLevelCompletedIndex + 1;
            return (playerLevel >= location.RequiredLevelNumber);
        }

        /// <summary>
        /// Applies the same unlock filter as GetNextLocation and keeps array order.
        /// </summary>
        public List<string> GetAllUnlockedLocationIds(LannodexPlayerData pData)
        {
            //Grab ids of unlocked locations
            var unlockedLocations = new List<string>();
            for (var i = 0; i < m_locations.Length; i++)
            {
                if (IsUnlocked(m_locations[i], pData))
                {
                    unlockedLocations.Add(m_locations[i].Id);
                }
            }
            return unlockedLocations;
        }

        /// <summary>
        /// Example with [A, B, C]: C gives B. A gives an empty string, and so does an unknown id,
        /// because currentIndex then stays 0.
        /// </summary>
        public string GetPrevLocation(string currentLocation)
        {
            var locationData = m_locations;
            string prevLocation = string.Empty;
            var currentIndex = 0;

            for(int i = 0; i < locationData.Length; i++)
            {
                if(locationData[i].Id == currentLocation)
                {
                    currentIndex = i;
                    break;
                }
            }

            if(currentIndex > 0)
            {
                prevLocation = locationData.ElementAt(currentIndex - 1).Id;
            }

            return prevLocation;
        }

        /// <summary>
        /// Returns null for an empty id or an id that is not found, logging both cases; with
        /// duplicate ids the first match wins.
        /// </summary>
        public CollectionLocationData? GetLocationData(string locationId)
        {
            if (string.IsNullOrEmpty(locationId))
            {
                LogIt.Error(this, "Cannot find LocationData for a null or empty locationId");
                return null;
            }
            for(int i = 0; i < m_locations.Length; i++)
            {
                if(m_locations[i].Id == locationId)
                {
                    return m_locations[i];
                }
            }
            LogIt.Error(this, "Cannot find LocationData for locationId " + locationId);
            return null;
        }

        /// <summary>
        /// Returns null when m_locations is null and an empty array when it has no entries. Entries
        /// are copied into a new array, so replacing or reordering them leaves the database
        /// unchanged.
        /// </summary>
        public CollectionLocationData[] GetAllLocations()
        {
            if (m_locations == null)
            {
                LogIt.Error(this, "null m_locations");
                return null;
            }
            var returnList = new CollectionLocationData[m_locations.Length];
            if (m_locations.Length > 0)
            {
                m_locations.CopyTo(returnList, 0);
            }
            return returnList;
        }
    }
}
