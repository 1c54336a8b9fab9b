using DG.Tweening;
using SwrveUnity.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Frontier_Reward_Alerts.Scripts.Util;
using QuameVio.Lannodex.Util;
using UnityEngine;

namespace QuameVio.Lannodex
{
    ///<summary>
    ///Manages the coin bags that spawn on the placemat npcs and the coins that fly from them to the HUD.
    ///</summary>
    public class CoinBagController : MonoBehaviour
    {
        [SerializeField]
        [System.Obsolete("Can we get this from the CollectionHudManager?")]
        private Transform m_coinHudLocation;
        [SerializeField]
        private Transform m_coinBagCoinParent;
        [SerializeField]
        private MivilinInventory m_inventory;
        [SerializeField]
        private CollectionHudManager m_hudManager;
        [SerializeField]
        private MivilinDatabase m_mivilinDatabase;
        [SerializeField]
        private GameObject m_bagCoinPrefab;
        [SerializeField]
        private GameObject m_bagPrefab;
        [SerializeField]
        private PlacematPresenter m_placematPresenter;
        [SerializeField]
        private AudioClip m_coinTapSFX;
        [SerializeField]
        private AudioClip m_coinBagTapSFX;

        private List<CoinBag> _mCoinBags;
        private const string SingleCoinsLastSpawnedKey = "SingleCoinsLastSpawned";
        private bool _mOpenAllBagsCollectionRoutineIsRunning;
        private const string BagKey = "MIVILIN_COINMINE_BAG";
        private Dictionary<int, int> CoinCountByBagId;
        private const string ExtraBagCoinsKey = "ExtraBagCoins";

        [Serializable]
        public struct SavedBag
        {
            public string npcId;
            public int coinCount;
        }

        private LannodexSaveService SaveService
        {
            get { return LannodexSaveService.Instance; }
        }

        void Awake()
        {
            _mCoinBags = new List<CoinBag>();
            CoinCountByBagId = new Dictionary<int, int>();
        }
        
        public DateTimeOffset? GetNextBagSpawn()
        {
            if (!SecurePlayerPrefs.HasKey(BagKey))
            {
                return null;
            }

            int coinsInNextBag = SecurePlayerPrefs.GetInt(BagKey, -1);
            if (coinsInNextBag <= 0)
            {
                LogIt.Error(this, "Negative or zero coinsInNextBag");
                return null;
            }

            int extraCoinsFromPreviousBag = SecurePlayerPrefs.GetInt(ExtraBagCoinsKey, 0);

            // Coins already carried over from the previous bag count toward the pending bag, so
            // only the remainder still has to trickle in one by one.
            int singleCoinsUntilNextBag = coinsInNextBag - extraCoinsFromPreviousBag;
            if (singleCoinsUntilNextBag <= 0)
            {
                return null;
            }

            TimeSpan? timeSpan = GetTimeBetweenIndividualCoinSpawns();
            if (timeSpan == null)
            {
                return null;
            }

            // Worked example: a pending bag of 12 coins with 4 carried over leaves 8 single coins;
            // at 4 coin-giving characters and 6 coins each per day the interval is 1 day / 24 = 1
            // hour, so the bag is due in 8 hours.
            TimeSpan totalTimeRemainingFromHereToNextBag = new TimeSpan(singleCoinsUntilNextBag * timeSpan.Value.Ticks);

            // The addition can throw when the result falls outside the DateTimeOffset range, so
            // each attempt is wrapped and null is returned if both fail.
            try
            {
                return DateTimeOffset.Now + totalTimeRemainingFromHereToNextBag;
            }
            catch (Exception e)
            {
                LogIt.Error(this, "Attempting DateTimeOffset addition and got " + e + ": " + e.Message);

                try
                {
                    return DateTimeOffset.UtcNow + totalTimeRemainingFromHereToNextBag;
                }
                catch (Exception)
                {
                    LogIt.Error(this, "Attempting DateTimeOffset addition and got inner " + e + ": " + e.Message);
                }
            }

            return null;
        }

