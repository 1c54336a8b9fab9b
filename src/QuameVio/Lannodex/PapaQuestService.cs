/*
 * Manages a player's single timed quest. The quest definitions come from a JSON file fetched
 * through the priority download manager in Start, and the player's active quest is kept as
 * separate fields on the save service's playerData. GetCurrentQuestState rebuilds an
 * ActivePapaQuest from those fields on every call and also sets the static ActivePapaQuest.quest
 * to the matching definition, which GetUserViewedProgress, GetReward and the victory popup then
 * read. RerollQuest filters the cohort's pool by level, picks a quest and stores it through
 * SetCurrentQuestState, which writes every field and saves. Until the download callback has loaded
 * the database, lookups return null and rerolls do nothing.
 */
using ServerService;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class PapaQuestService : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake and never cleared; the static papaQuestHasMissionUpdates and the victory
		/// popup reach the service through it, so they need Awake to have run first.
		/// </summary>
		private static PapaQuestService m_instance;

		/// <summary>
		/// Stays null until HandleDownloadCallback loads the downloaded JSON, and goes back to null
		/// if that load throws; GetPapaQuestData and RerollQuest check for null and bail out.
		/// </summary>
		[SerializeField]
		private PapaQuestDatabase m_PapaQuestDatabase;

		[SerializeField]
		private IconDatabase m_iconDatabase;

		/// <summary>
		/// Only read for its coin count in SpendCoins; the removal itself goes through the static
		/// MivilinInventory.RemoveCoins.
		/// </summary>
		[SerializeField]
		private MivilinInventory m_coinInventory;

		[SerializeField]
		private bool m_lockToLocal = false;

		/// <summary>
		/// Id of the one-time first quest; RerollQuest keeps it out of the random pool and assigns
		/// it only through the first-quest branch.
		/// </summary>
		private const string FIRST_PAPAS_QUEST_KEY = "first_papas_quest";
		public const string DefaultCohortName = "CONTROL";

		public static PapaQuestService instance
		{
			get { return m_instance; }
		}

		private const string JSON_FILENAME = "PapaQuestDatabase.json";
		
		/// <summary>
		/// Returns null while the database is not loaded; otherwise returns whatever the database
		/// gives for this id and cohort.
		/// </summary>
		private PapaQuestData GetPapaQuestData(string PapaQuestId, string cohort)
		{
			if (m_PapaQuestDatabase == null)
			{
				LogIt.Log(this, "PapaQuestDatabase is not loaded from CDN yet.");
				return null;
			}

			return m_PapaQuestDatabase.GetMissionInfo(PapaQuestId, cohort);
		}

		//collapsing this for convenience.
		private LannodexSaveService saveService
		{
			get
			{
				return LannodexSaveService.Instance;
			}
		}

		/// <summary>
		/// Reads the cohort from GameConstants under PAPAS_QUEST_COHORT on every access, and falls
		/// back to CONTROL with an error log when the key is not found.
		/// </summary>
		public string currentCohort
		{
			get
			{
				string cohort;
				if (GameConstants.TryGetString("PAPAS_QUEST_COHORT", out cohort))
				{
					return cohort;
				}
				else
				{
					LogIt.Error(this, "Unable to find cohort from GameConstants. Using CONTROL");
					return DefaultCohortName;
				}
			}
		}

		//internal check that Papa's quest is active AND not expired
		public bool missionIsInProgress
		{
			// Returns false when there is no saved quest, when it has expired, when its definition
			// cannot be found or when progress has reached the amount. Example: progress 7 of
			// amount 10 with a future expiration gives true, while progress 10 gives false.
			get
			{
				ActivePapaQuest currentquest = GetCurrentQuestState();

				if (currentquest != null)
				{
					if (currentquest.expiration < DateTimeOffset.UtcNow)
					{
						LogIt.Log("Papa's Quest " + currentquest.papaQuestId + " Expired at " + currentquest.expiration.ToString());
						return false;
					}

					PapaQuestData quest = GetPapaQuestData(currentquest.papaQuestId, currentquest.questCohort);
					if (quest == null)
					{
						LogIt.Log("Papa's Quest " + currentquest.papaQuestId + " does not exist.");
						return false;
					}

					if (currentquest.progress >= quest.amount) //check if it's complete
					{
						LogIt.Log("Papa's Quest " + currentquest.papaQuestId + " is complete.");
						return false;
					}
					return true;
				}
				else
				{
					LogIt.Log("Papa's Quest currently not set");
				}

				return false;
			}
		}

		/// <summary>
		/// Static shortcut to hasMissionUpdates on the instance set in Awake.
		/// </summary>
		public static bool papaQuestHasMissionUpdates
		{
			get
			{
				return m_instance.hasMissionUpdates;
			}
		}
		public bool hasMissionUpdates
		{
			// True when the player has something to act on: an expired quest to replace, a
			// finished quest to claim, or progress not yet seen. Expiry is checked before the
			// definition lookup, so an expired quest counts even while the database is not loaded.
			get
			{
				ActivePapaQuest currentquest = GetCurrentQuestState();

				if (currentquest != null)
				{
					if (currentquest.expiration < DateTimeOffset.UtcNow)
					{
						//Quest is expired, we need to change it for the player
						return true;
					}

					PapaQuestData quest = GetPapaQuestData(currentquest.papaQuestId, currentquest.questCohort);
					if (quest == null)
					{
						LogIt.Log("Papa's Quest " + currentquest.papaQuestId + " does not exist.");
						return false;
					}

					if (currentquest.progress >= quest.amount) //check if it's complete
					{
						//Quest has been completed and is waiting to be claimed
						return true;
					}

					//check if the latest progress has been seen
					if (!currentquest.playerHasSeen)
					{
						return true;
					}

					return false;
				}
				else
				{
					LogIt.Log("Papa's Quest currently not set");
				}

				return false;
			}
		}

		public bool hasCompletedQuest
		{
			// A quest flagged paidToWin counts as completed before any lookup; otherwise
			// completion needs the definition and progress at or above its amount. Expiration is
			// not checked here.
			get
			{
				ActivePapaQuest currentquest = GetCurrentQuestState();

				if (currentquest != null)
				{

					if (currentquest.paidToWin)
						return true;

					PapaQuestData quest = GetPapaQuestData(currentquest.papaQuestId, currentquest.questCohort);
					if (quest == null)
					{
						LogIt.Log("Papa's Quest " + currentquest.papaQuestId + " does not exist.");
						return false;
					}

					if (currentquest.progress >= quest.amount) //check if it's complete
					{
						//Quest has been completed and is waiting to be claimed
						return true;
					}

					return false;
				}
				else
				{
					LogIt.Log("Papa's Quest currently not set");
				}

				return false;
			}
		}

		public void Awake()
		{
			// Publishes this component as the shared instance; if several wake, the last one is
			// kept.
			m_instance = this;
		}

		public void Start()
		{
			// The path arrives later in HandleDownloadCallback, so the database is unavailable
			// until that callback has run.
			IPriorityDownloadManager pmanager = PriorityDownloadManager.Instance;
			pmanager.GetLocalPathAsync(new DownloadRequest(JSON_FILENAME, HandleDownloadCallback));
		}

		private void HandleDownloadCallback(CdnResult cdnResult)
		{
			// Loads only when the download succeeded and the reported path exists; the other two
			// failures only log and leave the database field as it was.
			if (cdnResult.Success)
			{
				if (!string.IsNullOrEmpty(cdnResult.LocalPath) && File.Exists(cdnResult.LocalPath))
				{
					try
					{
						// A fresh instance is made before loading; a load that throws leaves no
						// database, as a failed download does.
						m_PapaQuestDatabase = ScriptableObject.CreateInstance<PapaQuestDatabase>();
						m_PapaQuestDatabase.LoadFromJson(cdnResult.LocalPath);
					}
					catch (Exception e)
					{
						LogIt.Error("PapaQuestService", e.Message);
						m_PapaQuestDatabase = null;
					}
				}
				else
				{
					LogIt.Error("PapaQuestService", "The file does not exist on the path.");
				}
			}
			else
			{
				LogIt.Error(this, "Download failed. Error :" + cdnResult.Error);
			}
		}

		public void RerollPapaQuestIfNull()
		{
			// Rolls a quest only when none is saved, then reads the state back to log the
			// resulting id, which can still be null if RerollQuest returned early.
			LogIt.Log("Checking Papa State");
			ActivePapaQuest currentquest = GetCurrentQuestState();
			if (currentquest == null)
			{
				LogIt.Log("Changing Papa State");
				RerollQuest();
				currentquest = GetCurrentQuestState();
				string id = currentquest != null ? currentquest.papaQuestId : "null";
				LogIt.Log("Papa State is " + id);
			}
		}

		[ContextMenu("Reroll Papa Quest")]
		public void RerollQuest(string specificCohort = null)
		{
			// Does nothing without playerData or a loaded database.
			if (saveService == null || saveService.playerData == null)
			{
				LogIt.Error(this, "Cannot get playerData");
				return;
			}

			if (m_PapaQuestDatabase == null)
			{
				LogIt.Log(this, "PapaQuestDatabase is not loaded from CDN yet.");
				return;
			}

			// An empty cohort argument falls back to currentCohort, then to CONTROL.
			if (String.IsNullOrEmpty(specificCohort))
			{
				specificCohort = currentCohort;
				if (String.IsNullOrEmpty(specificCohort))
				{
					specificCohort = DefaultCohortName;
				}
			}

			// Only logs; the roll still goes ahead with the cohort resolved above.
			if (!GameConstants.ConstantsLoaded)
			{
				LogIt.Error(this, "Picking Papas Quest without a cohort.");
			}

			//Get the Quests for this cohort
			PapaQuestData[] fullCohortList = m_PapaQuestDatabase.GetPapaQuestsForCohort(specificCohort).ToArray();

			//Remove the quest that we've recently completed from the quest pool list
			List<PapaQuestData> questList = new List<PapaQuestData>(fullCohortList);

			// Walks the list backward so RemoveAt does not shift elements that are still to be
			// visited.
			for (int i = questList.Count - 1; i >= 0; i--)
			{
				//Prevent complete quest duplicates, and keep the first quest out of the regular pool
				if (questList[i].ID == saveService.playerData.activePapaQuestId || questList[i].ID == FIRST_PAPAS_QUEST_KEY)
				{
					questList.RemoveAt(i);
				}
				else
				{
					//Remove quests that have a level before the user unlocks it.
					int userQuestLevel = saveService.playerData.highestLevelCompletedIndex + 2;
					if (questList[i].requiredLevel >= userQuestLevel)
						questList.RemoveAt(i);
				}
			}

			bool specialPapaQuestAssigned = false;

			//Give the special Papa's quest to the first user that meets the criteria
			if (!saveService.playerData.papaQuestFirstQuestPlayed)
			{
				// Looked up in the database directly because the filter above removed this id from
				// questList.
				PapaQuestData bonusQuest = GetPapaQuestData(FIRST_PAPAS_QUEST_KEY, specificCohort);
				int userQuestLevel = saveService.playerData.highestLevelCompletedIndex + 2;
				if (bonusQuest != null && bonusQuest.requiredLevel < userQuestLevel) //if our bonus quest exists (if user unlocked first bonus quest)
				{
					DateTime now = System.DateTime.SpecifyKind(System.DateTime.UtcNow, DateTimeKind.Utc);
					// Expiration is now plus the quest's days and hours; for example, 1 day and 12
					// hours expires 36 hours after assignment.
					DateTimeOffset duration = now + new TimeSpan(bonusQuest.durationDays, bonusQuest.durationHours, 0, 0);

					ActivePapaQuest aquest = new ActivePapaQuest(bonusQuest.ID, specificCohort, duration);

					Debug.Log(Time.frameCount + " Assigning new bonus mission an expiration date of " + aquest.expiration);

					// Set before SetCurrentQuestState so the Save inside that call stores the flag
					// together with the new quest.
					saveService.playerData.papaQuestFirstQuestPlayed = true;

					SetCurrentQuestState(aquest);
					// Copying the stored progress into the seen field leaves nothing unseen for
					// GetUserViewedProgress right after assignment.
					UpdateUserViewedProgress();

					specialPapaQuestAssigned = true;
				}
			}

			//Regular Papa Quest Selection
			if (!specialPapaQuestAssigned)
			{
				// An empty pool, for example when every remaining quest needs a higher level,
				// clears the saved state instead of keeping the old quest.
				if (questList.Count > 0)
				{
					//Select a random quest from the filtered pool list
					PapaQuestData quest = questList[UnityEngine.Random.Range(0, questList.Count)];

					//Just in case user got regular quest but level is not unlocked yet.
					if (quest.ID == FIRST_PAPAS_QUEST_KEY)
					{
						//reroll
						RerollQuest(specificCohort);
						return;
					}

					//find the expiration
					DateTimeOffset expiration = DateTimeOffset.UtcNow + new TimeSpan(quest.durationDays, quest.durationHours, 0, 0);

					ActivePapaQuest aquest = new ActivePapaQuest(quest.ID, specificCohort, expiration);
					LogIt.Log(Time.frameCount + " Assigning new bonus mission an expiration date of " + aquest.expiration);

					SetCurrentQuestState(aquest);
					UpdateUserViewedProgress();
				}
				else
				{
					//or clear the quest...
					ClearCurrentState();
				}
			}

			//log the new quest instance
			ActivePapaQuest quest2 = GetCurrentQuestState();
			if (quest2 != null)
			{
				// Each quest present after the roll gets a fresh 10-character prefix of a new GUID
				// in PlayerPrefs and a started event from the analytics call.
				PlayerPrefs.SetString("PapaQuestGUID", Guid.NewGuid().ToString().Substring(0, 10));
				Sony.Analytics.Quest_Event(QuestEffector.STARTED, quest2);
			}
			else if(saveService.playerData.highestLevelCompletedIndex > 25)//quest will be null if Quest feature is locked.
			{
				// A null quest at or below level index 25 is not logged.
				LogIt.Error(this, "No papas quest found");
			}
		}

		/// <summary>
		/// Maps the integer cohort index kept by older saves to a cohort name; unknown indexes log
		/// an error and map to CONTROL.
		/// </summary>
		public static string ConvertOldCohortIndexToCohortString(int oldCohortIndex)
		{
			switch (oldCohortIndex)
			{
				case 4: return "C";
				case 3: return "B";
				case 2: return "A";
				case 1: return "CONTROL";
				case 0: return "ALL";
				default:
					LogIt.Error("PapaQuestService", "oldCohortIndex " + oldCohortIndex + " is not recognized.");
					return "CONTROL";
			}
		}

		/// <summary>
		/// Inverse of ConvertOldCohortIndexToCohortString, used by GetReward because the reward
		/// system takes the integer. Unknown names log an error and map to 1, the CONTROL index.
		/// </summary>
		public static int ConvertCohortStringToOldCohortIndex(string cohortName)
		{
			switch (cohortName)
			{
				case "C": return 4;
				case "B": return 3;
				case "A": return 2;
				case "CONTROL": return 1;
				case "ALL": return 0;
				default:
					LogIt.Error("PapaQuestService", "cohortName " + cohortName + " is not recognized.");
					return 1;
			}
		}

		/// <summary>
		/// Builds a new ActivePapaQuest from the saved fields on each call, so changes to the
		/// returned object are not stored until it is passed to SetCurrentQuestState. An empty
		/// saved id means no quest and returns null.
		/// </summary>
		public ActivePapaQuest GetCurrentQuestState()
		{
			if (string.IsNullOrEmpty(saveService.playerData.activePapaQuestId))
			{
				return null;
			}

			// Saves that lack a cohort name fall back to the old integer cohort field.
			string cohortString = saveService.playerData.activePapaQuestCohortName;
			if (string.IsNullOrEmpty(cohortString))
			{
				cohortString = ConvertOldCohortIndexToCohortString(saveService.playerData.activePapaQuestCohort);
			}

			PapaQuestData quest = GetPapaQuestData(saveService.playerData.activePapaQuestId, cohortString);
			if (quest != null)
			{
				// Side effect: the static ActivePapaQuest.quest is set here. When the lookup fails
				// it keeps its previous value, and the state is still returned.
				ActivePapaQuest.quest = quest;
			}
			else
			{
				LogIt.Log("Papa Quest " + saveService.playerData.activePapaQuestId + " not found in cohort " + currentCohort + ".");
			}

			return new ActivePapaQuest(
				saveService.playerData.activePapaQuestId,
				cohortString,
				saveService.playerData.activePapaQuestExpiration,
				saveService.playerData.activePapaQuestPlannedReward,
				saveService.playerData.activePapaQuestProgress,
				saveService.playerData.activePapaQuestExtentions,
				saveService.playerData.activePapaQuestPlayerHasSeen,
				saveService.playerData.activePapaQuestPaidToWin
				);
		}

		/// <summary>
		/// Copies every field of active onto playerData, storing the cohort by name, and saves at
		/// once.
		/// </summary>
		public void SetCurrentQuestState(ActivePapaQuest active)
		{
			saveService.playerData.activePapaQuestId = active.papaQuestId;
			saveService.playerData.activePapaQuestCohortName = active.questCohort;

			saveService.playerData.activePapaQuestExpiration = active.expiration;
			saveService.playerData.activePapaQuestProgress = active.progress;
			saveService.playerData.activePapaQuestExtentions = active.extentions;
			saveService.playerData.activePapaQuestPlayerHasSeen = active.playerHasSeen;
			saveService.playerData.activePapaQuestPlannedReward = active.plannedReward;
			saveService.playerData.activePapaQuestPaidToWin = active.paidToWin;

			saveService.Save();
		}

		//visible from the quests screen. these are met if user has seen it on the quest screen, before going into the level
		public float GetUserViewedProgress()
		{
			// Called only to refresh ActivePapaQuest.quest. The result is seen progress divided by
			// the quest amount; for example, seen 3 of amount 10 gives 0.3.
			GetCurrentQuestState();

			float seenProgress = 0.0f;
			if (saveService == null || saveService.playerData == null)
			{
				LogIt.Error(this, "missing playerData");
			}
			else
			{
				seenProgress = saveService.playerData.activePapaQuestSeenProgress;
			}

			float questAmount = 0.0f;
			if (ActivePapaQuest.quest == null)
			{
				LogIt.Error(this, "null quest");
			}
			else
			{
				questAmount = ActivePapaQuest.quest.amount;
			}

			if (questAmount == 0.0) //Should never happen but just in case.
			{
				LogIt.Error(this, "divide by zero attempt");
				// With no amount, the divisor becomes the seen progress itself, so any nonzero
				// seen progress reports 1 and zero reports 0.
				questAmount = seenProgress != 0 ? seenProgress : 1;
			}

			return seenProgress / questAmount;
		}

		public void UpdateUserViewedProgress()
		{
			// Marks all current progress as seen and saves.
			saveService.playerData.activePapaQuestSeenProgress = saveService.playerData.activePapaQuestProgress;
			saveService.Save();
		}

		public bool HasUserViewedFTUE()
		{
			return saveService.playerData.papaQuestFtueSeen;
		}

		public void UserViewedFTUE()
		{
			saveService.playerData.papaQuestFtueSeen = true;
			saveService.Save();
		}

		//prototype
		public void ExtendTime(float hours)
		{
			// Sets expiration to now plus the given hours rather than adding to the old
			// expiration, and counts one more extension.
			saveService.playerData.activePapaQuestExtentions += 1;
			saveService.playerData.activePapaQuestExpiration = DateTimeOffset.UtcNow.AddHours(hours);
			saveService.Save();
		}

		public RewardData GetReward()
		{
			// Also refreshes ActivePapaQuest.quest, whose reward tiers are required below.
			ActivePapaQuest currentquest = GetCurrentQuestState();
			if (currentquest == null)
			{
				LogIt.Error(this, "Why are we trying to GetReward() from a null currentQuest?");
				return null;
			}

			if (saveService == null || saveService.playerData == null)
			{
				LogIt.Error(this, "Cannot GetReward() without playerData");
				return null;
			}

			if (ActivePapaQuest.quest == null || ActivePapaQuest.quest.rewardTiers == null)
			{
				LogIt.Error(this, "Cannot find reward tiers for quest");
				return null;
			}

			//Convert old cohort index
			int cohortIndex = ConvertCohortStringToOldCohortIndex(currentquest.questCohort);

			return RewardSystem.GetWeightedRandomRewardFromPools(saveService.playerData.highestLevelCompletedIndex, ActivePapaQuest.quest.rewardTiers.ToArray(), cohortIndex);
		}

		public Sprite GetIcon(string target)
		{
			// Both overloads delegate to the serialized icon database.
			return m_iconDatabase.GetIcon(target);
		}

		public Sprite GetIcon(BoosterTouple target)
		{
			return m_iconDatabase.GetIcon(target);
		}

		//temp debug methods

		[ContextMenu("Display Papa Quest State")]
		public void DisplayCurrentState()
		{
			ActivePapaQuest currentQuest = GetCurrentQuestState();
			if (currentQuest != null)
			{
				LogIt.Log(currentQuest.ToString());
			}
		}

		[ContextMenu("Display Papa Quest Time Remaining")]
		public void DisplayTimeRemaining()
		{
			ActivePapaQuest currentQuest = GetCurrentQuestState();
			if (currentQuest != null)
			{
				LogIt.Log(currentQuest.TimeRemaining().ToString());
			}
		}

		[ContextMenu("Force Expiration")]
		public void ForceExpiration()
		{
			ActivePapaQuest currentQuest = GetCurrentQuestState();
			// Moves the saved expiration to now, so the quest counts as expired on the next check.
			currentQuest.expiration = DateTimeOffset.UtcNow;
			SetCurrentQuestState(currentQuest);
		}

		[ContextMenu("Display Papa Quest Cohort")]
		public void DisplayCohort()
		{
			Debug.Log("Cohort : " + currentCohort);
		}

		[ContextMenu("Clear Papa Quest State")]
		public void ClearCurrentState()
		{
			// Clearing stores an empty id, which GetCurrentQuestState reports as no quest.
			SetCurrentQuestState(new ActivePapaQuest(string.Empty, PapaQuestService.DefaultCohortName, DateTimeOffset.Now));
		}

		public bool SpendCoins(int count, CoinEffector cause)
		{
			// Removes coins only when the inventory holds at least count; otherwise it returns
			// false and changes nothing.
			if ( m_coinInventory.coinCount >= count)
			{
				MivilinInventory.RemoveCoins(count, cause);
				return true;
			}
			return false;
		}
	};
}
