/*
 * Runs the first-time tutorial popups for bubble-shooter levels from one persistent component. At
 * startup it reads all tutorial definitions from a JSON resource and takes the player's cohort
 * from game constants. SetLevelData then filters them for the current level and sorts them into
 * slots by how each one opens: level start, turn number, follow-up, freeze, super meter, low
 * bubbles or obstacle. Game, shooter and popup events call ShowFtue, which locks input and waits
 * for other popups to finish before opening. Close-condition events call CloseCurFtue, which
 * restores input, chains follow-ups and records completion, and buffered completions are saved
 * only when the level is won.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
	public class FtueManager : MonoBehaviour
	{
		private static FtueManager m_instance;
		public static FtueManager Instance { get { return m_instance; }}
		
		/// <summary>
		/// Unity calls this once when the game loads, so the manager exists without being placed in
		/// any scene. AddComponent runs Awake at once, so the JSON and cohort are read before
		/// anything else can use Instance.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		private static void CreateInstance()
		{
			var obj = new GameObject("FtueManager");
			m_instance = obj.AddComponent<FtueManager>();
			DontDestroyOnLoad(obj);
		}

		private IPopupService m_popupService { get { return NewPopupService.Instance; } }
		
		/// <summary>
		/// Resources path of the TextAsset holding the JSON array of all tutorial definitions.
		/// </summary>
		private const string FTUE_DATA_FILE = "FtueData";
		/// <summary>
		/// Cohort that tutorials are filtered by. It stays "CONTROL" until the game constants
		/// supply FTUE_DATA_GROUP.
		/// </summary>
		private string currentCohort = "CONTROL";
		
		/// <summary>
		/// Every definition from the JSON. The slot fields below are rebuilt from it for each level
		/// by ResetFtueLevelData and LoadFtueLevelData.
		/// </summary>
		private Ftue[] m_ftues;
		private Ftue m_startFtue;
		/// <summary>
		/// Follow-up tutorials keyed by the name of the tutorial that must close first.
		/// </summary>
		private Dictionary<string, Ftue> m_followupFtues;
		/// <summary>
		/// Obstacle tutorials for obstacles present in this level, shown one at a time in list
		/// order.
		/// </summary>
		private List<Ftue> m_obstaclesFtues;

		private Ftue m_freezeFtue;
		private Ftue m_superFullFtue;
		private Ftue m_superActivatedFtue;
		private Ftue m_lowBubblesFtue;
		private int m_lowBubbleAmount;
		private Ftue m_secondChanceFtue;

		/// <summary>
		/// Tutorials keyed by the turn number on which they open.
		/// </summary>
		private Dictionary<int, Ftue> m_turnFtues;
		/// <summary>
		/// Tutorials that closed without saveCompleteImmediately. They are written to
		/// FtueCompletions only on a win, so losing a level leaves them unsaved.
		/// </summary>
		private List<Ftue> m_completedFtues;

		private AnimatorPopup m_curShownPopup;
		private Ftue m_curShownFtue;

		/// <summary>
		/// Set by SetLevelData and cleared at win start, so no tutorial opens during the win
		/// sequence or before level data arrives.
		/// </summary>
		private bool m_canShowFtues;
		
		private void Awake()
		{
			LoadFtueJson();
			LoadCohortFromGameConstants();
		}

		private void OnEnable()
		{
			GameConstants.ConstantsLoadedEvent += HandleGameConstantsLoadedEvent;
			SceneManager.sceneUnloaded += SceneManagerOnSceneUnloaded;
		}
		
		/// <summary>
		/// Unloading a gameplay scene closes the open tutorial and drops the event links to that
		/// scene's objects. Unloading "EmptyScene" leaves them alone.
		/// </summary>
		private void SceneManagerOnSceneUnloaded(Scene arg0) 
		{
			if (arg0.name != "EmptyScene") 
			{
				ResetFtueManager();
			}
		}

		private void OnDisable()
		{
			ResetFtueManager();
			SceneManager.sceneUnloaded -= SceneManagerOnSceneUnloaded;
			GameConstants.ConstantsLoadedEvent -= HandleGameConstantsLoadedEvent;
		}

		private void ResetFtueManager()
		{
			if(m_curShownFtue != null)
            {
				CloseCurFtue();
            }

			UnbindFrom(m_bubbleShooter);
			if (m_lannodexActualGame != null)
			{
				m_lannodexActualGame.LevelInfoPopupOpened -= OnLevelInfoOpened;
				m_lannodexActualGame.LevelInfoPopupClosed -= OnLevelInfoClosed;
			}
		}

		/// <summary>
		/// Constants can load after Awake has run, so the cohort is read again when they arrive.
		/// </summary>
		private void HandleGameConstantsLoadedEvent ()
		{
			LoadCohortFromGameConstants();
		}

		private void LoadCohortFromGameConstants ()
		{
			string cohort;
			// Both checks must pass; otherwise the current cohort value stays unchanged.
			if (GameConstants.ConstantsLoaded && GameConstants.TryGetString("FTUE_DATA_GROUP", out cohort))
			{
				currentCohort = cohort;
			}
		}

		private MivilinLevelInfoPopup m_levelInfoPopup;
		private int m_currentLevelNumber;

		
		private BubbleShooter.BubbleShooter m_bubbleShooter;
		private LannodexActualGame m_lannodexActualGame;

		public void SetBubbleShooter(BubbleShooter.BubbleShooter newBubbleShooter)
		{
			m_bubbleShooter = newBubbleShooter;
			BindTo(m_bubbleShooter);
		}

		/// <summary>
		/// Removing each handler before adding it keeps exactly one subscription when the same game
		/// is passed more than once.
		/// </summary>
		public void SetActualGame(LannodexActualGame game)
		{
			m_lannodexActualGame = game;
			game.LevelInfoPopupOpened -= OnLevelInfoOpened;
			game.LevelInfoPopupOpened += OnLevelInfoOpened;
			game.LevelInfoPopupClosed -= OnLevelInfoClosed;
			game.LevelInfoPopupClosed += OnLevelInfoClosed;
		}

		public void SetLevelData(ILevelData lData)
		{
			// The configuration's zero-based levelIndex becomes a one-based number, so index 0 is
			// level 1. Tutorials are matched against this number.
			m_currentLevelNumber = BaseGameInitializer.GetLevelConfiguration<int>("levelIndex", 0) + 1;
			LogIt.Log($"FtueManager sees we are on level {m_currentLevelNumber}");
			// Clearing the slots first keeps the previous level's tutorials from carrying over.
			ResetFtueLevelData();
			LoadFtueLevelData(lData);
			m_canShowFtues = true;
		}
		
		private void OnDestroy()
		{
			UnbindFrom(m_bubbleShooter);
		}

		/// <summary>
		/// Each handler is removed and then added, so calling this again on the same shooter never
		/// doubles a subscription.
		/// </summary>
		private void BindTo(BubbleShooter.BubbleShooter bs)
		{
			if(bs == null)
			{
				LogIt.Error("FtueManager", "Cannot bind to a null m_bubbleShooter");
				return;
			}
			
			bs.TurnStartEvent -= OnTurnStart;
			bs.TurnStartEvent += OnTurnStart;
			
			bs.TurnEndEvent -= OnTurnEnd;
			bs.TurnEndEvent += OnTurnEnd;
			
			bs.FirstActionEvent -= OnFirstActionEvent;
			bs.FirstActionEvent += OnFirstActionEvent;
			
			bs.ActionEvent -= OnAnyActionEvent;
			bs.ActionEvent += OnAnyActionEvent;
			
			bs.WinEventStart -= OnWinStart;
			bs.WinEventStart += OnWinStart;

			bs.GameOverEvent -= OnGameOver;
			bs.GameOverEvent += OnGameOver;
			
			var lannodexBs = bs as LannodexBubbleShooter;
			if (lannodexBs != null)
			{
				lannodexBs.super.SuperCompletelyFilled -= OnSuperCompletelyFilled;
				lannodexBs.super.SuperCompletelyFilled += OnSuperCompletelyFilled;
				
				lannodexBs.super.SuperActivatedEvent -= OnSuperActivated;
				lannodexBs.super.SuperActivatedEvent += OnSuperActivated;
			}

			var bossBs = bs as BossBubbleShooter;
			if (bossBs != null)
			{
				bossBs.BossLifeChanged -= OnBossFreeze;
				bossBs.BossLifeChanged += OnBossFreeze;
				
				bossBs.BossCounterActivated -= OnBossCounter;
				bossBs.BossCounterActivated += OnBossCounter;
			}

			// When the shooter raises BubbleQueueSetEvent, the BindTo overload matching that
			// event's argument runs.
			bs.BubbleQueueSetEvent -= BindTo;
			bs.BubbleQueueSetEvent += BindTo;
		}

		/// <summary>
		/// Also detaches the queue's bubble-count handler through the queue overload at the end.
		/// </summary>
		private void UnbindFrom(BubbleShooter.BubbleShooter bs)
		{
			if(bs == null)
			{
				return;
			}
			
			bs.TurnStartEvent -= OnTurnStart;
			bs.TurnEndEvent -= OnTurnEnd;
			
			bs.FirstActionEvent -= OnFirstActionEvent;
			bs.ActionEvent -= OnAnyActionEvent;

			bs.bubbleQueue.BubbleCountChangeEvent -= OnBubbleCountChanged;
			
			bs.WinEventStart -= OnWinStart;

			bs.GameOverEvent -= OnGameOver;
			
			var lannodexBs = bs as LannodexBubbleShooter;
			if (lannodexBs != null)
			{
				lannodexBs.super.SuperCompletelyFilled -= OnSuperCompletelyFilled;
				lannodexBs.super.SuperActivatedEvent -= OnSuperActivated;
			}

			var bossBs = bs as BossBubbleShooter;
			if (bossBs != null)
			{
				bossBs.BossLifeChanged -= OnBossFreeze;
				bossBs.BossCounterActivated -= OnBossCounter;
			}

			UnbindFrom(bs.bubbleQueue);
		}

		private void BindTo(BubbleQueue queue)
		{
			if (queue == null)
			{
				return;
			}

			queue.BubbleCountChangeEvent += OnBubbleCountChanged;
		}

		private void UnbindFrom(BubbleQueue queue)
		{
			if (queue == null)
			{
				return;
			}

			queue.BubbleCountChangeEvent -= OnBubbleCountChanged;
		}
		
		/// <summary>
		/// Keeps the popup so AddBoosterMethod can reach its booster panel. The aimline and
		/// super-fill toggles count as a general ACTION, while queue-extend and more-bubbles
		/// toggles have their own close conditions.
		/// </summary>
		private void BindTo(MivilinLevelInfoPopup p)
		{
			m_levelInfoPopup = p;
			p.boosters.AimlineToggleRequested -= OnAnyActionEvent;
			p.boosters.AimlineToggleRequested += OnAnyActionEvent;

			p.boosters.QueueExtendToggleRequested -= OnToggleQueueExtendEvent;
			p.boosters.QueueExtendToggleRequested += OnToggleQueueExtendEvent;

			p.boosters.SuperFillToggleRequested -= OnAnyActionEvent;
			p.boosters.SuperFillToggleRequested += OnAnyActionEvent;
			
			p.boosters.MoreBubblesRequested -= OnToggleMoreBubblesEvent;
			p.boosters.MoreBubblesRequested += OnToggleMoreBubblesEvent;
		}

		private void UnbindFrom (MivilinLevelInfoPopup p)
		{
			m_levelInfoPopup = null;
			p.boosters.AimlineToggleRequested -= OnAnyActionEvent;
			p.boosters.QueueExtendToggleRequested -= OnToggleQueueExtendEvent;
			p.boosters.SuperFillToggleRequested -= OnAnyActionEvent;
			p.boosters.MoreBubblesRequested -= OnToggleMoreBubblesEvent;
		}
		
		private void LoadFtueJson()
		{
			try
			{
				// If the resource is missing, m_ftues is left as it was. Only an exception from
				// loading or parsing falls back to an empty array.
				var json = Resources.Load(FTUE_DATA_FILE) as TextAsset;
				if (json != null)
				{
					m_ftues = Newtonsoft.Json.JsonConvert.DeserializeObject<Ftue[]>(json.text);
				}
			}
			catch (Exception e)
			{
				LogIt.Error("FtueManager", e.Message);
				m_ftues = new Ftue[0];
			}
		}
		
		/// <summary>
		/// Closes the shown tutorial only when its own list contains the condition that fired;
		/// every other event is ignored.
		/// </summary>
		private void CloseEvent(Ftue.CloseCondition closeCondition)
		{
			if (m_curShownFtue != null)
			{
				if(m_curShownFtue.closeConditions.Contains(closeCondition))
				{
					CloseCurFtue();
				}
			}
		}

		private void OnFirstActionEvent()
		{
			CloseEvent(Ftue.CloseCondition.FIRST_ACTION);
		}
		
		private void OnAnyActionEvent()
		{
			CloseEvent(Ftue.CloseCondition.ACTION);
		}
		
		private void OnToggleQueueExtendEvent()
		{
			CloseEvent(Ftue.CloseCondition.QUEUEEXTENDERTOGGLE);
		}
		
		private void OnToggleMoreBubblesEvent()
		{
			CloseEvent(Ftue.CloseCondition.MOREBUBBLESTOGGLE);
		}

		private void OnTurnEnd()
		{
			CloseEvent(Ftue.CloseCondition.TURN_END);
		}

		private void OnTapEvent()
		{
			CloseEvent(Ftue.CloseCondition.TAP);
		}

		private void OnLevelInfoClosed(MivilinLevelInfoPopup levelInfoPopup)
		{
			UnbindFrom(levelInfoPopup);
		}

		private void OnLevelInfoOpened(MivilinLevelInfoPopup levelInfoPopup)
		{
			BindTo(levelInfoPopup);
			// The start tutorial opens over the level-info popup, since WaitThenOpen does not wait
			// on other popups for START tutorials.
			if(m_startFtue != null) 
			{
				ShowFtue(m_startFtue);
			}
		}

		private void OnSuperCompletelyFilled()
		{
			if(m_superFullFtue != null)
			{
				// The slot is cleared after showing, so this tutorial opens at most once per level
				// load.
				ShowFtue(m_superFullFtue);
				m_superFullFtue = null;
			}
		}

		private void OnSuperActivated()
		{
			CloseEvent(Ftue.CloseCondition.TAP_SUPER);
			if (m_superActivatedFtue != null)
			{
				ShowFtue(m_superActivatedFtue);
				m_superActivatedFtue = null;
			}
		}

		/// <summary>
		/// Takes one obstacle tutorial per turn start. CloseCurFtue calls back in here after an
		/// obstacle tutorial closes, so queued obstacle tutorials can follow one another.
		/// </summary>
		private void OnTurnStart()
		{
			if (m_obstaclesFtues.Count > 0)
			{
				var obstacleFtue = m_obstaclesFtues[0];
				m_obstaclesFtues.RemoveAt(0);
				ShowFtue(obstacleFtue);
			}

			// Matches the shooter's current turn count against the numbers parsed by
			// TryLoadTurnFtue.
			if (m_turnFtues.TryGetValue(m_bubbleShooter.turnCount, out var ftue))
			{
				ShowFtue(ftue);
			}
		}

		/// <summary>
		/// A boss life change waits 2.7 seconds before opening, while a boss counter opens at once.
		/// The shown flag is checked again after the wait, so a counter that already opened it
		/// stops a second opening.
		/// </summary>
		private void OnBossFreeze(float ignore)
		{
			if (m_freezeFtue != null && !m_freezeFtue.shown)
			{
				StartCoroutine(WaitForFreezeAnim());
			}
		}

		private void OnBossCounter()
		{
			if (m_freezeFtue != null && !m_freezeFtue.shown)
			{
				ShowFtue(m_freezeFtue);
			}
		}

		private void OnWinStart()
		{
			m_canShowFtues = false;
		}
		
		private void OnGameOver(bool win)
		{
			if(win)
			{
				SaveFtuesCompleted();
			}
		}

		private void OnBubbleCountChanged(int count, bool hasBeenLow)
		{
			if (!hasBeenLow && m_lowBubblesFtue != null)
			{
				// Opens each time the count reaches exactly m_lowBubbleAmount, but only while the
				// queue has not been low yet and shownCount is 3 or less. shownCount is checked
				// before ShowFtue increments it.
				if (m_lowBubblesFtue.shownCount <= 3 && count == m_lowBubbleAmount)
				{
					ShowFtue(m_lowBubblesFtue);
				}
			}
		}
		
		private IEnumerator WaitForFreezeAnim()
		{
			yield return new WaitForSeconds(2.7f);

			if (m_freezeFtue != null && !m_freezeFtue.shown)
			{
				ShowFtue(m_freezeFtue);
			}
		}
		
		private bool wasDown = false;
		private void LateUpdate()
		{
			// A tap counts only when the mouse goes up this frame after GetMouseDown was true on
			// the previous frame, and only while a tutorial popup is fully on with no transition
			// running.
			if(MouseInput.GetMouseUp() && wasDown && !m_popupService.isTransitioning && m_curShownPopup != null && !m_curShownPopup.isTransitioningIn && !m_curShownPopup.isTransitioningOut && m_curShownPopup.isOn)
			{
				OnTapEvent();
			}
			wasDown = MouseInput.GetMouseDown();
		}

		private void ShowFtue(Ftue ftue)
		{
			// In the level editor, before level data arrives, after win start, or on infinity and
			// minimap levels, nothing happens, and shown and shownCount stay unchanged.
			if (isLevelEditor || !m_canShowFtues)
			{
				return;
			}
			if (m_lannodexActualGame != null)
			{
				if (m_lannodexActualGame.isInfinityLevel || m_lannodexActualGame.isMinimapLevel)
				{
					return;
				}
			}
			ftue.shown = true;
			ftue.shownCount++;

			// Reports the tutorial name to analytics.
			Sony.Analytics.Tutorial_Event(ftue.name);

			// All input is blocked while the coroutine waits to open the popup. WaitThenOpen
			// loosens this once the popup is up.
			BubbleShooter.InputLocker.allowedInputs = InputLocker.Inputs.NONE;

			StartCoroutine(WaitThenOpen(ftue));
		}

		private void ShowFtueContinued(Ftue ftue)
        {
			// The popup is fetched by the prefab name from the definition. It is stored as current
			// before it opens, so close events that arrive during opening already find it.
			var popup = m_popupService.GetPopup<AnimatorPopup>(ftue.prefabName);
			m_curShownFtue = ftue;
			m_curShownPopup = popup;
			if (ftue.closeConditions.Contains(Ftue.CloseCondition.TIMEOUT))
			{
				// The handle is kept so CloseCurFtue can stop the timer if the tutorial closes
				// some other way first.
				runningTimeoutRoutine = StartCoroutine(TimeoutRoutine());
			}


			if (popup as FtueOnePanelPopup != null)
			{
				(popup as FtueOnePanelPopup).InitPopup(ftue);
			}
			else
			{
				var initializer = popup.GetComponent<FtueInitializer>();
				if (initializer != null)
				{
					initializer.Initialize(ftue);
				}
			}


			// A START tutorial is switched on in place instead of going through the service, which
			// would close the level-info popup it sits on.
			if (ftue.openCondition == Ftue.OpenCondition.START)
			{
				OpenStartFtue(popup);
			}
			else
			{
				m_popupService.OpenAndCloseOthers(popup);
			}

			if (!string.IsNullOrEmpty(ftue.addBooster))
			{
				AddBoosterMethod(ftue.addBooster);
			}
		}

		private IEnumerator WaitThenOpen(Ftue ftue)
		{
			// Waits until no popup is moving or open, then one more frame, so the tutorial never
			// stacks on another popup; a start tutorial is the exception, it opens over the level info.
			yield return new WaitWhile(() => m_popupService.isTransitioning || (m_popupService.activePopup != null && ftue.openCondition != Ftue.OpenCondition.START));
			yield return new WaitForEndOfFrame();

			ShowFtueContinued(ftue);

			// Allowed inputs are OR-ed into one flag set. With an empty list, every input stays
			// blocked.
			var inputs = InputLocker.Inputs.NONE;
			foreach (var input in ftue.allowedInputs)
			{
				inputs |= input;
			}
			InputLocker.allowedInputs = inputs;
		}

		private void OpenStartFtue(AnimatorPopup popup)
		{
			popup.gameObjectActive = true;
			popup.isOn = true;
		}

		private void CloseCurFtue()
		{
			// Input is unlocked first, so chained tutorials can lock it again when they show.
			InputLocker.Reset();
			var curCompleted = m_curShownFtue;
			if (curCompleted != null)
			{
				if (curCompleted.saveCompleteImmediately)
				{
					FtueCompletions.SetComplete(curCompleted, true);
				}
				else
				{
					m_completedFtues.Add(curCompleted);
				}
			}
			// The current tutorial is cleared before any follow-up is shown, so the follow-up
			// becomes the new current one.
			m_curShownFtue = null;

			if (runningTimeoutRoutine != null)
			{
				StopCoroutine(runningTimeoutRoutine);
				runningTimeoutRoutine = null;
			}
			if (m_curShownPopup != null)
			{
				if (curCompleted != null && curCompleted.openCondition == Ftue.OpenCondition.START)
				{
					CloseStartFtue(m_curShownPopup);
				}
				else
				{
					m_popupService.ClosePopup(m_curShownPopup);
				}
				m_curShownPopup = null;
			}

			// A follow-up keyed by this tutorial's name is chained, so a sequence of tutorials
			// plays as each one closes.
			if (curCompleted != null && m_followupFtues != null && m_followupFtues.TryGetValue(curCompleted.name, out var ftue))
			{
				ShowFtue(ftue);
			}

			if (curCompleted != null && curCompleted.obstacleId != 0)
            {
				OnTurnStart();
            }
		}
		
		/// <summary>
		/// The popup is switched off and deactivated only when its outro ends, so the closing
		/// animation can finish.
		/// </summary>
		private void CloseStartFtue(AnimatorPopup popup)
		{
			popup.OutroEndEvent += DisableStartFtue;
			popup.isOn = false;
		}

		private void DisableStartFtue(IPopup popup)
		{
			// The handler removes itself, so reopening the popup later does not stack old
			// handlers.
			popup.OutroEndEvent -= DisableStartFtue;
			popup.gameObjectActive = false;
		}


		private Coroutine runningTimeoutRoutine;
		private const float TIMEOUT_DURATION = 5f;
		private IEnumerator TimeoutRoutine()
		{
			yield return new WaitForSeconds(TIMEOUT_DURATION);
			// The handle is cleared before closing, so CloseCurFtue does not try to stop the
			// coroutine that is calling it.
			runningTimeoutRoutine = null;
			CloseEvent(Ftue.CloseCondition.TIMEOUT);
		}

		private void AddBoosterMethod(string boosterType)
		{
			// Tops a booster up to 3 rather than adding 3. For example, a count of 1 gains 2 and a
			// count of 3 gains 0.
			const int addCount = 3;
			if (boosterType == BoosterType.SuperFill.ToString())
			{
				// SuperFill and rainbow grants go straight to the saved inventory and need no
				// level-info popup.
				var inventory = m_lannodexActualGame.hud.BoosterHud.SaveService.playerData.boosterInventory;
				var currentVal = inventory.GetQuantity(BoosterType.SuperFill);
				if (currentVal <= addCount)
				{
					inventory.Add(BoosterType.SuperFill, addCount - currentVal);
				}
			}

			if (boosterType == "rainbow")
			{
				var inventory = m_lannodexActualGame.hud.BoosterHud.SaveService.playerData.boosterInventory;
				var currentVal = inventory.GetQuantity(BoosterType.RainbowBubble);
				if (currentVal <= addCount)
				{
					inventory.Add(BoosterType.RainbowBubble, addCount - currentVal);
				}
			}
			else if (m_levelInfoPopup != null)
			{
				var boosters = m_levelInfoPopup.boosters;
				switch (boosterType)
				{
					case "aimline":
						if (boosters.aimlineInvCount <= addCount)
						{
							var currentVal = boosters.aimlineInvCount;
							boosters.aimlineInvCount = addCount;
							boosters.playerData.boosterInventory.Add(BoosterType.Aimline, addCount - currentVal);
							boosters.EnforceActiveAimline();
						}

						break;
					case "bubbles":
						if (boosters.moreBubblesInvCount <= addCount)
						{
							var currentVal = boosters.moreBubblesInvCount;
							boosters.moreBubblesInvCount = addCount;
							boosters.playerData.boosterInventory.Add(BoosterType.MoreBubbles, addCount - currentVal);
							boosters.EnforceActiveMoreBubbles();
						}

						break;
					case "queue":
						if (boosters.queueExtendInvCount <= addCount)
						{
							var currentVal = boosters.queueExtendInvCount;
							boosters.queueExtendInvCount = addCount;
							boosters.playerData.boosterInventory.Add(BoosterType.QueueExtend, addCount - currentVal);
							boosters.EnforceActiveQueueExtend();
						}

						break;
					case "superfill":
						if (boosters.superFillInvCount <= addCount)
						{
							var currentVal = boosters.superFillInvCount;
							boosters.superFillInvCount = addCount;
							boosters.playerData.boosterInventory.Add(BoosterType.SuperFill, addCount - currentVal);
							boosters.EnforceActiveSuperFill();
						}

						break;
					default:
						LogIt.Error("FtueManager", "Unrecocnized boosterType: " + boosterType);
						break;
				}
			}
		}

		private void ResetFtueLevelData()
		{
			m_startFtue = null;
			m_freezeFtue = null;
			m_superFullFtue = null;
			m_superActivatedFtue = null;
			m_lowBubblesFtue = null;
			m_lowBubbleAmount = 0;
			m_turnFtues = new Dictionary<int, Ftue>();
			m_followupFtues = new Dictionary<string, Ftue>();
			m_completedFtues = new List<Ftue>();
			m_obstaclesFtues = new List<Ftue>();
		}
		
		
		private void LoadFtueLevelData(ILevelData levelData)
		{
			// A levelNumber of -1 makes a tutorial a candidate on every level.
			var filteredFtuesList = m_ftues.Where(ftue => ftue.levelNumber == m_currentLevelNumber || ftue.levelNumber == -1);
			foreach (var ftue in filteredFtuesList)
			{
				// Tutorials already saved as complete are never loaded again.
				if(FtueCompletions.GetComplete(ftue))
				{
					continue;
				}
				// A tutorial qualifies if its cohort list names the current cohort or "ALL".
				if(!ftue.ftueCohort.Contains(currentCohort) && !ftue.ftueCohort.Contains("ALL")) 
				{
					continue;
				}

				// Obstacle tutorials are queued only when the level contains a bubble of that
				// type, and they skip the open-condition slots below.
				if (ftue.obstacleId != 0)
				{
					for (int i = 0; i < levelData.bubbles.Count; i++)
					{
						if (levelData.bubbles[i].bubbleType == ftue.obstacleId)
						{
							m_obstaclesFtues.Add(ftue);
							break;
						}
					}
					continue;
				}

				if (ftue.openCondition == Ftue.OpenCondition.START && m_startFtue == null)
				{
					m_startFtue = ftue;
				}

				// Most slots keep the first matching tutorial in JSON order and ignore later ones.
				switch(ftue.openCondition)
				{
					case Ftue.OpenCondition.START:
					{
						if (m_startFtue == null)
						{
							m_startFtue = ftue;
						}
						break;
					}
					case Ftue.OpenCondition.TURN:
					{
						TryLoadTurnFtue(ftue);
						break;
					}
					case Ftue.OpenCondition.FOLLOWUP:
					{
						TryLoadFollowupFtue(ftue);
						break;
					}
					case Ftue.OpenCondition.FREEZE:
					{
						if (m_freezeFtue == null)
						{
							m_freezeFtue = ftue;
						}
						break;
					}
					case Ftue.OpenCondition.SUPER_FULL:
					{
						if (m_superFullFtue == null)
						{
							m_superFullFtue = ftue;
						}
						break;
					}
					case Ftue.OpenCondition.LOW_BUBBLES:
					{
						LoadLowBubblesFtue(ftue);
						break;
					}
					case Ftue.OpenCondition.SECOND_CHANCE:
					{
						LoadSecondChanceFtue(ftue);
						break;
					}
					case Ftue.OpenCondition.SUPER_ACTIVATED:
					{
						if (m_superActivatedFtue == null)
						{
							m_superActivatedFtue = ftue;
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// The parameter must be a positive integer. For example, "3" opens on turn 3, while "0" or
		/// text that cannot be parsed is dropped, and a second tutorial for an already-taken turn
		/// is ignored.
		/// </summary>
		private void TryLoadTurnFtue(Ftue ftue)
		{
			if (int.TryParse(ftue.openConditionParam, out var turn))
			{
				if (turn > 0)
				{
					if (!m_turnFtues.ContainsKey(turn))
					{
						m_turnFtues[turn] = ftue;
					}
				}
			}
		}
		
		/// <summary>
		/// The parameter names the tutorial that must close before this one opens. An empty name
		/// drops the tutorial.
		/// </summary>
		private void TryLoadFollowupFtue(Ftue ftue)
		{
			LogIt.Mukul("TryLoadFollowupFtue", null);
			var name = ftue.openConditionParam;
			if (!string.IsNullOrEmpty(name))
			{
				if (!m_followupFtues.ContainsKey(name))
				{
					m_followupFtues[name] = ftue;
				}
			}
		}

		/// <summary>
		/// The parameter is the exact bubble count that triggers it. If parsing fails, the error is
		/// logged, the tutorial is still kept and the amount stays at 0.
		/// </summary>
		private void LoadLowBubblesFtue(Ftue ftue)
		{
			if (m_lowBubblesFtue == null)
			{
				if (int.TryParse(ftue.openConditionParam, out var param))
				{
					m_lowBubbleAmount = param;
				}
				else
				{
					LogIt.Error(this, "Unable to parse ftue.openConfitionParam.");
				}
				
				m_lowBubblesFtue = ftue;
			}
		}
		
		private void LoadSecondChanceFtue(Ftue ftue)
		{
			if (m_secondChanceFtue == null)
			{
				m_secondChanceFtue = ftue;
			}
		}

		private void SaveFtuesCompleted()
		{
			foreach(var ftue in m_completedFtues)
			{
				FtueCompletions.SetComplete(ftue, true);
			}
		}

		/// <summary>
		/// Reads the "isTesting" level configuration and treats it as level-editor mode, where
		/// tutorials never open.
		/// </summary>
		private bool isLevelEditor => BaseGameInitializer.GetLevelConfiguration("isTesting", false);
	}
}