        //This is the longest possible time till the next coin bag.
        public TimeSpan? GetCurrentMaxTimeToNextBag()
        {
            TimeSpan? timeBetween = GetTimeBetweenIndividualCoinSpawns();
            if (timeBetween == null)
            {
                return null;
            }

            int maxPossibleNeededCoins;
            if (GameConstants.TryGetInt("MAX_COINS_PER_BAG", out maxPossibleNeededCoins))
            {
                if (maxPossibleNeededCoins <= 0)
                {
                    LogIt.Error(this, "unexpected maxPOssibleNeededCoins " + maxPossibleNeededCoins);
                    return null;
                }
                return new TimeSpan(maxPossibleNeededCoins * timeBetween.Value.Ticks);
            }

            return null;
        }

        public void SpawnCoinBags()
        {
            // The data has to be updated first, because the visible bags are built only from the
            // model's HasCoinBag and CoinsInBag fields.
            SpawnNewBagsInData();

            //The model now has new coin bags added.
            InstantiateVisibleTappableBags();
        }

        private void InstantiateVisibleTappableBags()
        {
            if (m_placematPresenter == null || m_placematPresenter.Model.npcs == null)
            {
                LogIt.Error(this, "InstantiateVisibleTappableBags has a null value");
                return;
            }

           var model = m_placematPresenter.Model;
           var modelPlacements = model.npcs;

           var viewPlacements = m_placematPresenter.GetPlacematNpcs();
           if (viewPlacements == null)
           {
               LogIt.Error(this, "Unable to GetPlacematNpcs.");
               return;
           }

            // A bag is drawn only for model entries that have a matching view; unmatched entries
            // keep their saved bag in the data.
            for (int i = 0; i < modelPlacements.Length; i++)
            {
                if (!modelPlacements[i].HasCoinBag)
                {
                    continue;
                }

                int coinsInBag = modelPlacements[i].CoinsInBag;
                if (coinsInBag <= 0)
                {
                    LogIt.Error(this, "Cannot put an empty bag on an npc.");
                    continue;
                }

                string npcId = modelPlacements[i].npcId;
                if (string.IsNullOrEmpty(npcId))
                {
                    LogIt.Error(this, "null or empty npcId");
                    continue;
                }

                var hasMatchingNpc = false;
                //Find the matching placematnpc
                for (int j = 0; j < viewPlacements.Length; j++)
                {
                    PlacematNpc view = viewPlacements[j];
                    if(view == null || string.IsNullOrEmpty(view.npcId))
                    {
                        LogIt.Error(this, "null npc or missing npcId");
                        continue;
                    }

                    if (view.npcId != npcId)
                    {
                        continue;
                    }

                    hasMatchingNpc = true;

                    //A mission giver has a special item display.
                    if(view.isMissionGiver)
                    {
                        continue;
                    }
                    
                    SpawnBag(view, coinsInBag);
                }
                if(!hasMatchingNpc)
                {
                    LogIt.Warn(this, "Unable to find the placematNpc for " + npcId + " to spawn a bag on them. The npc might be in the inventory or some other location");
                }
            }
        }

