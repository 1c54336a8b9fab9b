/*
 * Drives one level of the bubble-shooter game on top of ExampleProject.Game. It shows the
 * pre-level info popup, builds or reloads the shooter and HUD, applies pre-level boosters, then
 * reacts to the base class's Win, Lose, Pause and ApplicationPause hooks. Almost every user choice
 * is a popup whose close or button handler opens the next popup or loads another scene, so
 * handlers are added when a popup opens and removed in its matching Close method. A win runs a
 * chain from a mode-specific popup through seasonal event and quest progress to a tally or
 * leaderboard screen; a loss runs through second chance, coin store, heart and lose popups.
 * Hearts, coins, boosters and progress live in LannodexSaveService and are saved after changes,
 * and infinity and minimap levels take their own branches throughout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using QuameVio.BubbleShooter;
using Localization = QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{
	public class LannodexActualGame : ExampleProject.Game
	{
		/// <summary>
		/// Checked in CheckModeAndSetupWinPopup to decide whether the first collection goal names
		/// an NPC.
		/// </summary>
		[SerializeField]
		private MivilinDatabase m_mivilinDatabase = null;

		/// <summary>
		/// Scene loaded whenever the player leaves the level for the collection, including from the
		/// no-internet notice in the no-hearts flow.
		/// </summary>
		[SerializeField]
		private string m_collectionSceneName = "Collection";
		private const string m_minimapSceneName = "LannodexMiniMap";

		/// <summary>
		/// Created in Awake, bound to the level info popup while it is open, and finished in
		/// FinishEverything before the next level loads.
		/// </summary>
		private BoosterHelper m_boosterHelper;

		/// <summary>
		/// Instantiated instead of bubbleShooterPrefab when the level's GameMode is BossOnly or
		/// BossWithNpc.
		/// </summary>
		[SerializeField]
		private BossBubbleShooter m_bossBubbleShooterPrefab = null;

		/// <summary>
		/// Public and assigned outside this class; Init, Preboost and the quest popup read it, so
		/// it must be set before Init runs.
		/// </summary>
		public PapaQuestService m_papaQuestService;
		[SerializeField]
		private IconDatabase m_iconDatabase = null;
		[SerializeField]
		private BoosterDatabase m_boosterDatabase = null;

		[SerializeField]
		private AudioClip m_victorySFX = null;

		/// <summary>
		/// Set by the five-argument Init; the quit, lose and no-hearts paths call it without a null
		/// check.
		/// </summary>
		protected IHeartService heartService;

		protected LannodexSaveService SaveService
		{
			get { return LannodexSaveService.Instance; }
		}

		/// <summary>
		/// Zero-based; numbers shown to the player and reported to analytics add one. -1 marks a
		/// level that starts without the info popup and is skipped by ApplicationPause.
		/// </summary>
		public int levelIndex
		{
			get;
			protected set;
		}

		/// <summary>
		/// Set once the player confirms quitting; it stops ApplicationPause from giving a heart
		/// back and picks the JUSTQUIT outcome when the lose popup is left.
		/// </summary>
		protected bool didJustQuit;
		/// <summary>
		/// True once a heart has been taken for this attempt, by a confirmed quit or by the app
		/// going to the background; it blocks a second heart from being taken on the next pause.
		/// </summary>
		protected bool didDeductLife;

		private ChallengeManager _mChallengeManager;

		/// <summary>
		/// Set only in Preboost, which runs from HandleLevelInfoPlayEvent; OpenSecondChancePopup
		/// and OpenMissionTallyScreen read it, so they rely on Preboost having run first.
		/// </summary>
		private LannodexBubbleShooter mivilinShooter;

		/// <summary>
		/// When true, Init reads the loaded infinity level info, Win increments
		/// highestInfinityLevelCompleted, and the win flow ends on the leaderboard instead of the
		/// tally.
		/// </summary>
		private bool m_isInfinityLevel;
		public bool isInfinityLevel
		{
			get
			{
				return m_isInfinityLevel;
			}
			set
			{
				m_isInfinityLevel = value;
			}
		}

		/// <summary>
		/// When true, wins and losses are reported to LannodexMinimapEventService, and leaving,
		/// replaying or cancelling returns to the minimap scene.
		/// </summary>
		private bool m_isMinimapLevel;
		public bool isMinimapLevel
		{
			get
			{
				return m_isMinimapLevel;
			}
			set
			{
				m_isMinimapLevel = value;
			}
		}

		private RewardedVideoAttachment m_rewardedVideoAttachment;
		/// <summary>
		/// Looks up the scene's RewardedVideoAttachment on first use and caches it; while none is
		/// found, every access searches again and returns null.
		/// </summary>
		private RewardedVideoAttachment rewardedVideoAttachment
		{
			get
			{
				if (m_rewardedVideoAttachment == null)
				{
					m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
				}
				return m_rewardedVideoAttachment;
			}
		}

		/// <summary>
		/// Captured in Awake so the quest victory popup is skipped when the quest was already
		/// complete before this level started.
		/// </summary>
		private bool m_didStartGameWithPapaQuestCompleted;
		/// <summary>
		/// Holds whichever of the three warning popups OpenQuitConfirmationPopup chose, so
		/// CloseQuitConfirmationPopup removes the handlers from that same instance.
		/// </summary>
		private ConfirmCancelPopup m_quitConfirmationPopup;

		/// <summary>
		/// Read from GameConstants on every access, so a changed HEART_COST applies to the next
		/// refill.
		/// </summary>
		private int m_refillHeartCoinPrice
		{
			get { return GameConstants.GetInt("HEART_COST"); }
		}
		/// <summary>
		/// Set by a watched rewarded video just before the buy or heart handler runs; it skips the
		/// coin check and charge, and that handler clears it after granting the item.
		/// </summary>
		private bool isRewardingFreeItem;

		/// <summary>
		/// Paid second chances counted for pricing and booster gifts; reset to 0 in
		/// InitializeBubbleShooter and stepped back by OnSecondChancePopupBuyClicked when the next
		/// gift booster is locked.
		/// </summary>
		private int secondChancesBought;
		/// <summary>
		/// Picks a price tier from secondChancesBought: 0 or less uses SECOND_CHANCE_COST_1, 1 uses
		/// _2, 2 uses _3, and 3 or more uses _4. For example, after two purchases the third is
		/// charged SECOND_CHANCE_COST_3. If the lookup fails, whatever TryGetInt left in cost is
		/// returned.
		/// </summary>
		private int secondChanceCoinCost
		{
			get
			{
				int cost = 0;

				if (secondChancesBought <= 0)
				{
					if (GameConstants.TryGetInt("SECOND_CHANCE_COST_1", out cost))
					{
						return cost;
					}
				}
				else if (secondChancesBought == 1)
				{
					if (GameConstants.TryGetInt("SECOND_CHANCE_COST_2", out cost))
					{
						return cost;
					}
				}
				else if (secondChancesBought == 2)
				{
					if (GameConstants.TryGetInt("SECOND_CHANCE_COST_3", out cost))
					{
						return cost;
					}
				}
				else
				{
					if (GameConstants.TryGetInt("SECOND_CHANCE_COST_4", out cost))
					{
						return cost;
					}
				}

				return cost;
			}
		}
		/// <summary>
		/// Localization key whose text is formatted with the one-based level number when sharing.
		/// </summary>
		private const string FB_WIN_SHARE_TEXT_KEY = "FB_Win_Share";
		/// <summary>
		/// Progress snapshots taken in Init before play starts; the victory popups receive them so
		/// they can show the change this level made.
		/// </summary>
		private int m_pSeasonalEventProgressBeforeLevel;
		private int m_pQuestProgressBeforeLevel;
		private int m_pChallengeProgressBeforeLevel;

		/// <summary>
		/// Both start with an empty handler, so raising them never depends on a subscriber; they
		/// fire after the level info popup opens and after it closes.
		/// </summary>
		public event Action<MivilinLevelInfoPopup> LevelInfoPopupOpened = (a) => { };
		public event Action<MivilinLevelInfoPopup> LevelInfoPopupClosed = (a) => { };

		/// <summary>
		/// Each win-step popup is kept in a field so its close handler unsubscribes from the same
		/// instance it subscribed to.
		/// </summary>
		private BossBeatenPopup m_bossBeatenPopup;
		private ClearAllBubblesWinPopup m_clearAllBubblesWinPopup;
		private CollectItemsWinPopup m_collectItemsWinPopup;
		private CollectMivilinWinPopup m_collectMivilinWinPopup;
		private PapaQuestVictoryFlowPopup m_papaQuestVictoryFlowPopup;
		private ILevelData m_levelData;
		private HeftysChallengeLeaderboardPopup m_heftysChallengeLeaderboardPopup;

		/// <summary>
		/// Starts stat tracking when the component wakes, before Init, so UserLevelStats collects
		/// from the start of the level.
		/// </summary>
		private void Awake()
		{
			m_boosterHelper = new BoosterHelper();

			UserLevelStats.BeginTracking();

			m_didStartGameWithPapaQuestCompleted = PapaQuestService.instance.hasCompletedQuest;
		}

		/// <summary>
		/// Forwards a random booster award to the helper that manages boosters on the level info
		/// popup.
		/// </summary>
		public void HandleRandomBoosterAwarded(BoosterType type)
		{
			m_boosterHelper.HandleRandomBoosterAwarded(type);
		}

		/// <summary>
		/// Adds the win handler before the base bindings; the null check lets Bind run before a
		/// shooter exists, and Unbind mirrors it so the handler is not left attached.
		/// </summary>
		protected override void Bind()
		{
			if (bubbleShooter)
			{
				bubbleShooter.WinEventStart += HandleWinEventStart;
			}
			base.Bind();
		}

		protected override void Unbind()
		{
			if (bubbleShooter)
			{
				bubbleShooter.WinEventStart -= HandleWinEventStart;
			}
			base.Unbind();
		}

		/// <summary>
		/// Applies each pre-level booster name to the shooter, counts it in UserLevelStats and the
		/// save data, and records it with IncrementUsedBooster so RefundBoosters can return it on
		/// an early quit. A null set returns before the quest and mode setup, so that setup only
		/// runs when a booster set exists.
		/// </summary>
		internal void Preboost(HashSet<string> boosters)
		{
			// Caches the cast shooter in the field; later popups read mivilinShooter and depend on
			// this assignment.
			mivilinShooter = bubbleShooter as LannodexBubbleShooter;
			if( mivilinShooter == null )
            {
				LogIt.Error(this, "LannodexActualGame was expecting a LannodexBubbleShooter. Cannot Preboost.");
				return;
            }
			if ( boosters == null )
			{
				return;
			}
			mivilinShooter.SetupPapaQuests( m_papaQuestService );
			mivilinShooter.SetupDataForModes();

			foreach (string booster in boosters)
			{
				// Marks the booster last offered by rewarded video as used when it is among the
				// chosen ones; names are compared with the enum's ToString text.
				if( booster == SaveService.playerData.rvLastBoosterType.ToString() )
                {
					SaveService.playerData.rvLastBoosterUsed = true;
				}

				if (booster == BoosterType.SuperFill.ToString())
				{
					mivilinShooter.FillSuperMeter();
					++UserLevelStats.boostersUsed_superfill;
					SaveService.playerData.totalBoostersUsed++;
					IncrementUsedBooster(BoosterType.SuperFill);
				}
				else if (booster == BoosterType.QueueExtend.ToString())
				{
					mivilinShooter.bubbleQueue.Extend();
					UserLevelStats.boostersUsed_extraSwap = true;
					SaveService.playerData.totalBoostersUsed++;
					IncrementUsedBooster(BoosterType.QueueExtend);
				}
				else if (booster == BoosterType.Aimline.ToString())
				{
					mivilinShooter.bubbleLauncher.aimLineMode = BubbleLauncher.AimLineMode.infinite;
					UserLevelStats.boostersUsed_aimline_pre = true;
					SaveService.playerData.totalBoostersUsed++;
					IncrementUsedBooster(BoosterType.Aimline);
				}
				else if (booster == BoosterType.MoreBubbles.ToString())
				{
					LogIt.Log(
						"bubbleQueue has " +
						mivilinShooter.bubbleQueue.bubbleCount +
						" bubbles. LannodexActualGame is adding 8 bubbles on top of that."
					);
					// Five increments, one bubble each, raise the queue count by five; for example
					// 20 becomes 25.
					++mivilinShooter.bubbleQueue.bubbleCount;
					++mivilinShooter.bubbleQueue.bubbleCount;
					++mivilinShooter.bubbleQueue.bubbleCount;
					++mivilinShooter.bubbleQueue.bubbleCount;
					++mivilinShooter.bubbleQueue.bubbleCount;
					UserLevelStats.boostersUsed_extraBubbles = true;
					SaveService.playerData.totalBoostersUsed++;

					IncrementUsedBooster(BoosterType.MoreBubbles);
				}
				else
				{
					LogIt.Error(this, "LannodexActualGame doesn't know how to deal with pre-level booster " + booster);
				}
			}
		}

		/// <summary>
		/// Sets levelIndex and heartService before the base Init, since Init(ILevelData) reads
		/// levelIndex to choose between the info popup and an immediate start.
		/// </summary>
		public virtual void Init(int levelIndex, ILevelData lData, IHeartService heartService, Popups.IPopupService popupService, QuameVio.Lannodex.LannodexGameplayHud hud)
		{
			this.levelIndex = levelIndex;
			this.heartService = heartService;

			base.Init(lData, popupService, hud);
		}

		/// <summary>
		/// Keeps the level data, stamps the booster inventory update time on each change, then
		/// opens the info popup or starts play at once. It also snapshots quest, seasonal event and
		/// challenge progress for the victory popups, and fills the UserLevelStats fields for
		/// infinity and minimap levels.
		/// </summary>
		public override void Init(ILevelData lData)
		{
			m_levelData = lData;

			LogIt.Log("LannodexActualGame.Init()");

			LogIt.Warn("Need to move the AudioListener somewhere else.");

			SaveService.playerData.boosterInventory.onInventoryUpdated = delegate ()
			{
				// Whole seconds since the Unix epoch in UTC, cast to int; a value around 1.7
				// billion fits, since int holds up to about 2.1 billion.
				SaveService.playerData.boosterInventoryUpdatedOn = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
			};

			// let game play off immediately if this is a winning branch level
			if (levelIndex != -1)
			{
				OpenLevelInfoPopup();
			}
			else
			{
				// With -1 the play handler skips closing the info popup and the funnel event.
				HandleLevelInfoPlayEvent(levelIndex);
			}

			if (m_papaQuestService.missionIsInProgress)
			{
				m_pQuestProgressBeforeLevel = m_papaQuestService.GetCurrentQuestState().progress;
			}
			if (SeasonalEventManager.seasonalEventInProgress && SeasonalEventManager.GetCurrentSeasonalEventState() != null)
			{
				m_pSeasonalEventProgressBeforeLevel = SeasonalEventManager.GetCurrentSeasonalEventState().progress;
			}
			if (ChallengeManager.challengeIsInProgress)
			{
				ActiveChallengeData ac = ChallengeManager.GetCurrentChallengeState();
				if (ac != null)
					m_pChallengeProgressBeforeLevel = ac.progress;
			}

			UserLevelStats.isHeftyLevel = m_isInfinityLevel;
			if (m_isInfinityLevel)
			{
				// Expects at least two comma-separated fields: the first is kept as difficulty
				// text, the second must parse as an integer or Convert.ToInt32 throws
				// FormatException, and with one field info[1] throws IndexOutOfRangeException.
				string[] info = InfinityModeLevelDatabase.loadedInfinityLevelInfo.Split(new char[] { ',' });
				UserLevelStats.heftyLevelDifficulty = info[0];
				UserLevelStats.heftyLevelNumber = Convert.ToInt32(info[1]);
			}
			UserLevelStats.isMinimapLevel = m_isMinimapLevel;
			if( m_isMinimapLevel )
            {
				// One-based minimap level; levelIndex 2 is recorded as 3.
				UserLevelStats.minimapLevelNumber = levelIndex + 1;
				MinimapEvent.MinimapEventData eData = MinimapEvent.MinimapEventManager.Instance.GetActiveEvent();
				if( eData == null )
                {
					LogIt.Error(this, "null eData when an active minimap event was expected.");
                }
				else
                {
					UserLevelStats.minimapId = eData.ID;
				}
            }
		}

		/// <summary>
		/// Opens the second chance offer first. Both boss modes use the boss fail request name, and
		/// amount is the saved attempt count plus one, so a first attempt sends 1.
		/// </summary>
		protected override void Lose()
		{
			OpenSecondChancePopup();
			UserLevelStats.StopFPS();

			if (m_levelData.GameMode == GameMode.BossWithNpc.ToString() || m_levelData.GameMode == GameMode.BossOnly.ToString())
			{
				Dictionary<string, string> attribute = new Dictionary<string, string>();
				attribute.Add("levelNumber", (levelIndex + 1).ToString());
				attribute.Add("amount", (SaveService.playerData.currentLevelAttempts + 1).ToString());

				Sony.IAM.Request("iam.game.bossLevelFail", attribute, null);
			}
			else
			{
				Dictionary<string, string> attribute = new Dictionary<string, string>();
				attribute.Add("levelNumber", (levelIndex + 1).ToString());
				attribute.Add("amount", (SaveService.playerData.currentLevelAttempts + 1).ToString());

				Sony.IAM.Request("iam.game.levelFail", attribute, null);
			}
		}

		/// <summary>
		/// Runs when the shooter raises WinEventStart, bound in Bind, before Win. Records the win,
		/// keeps highestLevelCompletedIndex as a running maximum for regular levels only, stores
		/// the NPC to award, and saves.
		/// </summary>
		private void HandleWinEventStart()
		{
			UserLevelStats.FinishTracking(LevelOutcome.WON, false);

			Sony.Analytics.SetUserLevel(levelIndex + 1);
			// don't overwrite the real highest level index when winning infinity or minimap levels
			if ( !isMinimapLevel && ! isInfinityLevel ) {
				// Mathf.Max keeps the best level: replaying index 3 when 7 is stored leaves 7.
				SaveService.playerData.highestLevelCompletedIndex = Mathf.Max( SaveService.playerData.highestLevelCompletedIndex, levelIndex );
			}

			LannodexBubbleShooter mivilinShooter = bubbleShooter as LannodexBubbleShooter;

			if( mivilinShooter == null )
            {
				LogIt.Error("ActualGame", "mivilinShooter is null");
            }
            else
            {
				LogIt.Log("Player is collecting npcId " + mivilinShooter.npcIdToCollect);
				// Written to player data and saved at the end of this method; with a null shooter
				// the previous value stays.
				SaveService.playerData.missionNpcNotYetAwarded = mivilinShooter.npcIdToCollect;
			}
			if ( !isMinimapLevel && !isInfinityLevel ) {
				SaveService.playerData.lastLevelCompleted = levelIndex + 1;
			}
			if( isMinimapLevel )
            {
				LannodexMinimapEventService.Instance.RecordLevelWin( levelIndex + 1 );
			}
			SaveService.Save();
		}

		/// <summary>
		/// Stops FPS tracking, slides the HUD and level indicator out, updates infinity progress,
		/// reports the win and saves, then starts the win popup chain through OpenWinPopup. Because
		/// the save comes first, progress is stored before any popup appears.
		/// </summary>
		protected override void Win()
		{
			UserLevelStats.StopFPS();

			GameplayHudSlide.SlideOut();

			Animator bubbleLauncherAnimator = bubbleShooter.bubbleLauncher.GetComponent<Animator>();
			// slide level indicator back to roost
			if (bubbleLauncherAnimator)
			{
				bubbleLauncherAnimator.SetBool("SildeIn", false);
			}

			//Update current Infinity level info 
			if (isInfinityLevel)
			{
				// Clearing the saved current infinity level and counting it completed lets
				// PrepNextLevel pick the next one from highestInfinityLevelCompleted.
				SaveService.playerData.currentInfinityLevelInfo = string.Empty;

				SaveService.playerData.highestInfinityLevelCompleted++;
			}

			if (isInfinityLevel)
			{
				
				// Same comma format as in Init; infinity wins report the number from the second
				// field instead of levelIndex.
				string[] info = InfinityModeLevelDatabase.loadedInfinityLevelInfo.Split(new char[] { ',' });
				int infinityLevelNumber = System.Convert.ToInt32(info[1]);
				Dictionary<string, string> attribute = new Dictionary<string, string>();
				attribute.Add("levelNumber", infinityLevelNumber.ToString());
				Sony.IAM.Request("iam.heftychallenge.levelWin", attribute, null);
			}
			else
			{
				Dictionary<string, string> attribute = new Dictionary<string, string>();
				attribute.Add("levelNumber", (levelIndex + 1).ToString());
				Sony.IAM.Request("iam.game.levelWin", attribute, null);

			}

			int levelNumber = levelIndex + 1;
			// && binds tighter than ||, so this matches one-based levels 5 through 15, or 37;
			// levelIndex 4 gives level 5 and logs level_complete_5.
			if (levelNumber > 4 && levelNumber < 16 || levelNumber == 37)
			{
				Facebook.Unity.FB.LogAppEvent("level_complete_" + levelNumber);
			}

			SaveService.Save();

			OpenWinPopup();

			// Index -1 counts as the first level here, as does index 0.
			if (levelIndex == 0 || levelIndex == -1)
			{
				Sony.Analytics.Funnel_event(FunnelEvents.WIN_FIRST_LEVEL);
			}

			// Resets the attempt counter kept in PlayerPrefs under currentLevelAttempts.
			PlayerPrefs.SetInt("currentLevelAttempts", 0);
		}

		/// <summary>
		/// Boss levels show BossBeatenPopup first and continue into the mode check when it closes;
		/// other levels go straight to the mode check. ReportNoInternet also passes this method as
		/// its retry callback.
		/// </summary>
		protected virtual void OpenWinPopup()
		{
			LogIt.Log("LannodexActualGame.OpenWinPopup() is running!");
			AudioManager.instance.StopBackgroundMusic();
			AudioManager.instance.PlaySoundEffect(m_victorySFX);

			if (m_levelData.GameMode == GameMode.BossOnly.ToString() || m_levelData.GameMode == GameMode.BossWithNpc.ToString())
			{
				OpenBossBeatenPopup();
			}
			else
			{
				CheckModeAndSetupWinPopup();
			}
		}

		/// <summary>
		/// Removing the handler before adding it keeps it from being attached twice when the same
		/// popup instance is opened again.
		/// </summary>
		private void OpenBossBeatenPopup()
		{
			m_bossBeatenPopup = popupService.GetPopup<BossBeatenPopup>("BossBeatenPopup");
			m_bossBeatenPopup.CloseEvent -= HandleCloseBossBeatenPopup;
			m_bossBeatenPopup.CloseEvent += HandleCloseBossBeatenPopup;
			popupService.OpenAndCloseOthers(m_bossBeatenPopup);
		}

		private void HandleCloseBossBeatenPopup()
		{
			m_bossBeatenPopup.CloseEvent -= HandleCloseBossBeatenPopup;
			popupService.ClosePopup(m_bossBeatenPopup);
			CheckModeAndSetupWinPopup();
		}

		/// <summary>
		/// This is the win popup chain. It starts with a mode-specific popup (minimap, bubbles,
		/// mivilin or items), then goes to the seasonal event popup, then the Papa quest popup, and
		/// ends on the mission tally (or the hefty leaderboard for infinity levels). Each popup's
		/// close handler opens the next.
		/// </summary>
		private void CheckModeAndSetupWinPopup()
		{
			if (isMinimapLevel)
			{
				OpenMinimapEventWinPopup();
			}
			else if (isInfinityLevel)
			{
				OpenCollectBubblesWinPopup();
			}
			else
			{
				// If the shooter does not implement ICollectionBubbleShooter, no win popup opens
				// from here.
				ICollectionBubbleShooter collectionBubbleShooter = bubbleShooter as ICollectionBubbleShooter;
				if (collectionBubbleShooter != null)
				{
					if (collectionBubbleShooter.collectionGoals.Length > 0)
					{
						// Only the first collection goal is checked. If it names a known NPC, the
						// mivilin win popup is shown, whatever the other goals are.
						if (m_mivilinDatabase.NpcExists(collectionBubbleShooter.collectionGoals[0].itemName))
						{
							OpenCollectMivilinWinPopup(collectionBubbleShooter.collectionGoals[0].itemName);
						}
						else if (!collectionBubbleShooter.isCollectionLevel)
						{
							if (m_levelData.GameMode == GameMode.BossOnly.ToString() || m_levelData.GameMode == GameMode.BossWithNpc.ToString())
							{
								OpenMissionTallyScreen();
							}
							else
							{
								OpenCollectBubblesWinPopup();
							}
						}
						else
						{
							OpenCollectItemsPopup(collectionBubbleShooter.collectionGoals);
						}
					}
					else if (((LannodexBubbleShooter)this.bubbleShooter).levelData.GameMode == GameMode.PopBubbles.ToString())
					{
						OpenCollectBubblesWinPopup();
					}
					else
					{
						OpenSeasonalEventProgressPopup();
					}
				}
			}
		}

		private void OpenCollectMivilinWinPopup(string mivilinId)
		{
			// An empty id is only logged; the popup is still populated and opened.
			if (string.IsNullOrEmpty(mivilinId))
			{
				LogIt.Error(this, "Null or empty mivilinId");
			}
			m_collectMivilinWinPopup = popupService.GetPopup<CollectMivilinWinPopup>("CollectMivilinWinPopup");
			m_collectMivilinWinPopup.CloseEvent -= HandleCloseCollectMivilinWinPopup;
			m_collectMivilinWinPopup.CloseEvent += HandleCloseCollectMivilinWinPopup;
			m_collectMivilinWinPopup.PopulateData(mivilinId);
			popupService.OpenAndCloseOthers(m_collectMivilinWinPopup);
		}

		private void HandleCloseCollectMivilinWinPopup()
		{
			m_collectMivilinWinPopup.CloseEvent -= HandleCloseCollectMivilinWinPopup;
			popupService.ClosePopup(m_collectMivilinWinPopup);
			OpenSeasonalEventProgressPopup();
		}

		/// <summary>
		/// Passes the HUD's tracked bubble total when the HUD is a LannodexGameplayHud; otherwise
		/// the popup opens without that data.
		/// </summary>
		private void OpenCollectBubblesWinPopup()
		{
			m_clearAllBubblesWinPopup = popupService.GetPopup<ClearAllBubblesWinPopup>("ClearAllBubblesWinPopup");
			m_clearAllBubblesWinPopup.CloseEvent -= HandleCloseCollectBubblesWinPopup;
			m_clearAllBubblesWinPopup.CloseEvent += HandleCloseCollectBubblesWinPopup;
			QuameVio.Lannodex.LannodexGameplayHud lannodexGameplayHud = gameplayHud as QuameVio.Lannodex.LannodexGameplayHud;
			if (lannodexGameplayHud != null)
			{
				m_clearAllBubblesWinPopup.PopulateData(lannodexGameplayHud.bubbleObjectiveHud.TotalTrackedBubbles);
			}
			popupService.OpenAndCloseOthers(m_clearAllBubblesWinPopup);
		}

		private void HandleCloseCollectBubblesWinPopup()
		{
			m_clearAllBubblesWinPopup.CloseEvent -= HandleCloseCollectBubblesWinPopup;
			popupService.ClosePopup(m_clearAllBubblesWinPopup);
			OpenSeasonalEventProgressPopup();
		}

		/// <summary>
		/// Closing this popup leads back to the minimap scene rather than into the seasonal event
		/// and quest steps.
		/// </summary>
		private void OpenMinimapEventWinPopup()
		{
			LannodexMinimapEventWinPopup popup = popupService.GetPopup<QuameVio.Lannodex.LannodexMinimapEventWinPopup>("LannodexMinimapEventWinPopup");
			if (popup != null)
			{
				popup.CloseEvent -= HandleCloseLannodexMinimapEventWinPopup;
				popup.CloseEvent += HandleCloseLannodexMinimapEventWinPopup;
				QuameVio.Lannodex.LannodexGameplayHud lannodexGameplayHud = gameplayHud as QuameVio.Lannodex.LannodexGameplayHud;
				if (lannodexGameplayHud != null)
				{
					popup.PopulateData(lannodexGameplayHud.bubbleObjectiveHud.TotalTrackedBubbles);
				}
			}
			popupService.OpenAndCloseOthers(popup);
		}

		private void HandleCloseLannodexMinimapEventWinPopup()
		{
			CloseMinimapEventWinPopup();
			GoToLannodexMiniMapScene();
		}

		/// <summary>
		/// Fetches the popup again by name, since no field keeps it; the Unity bool check skips a
		/// missing or destroyed popup.
		/// </summary>
		private void CloseMinimapEventWinPopup()
		{
			LannodexMinimapEventWinPopup popup = popupService.GetPopup<QuameVio.Lannodex.LannodexMinimapEventWinPopup>("LannodexMinimapEventWinPopup");
			if (popup)
			{
				popup.CloseEvent -= HandleCloseLannodexMinimapEventWinPopup;
				popupService.ClosePopup(popup);
			}
		}

		private void OpenCollectItemsPopup(ItemGoal[] itemGoals)
		{
			m_collectItemsWinPopup = popupService.GetPopup<CollectItemsWinPopup>("CollectItemsWinPopup");
			m_collectItemsWinPopup.CloseEvent -= HandleCloseCollectItemsPopup;
			m_collectItemsWinPopup.CloseEvent += HandleCloseCollectItemsPopup;
			m_collectItemsWinPopup.PopulateData(itemGoals, hud);
			popupService.OpenAndCloseOthers(m_collectItemsWinPopup);
		}

		private void HandleCloseCollectItemsPopup()
		{
			m_collectItemsWinPopup.CloseEvent -= HandleCloseCollectItemsPopup;
			popupService.ClosePopup(m_collectItemsWinPopup);
			OpenSeasonalEventProgressPopup();
		}

		/// <summary>
		/// Finishes HUD, shooter and boosters, writes the next level into the level configuration,
		/// then reloads the active scene so the new scene's setup reads it.
		/// </summary>
		private void GoToNextLevel()
		{
			FinishEverything();
			PrepNextLevel();
			LogIt.Warn("Reloading Gameplay scene. TODO: Reuse the current scene.");
			string levelName = SceneManager.GetActiveScene().name;
			QuameVio.BubbleShooter.LoadingScreen.LoadLevel(levelName);
		}

		private void FinishEverything()
		{
			hud.Finish();
			bubbleShooter.Finish();
			m_boosterHelper.Finish();
		}

		/// <summary>
		/// Regular levels advance levelIndex by one and store it under levelIndex; infinity levels
		/// fetch the next level from InfinityModeLevelDatabase and save its info string.
		/// </summary>
		private void PrepNextLevel()
		{
			hud.isOn = false;

			if (!isInfinityLevel)
			{
				levelIndex += 1;

				// GetLevelData takes the one-based number: after a win at index 4, levelIndex
				// becomes 5 and level 6 is loaded.
				m_levelData = LevelDatabase.GetLevelData(levelIndex + 1);

				BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex);
			}
			else
			{
				// Get next level info from Inifinity Mode level database
				m_levelData = InfinityModeLevelDatabase.GetInfinityLevel(SaveService.playerData.highestInfinityLevelCompleted,
																		 ref SaveService.playerData.infinityLevelsPlayed,
																		 string.Empty);

				// A null result is only logged; the info string is still saved below.
				if (m_levelData == null)
				{
					LogIt.Error("LannodexActualGame", "Infinity Leveldata is null");
				}

				// Save the current level info in player prefs
				SaveService.playerData.currentInfinityLevelInfo = InfinityModeLevelDatabase.loadedInfinityLevelInfo;
				SaveService.Save();

				// This value is replaced two calls below by highestLevelCompletedIndex, so after
				// an infinity level, levelIndex holds the player's highest regular level while
				// isInfinity marks the mode.
				BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex);

				// Set the isInfinity level var in Baseinitializer
				BaseGameInitializer.SetLevelConfiguration("isInfinity", true);

				//Set the level index back to the playerdata.highestlevel.
				BaseGameInitializer.SetLevelConfiguration("levelIndex", SaveService.playerData.highestLevelCompletedIndex);
			}
		}

		/// <summary>
		/// An empty Error string means the share worked; anything else is logged with its reason.
		/// </summary>
		private void HandleFacebookShareEvent(Facebook.Unity.IShareResult result)
		{
			if (string.IsNullOrEmpty(result.Error))
			{
				LogIt.Warn("Facebook share success.");
			}
			else
			{
				LogIt.Error("LannodexACtualGame", "Facebook share failed. Error reason:" + result.Error);
			}
		}

		/// <summary>
		/// Unsubscribes itself, so it runs once per subscription, and clears the static cloud sync
		/// flag.
		/// </summary>
		private void HandleFacebookLoginSuccessEvent()
		{
			FbService.instance.LoginSuccessEvent -= HandleFacebookLoginSuccessEvent;
			LannodexSaveService.cloudSyncSuccessful = false;
		}

		/// <summary>
		/// Closes every popup, waits until none is active and no transition runs, then for the end
		/// of the frame, and only then raises the generic no-internet event with OpenWinPopup as
		/// its callback, so the win popups can be shown again afterward.
		/// </summary>
		private IEnumerator ReportNoInternet()
		{
			popupService.CloseAllPopups();
			yield return new WaitWhile(() => (popupService.isTransitioning || popupService.activePopup != null));

			yield return new WaitForEndOfFrame();

			//delay for 200 milliseconds
			yield return new WaitForSeconds(.2f);
			NetworkServiceErrorHandler.CallGenericNoInternetEvent(OpenWinPopup);
		}

		/// <summary>
		/// Closing the win progress popup returns to the collection and logs the button event.
		/// </summary>
		private void OnWinPopupCloseClicked(Popups.IPopup popup)
		{
			CloseWinPopup();
			GoToCollectionScene();

			Sony.Analytics.Basic_Event("game_winCollectButton");
		}

		protected virtual void CloseWinPopup()
		{
			WinProgressPopup winPopup = popupService.GetPopup<WinProgressPopup>("WinProgressPopup");
			winPopup.OutroEndEvent -= OnWinPopupCloseClicked;
			popupService.ClosePopup(winPopup);
		}

		/// <summary>
		/// Moves from the win progress popup on to the seasonal event step.
		/// </summary>
		private void HandleCloseEventWinPopup()
		{
			WinProgressPopup winPopup = popupService.GetPopup<WinProgressPopup>("WinProgressPopup");
			winPopup.CloseEvent -= HandleCloseEventWinPopup;
			popupService.ClosePopup(winPopup);
			OpenSeasonalEventProgressPopup();
		}

		/// <summary>
		/// Shows seasonal event progress only when an event state exists, passing the snapshot from
		/// Init; otherwise it moves straight to the quest step.
		/// </summary>
		private void OpenSeasonalEventProgressPopup()
		{
			ActiveSeasonalEvent currentSeasonalEvent = SeasonalEventManager.GetCurrentSeasonalEventState();

			if (currentSeasonalEvent != null)
			{
				SeasonalEventVictoryFlowPopup seasonalEventVictoryFlowPopup = popupService.GetPopup<SeasonalEventVictoryFlowPopup>("SeasonalEventVictoryFlowPopup");
				seasonalEventVictoryFlowPopup.CloseEvent -= HandleCloseSeasonEventProgressPopup;
				seasonalEventVictoryFlowPopup.CloseEvent += HandleCloseSeasonEventProgressPopup;
				seasonalEventVictoryFlowPopup.PopulateData(currentSeasonalEvent, m_pSeasonalEventProgressBeforeLevel);
				popupService.OpenAndCloseOthers(seasonalEventVictoryFlowPopup);
			}
			else
			{
				OpenPapaQuestVictoryFlowPopup();
			}
		}

		private void HandleCloseSeasonEventProgressPopup()
		{
			SeasonalEventVictoryFlowPopup seasonalEventVictoryFlowPopup = popupService.GetPopup<SeasonalEventVictoryFlowPopup>("SeasonalEventVictoryFlowPopup");
			seasonalEventVictoryFlowPopup.CloseEvent -= HandleCloseSeasonEventProgressPopup;
			popupService.ClosePopup(seasonalEventVictoryFlowPopup);
			OpenPapaQuestVictoryFlowPopup();
		}

		/// <summary>
		/// Goes straight to the tally when there is no current quest or the quest was already
		/// complete when the component woke.
		/// </summary>
		private void OpenPapaQuestVictoryFlowPopup()
		{
			ActivePapaQuest currentQuest = m_papaQuestService.GetCurrentQuestState();

			if (currentQuest != null && (m_didStartGameWithPapaQuestCompleted != true))
			{
				m_papaQuestVictoryFlowPopup = popupService.GetPopup<PapaQuestVictoryFlowPopup>("PapaQuestVictoryFlowPopup");
				m_papaQuestVictoryFlowPopup.CloseEvent -= HandleClosePapaQuestVictoryFlowPopup;
				m_papaQuestVictoryFlowPopup.CloseEvent += HandleClosePapaQuestVictoryFlowPopup;
				m_papaQuestVictoryFlowPopup.PopulateData(currentQuest, m_pQuestProgressBeforeLevel, isInfinityLevel);
				popupService.OpenAndCloseOthers(m_papaQuestVictoryFlowPopup);
			}
			else
			{
				OpenMissionTallyScreen();
			}
		}

		private void HandleClosePapaQuestVictoryFlowPopup()
		{
			m_papaQuestVictoryFlowPopup.CloseEvent -= HandleClosePapaQuestVictoryFlowPopup;
			popupService.ClosePopup(m_papaQuestVictoryFlowPopup);
			OpenMissionTallyScreen();
		}

		/// <summary>
		/// Infinity levels show the leaderboard instead. For others it looks up LevelReward_ plus
		/// the one-based level, adds that reward's boosters to the inventory and saves, then opens
		/// the tally with a view model carrying the level, NPC flag, daily gift day, reward and the
		/// three button callbacks. Index 2, for example, looks up LevelReward_3.
		/// </summary>
		private void OpenMissionTallyScreen()
		{
			if (isInfinityLevel)
			{
				OpenHeftysLeaderboardPopup();
				return;
			}

			if (popupService == null)
			{
				LogIt.Error(this, "Error opening the Mission Tally screen. null popupService.");
				OnMissionTallyCloseClicked();
				return;
			}

			MissionTallyPopupView missionTallyPopup = popupService.GetPopup<MissionTallyPopupView>("MissionTallyPopup");
			if (missionTallyPopup == null)
			{
				LogIt.Error(this, "Unable to get MissionTallyPopup");
				OnMissionTallyCloseClicked();
				return;
			}

			// The day stays null when the save service or player data is missing, and the tally
			// receives it as null.
			int? day = (SaveService == null || SaveService.playerData == null)
                ? null
                : SaveService.playerData.GetDailyGiftDay();

			RewardData reward = null;
			if (RewardSystem.rewardDatabase == null)
			{
				LogIt.Error(this, "null rewardDatabase");
			}
			else
			{
				reward = RewardSystem.rewardDatabase.GetReward("LevelReward_" + (levelIndex + 1));
				if ((reward != null) && (reward.boosters != null) && (reward.boosters.Count > 0))
				{
					// Each booster entry is added to the inventory before the save below, so the
					// reward is stored before any tally button is pressed.
					foreach (BoosterTouple booster in reward.boosters)
					{
						RewardSystem.UpdateInventory(booster);
					}
				}
			}
			
			if (SaveService == null)
			{
				LogIt.Error(this, "nullSaveService");
			}
			else
			{
				SaveService.Save();
			}
			// The NPC row is shown only when the shooter has an NPC to collect; this reads
			// mivilinShooter, set in Preboost.
			var showNpc = !string.IsNullOrEmpty(mivilinShooter.npcIdToCollect);
			IMissionTallyPopupViewModel popupViewModel =
				new MissionTallyPopupViewModel(levelIndex + 1,
					showNpc,
					day,
					reward,
					m_iconDatabase,
					OnMissionTallyCloseClicked,
					OnMissionTallyShareClicked,
					OnMissionTallyNextClicked);

			missionTallyPopup.ViewModel = popupViewModel;
			popupService.OpenAndCloseOthers(missionTallyPopup);
		}

		/// <summary>
		/// Looks the tally up by name and closes it; a missing popup or service is logged and
		/// nothing is closed.
		/// </summary>
		private void CloseMissionTallyScreen()
		{
			MissionTallyPopupView missionTallyPopup = popupService.GetPopup<MissionTallyPopupView>("MissionTallyPopup");


			if (missionTallyPopup == null)
			{
				LogIt.Error(this, "Cannot CloseMissionTallyScreen. null m_missionTallyPopup.");
				return;
			}

			if (popupService == null)
			{
				LogIt.Error(this, "Cannot CloseMissionTallyScreen. null popupService.`");
			}
			else
			{
				popupService.ClosePopup(missionTallyPopup);
			}
		}

		/// <summary>
		/// Infinity levels always go on to the next generated level. Regular levels return to the
		/// collection during the first-level tutorial or at the last playable level, and otherwise
		/// load the next level.
		/// </summary>
		private void OnMissionTallyNextClicked()
		{

			if( isInfinityLevel )
            {
				CloseMissionTallyScreen();
				GoToNextLevel();
				return;
            }

			// On level 0, while the mivilin-move tutorial key is still 0, Next goes back to the
			// collection instead of loading level 2.
			bool isFirstLevelWatchingFTUE = 
				( levelIndex == 0 && ( PlayerPrefs.GetInt( "MIVILIN_MOVE_FTUE_KEY", 0 ) == 0 ) );

			// With levelIndex at or above MaxPlayableLevel.MaxLevelNumber, Next returns to the
			// collection; if MaxLevelNumber were 30, winning index 30 (level 31) would not load
			// another level.
			bool isPastTheMivilinMoveFTUE = ( levelIndex >= MaxPlayableLevel.MaxLevelNumber );

			if( isFirstLevelWatchingFTUE || isPastTheMivilinMoveFTUE ) {

				CloseMissionTallyScreen();
				GoToCollectionScene();
			}
            else
            {
				CloseMissionTallyScreen();
				GoToNextLevel();
			}

			
		}

		/// <summary>
		/// Closing the tally always leads to the collection scene.
		/// </summary>
		private void OnMissionTallyCloseClicked()
		{
			CloseMissionTallyScreen();
			GoToCollectionScene();
		}

		/// <summary>
		/// Without a connection it reports no internet once the popups close. Otherwise it formats
		/// the localized share text with the level number, finds the downloaded icon path and the
		/// localized app name, and hands them to NativeShare.
		/// </summary>
		private void OnMissionTallyShareClicked()
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				StartCoroutine(ReportNoInternet());
			}
			else
			{
				string text = Localization.Localization.GetText(FB_WIN_SHARE_TEXT_KEY);
				// string.Format fills the localized text's placeholder with the one-based level,
				// so index 6 shares level 7.
				text = string.Format(text, (levelIndex + 1).ToString());

				string imagePath = ServerService.DownloadManager.Instance.GetLocalPath("AppIcon_e.png");
				if (string.IsNullOrEmpty(imagePath))
				{
					// A missing image path is only logged; sharing still goes ahead with it.
					LogIt.Error(this, "null imagePath when sharing");
				}

				string appName = "Lannodex Bubble Story";
				// The English name doubles as the localization id; when no entry exists it is used
				// unchanged.
				if (Localization.Localization.HasTextId(appName))
				{
					appName = Localization.Localization.GetText(appName);
				}
                else
				{
					LogIt.Error(this, "Missing localization for " + appName);
				}
				
				NativeShare.Share(text,
									imagePath,
									"https://share.example/game/",
									appName);

			}
		}

		/// <summary>
		/// Close, Home and Collect all lead to the collection scene; only Play continues to the
		/// next infinity level.
		/// </summary>
		private void OpenHeftysLeaderboardPopup()
		{
			m_heftysChallengeLeaderboardPopup = popupService.GetPopup<HeftysChallengeLeaderboardPopup>("HeftysChallengeLeaderboardPopup");

			m_heftysChallengeLeaderboardPopup.CloseEvent -= HandleHomeButtonClickHeftysLeaderboard;
			m_heftysChallengeLeaderboardPopup.CloseEvent += HandleHomeButtonClickHeftysLeaderboard;

			m_heftysChallengeLeaderboardPopup.PlayButtonClickedEvent -= HandlePlayButtonClickHeftysLeaderboard;
			m_heftysChallengeLeaderboardPopup.PlayButtonClickedEvent += HandlePlayButtonClickHeftysLeaderboard;

			m_heftysChallengeLeaderboardPopup.HomeButtonClickedEvent -= HandleHomeButtonClickHeftysLeaderboard;
			m_heftysChallengeLeaderboardPopup.HomeButtonClickedEvent += HandleHomeButtonClickHeftysLeaderboard;

			m_heftysChallengeLeaderboardPopup.CollectButtonClickedEvent -= HandleHomeButtonClickHeftysLeaderboard;
			m_heftysChallengeLeaderboardPopup.CollectButtonClickedEvent += HandleHomeButtonClickHeftysLeaderboard;
		
			m_heftysChallengeLeaderboardPopup.InitPopup(ChallengeManager.GetCurrentChallengeState(), SaveService.playerData.playerId, true);

			// A null gift day is shown as 0.
			int? day = SaveService.playerData.GetDailyGiftDay();
			if (day.HasValue)
			{
				m_heftysChallengeLeaderboardPopup.DailyGiveActive = day.Value;
			}
			else
			{
				m_heftysChallengeLeaderboardPopup.DailyGiveActive = 0;
			}

			// The quest reward icon is copied only when the quest is complete and the quest
			// victory popup was opened earlier in this session with an icon.
			if (m_papaQuestService.hasCompletedQuest && m_papaQuestVictoryFlowPopup != null && m_papaQuestVictoryFlowPopup.rewardIcon != null)
			{
				m_heftysChallengeLeaderboardPopup.papasQuestRewardIcon =
					m_papaQuestVictoryFlowPopup.rewardIcon;
			}

			popupService.OpenAndCloseOthers(m_heftysChallengeLeaderboardPopup);
		}

		private void HandlePlayButtonClickHeftysLeaderboard()
		{
			CloseHeftysLeaderboardPopup();
			GoToNextLevel();
		}

		private void HandleHomeButtonClickHeftysLeaderboard()
		{
			CloseHeftysLeaderboardPopup();
			GoToCollectionScene();
		}

		/// <summary>
		/// Removes all four handlers, including the home handler attached to CloseEvent, before
		/// closing.
		/// </summary>
		private void CloseHeftysLeaderboardPopup()
		{
			m_heftysChallengeLeaderboardPopup.CloseEvent -= HandleHomeButtonClickHeftysLeaderboard;
			m_heftysChallengeLeaderboardPopup.PlayButtonClickedEvent -= HandlePlayButtonClickHeftysLeaderboard;
			m_heftysChallengeLeaderboardPopup.HomeButtonClickedEvent -= HandleHomeButtonClickHeftysLeaderboard;
			m_heftysChallengeLeaderboardPopup.CollectButtonClickedEvent -= HandleHomeButtonClickHeftysLeaderboard;
			popupService.ClosePopup(m_heftysChallengeLeaderboardPopup);
		}

		/// <summary>
		/// Fills the info popup with the level's collect objectives and mode flags, binds Play and
		/// Cancel, and binds the booster helper so boosters can be chosen. A null popup returns
		/// before anything is bound; otherwise LevelInfoPopupOpened is raised once the popup is
		/// open.
		/// </summary>
		private void OpenLevelInfoPopup()
		{
			MivilinLevelInfoPopup infoPopup = popupService.GetPopup<MivilinLevelInfoPopup>("LevelInfoPopup");
			if (infoPopup == null)
			{
				LogIt.Error("LannodexActualGame", "Received a null MivilinLevelInfoPopup.");
				return;
			}

			ItemProgress[] itemProgress = LannodexLevelData.GetLevelCollectObjectives(m_levelData);

			infoPopup.levelIndex = levelIndex;
			infoPopup.UpdateLevelInfoPopupData(itemProgress, m_levelData, isInfinityLevel, isMinimapLevel);
			infoPopup.CancelEvent -= HandleLevelInfoCancelEvent;
			infoPopup.CancelEvent += HandleLevelInfoCancelEvent;
			infoPopup.PlayEvent -= HandleLevelInfoPlayEvent;
			infoPopup.PlayEvent += HandleLevelInfoPlayEvent;

			// A missing inventory is only logged; the booster helper is still bound, with null.
			MivilinInventory inventory = FindObjectOfType<MivilinInventory>();
			if (inventory == null)
			{
				LogIt.Error(this, "null inventory");
			}

			m_boosterHelper.BindTo(infoPopup, popupService, inventory, m_boosterDatabase, m_iconDatabase);

			popupService.OpenAndCloseOthers(infoPopup);
			LevelInfoPopupOpened?.Invoke(infoPopup);

			Sony.Analytics.Funnel_event(FunnelEvents.PRELEVELPOPUP_LOADED);
		}

		/// <summary>
		/// Cancelling before play goes back to the minimap for minimap levels and to the collection
		/// otherwise.
		/// </summary>
		private void HandleLevelInfoCancelEvent()
		{
			CloseLevelInfoPopup();
			if (isMinimapLevel)
			{
				GoToLannodexMiniMapScene();
			}
            else
            {
				GoToCollectionScene();
			}
		}

		/// <summary>
		/// Unbinds the handlers and the booster helper that OpenLevelInfoPopup bound, then raises
		/// LevelInfoPopupClosed.
		/// </summary>
		private void CloseLevelInfoPopup()
		{
			MivilinLevelInfoPopup infoPopup = popupService.GetPopup<MivilinLevelInfoPopup>("LevelInfoPopup");
			if (infoPopup == null)
			{
				LogIt.Error("LannodexActualGame", "Received a null MivilinLevelInfoPopup.");
				return;
			}

			infoPopup.CancelEvent -= HandleLevelInfoCancelEvent;
			infoPopup.PlayEvent -= HandleLevelInfoPlayEvent;
			m_boosterHelper.UnbindFrom(infoPopup);

			popupService.ClosePopup(infoPopup);
			LevelInfoPopupClosed?.Invoke(infoPopup);
		}

		/// <summary>
		/// Starts play. It closes the info popup unless called with -1, creates the shooter and HUD
		/// on first use or reloads the existing shooter, binds events, applies pre-level boosters,
		/// then calls StartGame. The order matters: Bind needs the shooter, and Preboost casts it
		/// to LannodexBubbleShooter.
		/// </summary>
		private void HandleLevelInfoPlayEvent(int obj)
		{
			if (obj != -1)
			{
				Sony.Analytics.Funnel_event(FunnelEvents.PRELEVELPOPUP_PLAYCLICKED);
				CloseLevelInfoPopup();
			}

			if (bubbleShooter == null)
			{
				bubbleShooter = InitializeBubbleShooter(m_levelData);
			}
			else
			{
				// Reusing an existing shooter skips InitializeBubbleShooter, so
				// secondChancesBought is not reset on this path.
				bubbleShooter.Init();
				bubbleShooter.Load(m_levelData, levelIndex);
			}

			if (gameplayHud == null)
			{
				gameplayHud = InitializeHUD();
			}

			Bind();

			ActivatePreLevelBoosters();

			StartGame();

			// The level start event is sent only from the scene named LannodexGameplay; the hefty
			// fields are added when an infinity info string is loaded, using the same comma split
			// as Init.
			if (SceneManager.GetActiveScene().name == "LannodexGameplay")
			{
				Dictionary<string, object> evtArgs = new Dictionary<string, object>();
				evtArgs.Add("elementName", "levelStarted");
				evtArgs.Add("isHeftyLevel", !string.IsNullOrEmpty(InfinityModeLevelDatabase.loadedInfinityLevelInfo));
				if (!string.IsNullOrEmpty(InfinityModeLevelDatabase.loadedInfinityLevelInfo))
				{
					string[] info = InfinityModeLevelDatabase.loadedInfinityLevelInfo.Split(new char[] { ',' });
					string difficulty = info[0];
					int infinityLevelNumber = Convert.ToInt32(info[1]);
					evtArgs.Add("heftyLevelNumer", infinityLevelNumber);
					evtArgs.Add("heftyLevelDifficulty", difficulty);
				}

				evtArgs.Add("isMinimapLevel", isMinimapLevel);
				if( isMinimapLevel )
				{
					evtArgs.Add("miniMapLevelNumber", (levelIndex + 1));
					MinimapEvent.MinimapEventData eData = MinimapEvent.MinimapEventManager.Instance.GetActiveEvent();
					if (eData != null)
					{
						evtArgs.Add("minimapId", eData.ID);
					}
				}
				Sony.Analytics.Custom_Event("basicEvent", evtArgs);
			}
		}

		/// <summary>
		/// Closes the offer. When coins fall short of secondChanceCoinCost it sends the player to
		/// the coin store; otherwise it grants the second chance. A video reward charges nothing,
		/// while a paid one deducts the coins, raises secondChancesBought and may give boosters.
		/// Both grants save and call SecondChance on the shooter.
		/// </summary>
		protected virtual void OnSecondChancePopupBuyClicked()
		{
			LogIt.Log("OnSecondChanecPopupBuyClicked");

			CloseSecondChancePopup();
			if (SaveService == null)
			{
				LogIt.Error(this, "null SaveService");
				return;
			}

			MivilinInventory inventory = FindObjectOfType<MivilinInventory>();
			if (inventory == null)
			{
				LogIt.Error(this, "LannodexActualGame expected a MivilinInventory to be attached to the PopupService.");
				return;
			}

			// The coin check is skipped for a video reward; for example, 50 coins against a cost
			// of 90 opens the store unless isRewardingFreeItem is set.
			if ((inventory.coinCount < secondChanceCoinCost) && !isRewardingFreeItem)
			{
				LogIt.Log("OnSecondChanecPopupBuyClicked is opening the coin store because we do not have enough coins.");
				Sony.IAM.Request("iam.shop.noCoinsPopup", null, null);
				OpenCoinStorePopup(inventory);
			}
			else
			{
				LogIt.Log("OnSecondChanecPopupBuyClicked is awarding a second chance and should not open the coin store.");
				if (isRewardingFreeItem)
				{
					isRewardingFreeItem = false;
				}
				else
				{
					// deduct coins for the second chance
					MivilinInventory.RemoveCoins(secondChanceCoinCost, CoinEffector.BUYSECONDCHANCE);

					secondChancesBought++;

                    // Purchase 1 gives nothing, 2 a RainbowBubble, 3 a RainbowBubble and an
                    // Aimline, 4 and later a RainbowBubble and a SuperFill. If the booster the
                    // next tier would give is still locked at level highestLevelCompletedIndex +
                    // 1, the count steps back one, so the price tier and gift repeat. With
                    // RainbowBubble locked, the first purchase leaves the count at 0 and the next
                    // is charged SECOND_CHANCE_COST_1 again.
                    if ( secondChancesBought == 1 ) {
						if ( m_boosterDatabase.BoosterIsLocked( BoosterType.RainbowBubble, ( SaveService.playerData.highestLevelCompletedIndex + 1 ) ) ) {
							secondChancesBought--;
						}
                    } else if ( secondChancesBought == 2 ) {
						RewardSystem.UpdateInventory( new BoosterTouple( BoosterType.RainbowBubble, 1, string.Empty, string.Empty ) );
						if ( m_boosterDatabase.BoosterIsLocked( BoosterType.Aimline, ( SaveService.playerData.highestLevelCompletedIndex + 1 ) ) ) {
							secondChancesBought--;
						}
					} else if ( secondChancesBought == 3 ) {
						RewardSystem.UpdateInventory( new BoosterTouple( BoosterType.RainbowBubble, 1, string.Empty, string.Empty ) );
						RewardSystem.UpdateInventory( new BoosterTouple( BoosterType.Aimline, 1, string.Empty, string.Empty ) );
						if ( m_boosterDatabase.BoosterIsLocked( BoosterType.SuperFill, ( SaveService.playerData.highestLevelCompletedIndex + 1 ) ) ) {
							secondChancesBought--;
						}
					} else if (secondChancesBought >= 4)
					{
						RewardSystem.UpdateInventory(new BoosterTouple(BoosterType.RainbowBubble, 1, string.Empty, string.Empty));
						RewardSystem.UpdateInventory(new BoosterTouple(BoosterType.SuperFill, 1, string.Empty, string.Empty));
					}
				}

				SaveService.Save();

				bubbleShooter.SecondChance();
				++UserLevelStats.secondChancesPurchased;
			}
		}

		/// <summary>
		/// The free second chance can be used once: the flag saved here hides the freebee button on
		/// later offers.
		/// </summary>
		protected void OnSecondChancePopupFreebeeClicked()
		{
			LogIt.Log("OnSecondChanecPopupFreebeeClicked");

			CloseSecondChancePopup();

			SaveService.playerData.usedFreebeeSecondChance = true;

			SaveService.Save();

			bubbleShooter.SecondChance();
			++UserLevelStats.secondChancesPurchased;
		}

		/// <summary>
		/// Opens the coin store from a deep link; the store's close and purchase handlers then lead
		/// into the second chance popup, the same as after a failed second chance purchase.
		/// </summary>
		public void OpenCoinStoreFromDeeplink()
		{
			if (SaveService == null)
			{
				LogIt.Error(this, "null SaveService");
				return;
			}

			MivilinInventory inventory = FindObjectOfType<MivilinInventory>();
			if (inventory == null)
			{
				LogIt.Error(this, "null inventory");
				return;
			}

			OpenCoinStorePopup(inventory);
		}

		/// <summary>
		/// Second chance version of the store. With no connection or no inventory it raises the
		/// no-internet event, whose callback calls Lose and so reopens the second chance offer;
		/// otherwise it opens the store with handlers that return to the second chance popup.
		/// </summary>
		private void OpenCoinStorePopup(MivilinInventory inventory)
		{
			NetworkReachability ir = Application.internetReachability;
			bool noInternet = (ir == NetworkReachability.NotReachable);
			LogIt.Log(Time.frameCount + " Got noInternet: " + noInternet +
				". internetReachability: " + ir +
				". ConstantsLoaded: " + GameConstants.ConstantsLoaded);
			if (noInternet || inventory == null)
			{
				NetworkServiceErrorHandler.CallGenericNoInternetEvent(HandleNoInternetSecondChanceFailed);
			}
			else
			{
				CoinStorePopup coinStorePopup = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
				coinStorePopup.inventory = inventory;
				coinStorePopup.CloseEvent -= HandleCoinStoreCloseEvent;
				coinStorePopup.CloseEvent += HandleCoinStoreCloseEvent;
				coinStorePopup.PurchaseFailed -= HandleCoinStorePurchaseFailed;
				coinStorePopup.PurchaseFailed += HandleCoinStorePurchaseFailed;
				coinStorePopup.PurchaseSuccessful -= HandleCoinStorePurchaseSuccessful;
				coinStorePopup.PurchaseSuccessful += HandleCoinStorePurchaseSuccessful;
				popupService.OpenAndCloseOthers(coinStorePopup);

				// Reports the store opening with the player's current coin count as text.
				Sony.IAM.Request("iam.shop.opened", new Dictionary<string, string>()
				{
					{"coins", SaveService.playerData.GetCoins().ToString()}
				}, null);
			}
		}

		/// <summary>
		/// No-hearts version of the coin store. Its handlers send a purchase to a success popup and
		/// then back to the no-hearts popup, a failure to the fail popup and back, and a close to
		/// the collection. Without a connection, the no-internet callback loads the collection
		/// scene.
		/// </summary>
		private void OpenCoinStoreNoHeartsPopup(MivilinInventory inventory)
		{
			NetworkReachability internet = Application.internetReachability;
			bool noInternet = (internet == NetworkReachability.NotReachable);
			LogIt.Log(Time.frameCount + " Got noInternet: " + noInternet +
				". internetReachability: " + internet +
				". ConstantsLoaded: " + GameConstants.ConstantsLoaded);
			if (noInternet)
			{
				NetworkServiceErrorHandler.CallGenericNoInternetEvent(HandleNoInternetCloseButton);
			}
			else
			{
				CoinStorePopup coinStorePopup = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
				coinStorePopup.inventory = inventory;
				coinStorePopup.CloseEvent -= HandleCoinStoreNoHeartsCloseEvent;
				coinStorePopup.CloseEvent += HandleCoinStoreNoHeartsCloseEvent;
				coinStorePopup.PurchaseFailed -= HandleCoinStoreNoHeartsPurchaseFailed;
				coinStorePopup.PurchaseFailed += HandleCoinStoreNoHeartsPurchaseFailed;
				coinStorePopup.PurchaseSuccessful -= HandleCoinStoreNoHeartsPurchaseSuccessful;
				coinStorePopup.PurchaseSuccessful += HandleCoinStoreNoHeartsPurchaseSuccessful;
				popupService.OpenAndCloseOthers(coinStorePopup);

				Sony.IAM.Request("iam.shop.opened_noHearts",
					new Dictionary<string, string>()
					{
						{"coins", SaveService.playerData.GetCoins().ToString()}
					}, null);
			}
		}

		/// <summary>
		/// Removes only the no-hearts handlers; the same CoinStorePopup carries the second chance
		/// handlers when opened from the other path.
		/// </summary>
		private void CloseCoinStoreNoHeartsPopup()
		{
			CoinStorePopup coinStorePopup = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
			coinStorePopup.CloseEvent -= HandleCoinStoreNoHeartsCloseEvent;
			coinStorePopup.PurchaseFailed -= HandleCoinStoreNoHeartsPurchaseFailed;
			coinStorePopup.PurchaseSuccessful -= HandleCoinStoreNoHeartsPurchaseSuccessful;
			popupService.ClosePopup(coinStorePopup);
		}

		private void HandleCoinStoreNoHeartsPurchaseSuccessful(string iapKey)
		{
			CloseCoinStoreNoHeartsPopup();
			OpenCoinPurchaseNoHeartsSuccessPopup(iapKey);
		}

		/// <summary>
		/// Calling Lose reopens the second chance offer and sends another fail request.
		/// </summary>
		private void HandleNoInternetSecondChanceFailed()
		{
			Lose();
		}

		private void HandleNoInternetCloseButton()
		{
			QuameVio.BubbleShooter.LoadingScreen.LoadLevel(m_collectionSceneName);
		}

		/// <summary>
		/// Shows the coins bought for the IAP key; a zero or negative quantity is logged but still
		/// shown.
		/// </summary>
		private void OpenCoinPurchaseNoHeartsSuccessPopup(string iapKey)
		{
			PurchaseSuccessPopup successPopup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
			successPopup.CloseEvent -= HandleCoinPurchaseSuccessNoHeartsCloseEvent;
			successPopup.CloseEvent += HandleCoinPurchaseSuccessNoHeartsCloseEvent;
			int coinPurchaseQuantity = GameConstants.GetCoinQuantityForIap(iapKey);
			if (coinPurchaseQuantity <= 0)
			{
				LogIt.Error(this, "Got coinQuantity " + coinPurchaseQuantity + " for iapKey " + iapKey);
			}
			successPopup.quantity = coinPurchaseQuantity;
			successPopup.productIcon = m_iconDatabase.GetIcon(BoosterType.CoinsSingle);
			popupService.OpenAndCloseOthers(successPopup);
		}

		private void HandleCoinPurchaseSuccessNoHeartsCloseEvent()
		{
			CloseCoinPurchaseSuccessPopup();
			OpenNoHeartsPopup();
		}

		/// <summary>
		/// The arguments are ignored; every failure shows the same popup.
		/// </summary>
		private void HandleCoinStoreNoHeartsPurchaseFailed(string arg1, string failReason)
		{
			OpenPurchaseNoHeartsFailedPopup();
		}

		private void OpenPurchaseNoHeartsFailedPopup()
		{
			ExtraClosePopup failedPopup = popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
			failedPopup.CloseEvent -= HandleFailPopupNoHeartsCloseEvent;
			failedPopup.CloseEvent += HandleFailPopupNoHeartsCloseEvent;
			popupService.OpenAndCloseOthers(failedPopup);
		}

		private void HandleFailPopupNoHeartsCloseEvent()
		{
			ClosePurchaseFailedPopup();
			OpenNoHeartsPopup();
		}

		private void HandleCoinStoreNoHeartsCloseEvent()
		{
			CloseCoinStoreNoHeartsPopup();
			GoToCollectionScene();
		}

		private void CloseCoinStorePopup()
		{
			CoinStorePopup coinStorePopup = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
			coinStorePopup.CloseEvent -= HandleCoinStoreCloseEvent;
			coinStorePopup.PurchaseFailed -= HandleCoinStorePurchaseFailed;
			coinStorePopup.PurchaseSuccessful -= HandleCoinStorePurchaseSuccessful;
			popupService.ClosePopup(coinStorePopup);
		}

		private void HandleCoinStorePurchaseSuccessful(string iapKey)
		{
			CloseCoinStorePopup();
			OpenCoinPurchaseSuccessPopup(iapKey);
		}

		/// <summary>
		/// Public, so callers outside this class can show it; its close handler reopens the second
		/// chance offer.
		/// </summary>
		public void OpenCoinPurchaseSuccessPopup(string iapKey)
		{
			PurchaseSuccessPopup successPopup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
			successPopup.CloseEvent -= HandleCoinPurchaseSuccessCloseEvent;
			successPopup.CloseEvent += HandleCoinPurchaseSuccessCloseEvent;
			int coinPurchaseQuantity = GameConstants.GetCoinQuantityForIap(iapKey);
			if (coinPurchaseQuantity <= 0)
			{
				LogIt.Error(this, "coinPurchaseQuantity " + coinPurchaseQuantity + " for " + iapKey);
			}
			successPopup.quantity = coinPurchaseQuantity;
			successPopup.productIcon = m_iconDatabase.GetIcon(BoosterType.CoinsSingle);
			popupService.OpenAndCloseOthers(successPopup);
        }

		private void CloseCoinPurchaseSuccessPopup()
		{
			PurchaseSuccessPopup successPopup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
			successPopup.CloseEvent -= HandleCoinPurchaseSuccessCloseEvent;
			popupService.ClosePopup(successPopup);
		}

		/// <summary>
		/// Brings the popup to the front of the queue instead of closing the others, and adds the
		/// boosters to the saved inventory at once; this method does not call Save.
		/// </summary>
		public void OpenBoosterGrantedPopup(BoosterType rewardType, int rewardAmount)
        {
			PurchaseSuccessPopup successPopup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
			successPopup.CloseEvent -= CloseBoosterGrantedPopup;
			successPopup.CloseEvent += CloseBoosterGrantedPopup;
			successPopup.quantity = rewardAmount;
			successPopup.productIcon = m_iconDatabase.GetIcon(rewardType);
			popupService.OpenAndGoToFrontOfQueue(successPopup);
			SaveService.playerData.boosterInventory.Add(rewardType, rewardAmount);
		}

		private void CloseBoosterGrantedPopup()
        {
			PurchaseSuccessPopup successPopup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
			successPopup.CloseEvent -= CloseBoosterGrantedPopup;
			popupService.ClosePopup(successPopup);
		}

		/// <summary>
		/// Returns to the second chance offer after buying coins, where the new balance is shown
		/// against the price.
		/// </summary>
		private void HandleCoinPurchaseSuccessCloseEvent()
		{
			CloseCoinPurchaseSuccessPopup();
			OpenSecondChancePopup();
		}

		/// <summary>
		/// Minimap levels warn about losing progress and pass 5 minus the one-based level, so
		/// levelIndex 1 shows 3; otherwise the warning depends on whether unlimited hearts are
		/// active. Handlers are added without a prior removal, so each open must be followed by
		/// CloseQuitConfirmationPopup.
		/// </summary>
		protected virtual void OpenQuitConfirmationPopup()
		{
			if( isMinimapLevel )
            {
				MinimapLoseProgressWarningPopup warningPopup = popupService.GetPopup<MinimapLoseProgressWarningPopup>("MinimapLoseProgressWarningPopup");
				warningPopup.SetNumberOfLevelsToGo( 5 - ( levelIndex + 1 ) );
				m_quitConfirmationPopup = warningPopup;
			}
			else if (heartService.isUnlimitedHeartsActive)
			{
				m_quitConfirmationPopup = popupService.GetPopup<ConfirmCancelPopup>("WontLoseHeartWarningPopup");
			}
			else
			{
				m_quitConfirmationPopup = popupService.GetPopup<ConfirmCancelPopup>("LoseHeartWarningPopup");
			}

			m_quitConfirmationPopup.ConfirmEvent += OnQuitConfirmationConfirmClicked;
			m_quitConfirmationPopup.CancelEvent += OnQuitConfirmationCancelClicked;
			popupService.OpenAndGoToFrontOfQueue(m_quitConfirmationPopup);
		}



		/// <summary>
		/// Confirming a quit costs a heart unless unlimited hearts are active; didDeductLife and
		/// didJustQuit then keep ApplicationPause from taking another heart or giving this one
		/// back.
		/// </summary>
		private void OnQuitConfirmationConfirmClicked()
		{
			if (!heartService.isUnlimitedHeartsActive)
			{
				heartService.RemoveHeart();
				didDeductLife = true;
				SaveService.Save();
				Sony.Analytics.Lives_Event(LifeEffector.LEVELQUIT);
			}

			didJustQuit = true;
			CloseQuitConfirmationPopup();
			OpenLosePopup();
		}

		/// <summary>
		/// Cancelling the quit returns to the pause popup.
		/// </summary>
		private void OnQuitConfirmationCancelClicked()
		{
			CloseQuitConfirmationPopup();
			OpenPausePopup();
		}

		private void CloseQuitConfirmationPopup()
		{
			m_quitConfirmationPopup.ConfirmEvent -= OnQuitConfirmationConfirmClicked;
			m_quitConfirmationPopup.CancelEvent -= OnQuitConfirmationCancelClicked;
			popupService.ClosePopup(m_quitConfirmationPopup);
		}

		/// <summary>
		/// Subscribes the buy, freebee and cancel handlers without removing them first;
		/// CloseSecondChancePopup removes them, so each open needs a close before the next. It
		/// reads mivilinShooter, set in Preboost, and the scene's MivilinInventory.
		/// </summary>
		protected virtual void OpenSecondChancePopup()
		{
			MivilinSecondChancePopup secondChancePopup = popupService.GetPopup<MivilinSecondChancePopup>("SecondChancePopup");
			secondChancePopup.ConfirmEvent += OnSecondChancePopupBuyClicked;
			secondChancePopup.FreebeeEvent += OnSecondChancePopupFreebeeClicked;
			secondChancePopup.CancelEvent += OnSecondChancePopupCloseClicked;
			secondChancePopup.quest = mivilinShooter.papaQuest;
			// The popup receives the current price tier and the purchase count.
			secondChancePopup.Init(secondChanceCoinCost, secondChancesBought);
			MivilinInventory inventory = FindObjectOfType<MivilinInventory>();
			secondChancePopup.playerCoinCount = inventory.coinCount;

            // The tutorial shows on the first offer only; the saved flag makes later offers call
            // OnFTUEClicked straight away.
            if ( ! SaveService.playerData.seenFTUESecondChance ) {
				SaveService.playerData.seenFTUESecondChance = true;
            } else {
				secondChancePopup.OnFTUEClicked();
			}

			// Once the freebee has been used it is hidden; until then the tutorial speaker and
			// text are localized.
			if ( SaveService.playerData.usedFreebeeSecondChance )
			{
				secondChancePopup.HideFreebee();
				secondChancePopup.OnFTUEClicked();
			}
			else
			{
				secondChancePopup.FTUEName.text = Localization.Localization.GetText("CharacterPapa");
				secondChancePopup.FTUEText.text = Localization.Localization.GetText("FTUE_Second_Chance");
			}

			popupService.OpenAndCloseOthers(secondChancePopup);

			// A rewarded video is attached only when one is ready; watching it grants the second
			// chance for free through HandleRewardedVideoWatchedForSecondChance.
			if (Sony.Advertising.IsVideoReadyAndAvailable(Sony.AdLocation.SECONDCHANCE))
			{
				rewardedVideoAttachment.onVideoWatched += HandleRewardedVideoWatchedForSecondChance;
				rewardedVideoAttachment.placement = Sony.AdLocation.SECONDCHANCE;
				rewardedVideoAttachment.Attach(secondChancePopup.attachPoint, "SECONDCHANCE");
			}
		}

		/// <summary>
		/// Declining the second chance costs a heart; RemoveHeart returning false is only logged.
		/// </summary>
		protected void OnSecondChancePopupCloseClicked()
		{
			CloseSecondChancePopup();

			bool removedHeart = heartService.RemoveHeart();
			Sony.Analytics.Lives_Event(LifeEffector.LEVELLOST);
			if (!removedHeart)
			{
				LogIt.Error(this, "Why are we trying to remove a heart the player doesn't have?");
			}
			SaveService.Save();

			OpenLosePopup();
		}


		/// <summary>
		/// Opens the out-of-hearts popup with refill, cancel and login buttons, the heart timer and
		/// coin count, and attaches a rewarded video when one is ready. Missing services, inventory
		/// or popup are logged and return early.
		/// </summary>
		protected virtual void OpenNoHeartsPopup()
		{
			if (popupService == null || SaveService == null)
			{
				LogIt.Error(this, "OpenNoHeartsPopup is missing services");
				return;
			}

			MivilinInventory inventory = FindObjectOfType<MivilinInventory>();
			if (inventory == null)
			{
				LogIt.Error(this, "null inventory");
				return;
			}

			NoHeartsPopup noHeartsPopup = popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
			if (noHeartsPopup == null)
			{
				LogIt.Error(this, "null noHeartsPopup");
				return;
			}

			// A new login flow controller is made on each open and captured by the button
			// delegate; a successful login reloads the current scene. When already logged in, the
			// button logs out instead.
			FacebookLoginFlowController m_facebookLoginFlowController = new FacebookLoginFlowController();
			Action facebookButtonClicked = delegate ()
			{
				if (FbService.instance.IsLoggedIn)
				{
					FbService.instance.LogOut();
				}
				else
				{
					// The popup stays non-interactive until the login flow finishes.
					noHeartsPopup.interactable = false;
					Action<FacebookLoginFlowController> loginFinished = delegate (FacebookLoginFlowController controller)
					{
						noHeartsPopup.interactable = true;
						if (controller.isFacebookLoginSuccessful)
						{
							noHeartsPopup.ClearListeners();
							QuameVio.BubbleShooter.LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
						}
					};

					m_facebookLoginFlowController.FinishEvent -= loginFinished;
					m_facebookLoginFlowController.FinishEvent += loginFinished;

					m_facebookLoginFlowController.StartFlow();
				}
			};

			noHeartsPopup.FacebookButtonClickedEvent -= facebookButtonClicked;
			noHeartsPopup.FacebookButtonClickedEvent += facebookButtonClicked;
			noHeartsPopup.CancelEvent -= HandleNoHeartsPopupCancelEvent;
			noHeartsPopup.CancelEvent += HandleNoHeartsPopupCancelEvent;
			noHeartsPopup.ConfirmEvent -= HandleNoHeartsPopupConfirmEvent;
			noHeartsPopup.ConfirmEvent += HandleNoHeartsPopupConfirmEvent;
			noHeartsPopup.prettyHeartTimerDelegate = GetPrettyHeartTimerString;
			noHeartsPopup.playerCoinCount = inventory.coinCount;
			noHeartsPopup.EarnedFacebookIncent = SaveService.playerData.earnedFacebookIncent;
			popupService.OpenAndCloseOthers(noHeartsPopup);

			if (Sony.Advertising.IsVideoReadyAndAvailable(Sony.AdLocation.OUTOFHEARTS))
			{
				if (rewardedVideoAttachment == null)
				{
					LogIt.Error(this, "null rewardedVideoAttachment");
				}
				else
				{
					rewardedVideoAttachment.onVideoWatched -= HandleRewardedVideoWatchedForHearts;
					rewardedVideoAttachment.onVideoWatched += HandleRewardedVideoWatchedForHearts;
					rewardedVideoAttachment.placement = Sony.AdLocation.OUTOFHEARTS;
					rewardedVideoAttachment.Attach(noHeartsPopup.attachPoint, "HEART");
				}
			}
		}

		/// <summary>
		/// Marks the heart as free before running the confirm handler, which then adds one heart
		/// instead of charging for a refill.
		/// </summary>
		private void HandleRewardedVideoWatchedForHearts()
		{
			isRewardingFreeItem = true;
			HandleNoHeartsPopupConfirmEvent();
		}


		/// <summary>
		/// Marks the second chance as free, so the buy handler skips the coin check and charge.
		/// </summary>
		private void HandleRewardedVideoWatchedForSecondChance()
		{
			isRewardingFreeItem = true;
			OnSecondChancePopupBuyClicked();
		}


		private void HandleNoHeartsPopupCancelEvent()
		{
			CloseNoHeartsPopup();
			OpenLosePopup();
		}

		/// <summary>
		/// Removes the no-hearts handlers and timer delegate, detaches the video, then closes the
		/// popup; each part is null-checked on its own, so one missing piece does not stop the
		/// others.
		/// </summary>
		private void CloseNoHeartsPopup()
		{
			if (popupService == null)
			{
				LogIt.Error(this, "null popupService");
				return;
			}
			NoHeartsPopup noHeartsPopup = popupService.GetPopup<NoHeartsPopup>("NoHeartsPopup");
			if (noHeartsPopup == null)
			{
				LogIt.Error(this, "null noHeartsPopup");
			}
			else
			{
				noHeartsPopup.CancelEvent -= HandleNoHeartsPopupCancelEvent;
				noHeartsPopup.ConfirmEvent -= HandleNoHeartsPopupConfirmEvent;
				noHeartsPopup.prettyHeartTimerDelegate = null;
			}

			if (rewardedVideoAttachment == null)
			{
				LogIt.Error(this, "null rewardedVideoAttachment");
			}
			else
			{
				rewardedVideoAttachment.onVideoWatched -= HandleRewardedVideoWatchedForHearts;
				rewardedVideoAttachment.Detach();
			}

			if (popupService != null && noHeartsPopup != null)
			{
				popupService.ClosePopup(noHeartsPopup);
			}
		}

		/// <summary>
		/// Without enough coins and no video reward it opens the no-hearts coin store. Otherwise a
		/// video adds one heart and a purchase fills all hearts for HEART_COST coins; then it saves
		/// and replays.
		/// </summary>
		private void HandleNoHeartsPopupConfirmEvent()
		{
			CloseNoHeartsPopup();

			if (SaveService == null)
			{
				LogIt.Error(this, "missing SaveService");
				return;
			}

			MivilinInventory inventory = FindObjectOfType<MivilinInventory>();
			if (inventory == null)
			{
				LogIt.Error(this, "null inventory");
				return;
			}

			// With HEART_COST 100 and 80 coins, for example, the store opens unless a video was
			// just watched.
			if ((inventory.coinCount < m_refillHeartCoinPrice) && !isRewardingFreeItem)
			{
				OpenCoinStoreNoHeartsPopup(inventory);
			}
			else
			{
				if (isRewardingFreeItem)
				{
					heartService.AddHeart();
					Sony.Analytics.Lives_Event(LifeEffector.VIDEO);
					isRewardingFreeItem = false;
				}
				else
				{
					heartService.FillHearts();
					Sony.Analytics.Lives_Event(LifeEffector.PURCHASED);
					MivilinInventory.RemoveCoins(m_refillHeartCoinPrice, CoinEffector.BUYHEARTS);
				}

				SaveService.Save();

				Replay();
			}
		}

		/// <summary>
		/// Returns the formatted time until the next heart, or MAX when the service reports no
		/// wait.
		/// </summary>
		private string GetPrettyHeartTimerString()
		{
			TimeSpan? timeTillNextHeart = heartService.timeUntilNextHeart;
			if (timeTillNextHeart.HasValue)
			{
				return heartService.timeUntilNextHeart.Value.ToPrettyString();
			}
			else
			{
				return "MAX";
			}
		}

		/// <summary>
		/// Undoes OpenSecondChancePopup's subscriptions and video attachment before closing;
		/// infinity levels also send a quit request each time the offer closes, whichever button
		/// was pressed.
		/// </summary>
		protected virtual void CloseSecondChancePopup()
		{
			if (popupService == null)
			{
				LogIt.Error(this, "CloseSecondChancePopup has a null popupService");
				return;
			}
			MivilinSecondChancePopup secondChancePopup = popupService.GetPopup<MivilinSecondChancePopup>("SecondChancePopup");
			if (secondChancePopup == null)
			{
				LogIt.Error(this, "CloseSecondChancePopup received a null popup");
				return;
			}
			secondChancePopup.ConfirmEvent -= OnSecondChancePopupBuyClicked;
			secondChancePopup.FreebeeEvent -= OnSecondChancePopupFreebeeClicked;
			secondChancePopup.CancelEvent -= OnSecondChancePopupCloseClicked;

			if (rewardedVideoAttachment == null)
			{
				LogIt.Error(this, "null rewardedVideoAttachment");
			}
			else
			{
				rewardedVideoAttachment.onVideoWatched -= HandleRewardedVideoWatchedForSecondChance;
				rewardedVideoAttachment.Detach();
			}

			popupService.ClosePopup(secondChancePopup);

			if (isInfinityLevel)
			{
				Sony.IAM.Request("iam.heftyLevelFailQuit", null, null);
			}
		}

		/// <summary>
		/// The arguments are ignored; the fail popup's close returns to the second chance offer.
		/// </summary>
		private void HandleCoinStorePurchaseFailed(string arg1, string failReason)
		{
			CloseCoinStorePopup();
			OpenPurchaseFailedPopup();
		}

		public void OpenPurchaseFailedPopup()
		{
			ExtraClosePopup failedPopup = popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
			failedPopup.CloseEvent -= HandleFailPopupCloseEvent;
			failedPopup.CloseEvent += HandleFailPopupCloseEvent;
			popupService.OpenAndCloseOthers(failedPopup);
		}

		private void ClosePurchaseFailedPopup()
		{
			ExtraClosePopup failedPopup = popupService.GetPopup<ExtraClosePopup>("PurchaseFailPopup");
			failedPopup.CloseEvent -= HandleFailPopupCloseEvent;
			popupService.ClosePopup(failedPopup);
		}

		private void HandleFailPopupCloseEvent()
		{
			ClosePurchaseFailedPopup();
			OpenSecondChancePopup();
		}

		private void HandleCoinStoreCloseEvent()
		{
			CloseCoinStorePopup();
			OpenSecondChancePopup();
		}

		/// <summary>
		/// Reads the startBoosters set from the level configuration; a null set still reaches
		/// Preboost, which returns after caching the shooter.
		/// </summary>
		private void ActivatePreLevelBoosters()
		{
			HashSet<string> boosters = BaseGameInitializer.GetLevelConfiguration<HashSet<string>>("startBoosters");

			Preboost(boosters);
		}

		/// <summary>
		/// Clears the retry counter before leaving for the collection.
		/// </summary>
		private void GoToCollectionScene()
		{
			UserLevelStats.retryAmount = 0;

			QuameVio.BubbleShooter.LoadingScreen.LoadLevel(m_collectionSceneName);
			Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.GAME_COLLECTION);
		}

		private void GoToLannodexMiniMapScene()
		{
			QuameVio.BubbleShooter.LoadingScreen.LoadLevel(m_minimapSceneName);
			Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.GAME_MINIMAP);
		}

		/// <summary>
		/// Turns off shooting before the scene load; minimap levels return to the minimap.
		/// </summary>
		protected override void GoToWorldMap()
		{
			bubbleShooter.bubbleLauncher.shootingEnabled = false;
			if (isMinimapLevel)
			{
				GoToLannodexMiniMapScene();
			}
			else
            {
				GoToCollectionScene();
			}
		}

		/// <summary>
		/// Instantiates the boss prefab for BossOnly or BossWithNpc and the regular prefab
		/// otherwise, announces it, then initializes and loads the level. It records the queue's
		/// starting bubble count and resets the second chance purchase count for the new shooter.
		/// </summary>
		protected override QuameVio.BubbleShooter.BubbleShooter InitializeBubbleShooter(ILevelData lData)
		{
			ILevelData currentLevelData = lData;

			// With null level data nothing is instantiated and the field keeps its previous
			// shooter.
			if (currentLevelData != null)
			{
				LogIt.Log("currentLevelData.gameMode: " + currentLevelData.GameMode);

				bool shouldInstantiateBossLevel = (currentLevelData.GameMode == GameMode.BossOnly.ToString()) || (currentLevelData.GameMode == GameMode.BossWithNpc.ToString());

				if (shouldInstantiateBossLevel)
				{
					bubbleShooter = Instantiate(m_bossBubbleShooterPrefab);
				}
				else
				{
					bubbleShooter = Instantiate(bubbleShooterPrefab);
				}

				AnnounceBubbleShooterInstantiated(bubbleShooter);
				bubbleShooter.Init();
				bubbleShooter.Load(currentLevelData, levelIndex);
			}

			UserLevelStats.bubblesRemaining = bubbleShooter.bubbleQueue.bubbleCount;

			secondChancesBought = 0;

			return bubbleShooter;
		}

		/// <summary>
		/// Minimap levels return to the minimap instead of replaying; others start load time
		/// tracking and use the base replay.
		/// </summary>
		protected override void Replay()
		{
			if (isMinimapLevel)
            {
				GoToLannodexMiniMapScene();
			}
			else
			{
				LogIt.Log("Want to make this not reload the scene.");

				Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.GAME_GAME);
				base.Replay();
			}
		}

		/// <summary>
		/// Records the booster on the shooter so RefundBoosters can read it from UsedBoosters;
		/// shooters of other types are left alone.
		/// </summary>
		private void IncrementUsedBooster(BoosterType type)
		{
			LannodexBubbleShooter lannodexBubbleShooter = bubbleShooter as LannodexBubbleShooter;
			if (lannodexBubbleShooter != null)
			{
				lannodexBubbleShooter.IncrementUsedBooster(type);
			}
		}

		/// <summary>
		/// Closes the win popup and leaves through GoToWorldMap, which picks the minimap or
		/// collection scene.
		/// </summary>
		protected virtual void OnWinPopupNextClicked()
		{
			CloseWinPopup();
			GoToWorldMap();
		}

		/// <summary>
		/// Binds replay and quit, shows the remaining hearts, and sends the retry fail request. The
		/// popup opens inside that request's callback, whatever didShow is, so it appears only once
		/// the callback runs. Minimap levels record the loss right away.
		/// </summary>
		protected virtual void OpenLosePopup()
		{
			MivilinLosePopup losePopup = popupService.GetPopup<MivilinLosePopup>("LosePopup");
			losePopup.ConfirmEvent -= OnLosePopupReplayClicked;
			losePopup.ConfirmEvent += OnLosePopupReplayClicked;
			losePopup.CancelEvent -= OnLosePopupQuitClicked;
			losePopup.CancelEvent += OnLosePopupQuitClicked;
			losePopup.heartCount = heartService.heartsRemaining;

			Dictionary<string, string> attribute = new Dictionary<string, string>();
			attribute.Add("levelNumber", (levelIndex + 1).ToString());
			attribute.Add("amount", (SaveService.playerData.currentLevelAttempts + 1).ToString());
			Sony.IAM.Request("iam.game.levelFail_retry", attribute, delegate (bool didShow)
			{
				popupService.OpenAndCloseOthers(losePopup);
			});
			if (isMinimapLevel)
            {
				LannodexMinimapEventService.Instance.RecordLevelLoss();
			}
		}

		/// <summary>
		/// Quitting from the lose popup finishes tracking as JUSTQUIT after a confirmed quit and
		/// LOSTQUIT otherwise.
		/// </summary>
		private void OnLosePopupQuitClicked()
		{
			CloseLosePopup();
			GoToWorldMap();
			UserLevelStats.FinishTracking((didJustQuit) ? LevelOutcome.JUSTQUIT : LevelOutcome.LOSTQUIT, false);
		}

		/// <summary>
		/// A replay needs a heart: with none left the no-hearts popup opens. Minimap levels return
		/// to the minimap instead.
		/// </summary>
		private void OnLosePopupReplayClicked()
		{
			CloseLosePopup();
			if (isMinimapLevel)
			{
				GoToLannodexMiniMapScene();
			}
			else if (heartService.heartsRemaining > 0)
			{
				Replay();
				UserLevelStats.FinishTracking((didJustQuit) ? LevelOutcome.JUSTQUIT : LevelOutcome.LOSTQUIT, true);
			}
			else
			{
				OpenNoHeartsPopup();
			}
		}

		/// <summary>
		/// Fetches the lose popup by its base type ConfirmCancelPopup to unbind the handlers
		/// OpenLosePopup added.
		/// </summary>
		private void CloseLosePopup()
		{
			ConfirmCancelPopup losePopup = popupService.GetPopup<ConfirmCancelPopup>("LosePopup");
			losePopup.ConfirmEvent -= OnLosePopupReplayClicked;
			losePopup.CancelEvent -= OnLosePopupQuitClicked;
			popupService.ClosePopup(losePopup);
		}

		/// <summary>
		/// Gives back every booster recorded as used, then saves only if at least one was refunded.
		/// It runs on a quit from pause before any bubble was shot.
		/// </summary>
		protected virtual void RefundBoosters()
		{
			LannodexBubbleShooter sbs = bubbleShooter as LannodexBubbleShooter;
			if (sbs == null)
			{
				return;
			}

			bool savedNecessary = false;

			foreach (KeyValuePair<BoosterType, int> kvp in sbs.UsedBoosters)
			{
				savedNecessary = true;
				SaveService.playerData.boosterInventory.Add(kvp.Key, kvp.Value);
			}

			if (savedNecessary)
			{
				SaveService.Save();
			}
		}

		/// <summary>
		/// Escape, which Unity also reports for the Android back button, opens the pause popup only
		/// when no popup transition or scene load is running and the HUD is on.
		/// </summary>
		protected override void Update()
		{
			base.Update();

			if (Input.GetKeyUp(KeyCode.Escape) &&
				!popupService.isTransitioning &&
				!QuameVio.BubbleShooter.LoadingScreen.isLoading &&
				gameplayHud != null &&
				gameplayHud.isOn)
			{
				Pause();
			}
		}

		/// <summary>
		/// Takes a heart when the app goes to the background mid-level and gives it back when the
		/// app returns. Nothing happens without a shooter, before the first move, after game over,
		/// or on level -1. For minimap levels the loss and the reset are mirrored in
		/// LannodexMinimapEventService.
		/// </summary>
		protected override void ApplicationPause(bool paused)
		{
			if (!bubbleShooter)
			{
				return;
			}

			if (!bubbleShooter.didMakeAMove || bubbleShooter.isGameOver )
			{
				return;
			}

			if (levelIndex == -1)
			{
				return;
			}

			if (paused)
			{
				Pause();
				// One heart per attempt: didDeductLife blocks a second one, including after a
				// confirmed quit.
				if (heartService != null && heartService.heartsRemaining > 0 && !didDeductLife)
				{
					bool removedHeart = heartService.RemoveHeart();
					if (!removedHeart)
					{
						LogIt.Error(this, "Why are we trying to remove a heart the player doesn't have?");
					}

					didDeductLife = true;
                    if ( isMinimapLevel ) {
						LannodexMinimapEventService.Instance.RecordLevelLoss();
                    }
				}
			}
			else
			{
				// This gives back the heart taken on pause, not the one a confirmed quit took. It
				// also clears the flag, so the next pause can take one again.
				if (didDeductLife && !didJustQuit)
				{
					heartService.AddHeart();
					didDeductLife = false;
                    if ( isMinimapLevel ) {
						LannodexMinimapEventService.Instance.ResetLevelWinStatus();
                    }
				}
			}
			// Saves on every pause and resume that passes the guards above, even when no heart
			// changed.
			SaveService.Save();
		}

		/// <summary>
		/// Every pause, from Escape or from the background, goes through the pause popup.
		/// </summary>
		protected override void Pause()
		{
			OpenPausePopup();
		}

		/// <summary>
		/// Skipped while another popup is on or a transition runs, and while shooter input is off;
		/// otherwise the shooter is paused and the popup shows the current audio states.
		/// </summary>
		private void OpenPausePopup()
		{
			if (popupService.activePopup != null && popupService.activePopup.isOn || popupService.isTransitioning)
			{
				return;
			}

			if( ! bubbleShooter.inputEnabled ) {
				return;
			}

			bubbleShooter.Pause();

			ExampleProject.PausePopup pausePopup = popupService.GetPopup<ExampleProject.PausePopup>("PausePopup");
			pausePopup.levelIndex = levelIndex;
			// A volume above 0 shows the toggle as on.
			pausePopup.SetSfxToggleValue(AudioManager.instance.sfxVolume > 0f);
			pausePopup.SetBgmToggleValue(AudioManager.instance.bgmVolume > 0f);
			pausePopup.SfxToggleEvent -= OnPausePopupSfxToggled;
			pausePopup.BgmToggleEvent -= OnPausePopupBgmToggled;
			pausePopup.QuitEvent -= OnPausePopupQuitClicked;
			pausePopup.CloseEvent -= OnPausePopupCloseClicked;
			pausePopup.SfxToggleEvent += OnPausePopupSfxToggled;
			pausePopup.BgmToggleEvent += OnPausePopupBgmToggled;
			pausePopup.QuitEvent += OnPausePopupQuitClicked;
			pausePopup.CloseEvent += OnPausePopupCloseClicked;
			popupService.OpenAndCloseOthers(pausePopup);
		}

		private void OnPausePopupCloseClicked()
		{
			ClosePausePopup();
		}


		/// <summary>
		/// Toggles set the volume fully on (1) or off (0).
		/// </summary>
		private void OnPausePopupSfxToggled(bool isOn)
		{
			AudioManager.instance.SetSoundEffectsVolume(!isOn ? 0f : 1f);
		}

		private void OnPausePopupBgmToggled(bool isOn)
		{
			AudioManager.instance.SetBackgroundMusicVolume(!isOn ? 0f : 1f);
		}

		/// <summary>
		/// After a shot the player must confirm and may lose a heart; before any shot the boosters
		/// are refunded and the player leaves.
		/// </summary>
		private void OnPausePopupQuitClicked()
		{
			ClosePausePopup();
			if (bubbleShooter.bubbleLauncher.lastBubbleShot != null)
			{
				OpenQuitConfirmationPopup();
			}
			else
			{
				RefundBoosters();
				GoToWorldMap();
			}
		}

		/// <summary>
		/// Turns swapping and shooting back on and resumes the shooter before the popup closes.
		/// </summary>
		private void ClosePausePopup()
		{
			ExampleProject.PausePopup pausePopup = popupService.GetPopup<ExampleProject.PausePopup>("PausePopup");
			pausePopup.SfxToggleEvent -= OnPausePopupSfxToggled;
			pausePopup.BgmToggleEvent -= OnPausePopupBgmToggled;
			pausePopup.QuitEvent -= OnPausePopupQuitClicked;
			pausePopup.CloseEvent -= OnPausePopupCloseClicked;

			bubbleShooter.bubbleQueue.swappingEnabled = true;
			bubbleShooter.bubbleLauncher.shootingEnabled = true;
			bubbleShooter.Resume();
			popupService.ClosePopup(pausePopup);
		}
	}
}
