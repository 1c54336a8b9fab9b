/*
 * Runs the Lannodex bubble-shooter mode on top of the Playmaker shooter by hooking its turn, pop,
 * drop and win callbacks. Load prepares the super meter and the collection goals, counting item
 * bubbles or taking a single NPC, before the base level load runs. Each popped or dropped bubble
 * advances collection goals, the super meter and any active papa quest, challenge or seasonal
 * event, and counts toward a ten-per-turn fireworks bonus. Turn start and end reset the per-turn
 * counters and the rainbow and super flags. IsGameWon accepts either completed collection goals or
 * a board cleared of blocking bubble types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BubbleShooterInputManager = QuameVio.GameplayInputManager.BubbleShooterInputManager;
using DG.Tweening;
using QuameVio.BubbleShooter;


namespace QuameVio.Lannodex
{

	public class LannodexBubbleShooter : PlaymakerBubbleShooter, ICollectionBubbleShooter, ISuperBubbleShooter
	{

		[SerializeField]
		SuperManager m_superManager;
		public SuperManager super
		{
			get
			{
				return m_superManager;
			}
		}

		[SerializeField]
		private GameObject m_fireworksVFX;
		private GameObject m_currentFireworksVFX;

		[SerializeField]
		private AudioClip m_fireworksShortSFX;

		private int m_bubblesDroppedOrPoppedThisTurn;

		/// <summary>
		/// Shared buffer reused by GetBubblesToJiggle for each GetNeighborsNonAlloc call, so a
		/// neighbour lookup allocates no new array.
		/// </summary>
		private VectorHex[] neighborIndices = new VectorHex[] { new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex() };
		/// <summary>
		/// Buffer handed to board.GetAllCellsNonAlloc by ref; only the first count entries it
		/// reports are read.
		/// </summary>
		private IBubble[] m_allBubblesForIsGameWonCheck;

		private bool m_isRainbowBoosterActive;

		private bool m_isAimLineBoosterActive;

		private bool m_isSuperActive;

		private int m_bonusMissionProgressMadeThisLevel;

		private ItemGoal[] m_itemGoals;
		/// <summary>
		/// Returns a new array whose entries are built from each goal, so the caller never holds
		/// m_itemGoals itself; before any collection level loads it returns an empty array.
		/// </summary>
		public ItemGoal[] collectionGoals
		{
			get
			{
				if (m_itemGoals == null)
					return new ItemGoal[0];

				ItemGoal[] copy = new ItemGoal[m_itemGoals.Length];
				for (int i = 0; i < m_itemGoals.Length; i++)
				{
					copy[i] = new ItemGoal(m_itemGoals[i]);
				}
				return copy;
			}
		}

		public event Action<ItemProgress> CollectionCountUpdated;

		public int levelIndex;

		private PapaQuestService m_papaQuestService;
		public ActivePapaQuest papaQuest;

		public int nonThrownBubblesPoppedThisTurn { get; private set; }

		public bool isCollectionLevel { get; private set; }

		public Type collectionType { get; private set; }

		protected override void Initialize()
		{
			base.Initialize();

			var queueLowWarning = bubbleLauncher.GetComponent<BubbleQueueLowWarning>();
			if (queueLowWarning != null)
				queueLowWarning.BindTo(this);

			// Booster usage is counted per level, so the dictionary is emptied on each Initialize
			// rather than replaced.
			if (m_usedBoosters == null)
				m_usedBoosters = new Dictionary<BoosterType, int>();
			else
				m_usedBoosters.Clear();

			// Subscribed here so the per-mode bookkeeping runs when the win event starts; removed
			// first so that a second Initialize does not subscribe it twice.
			WinEventStart -= WinEventLannodex;
			WinEventStart += WinEventLannodex;
		}

		protected override void Bind()
		{
			BindToMivilinBoard();
			base.Bind();
		}

		/// <summary>
		/// Forwards the board's SuperActivated event to the super manager's animation; a board that
		/// is not a MivilinBoard only logs an error and gets no subscription.
		/// </summary>
		private void BindToMivilinBoard()
		{
			var mivilinBoard = board as MivilinBoard;
			if (mivilinBoard == null)
			{
				Debug.LogError("LannodexBubbleShooter should have a MivilinBoard assigned.");
			}
			else
			{
				mivilinBoard.SuperActivated += super.PlaySuperAnim;
			}
		}

		protected override void UnBind()
		{
			UnbindFromMivilinBoard();
			base.UnBind();
		}

		private void UnbindFromMivilinBoard()
		{
			var mivilinBoard = board as MivilinBoard;
			if (mivilinBoard != null)
			{
				mivilinBoard.SuperActivated -= super.PlaySuperAnim;
			}
		}

		/// <summary>
		/// levelData and levelIndex are stored and the super and collection state prepared before
		/// base.Load runs.
		/// </summary>
		public override void Load(ILevelData levelData, int levelIndex, bool testing)
		{
			this.levelIndex = levelIndex;
			this.levelData = levelData;
			var mivilinBoard = board as MivilinBoard;
			super.LoadSuperStuff(levelData, mivilinBoard);
			LoadCollectionStuff(levelData);

			base.Load(levelData, levelIndex, testing);
		}

		public ILevelData levelData { get; protected set; }

		/// <summary>
		/// An NPC bubble in the level takes priority: the goal becomes that one NPC with a quantity
		/// of 1. Otherwise the goals come from counting item bubbles. A level that is not a
		/// collection level leaves m_itemGoals and npcIdToCollect unchanged.
		/// </summary>
		protected void LoadCollectionStuff(ILevelData levelDataToLoad)
		{
			isCollectionLevel = IsCollectionLevel(levelDataToLoad);
			if (isCollectionLevel)
			{
				npcIdToCollect = GetNpcIdToCollect(levelDataToLoad);
				if (string.IsNullOrEmpty(npcIdToCollect))
				{
					m_itemGoals = GetItemGoals(levelDataToLoad);
				}
				else
				{
					var npcGoal = new ItemGoal();
					npcGoal.itemName = npcIdToCollect;
					LogIt.Log(Time.frameCount + " LannodexBubbleShooter got npcGoal.itemName: " + npcGoal.itemName);
					npcGoal.totalQuantity = 1;
					npcGoal.currentQuantity = 0;
					m_itemGoals = new ItemGoal[] { npcGoal };
				}
			}
		}

		public void SetupPapaQuests(PapaQuestService questService)
		{
			m_papaQuestService = questService;
			if (m_papaQuestService.missionIsInProgress)
			{
				papaQuest = m_papaQuestService.GetCurrentQuestState();
			}
		}

		public ActiveChallengeData challengeData;
		private ChallengeManager _mChallengeManager;

		public ActiveSeasonalEvent activeSeasonalEventData;

		public void SetupDataForModes()
		{
			challengeData = ChallengeManager.GetCurrentChallengeState();

			if(SeasonalEventManager.seasonalEventInProgress)
				activeSeasonalEventData = SeasonalEventManager.GetCurrentSeasonalEventState();
		}
			

		/// <summary>
		/// Groups ItemBubble entries by item id and counts them, so a level with three bubbles of
		/// one item and one of another gives two goals, totals 3 and 1, all starting at 0.
		/// </summary>
		private ItemGoal[] GetItemGoals(ILevelData lData)
		{
			var itemGoalDict = new Dictionary<string, ItemGoal>();
			for (int i = 0; i < lData.bubbles.Count; i++)
			{
				if (lData.bubbles[i].bubbleType == BubbleType.ItemBubble)
				{
					var bubbleData = lData.bubbles[i].bubbleData;
					var itemId = ItemBubble.GetItemId(bubbleData);
					ItemGoal itemGoal;
					if (itemGoalDict.TryGetValue(itemId, out itemGoal))
					{
						itemGoal.totalQuantity += 1;
					}
					else
					{
						itemGoal.itemName = itemId;
						itemGoal.currentQuantity = 0;
						itemGoal.totalQuantity = 1;
					}
					// The goal is written back into the dictionary on both branches, which is what
					// stores the incremented total.
					itemGoalDict[itemId] = itemGoal;
				}
			}

			var itemGoals = new ItemGoal[itemGoalDict.Count];
			int j = 0;
			foreach (var itemGoal in itemGoalDict.Values)
			{
				itemGoals[j++] = itemGoal;
			}
			return itemGoals;
		}

		/// <summary>
		/// Returns the id of the first NpcBubble whose id is non-empty, or null when there is none,
		/// which makes LoadCollectionStuff fall back to item goals.
		/// </summary>
		private string GetNpcIdToCollect(ILevelData levelDataToInspect)
		{
			for (int i = 0; i < levelDataToInspect.bubbles.Count; i++)
			{
				if (levelDataToInspect.bubbles[i].bubbleType == BubbleType.NpcBubble)
				{
					var bubbleData = levelDataToInspect.bubbles[i].bubbleData;
					var npcId = NpcBubble.GetNpcId(bubbleData);
					if (!string.IsNullOrEmpty(npcId))
					{
						return npcId;
					}
				}
			}
			return null;
		}

		internal void FillSuperMeter()
		{
			super.Fill();
		}

		protected override void OnBubbleAddedOnBoard(IBubble bubble)
		{
			base.OnBubbleAddedOnBoard(bubble);
			var tripleDentGumBubble = bubble as TripleDentGumBubble;
			if (tripleDentGumBubble != null)
			{
				tripleDentGumBubble.ResolveDependency(bubbleQueue);
			}
		}

		/// <summary>
		/// Each throw uses up one bubble in the level stats and resets the per-turn pop and drop
		/// count before the base handling runs.
		/// </summary>
		protected override void OnBubbleThrown(IBubble thrownBubble)
		{
			UserLevelStats.bubblesRemaining--;
			UserLevelStats.bubblesUsed++;
			m_bubblesDroppedOrPoppedThisTurn = 0;

			base.OnBubbleThrown(thrownBubble);
		}

		/// <summary>
		/// Order: collection progress, super meter, mode trackers, then the per-turn counters and
		/// fireworks, with base handling last. Mini-map levels skip quest, challenge and seasonal
		/// tracking.
		/// </summary>
		protected override void OnBubblePopped(IBubble bubble)
		{
			CheckForCollectionProgress(bubble);
			super.IncrementSuperIfNeeded(bubble, bubbleLauncher, SuperManager.PopOrDrop.Pop);

			if (!BaseGameInitializer.GetLevelConfiguration("isMiniMapLevel", false))
			{
				if (papaQuest != null)
				{
					papaQuest.BubblePopped(bubble);
				}

				if (challengeData != null && ChallengeManager.challengeIsInProgress)
				{
					challengeData.BubblePopped(bubble);
				}

				if (activeSeasonalEventData != null)
				{
					activeSeasonalEventData.BubblePopped(bubble);
				}
			}

			// special case
			if (bubble != bubbleLauncher.lastBubbleShot)
				nonThrownBubblesPoppedThisTurn++;

			// A popped PlusBubble adds bubbles to the queue.
			if (bubble is PlusBubble)
			{
				UpdateIfPlusBubble((PlusBubble)bubble);
			}

			// Reaching 10 pops and drops in one turn triggers the fireworks bonus.
			m_bubblesDroppedOrPoppedThisTurn++;
			ActivateBonusFireworks();

			base.OnBubblePopped(bubble);
		}

		/// <summary>
		/// Mirrors OnBubblePopped, except for the PlusBubble handling; dropped bubbles are reported
		/// to the trackers' BubblePopped handlers too.
		/// </summary>
		protected override void OnBubbleDropped(IBubble bubble)
		{
			CheckForCollectionProgress(bubble);

			super.IncrementSuperIfNeeded(bubble, bubbleLauncher, SuperManager.PopOrDrop.Drop);

			if (!BaseGameInitializer.GetLevelConfiguration("isMiniMapLevel", false))
			{
				if (papaQuest != null)
				{
					papaQuest.BubblePopped(bubble);
				}

				if (challengeData != null && ChallengeManager.challengeIsInProgress)
				{
					challengeData.BubblePopped(bubble);
				}

				if (activeSeasonalEventData != null)
				{
					activeSeasonalEventData.BubblePopped(bubble);
				}
			}
			// special case
			if (bubble != bubbleLauncher.lastBubbleShot)
				nonThrownBubblesPoppedThisTurn++;

			m_bubblesDroppedOrPoppedThisTurn++;
			ActivateBonusFireworks();

			base.OnBubbleDropped(bubble);
		}

		/// <summary>
		/// Gathers two rings around the origin cell: bubbles in its neighbours, then bubbles in the
		/// neighbours of every neighbour that held an eligible bubble. The origin cell is skipped.
		/// Bubbles already scheduled to pop, popped or dropped, and ButterflyBubbles, are left out.
		/// The HashSet keeps a bubble reached from two cells to one entry.
		/// </summary>
		protected override IBubble[] GetBubblesToJiggle(int originCol, int originRow)
		{
			HashSet<IBubble> bubblesToJiggle = new HashSet<IBubble>();

			var originHex = VectorHex.FromColumnRowCoordinates(originCol, originRow);

			if (neighborIndices == null || neighborIndices.Length != VectorHex.c_NEIGHBOR_COUNT)
			{
				LogIt.Error(this, "neighborIndices should have Length 6");
				neighborIndices = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];
			}

			VectorHex.GetNeighborsNonAlloc(originHex, neighborIndices);
			HashSet<VectorHex> neighborsWithAnyBubble = new HashSet<VectorHex>();
			//iterate all the neighbouring cells and get their bubbles and add them to the list. Also add the neighbouring cell in other hashset
			foreach (var neighbourHex in neighborIndices)
			{
				if (!board.IsValidGridPosition(neighbourHex))
					continue;

				var bubblesInCell = board.GetCells(neighbourHex);
				if (bubblesInCell != null && bubblesInCell.Count > 0)
				{
					foreach (var bubble in bubblesInCell)
					{
						if (!bubble.isScheduledToPop && !bubble.isPopped && !bubble.isDropped && !(bubble is ButterflyBubble))
						{
							bubblesToJiggle.Add(bubble);
							// A new VectorHex is stored instead of the buffer entry, since
							// neighborIndices is refilled for each cell in the second pass.
							neighborsWithAnyBubble.Add(new VectorHex(neighbourHex));
						}
					}
				}
			}
			//iterate the other hashset and get its neighbors. Get the bubbles from those neighbors and add to the list
			foreach (var neighbourWithBubble in neighborsWithAnyBubble)
			{
				VectorHex.GetNeighborsNonAlloc(neighbourWithBubble, neighborIndices);
				foreach (var secondNeighbourHex in neighborIndices)
				{
					if (!board.IsValidGridPosition(secondNeighbourHex))
						continue;
					if (secondNeighbourHex.col == originCol && secondNeighbourHex.row == originRow) continue;
					var bubblesInCell = board.GetCells(secondNeighbourHex);
					if (bubblesInCell != null && bubblesInCell.Count > 0)
					{
						foreach (var bubble in bubblesInCell)
						{
							if (!bubble.isScheduledToPop && !bubble.isPopped && !bubble.isDropped && !(bubble is ButterflyBubble))
							{
								bubblesToJiggle.Add(bubble);
							}
						}
					}
				}
			}
			IBubble[] toRet = new IBubble[bubblesToJiggle.Count];
			bubblesToJiggle.CopyTo(toRet, 0);

			return toRet;
		}

		/// <summary>
		/// All handlers run on the first MoveNext, because the coroutine never yields before its
		/// yield break.
		/// </summary>
		public IEnumerator CheckBubbleActionsAfterPoppingAll()
		{
			foreach (var b in board.cells)
			{
				var handler = b as IHandleBubbleActionAfterPoppingAll;
				if (handler != null)
				{
					handler.OnBubbleActionAfterPoppingAll();
				}
			}
			yield break;
		}


		/// <summary>
		/// Spawns the fireworks at most once per turn: m_currentFireworksVFX stays set until
		/// StartTurnSequence clears it. Collection progress forces it regardless of the count.
		/// </summary>
		private void ActivateBonusFireworks(bool forced = false)
		{
			if (m_bubblesDroppedOrPoppedThisTurn >= 10 || forced)
			{
				if (m_fireworksVFX != null && m_currentFireworksVFX == null)
				{
					m_currentFireworksVFX = BubbleShooter.PoolManager.GetInstance(m_fireworksVFX);
					m_currentFireworksVFX.transform.localScale = Vector3.one;
					m_currentFireworksVFX.transform.localPosition = Vector3.zero;
					if (m_fireworksShortSFX) AudioManager.instance.PlaySoundEffect(m_fireworksShortSFX);
				}
			}
		}

		/// <summary>
		/// Adds three bubbles to the queue and the level stats. An empty queue gets a new bubble
		/// generated. With a queue size above 2, a count of exactly 5 generates another, e.g. a
		/// count of 2 rising to 5. The VFX then flies to the counter label, or to the firework
		/// spawn point, over 0.5 s and is returned to the pool.
		/// </summary>
		private void UpdateIfPlusBubble(PlusBubble bubble)
		{
			var plusBubbleVFX = bubble.GetVFX();
			plusBubbleVFX.transform.position = bubble.transform.position;
			var isEmpty = (bubbleQueue.bubbleCount == 0);
			bubbleQueue.bubbleCount += 3;
			UserLevelStats.bubblesRemaining += 3;
            if (isEmpty)
                bubbleQueue.GenerateNextBubble();
			if (bubbleQueue.size > 2 && bubbleQueue.bubbleCount == 5)
				bubbleQueue.GenerateNextBubble();
			var bubbleCounterLabel = bubbleQueue.GetComponentInChildren<BubbleCounterLabel>();
			var targetPosition = bubbleQueue.bubbleFireworkSpawnPoint;
			if (bubbleCounterLabel != null)
			{
				targetPosition = bubbleCounterLabel.transform;
			}
			plusBubbleVFX.transform.DOMove(targetPosition.position, 0.5f).OnComplete(() =>
				{
					PoolManager.PoolObject(plusBubbleVFX);
				});
		}

		/// <summary>
		/// Only the first goal whose name matches is advanced. If nothing listens to
		/// CollectionCountUpdated, the method returns without incrementing. Example: a goal at 2 of
		/// 5 reports before 2, after 3, total 5.
		/// </summary>
		private void CheckForCollectionProgress(IBubble bubble)
		{
			var collectionId = GetCollectionId(bubble);
			if (string.IsNullOrEmpty(collectionId))
			{
				return;
			}

			if (m_itemGoals == null)
			{
				LogIt.Error(typeof(LannodexBubbleShooter).Name, "Cannot check progress with null m_itemGoals");
				return;
			}

			for (var i = 0; i < m_itemGoals.Length; i++)
			{
				if (m_itemGoals[i].itemName == collectionId)
				{
					if (CollectionCountUpdated == null)
					{
						LogIt.Error(typeof(LannodexBubbleShooter).Name, "CollectionCountUpdated but nothing was listening");
						return;
					}
					ItemProgress itemProgress = new ItemProgress();
					itemProgress.stringId = collectionId;
					itemProgress.beforeQuantity = m_itemGoals[i].currentQuantity;
					m_itemGoals[i].currentQuantity += 1;
					itemProgress.afterQuantity = m_itemGoals[i].currentQuantity;
					itemProgress.totalQuantity = m_itemGoals[i].totalQuantity;
					var handler = CollectionCountUpdated;
					if (handler != null) handler(itemProgress);
					ActivateBonusFireworks(true);

					return;
				}
			}
			LogIt.Error(typeof(LannodexBubbleShooter).Name, "Collected " + collectionId + " but it is not a goal");
		}

		/// <summary>
		/// Item bubbles yield their item. An NpcBubble yields its id only when isCenter is set;
		/// every other bubble yields null and adds no progress.
		/// </summary>
		private string GetCollectionId(IBubble bubble)
		{
			var item = bubble as ItemBubble;
			if (item != null && !string.IsNullOrEmpty(item.item))
			{
				return item.item;
			}

			var npc = bubble as NpcBubble;
			if (npc != null && npc.isCenter && !string.IsNullOrEmpty(npc.npcId))
			{
				return npc.npcId;
			}

			return null;
		}

		public void ActivateRainbowBubble()
		{
			IsRainbowBoosterActive = true;
			bubbleQueue.ReplaceActiveBubble(BubbleType.RainbowBubble);
			bubbleQueue.Reposition();
			UserLevelStats.boostersUsed_rainbowBubble++;
		}

		internal void ActivateAimline()
		{
			IsAimLineBoosterActive = true;
			bubbleLauncher.aimLineMode = BubbleLauncher.AimLineMode.infinite;
			IncrementUsedBooster(BoosterType.Aimline);
		}

		/// <summary>
		/// Reports the active super type to each running mode tracker, except on mini-map levels,
		/// then raises ActionEvent and counts the use in the stats.
		/// </summary>
		public void ActivateSuper()
		{
			IsSuperActive = true;
			super.ActivateSuper(bubbleQueue);

			if (!BaseGameInitializer.GetLevelConfiguration("isMiniMapLevel", false))
			{
				if (papaQuest != null)
				{
					papaQuest.SuperActivated(super.superType);
				}

				if (challengeData != null && ChallengeManager.challengeIsInProgress)
				{
					challengeData.SuperActivated(super.superType);
				}

				if (activeSeasonalEventData != null)
				{
					activeSeasonalEventData.SuperActivated(super.superType);
				}
			}

			ActionEvent();
			UserLevelStats.boostersUsed_superfill++;
		}

		/// <summary>
		/// Marks the game over, then, outside mini-map levels, records the win and saves the papa
		/// quest, challenge and seasonal event state. Challenge progress is saved even when no
		/// challenge is in progress.
		/// </summary>
		protected void WinEventLannodex()
		{
			isGameOver = true;
			if (BaseGameInitializer.GetLevelConfiguration("isMiniMapLevel", false))
				return;

			if (papaQuest != null)
			{
				// papa quest level won
				papaQuest.WinLevel(super.superType);
				m_papaQuestService.SetCurrentQuestState(papaQuest);
			}

			if (challengeData != null)
			{
				if (ChallengeManager.challengeIsInProgress)
				{
					challengeData.WinLevel(super.superType);
				}
				ChallengeManager.SaveChallengeProgress(challengeData);
			}

			if (activeSeasonalEventData != null && ActiveSeasonalEvent.seasonalEventData != null)
			{
				activeSeasonalEventData.WinLevel(super.superType);
				SeasonalEventManager.SetNewSeasonalEventData(activeSeasonalEventData);
			}
		}

		/// <summary>
		/// On a collection level, completed goals or any base win condition ends the level.
		/// Otherwise the level is won by a base condition or once none of the listed blocking
		/// bubble types remains on the board.
		/// </summary>
		public override bool IsGameWon()
		{
			if (isCollectionLevel)
			{
				var allGoalsCompleted = HaveGoalsBeenCompleted(m_itemGoals);
				return allGoalsCompleted || base.IsGameWon();
			}
			if(base.IsGameWon()){ // if any of the base game winning conditions are met
				return true;
			}

			// the level is not won while any blocking bubble remains on the board
			int countAllCells = board.GetAllCellsNonAlloc(ref m_allBubblesForIsGameWonCheck);
			for(int i=0; i < countAllCells; ++i){
				if(m_allBubblesForIsGameWonCheck[i].bubbleType == BubbleType.NormalColored ){
					return false;
				}else if(m_allBubblesForIsGameWonCheck[i].bubbleType == BubbleType.CoverBubble ){
					return false;
				}else if(m_allBubblesForIsGameWonCheck[i].bubbleType == BubbleType.ButterflyBubble ){
					return false;
				}
				else if(m_allBubblesForIsGameWonCheck[i].bubbleType == BubbleType.IceBubble ){
					return false;
				}else if(m_allBubblesForIsGameWonCheck[i] is GhostBubble ){
					return false;
				}
                else if (m_allBubblesForIsGameWonCheck[i] is FreeFloatingBubble)
                {
                    return false;
                }
				else if(m_allBubblesForIsGameWonCheck[i].bubbleType == BubbleType.DuplicatorBubble ){
					return false;
				}
				else if(m_allBubblesForIsGameWonCheck[i].bubbleType == BubbleType.DoubleColorBubble ){
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Null or empty goals count as not complete and log an error. Goals of 2/2 and 0/1 give
		/// false, because the second is still short.
		/// </summary>
		private bool HaveGoalsBeenCompleted(ItemGoal[] collectionGoals)
		{
			if (collectionGoals == null || collectionGoals.Length <= 0)
			{
				LogIt.Error(typeof(LannodexBubbleShooter).Name, "Checking for collection goal completion when we have a null or empty collectionGoals");
				return false;
			}
			for (int i = 0; i < collectionGoals.Length; i++)
			{
				if (collectionGoals[i].currentQuantity < collectionGoals[i].totalQuantity)
				{
					return false;
				}
			}
			return true;
		}
        /// <summary>
        /// Clears the per-turn counters and the fireworks reference, so the fireworks can fire
        /// again this turn.
        /// </summary>
        protected override IEnumerator StartTurnSequence()
        {            
            nonThrownBubblesPoppedThisTurn = 0;
            m_bubblesDroppedOrPoppedThisTurn = 0;
            m_currentFireworksVFX = null;

            yield break;
        }

		/// <summary>
		/// Rainbow and super flags last one turn; the aim-line flag is not reset here and stays on.
		/// </summary>
		protected override IEnumerator EndTurnSequence()
		{
			if (IsRainbowBoosterActive)
			{
				IsRainbowBoosterActive = false;
			}
			if (IsSuperActive)
			{
				IsSuperActive = false;
			}
			return base.EndTurnSequence();
		}

		/// <summary>
		/// The "Win" animation calls HideMivilin when it ends, which slides the character to x =
		/// -50 over 2 seconds.
		/// </summary>
		protected override IEnumerator WinSequence()
		{
			var mivilinBoard = (board as MivilinBoard);
			if (mivilinBoard != null && mivilinBoard.mivilinAnim != null)
			{
				mivilinBoard.mivilinAnim.PlaySuperMivilinAnim("Win", HideMivilin);
			}
			return base.WinSequence();
		}

		private void HideMivilin()
		{
			var mivilinBoard = (board as MivilinBoard);
			if (mivilinBoard != null)
			{
				mivilinBoard.mivilinAnim.transform.DOMoveX(-50f, 2f);
			}
		}

		/// <summary>
		/// A null levelData logs an error and counts as not a collection level.
		/// </summary>
		private bool IsCollectionLevel(ILevelData lData)
		{
			if (lData == null)
			{
				Debug.LogError("How did this happen? LannodexBubbleShooter.CheckIsRescueLevel(ILevelData) expected type LannodexLevelData but got type " + (lData == null ? "null" : lData.GetType().ToString()) + " instead.");
				return false;
			}
			// Only the RescueMivilin and BossWithNpc modes use collection goals.
			return lData.GameMode == GameMode.RescueMivilin.ToString() || lData.GameMode == GameMode.BossWithNpc.ToString();
		}

		public bool IsRainbowBoosterActive
		{
			get
			{
				return m_isRainbowBoosterActive;
			}
			private set
			{
				m_isRainbowBoosterActive = value;
			}
		}

		public bool IsAimLineBoosterActive
		{
			get
			{
				return m_isAimLineBoosterActive;
			}
			private set
			{
				m_isAimLineBoosterActive = value;
			}
		}

		public bool IsSuperActive
		{
			get
			{
				return m_isSuperActive;
			}
			private set
			{
				m_isSuperActive = value;
			}
		}

		public int bonusMissionProgressMadeThisLevel
		{
			get
			{
				return m_bonusMissionProgressMadeThisLevel;
			}
		}

        public string npcIdToCollect { get; private set; }
		/// <summary>
		/// Skipped when RewardedBoosterHelper blocks the type; a booster type not yet in the
		/// dictionary starts from 0, so its first use stores 1.
		/// </summary>
		public void IncrementUsedBooster(BoosterType type)
		{
			if (RewardedBoosterHelper.ShouldBlockIncrement(type))
			{
				return;
			}
			
			int curValue;
			if (!m_usedBoosters.TryGetValue(type, out curValue))
			{
				curValue = 0;
			}
			m_usedBoosters[type] = curValue + 1;
		}

		private Dictionary<BoosterType, int> m_usedBoosters;

		public Dictionary<BoosterType, int> UsedBoosters
		{
			get
			{
				return m_usedBoosters;
			}
		}

	}
}