        //This adds new bags to the data so InstantiateVisibleTappableBags can create bags
        private void SpawnNewBagsInData()
        {
            // Logging an empty npcs array does not stop the method; the later null check on
            // model.npcs guards the loop.
            var model = m_placematPresenter.Model;
            if (model.npcs == null || model.npcs.Length <= 0)
            {
                LogIt.Error(this, "Unable to SpawnExistingBags. Received null placematModel.npcs.");
            }

            int totalNpcsThatGiveCoins = GetCountOfNpcsThatGiveCoins(model.npcs);

            int coinsPerMivilinPerDay = -1;
            if (!GameConstants.TryGetInt("COINS_PER_MIVILIN_PER_DAY", out coinsPerMivilinPerDay))
            {
                LogIt.Error(this, "Unable to get CoinsPerMivilinPerDay");
                return;
            }

            if (coinsPerMivilinPerDay <= 0)
            {
                LogIt.Error(this, "Unexected coinsPerMivilinPerDay value of " + coinsPerMivilinPerDay);
                return;
            }

            //The total coins the player would have per day if each character was constantly killed.
            int maxPossibleCoinsPerDay = totalNpcsThatGiveCoins * coinsPerMivilinPerDay;

            DateTimeOffset? lastTimeSingleCoinsSpawned = GetLastTimeCoinsSpawned();
            DateTimeOffset now = DateTimeOffset.Now;
            //Out of the total maxPossibleCoinsPerDay, how many have been missed since the last visit?
            int missedCoinsToAward = CalculateCoinsToGive(maxPossibleCoinsPerDay, lastTimeSingleCoinsSpawned, now);

            //Now that we know the total number of coins to award, turn that total into bag counts along with any extra coins
            List<int> bagCounts = GetCoinsPerBag(missedCoinsToAward, model.npcs);

            //Randomly select npcs. Since there is only one bag per npc, the bags will be randomly distributed.
            SwrveHelper.Shuffle(model.npcs);

            //For each bag count, find a free member and ensure there is a coinmine on them. 
            if (model.npcs != null && bagCounts != null)
            {
                // Each bag goes to the first eligible npc in shuffled order; if none is free, that
                // bag's coins are dropped without being stored elsewhere.
                for (int i = 0; i < bagCounts.Count; i++)
                {
                    for (int j = 0; j < model.npcs.Length; j++)
                    {
                        string npcId = model.npcs[j].npcId;

                        if (!CanHasCoin(npcId))
                        {
                            continue;
                        }

                        //Some lannodex may be given away.
                        if (model.npcs[j].location == "INVENTORY")
                        {
                            continue;
                        }

                        //Some lannodex may already have a bag (old data or player was away too long)
                        if (model.npcs[j].HasCoinBag)
                        {
                            // A saved bag with zero or fewer coins is cleared and then reused for
                            // the current bag rather than skipped.
                            if (model.npcs[j].CoinsInBag <= 0)
                            {
                                LogIt.Error(this, "Found coin bag with zero coins.");
                                var newData = model.npcs[j];
                                newData.HasCoinBag = false;
                                newData.CoinsInBag = 0;
                                model.npcs[j] = newData;
                            }
                            else
                            {
                                continue;
                            }
                        }

                        //So we found an eligible npc.

                        var data = model.npcs[j];
                        data.HasCoinBag = true;

                        int coinsInBag = bagCounts[i];
                        if (coinsInBag <= 0)
                        {
                            LogIt.Error(this, "Why are we trying to put " + coinsInBag + " coins in the bag?");
                        }

                        data.CoinsInBag = bagCounts[i];

                        model.npcs[j] = data;
                        break;
                    }
                }
            }

            SaveService.playerData.placematPositions = model;
            m_placematPresenter.Model = model;

            //Now we want LastTimeSingleCoins to be the last time we spawned a bag.
            SetLastTimeCoinsSpawned(now);

            SaveService.Save();
        }
        
        private List<int> GetCoinsPerBag(int coinsToAward, NpcPlacematData[] npcData)
        {
            // Carried-over coins join this award, and the key is rewritten at the end, so they are
            // never counted twice.
            coinsToAward += SecurePlayerPrefs.GetInt(ExtraBagCoinsKey, 0);

            int maxBagsAtOnce = -1;
            if (!GameConstants.TryGetInt("MAX_BAGS_AT_A_TIME", out maxBagsAtOnce) || maxBagsAtOnce <= 0)
            {
                LogIt.Error(this, "Unable to determine maximum number of coin bags allowed.");
                return null;
            }

            if (npcData == null)
            {
                LogIt.Error(this, "null npcData. Unable to calculate number of bags to spawn.");
                return null;
            }
            int existingBags = CountExistingBags(npcData);
            // The number of new bags is capped by how many bag slots are free; a zero result
            // spawns nothing but still stores the leftover coins.
            int bagsToSpawn = maxBagsAtOnce - existingBags;
            if (bagsToSpawn < 0)
            {
                LogIt.Error(this, "Too many bags spawned already.");
                return null;
            }

            int minCoinsPerBag = -1;
            int maxCoinsPerBag = -1;
            if (!GameConstants.TryGetInt("MIN_COINS_PER_BAG", out minCoinsPerBag))
            {
                LogIt.Error(this, "Unable to get minCoinsPerBag");
                return null;
            }
            if (!GameConstants.TryGetInt("MAX_COINS_PER_BAG", out maxCoinsPerBag))
            {
                LogIt.Error(this, "Unable to get maxCoinsPerBag");
                return null;
            }

            if (minCoinsPerBag <= 0)
            {
                LogIt.Error(this, "minCoinsPerBag was zero or less");
                minCoinsPerBag = 0;
            }
            if (maxCoinsPerBag <= 0)
            {
                LogIt.Error(this, "maxCoinsPerBag was zero or less");
                maxCoinsPerBag = 0;
            }
            if(minCoinsPerBag > maxCoinsPerBag)
            {
                LogIt.Error(this, "minCoinsPerBag was greater than maxCoinsPerBag");
                minCoinsPerBag = maxCoinsPerBag;
            }

            List<int> coinsPerBag = new List<int>();

            bool hasNextBagKey = SecurePlayerPrefs.HasKey(BagKey);

            for (int i = 0; i < bagsToSpawn; i++)
            {
                // Random.Range with ints excludes the upper bound, hence the + 1 to include
                // maxCoinsPerBag.
                int randomCoinCount = UnityEngine.Random.Range(minCoinsPerBag, maxCoinsPerBag + 1);

                //The first bag uses the stored coin count of the pending bag.
                if (hasNextBagKey)
                {
                    // Only the first bag takes the stored size, and deleting the key makes sure it
                    // is consumed once.
                    randomCoinCount = SecurePlayerPrefs.GetInt(BagKey, randomCoinCount);
                    SecurePlayerPrefs.DeleteKey(BagKey);
                    hasNextBagKey = false;
                }

                //There are coins available to put in this bag.
                if (randomCoinCount <= coinsToAward)
                {
                    coinsPerBag.Add(randomCoinCount);
                    coinsToAward -= randomCoinCount;
                }
                //If there are not enough coins to put in this bag, then put the rest in the next bag.
                else
                {
                    //But first we need to say how many coins there need to be in the next bag.
                    SecurePlayerPrefs.SetInt(BagKey, randomCoinCount);
                    break;
                }
            }

            //Always make sure there is a set the key that says what the next count will be.
            hasNextBagKey = SecurePlayerPrefs.HasKey(BagKey);
            if (!hasNextBagKey)
            {
                SecurePlayerPrefs.SetInt(BagKey, UnityEngine.Random.Range(minCoinsPerBag, maxCoinsPerBag + 1));
            }

            // Leftover coins are capped at one bag's maximum; anything above that is lost. For
            // example, with a maximum of 20, 35 leftover coins store as 20.
            if(coinsToAward > maxCoinsPerBag)
            {
                coinsToAward = maxCoinsPerBag;
            }

            //Extra coins are included in the next bag.
            SecurePlayerPrefs.SetInt(ExtraBagCoinsKey, coinsToAward);
            return coinsPerBag;
        }

        private int CountExistingBags(NpcPlacematData[] npcData)
        {
            if(npcData == null)
            {
                LogIt.Error(this, "CountExistingBags received a null npcData");
                return 0;
            }

            int counter = 0;
            for (int i = 0; i < npcData.Length; i++)
            {
                if (npcData[i].HasCoinBag)
                {
                    counter++;
                }
            }

            return counter;
        }

        private void SetLastTimeCoinsSpawned(DateTimeOffset now)
        {
            // Stored with the default culture format and read back with TryParse, so both sides
            // depend on the same culture.
            SecurePlayerPrefs.SetString(SingleCoinsLastSpawnedKey, now.ToString());
        }

        private int CalculateCoinsToGive(int coinsPerDay, DateTimeOffset? lastTimeSingleCoinsSpawned, DateTimeOffset now)
        {
            if (coinsPerDay <= 0)
            {
                LogIt.Error(this, "Unexpected coinsPerDay value of " + coinsPerDay);
                return 0;
            }

            //Give a single coin if we don't know the last time coins were spawned.
            if (lastTimeSingleCoinsSpawned == null)
            {
                return 1;
            }

            TimeSpan timeBetweenCoins = GetTimeBetweenIndividualCoinSpawns(coinsPerDay);

            DateTimeOffset[] dailyCoinOccurrences = new DateTimeOffset[coinsPerDay];
            // The slots start at 00:00:01 on today's local date, so only slots that fall today are
            // counted; days missed before today give nothing.
            DateTimeOffset currentLocalDate = new DateTimeOffset(now.Year, now.Month, now.Day,
                0, 0, 1, now.Offset);
            for (int i = 0; i < dailyCoinOccurrences.Length; i++)
            {
                // Worked example: at 24 coins per day the slots are 00:00:01, 01:00:01, 02:00:01
                // and so on.
                TimeSpan timeOffsetSinceStartOfDay = new TimeSpan(i * timeBetweenCoins.Ticks);
                dailyCoinOccurrences[i] = currentLocalDate + timeOffsetSinceStartOfDay;
            }

            int singleCoinsMissedAwarded = 0;
            for (int i = 0; i < dailyCoinOccurrences.Length; i++)
            {
                //If lastTimeSingleCoinsSpawned was before the time when the coin was supposed to spawn,
                //but the time to spawn a coin has passed.
                if (lastTimeSingleCoinsSpawned.Value < dailyCoinOccurrences[i] && dailyCoinOccurrences[i] <= DateTimeOffset.Now)
                {
                    singleCoinsMissedAwarded++;
                }
            }

            return singleCoinsMissedAwarded;
        }

        public static int GetBagCount(NpcPlacematData[] placematPositionsNpcs)
        {
            if(placematPositionsNpcs == null)
            {
                return 0;
            }

            int counter = 0;
            for(int i = 0; i < placematPositionsNpcs.Length; i++)
            {
                if(placematPositionsNpcs[i].HasCoinBag)
                {
                    counter++;
                }
            }

            return counter;
        }

        private static TimeSpan GetTimeBetweenIndividualCoinSpawns(int coinsPerDay)
        {
            TimeSpan timeBetweenCoins = new TimeSpan(1 // One day between ...
              , 0, 0, 0); //0 hour 0 minutes 0 seconds ... and a day
            
            // coinsPerDay must be positive, because zero would make the integer division throw;
            // every caller checks this first.
            return new TimeSpan(timeBetweenCoins.Ticks / coinsPerDay);
        }

        private TimeSpan? GetTimeBetweenIndividualCoinSpawns()
        {
            var npcs = m_placematPresenter.Model;
            int totalNpcsThatGiveCoins = GetCountOfNpcsThatGiveCoins(npcs.npcs);

            int coinsPerMivilinPerDay = -1;
            if (!GameConstants.TryGetInt("COINS_PER_MIVILIN_PER_DAY", out coinsPerMivilinPerDay))
            {
                LogIt.Error(this, "Unable to get CoinsPerMivilinPerDay");
                return null;
            }

            if (coinsPerMivilinPerDay <= 0)
            {
                LogIt.Error(this, "Unexected coinsPerMivilinPerDay value of " + coinsPerMivilinPerDay);
                return null;
            }

            //The total coins the player would have per day if each character was constantly killed.
            int maxPossibleCoinsPerDay = totalNpcsThatGiveCoins * coinsPerMivilinPerDay;
            // Returns null when no character gives coins, so the zero division in the overload is
            // never reached.
            if (maxPossibleCoinsPerDay <= 0)
            {
                return null;
            }

            return GetTimeBetweenIndividualCoinSpawns(maxPossibleCoinsPerDay);
        }

        private DateTimeOffset? GetLastTimeCoinsSpawned()
        {
            if (SecurePlayerPrefs.HasKey(SingleCoinsLastSpawnedKey))
            {
                string lastTimeOpenedDateTimeOffsetString = SecurePlayerPrefs.GetString(SingleCoinsLastSpawnedKey, null);
                if (string.IsNullOrEmpty(lastTimeOpenedDateTimeOffsetString))
                {
                    LogIt.Error(this, "Unexpected empty string in GetLastTimeSingleCoinsSpawned");
                    return null;
                }

                DateTimeOffset parsed;
                if (DateTimeOffset.TryParse(lastTimeOpenedDateTimeOffsetString, out parsed))
                {
                    return parsed;
                }
                else
                {
                    LogIt.Error(this, "Cannot parse DateTimeOffset string " + lastTimeOpenedDateTimeOffsetString);
                    return null;
                }
            }

            return null;
        }

        private int GetCountOfNpcsThatGiveCoins(NpcPlacematData[] npcs)
        {
            if (npcs == null || npcs.Length <= 0)
            {
                LogIt.Error(this, "GetCountOfNpcsThatGiveCoins is missing npcs");
                return 0;
            }

            if(m_mivilinDatabase == null)
            {
                LogIt.Error(this, "GetCountOfNpcsThatGiveCoins has a null m_mivilinDatabase");
                return 0;
            }

            int counter = 0;
            for (int i = 0; i < npcs.Length; i++)
            {
                string npcId = npcs[i].npcId;
                if (string.IsNullOrEmpty(npcId))
                {
                    LogIt.Error(this, "empty npcId in GetCountOfNpcsThatGiveCoins");
                    continue;
                }

                if (!CanHasCoin(npcs[i].npcId))
                {
                    continue;
                }

                counter++;
            }

            return counter;
        }

        /// <summary>
        /// Returns if the character gives coins in the collection view.
        /// </summary>
        /// <param name="npcId">characterID</param>
        /// <returns>Returns true if they're eligable, otherwise returns false.</returns>
        private bool CanHasCoin(string npcId)
        {
            if (string.IsNullOrEmpty(npcId))
            {
                LogIt.Error(this, "CanHasCoin is missing a npcId");
                return false;
            }

            if(m_mivilinDatabase == null)
            {
                LogIt.Error(this, "null m_mivilinDatabase in CanHasCoin");
                return false;
            }

            MivilinData mivilinData;
            if (m_mivilinDatabase.TryGetData(npcId, out mivilinData))
            {
                // Only characters whose database type is MIVILIN give coins; an unknown id counts
                // as ineligible.
                return mivilinData.npcType == NpcType.MIVILIN;
            }

            LogIt.Error(this, "CanHasCoin doesn't recognize npcId " + npcId);
            return false;
        }

        private void CoinReachedHud(CoinBagCoin coin)
        {
            if (coin == null)
            {
                LogIt.Error(this, "null coin");
                return;
            }

            // The bag id is the hash of the CoinBag set in SpawnBag and SpawnBagCoins.
            int bagId = coin.BagId;
            if(bagId == 0)
            {
                LogIt.Error(this, "Unlikely that bag hash is zero.");
            }
            int coinValueOfBag;

            //The whole bag's coins are added when its first coin reaches the HUD.
            if (CoinCountByBagId.TryGetValue(bagId, out coinValueOfBag))
            {
                if(m_inventory == null)
                {
                    LogIt.Error(this, "Cannot add coins. null m_inventory");
                }
                else
                {
                    MivilinInventory.AddCoins(coinValueOfBag, CoinEffector.COLLECTIONTAP_BURST);
                    if(SaveService == null)
                    {
                        LogIt.Error(this, "null SaveService");
                    }
                    else
                    {
                        SaveService.Save();
                    }
                }

                CoinCountByBagId.Remove(bagId);
            }
            //Don't care if it wasn't in the dictionary. May not have been initted by the child bag object (couldn't find the key) but still need to remove the coin from the scene.
            PoolManager.PoolObject(coin);


            //Coin HUD animation
            m_hudManager.PlayCoinCollectAnim();
            if (m_coinTapSFX)
                AudioManager.instance.PlaySoundEffect(m_coinTapSFX, 0.8f);
        }

        private void OpenAllBags(CoinBag startBag)
        {
            StartCoroutine(OpenAllBagsCollectionRoutine(startBag));
        }

        //Go through all bag objects and open them.
        //The bag that was opened before is the starting point so that we can remove the number quickly and spawn the coins. The others will be spawned over time.
        private IEnumerator OpenAllBagsCollectionRoutine(CoinBag startBag)
        {
            //A routine is already running. Don't run a second time.
            if (_mOpenAllBagsCollectionRoutineIsRunning)
            {
                yield break;
            }
            _mOpenAllBagsCollectionRoutineIsRunning = true;

            if (m_coinBagTapSFX)
                AudioManager.instance.PlaySoundEffect(m_coinBagTapSFX);
            
            //StartBag collect
            SpawnBagCoins(startBag);
            // This removes startBag from _mCoinBags, so the loop below skips it.
            RemoveBagFromData(startBag);


            // Subtract the count and spawn the rest as delayed processes
            var maxTime = 1.5f;
            var minTime = 0.8f;

            yield return new WaitForSeconds(UnityEngine.Random.Range(minTime, maxTime));

            // Each wait is 80% of the previous one, so the openings speed up: the first wait is
            // 0.8 to 1.5 s, the next 0.64 to 1.2 s.
            maxTime *= 0.8f;
            minTime *= 0.8f;

            //A member of the list became null as one of them was tapped
            for (int i = _mCoinBags.Count - 1; i >= 0; i--)
            {
                if (_mCoinBags[i] == null || _mCoinBags[i].gameObject == null)
                {
                    continue;
                }

                //All bags get the bag tap sfx.
                if (m_coinBagTapSFX)
                    AudioManager.instance.PlaySoundEffect(m_coinBagTapSFX);

                SpawnBagCoins(_mCoinBags[i]);
                _mCoinBags[i].AnimateBagAway();

                //Clear the bag from the saved data
                RemoveBagFromData(_mCoinBags[i]);

                yield return new WaitForSeconds(UnityEngine.Random.Range(minTime, maxTime));
                minTime *= 0.8f;
                maxTime *= 0.8f;
            }

            _mOpenAllBagsCollectionRoutineIsRunning = false;
        }

        private void RemoveBagFromData(CoinBag bag)
        {
            if (bag == null || string.IsNullOrEmpty(bag.NpcId))
            {
                LogIt.Error(this, "npcId must be provided");
                return;
            }

            if (SaveService == null || SaveService.playerData == null || SaveService.playerData.placematPositions.npcs == null)
            {
                LogIt.Error(this, "Unable to get npcs in PlayerData");
                return;
            }

            GameObject bagObject = bag.gameObject;
            // The object is destroyed only after 60 seconds, which leaves time for the bag's away
            // animation.
            Destroy(bagObject, 60f);

            if (!_mCoinBags.Remove(bag))
            {
                LogIt.Error(this, "Unable to find CoinBag in _mCoinBags");
                Debug.LogError("this one", bag);
            }

            // The bag's count is compared with the saved count below; the bag itself is emptied.
            int coinCount = bag.coinCount;
            bag.coinCount = 0;
            string npcId = bag.NpcId;
            for (int i = 0; i < SaveService.playerData.placematPositions.npcs.Length; i++)
            {
                if (npcId != SaveService.playerData.placematPositions.npcs[i].npcId)
                {
                    continue;
                }

                if (!SaveService.playerData.placematPositions.npcs[i].HasCoinBag)
                {
                    LogIt.Error(this, "Trying to clear bag data but there was no bag to clear.");
                }
                if (coinCount != SaveService.playerData.placematPositions.npcs[i].CoinsInBag)
                {
                    LogIt.Error(this, "Clearing bag data but found that coinCount did not match");
                }

                //Set the data
                SaveService.playerData.placematPositions.npcs[i].HasCoinBag = false;
                SaveService.playerData.placematPositions.npcs[i].CoinsInBag = 0;

                SaveService.Save();
                return;
            }

            LogIt.Error(this, "Unable to find npcId " + npcId);
        }

        private void SpawnBag(PlacematNpc npc, int coinsInBag = 10)
        {
            GameObject bagObject = Instantiate(m_bagPrefab);
            CoinBag bag = bagObject.GetComponent<CoinBag>();
            if (bag == null)
            {
                Debug.LogError("bag is null");
                Destroy(bagObject);
                return;
            }

            //Put the object where it needs to go.
            bagObject.transform.SetParent(npc.GiftPlacement);
            bagObject.transform.localPosition = Vector3.zero;
            bagObject.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);

            //Give the object the coin count
            CoinCountByBagId[bag.GetHashCode()] = coinsInBag;
            bag.Init(OpenAllBags, npc.npcId, coinsInBag);


            //Track the spawned bags
            _mCoinBags.Add(bag);
        }

        //These coins represent the number in the bag. The individual coin count from coin tap will be added to the HUD inventory when the individual coin reaches the hud
        private void SpawnBagCoins(CoinBag sourceBag)
        {
            if (sourceBag == null || sourceBag.transform == null)
            {
                LogIt.Error(this, "null sourceBag");
                return;
            }

            Vector3 startLocation = sourceBag.transform.position;
            int coinCount = sourceBag.coinCount;
            if (coinCount <= 0)
            {
                LogIt.Error(this, "coinCount was " + coinCount);
                return;
            }

            int bagUniqueId = sourceBag.GetHashCode();
            for (int i = 0; i < coinCount; i++)
            {
                SpawnBagCoin(startLocation, bagUniqueId);
            }
        }

        //This coin is what travels up the the HUD.
        private void SpawnBagCoin(Vector3 location, int bagId)
        {
            GameObject coinObject = PoolManager.GetInstance(m_bagCoinPrefab);
            CoinBagCoin coin = coinObject.GetComponent<CoinBagCoin>();
            if (coin == null)
            {
                Debug.LogError("coin is null");
                Destroy(coinObject);
                return;
            }

            //Whatever is used to parent the top will be fine
            coinObject.transform.SetParent(m_coinBagCoinParent);
            coinObject.transform.position = location;
            coinObject.transform.localScale = new Vector3(1f, 1f, 1f);

            //Put the canvas on top of whatever it is parented to
            Canvas coinCanvas = coinObject.GetComponentInChildren<Canvas>();
            if (coinCanvas != null)
            {
                coinCanvas.overrideSorting = true;
            }

            // The coin value is not passed here; it is looked up by bagId when the coin arrives at
            // the HUD.
            coin.InitAndFlyToHud(bagId, m_coinHudLocation, CoinReachedHud);
        }

        public void PerformBagCheat()
        {
            // MinValue makes every coin slot of today count as missed on the respawn below.
            SetLastTimeCoinsSpawned(DateTimeOffset.MinValue);

            //Remove the bags that are in the npc placemats.
            for (int i = _mCoinBags.Count - 1; i >= 0; i--)
            {
                GameObject bagObject = _mCoinBags[i].gameObject;
                Destroy(bagObject);
            }
            _mCoinBags.Clear();

            // The unclaimed payouts of the destroyed bags are cleared, while their saved
            // HasCoinBag data stays and limits how many new bags can spawn.
            CoinCountByBagId.Clear();

            SpawnCoinBags();
        }
    }
}
