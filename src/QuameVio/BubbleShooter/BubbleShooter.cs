/*
 * Runs one level of a hex-grid bubble shooter as a Unity component. Init creates the launcher,
 * queue and firework launcher from one prefab and wires their events and the board's to handlers
 * here; Load then fills the board from level data. A landed bubble is placed in a cell, its
 * neighbors and then all board bubbles are notified through optional handler interfaces, and pops
 * or activations drop unanchored bubbles through a shared command. Two sets and a jiggle counter
 * report whether bubbles are popping, falling or jiggling. Turn, intro, win, lose and
 * second-chance flows each run a coroutine that waits on a virtual sequence, does base work, then
 * raises an event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Bubbles;

namespace QuameVio.BubbleShooter
{
	/// Contains the basic granular game logic for bubble shooter
	public abstract class BubbleShooter : MonoBehaviour
    {
        #region Constants

        /// <summary>
        /// Capacity of the shared static bubble buffer below; every NonAlloc board query in this
        /// class writes into that one array.
        /// </summary>
        public const int preAllocationMaxSize = 3000;

        #endregion

        #region Fields

        /// <summary>
        /// Maps a bubble type number to the prefab that Load instantiates through the pool.
        /// </summary>
        [SerializeField]
        protected BubbleDatabase bubbleDatabase;

        /// <summary>
        /// Instantiated once per Initialize; the same GameObject must also carry the BubbleQueue
        /// and BubbleFireworkLauncher components, because both are fetched from it with
        /// GetComponent.
        /// </summary>
        [SerializeField]
        private BubbleLauncher bubbleLauncherPrefab;

        /// <summary>
        /// When true, IsGameWon reports a win regardless of the board; Initialize resets it to
        /// false.
        /// </summary>
        private bool m_isWinCheatActivated = false;

        /// <summary>
        /// Backing value for inputEnabled; it changes only through that property's setter so the
        /// launcher and queue stay in step with it.
        /// </summary>
        private bool m_isInputEnabled = false;

        /// <summary>
        /// Holds bubbles that are scheduled to pop or locked; they leave it when they pop, unlock
        /// or drop. areBubblesPopping is true while it is non-empty.
        /// </summary>
        private HashSet<IBubble> bubblesScheduledToPop;
        /// <summary>
        /// Holds bubbles from the moment they drop until their drop animation ends, after which
        /// they return to the pool.
        /// </summary>
        private HashSet<IBubble> bubblesDropping;

        /// <summary>
        /// Static, so every instance shares it. A NonAlloc call returns how many leading entries it
        /// filled; later entries are left over from earlier calls, and the next call overwrites the
        /// array, so each loop must finish with it before the next query.
        /// </summary>
        public static IBubble[] preAllocatedBubbleCache = new IBubble[preAllocationMaxSize];

		/// <summary>
		/// Once OnApplicationQuit sets it, nothing in this class clears it again.
		/// </summary>
		private static bool _sIsAppQuitting = false;

        #endregion

        #region Properties

        /// <summary>
        /// Returns a new set each call, so callers can read or change the copy without touching the
        /// tracked set.
        /// </summary>
        public HashSet<IBubble> BubblesScheduledToPop { get { return new HashSet<IBubble>(this.bubblesScheduledToPop); } }

		public event Action<bool> GameOverEvent;

		public event Action PauseEvent;

		public event Action ResumeEvent;

		public event Action FirstActionEvent;

		/// <summary>
		/// A public field rather than an event, holding an empty delegate so it can be invoked with
		/// no null check; raised on every throw and every queue swap. Assigning to it with =
		/// replaces all existing handlers.
		/// </summary>
		public Action ActionEvent = delegate { };

		public event Action TurnStartEvent;
		public event Action TurnEndEvent;

		public event Action SecondChanceEvent;

		public event Action<bool> InputEnabledChangeEvent;

        public event Action IntroEvent;

        public event Action WinEventStart;

        public abstract void StartGame();

        public bool isGameOver
		{
			get;
			protected set;
		}

		public bool isDroppingEnabled
		{
			get;
			protected set;
		}

        public int turnCount
        {
            get;
            private set;
        }

        /// <summary>
        /// True while at least one Jiggle coroutine is running; every exit path of Jiggle
        /// decrements the counter it increments.
        /// </summary>
        public bool isJiggling
        {
            get { return jigglingBubbles > 0; }
        }

		/// <summary>
		/// Row the ceiling is drawn at: 0 when any bubble on the board is an anchor, otherwise the
		/// board's first occupied row.
		/// </summary>
		public int firstRowIndex
		{
			get;
			protected set;
		}

        public static bool IsAppQuitting
        {
            get { return _sIsAppQuitting; }
        }

        void OnApplicationQuit()
        {
            _sIsAppQuitting = true;
        }

        internal void DispatchSecondChance()
        {
            if (SecondChanceEvent != null)
                SecondChanceEvent();
        }

        /// <summary>
        /// FirstActionEvent fires only on a change from false to true, so it is raised once per
        /// level; Initialize sets the value back to false so it can fire again after the next Init.
        /// </summary>
        public bool didMakeAMove
        {
            get
            {
                return m_didMakeAMove;
            }
            protected set
            {
                bool oldValue = m_didMakeAMove;
                m_didMakeAMove = value;
                if (oldValue != m_didMakeAMove && m_didMakeAMove && FirstActionEvent != null)
                    FirstActionEvent();
            }
        }

        /// Board logic is taken care of here.
        public IBoard board { get; set; }
        
        /// Bubbles spawn from the launcher to get shot on the board.
        public BubbleLauncher bubbleLauncher { get; private set; }

        /// <summary>
        /// Starts with an empty delegate so the bubbleQueue setter can raise it without a null
        /// check.
        /// </summary>
        public event Action<BubbleQueue> BubbleQueueSetEvent = delegate { };

        /// <summary>
        /// Setting the queue always raises BubbleQueueSetEvent, even when the same queue is set
        /// again.
        /// </summary>
        public BubbleQueue bubbleQueue
        {
            get { return m_bubbleQueue; }
            private set
            {
                m_bubbleQueue = value;
                BubbleQueueSetEvent(value);
            }
        }

        /// Lifetime bubbles are taken care of here.
        public BubbleFireworkLauncher bubbleFireworkLauncher { get; private set; }

        /// Set to true if the game is paused via the Pause button
        public bool paused { get; protected set; }

		public bool areBubblesPopping
		{
			get { return bubblesScheduledToPop.Count > 0; }
		}

		public bool areBubblesDropping
		{
			get { return bubblesDropping.Count > 0; }
		}

		/// if false, the launcher shooting and the queue swapping are disabled.
		/// An event is raised on change, so anyone who needs to will know. Such as GUI buttons.
		public virtual bool inputEnabled
		{
			get { return m_isInputEnabled; }
			// Requires bubbleLauncher and bubbleQueue to exist, so it can be set only after
			// Initialize. Both are updated on every set, while InputEnabledChangeEvent fires only
			// when the value actually changes.
			set
			{
				var oldValue = m_isInputEnabled;
				m_isInputEnabled = value;
				bubbleLauncher.shootingEnabled = value;
				bubbleQueue.swappingEnabled = value;
				if(oldValue != m_isInputEnabled && InputEnabledChangeEvent != null)
					InputEnabledChangeEvent(m_isInputEnabled);
			}
		}

        /// JiggleEffect ------------------------------------
        private VectorHex[] neighborIndices = new VectorHex[VectorHex.c_NEIGHBOR_COUNT]
        {
            new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex()
        };
        /// <summary>
        /// Number of Jiggle coroutines still running; read through isJiggling.
        /// </summary>
        private int jigglingBubbles = 0;
        // ------------------------------------

        protected Dictionary<RandomType, ColorRandomizer> colorRandomizers;

        #endregion

        private bool m_didMakeAMove = false;

        private BubbleQueue m_bubbleQueue;

        /// <summary>
        /// Created in Initialize, so DropUnanchoredBubbles before Init has no command to run.
        /// </summary>
        private MultilayerDropUnanchoredBubblesCommand m_dropUnanchoredBubbles;

        protected bool snapCeilingToFirstOccupiedRow = true;

        #region Methods

        /// <summary>
        /// Initialize must run before Bind, because Bind subscribes to the launcher and queue that
        /// Initialize creates. board must be assigned before this call, since Initialize calls
        /// board.Init.
        /// </summary>
        public void Init()
        {
            Initialize();
            Bind();
        }

        protected virtual void Initialize()
        {
            isDroppingEnabled = true;
            bubblesScheduledToPop = new HashSet<IBubble>();
            bubblesDropping = new HashSet<IBubble>();
            didMakeAMove = false;
            m_isWinCheatActivated = false;

            // A fresh launcher instance per Initialize; the queue and firework launcher are
            // components on that same instance.
            this.bubbleLauncher = GameObject.Instantiate<BubbleLauncher>(bubbleLauncherPrefab);
            bubbleQueue = bubbleLauncher.GetComponent<BubbleQueue>();
            bubbleFireworkLauncher = bubbleLauncher.GetComponent<BubbleFireworkLauncher>();

            // The board is initialized before the queue and launchers, because each of them
            // receives the board in its own Init.
            board.Init();

            this.bubbleQueue.Init(board);
            this.bubbleLauncher.Init(board, bubbleQueue);
            this.bubbleFireworkLauncher.Init(board, bubbleQueue);

            this.bubbleLauncher.launchMode = BubbleLauncher.LaunchMode.followTrajectory;

            // The command is given this instance, and every later DropUnanchoredBubbles call runs
            // through it.
            m_dropUnanchoredBubbles = new MultilayerDropUnanchoredBubblesCommand(this);
        }

        public virtual void Finish()
        {
            this.board.Finish();
            this.bubbleFireworkLauncher.Finish();
            this.bubbleLauncher.Finish();
            this.bubbleQueue.Finish();
            Debug.LogWarning("BubbleShooter.Finish() does not Finish colorRandomizers.");
        }

        public virtual void Begin()
        {
            Debug.LogWarning("BubbleShooter.Begin() does not do anything.");
        }

        /// <summary>
        /// Bubbles are subscribed one by one in OnBubbleAddedOnBoard when the board reports them,
        /// not here.
        /// </summary>
        protected virtual void Bind()
        {
            board.BubbleAddedEvent += OnBubbleAddedOnBoard;
            board.BubbleRemovedEvent += OnBubbleRemovedOnBoard;
            this.bubbleLauncher.BubbleLandedEvent += OnBubbleLandedOnBoard;
            this.bubbleLauncher.BubbleThrownEvent += OnBubbleThrown;
            this.bubbleQueue.BubbleAddedEvent += OnBubbleAddedOnQueue;
            this.bubbleQueue.BubbleSwapEvent += OnBubbleSwapped;
        }

        /// <summary>
        /// Each object is checked first because OnDestroy calls this even when Init never ran; the
        /// launcher check uses Unity's object truth test, so a destroyed launcher is skipped as
        /// well.
        /// </summary>
        protected virtual void UnBind()
        {
            if (board != null)
            {
                board.BubbleAddedEvent -= OnBubbleAddedOnBoard;
                board.BubbleRemovedEvent -= OnBubbleRemovedOnBoard;
            }
            
            if (this.bubbleLauncher)
            {
                this.bubbleLauncher.BubbleThrownEvent -= OnBubbleThrown;
                this.bubbleLauncher.BubbleLandedEvent -= OnBubbleLandedOnBoard;
            }

            if (this.bubbleQueue != null)
            {
                this.bubbleQueue.BubbleAddedEvent -= OnBubbleAddedOnQueue;
                this.bubbleQueue.BubbleSwapEvent -= OnBubbleSwapped;
            }
        }

        /// <summary>
        /// A bubble that never lands on the board still triggers an unanchored drop when activated;
        /// the pair of subscriptions is removed when it pops.
        /// </summary>
        private void OnNonLandingBubbleThrown(IBubble bubble)
        {
            bubble.ActivateEvent += OnBubbleActivated;
            bubble.PopEvent += OnNonLandingBubblePopped;
        }

        /// <summary>
        /// Shared handler for board bubbles and non-landing thrown bubbles; it does nothing while
        /// isDroppingEnabled is false.
        /// </summary>
        private void OnBubbleActivated(IBubble bubble)
        {
            if (this.isDroppingEnabled)
            {
                 DropUnanchoredBubbles();
            }
        }

        private void OnNonLandingBubblePopped(IBubble bubble)
        {
            bubble.ActivateEvent -= OnBubbleActivated;
            bubble.PopEvent -= OnNonLandingBubblePopped;
        }

        /// <summary>
        /// Order matters: the queue and randomizers are set up first, the board is cleared and
        /// resized, then bubbles are placed, and the first row index is computed before the ceiling
        /// that reads it.
        /// </summary>
        public virtual void Load(ILevelData levelData, int levelIndex, bool testing = false)
        {
			var dtNow = DateTime.Now;
			// Seeds Unity's random generator with the millisecond part of the current time, a
			// value from 0 to 999.
			UnityEngine.Random.InitState(dtNow.Millisecond);
			this.bubbleQueue.SetStartingBubbles(levelData.startingBubbles);
			CheckColorWeights(levelData.colorWeights);
			this.bubbleQueue.SetBubbleWeights(levelData.colorWeights);

            if (ABTesting.Instance == null)
            {
                LogIt.Error("ABTesting", "Missing the ABTesting instance");
            }
			// The test lookup takes a 1-based level number, so levelIndex 0 asks for level 1. With
			// no ABTesting instance the result is null and the level data count is used.
			var newBubbleCount = ABTesting.Instance?.GetBubbles(levelIndex + 1);
			if (newBubbleCount.HasValue && newBubbleCount.Value <= 0)
			{
				LogIt.Error("BubbleShooter", "Received 0 bubble count");
			}

            // ABtest only when level is loaded for first time
            this.bubbleQueue.bubbleCount = newBubbleCount.HasValue && !testing ? newBubbleCount.Value : levelData.bubbleCount;

			if (BaseGameInitializer.GetLevelConfiguration<bool>("isInfinity", false))
			{
				this.bubbleQueue.bubbleCount = levelData.bubbleCount;
			}
			
			if (BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false))
			{
                this.bubbleQueue.bubbleCount = levelData.bubbleCount;
			}

            // Rebuilt on every Load and keyed by randomType. Dictionary.Add throws if two
            // randomizers in the level data share the same randomType.
            colorRandomizers = new Dictionary<RandomType, ColorRandomizer>();
			if (levelData.colorRandomizers != null)
			{
				for(int i = 0; i < levelData.colorRandomizers.Length; i++)
				{
					// Each randomizer's active random bubble is reset before use, so state from an
					// earlier load does not carry into this one.
					levelData.colorRandomizers[i].ResetActiveRandomBubble();
					colorRandomizers.Add(levelData.colorRandomizers[i].randomType, levelData.colorRandomizers[i]);
				}
			}

            board.Clear();
			// The board gets 20 rows more than the level defines, e.g. a 12-row level becomes 32
			// rows, while the column count stays as the board already has it.
			int extraBufferSpace = 20;
			board.Resize(board.colCount, levelData.rowCount + extraBufferSpace);

            if (levelData.bubbles != null)
            {
	            foreach (BubbleTypeBubbleDataPair bubbleDataPair in levelData.bubbles)
	            {
                    int bubbleType = bubbleDataPair.bubbleType;
		            GameObject bubblePrefab = bubbleDatabase.GetBubblePrefab(bubbleType);
		            // Bubble objects come from the pool and go back to it in OnBubblePopEnded,
		            // OnBubbleDropEnded and OnLaunchedBubblePopEnded.
		            GameObject bubbleGameObject = PoolManager.GetInstance(bubblePrefab);
		            IBubble bubble = bubbleGameObject.GetComponent<IBubble>();

		            // board and bubbleType are assigned before bubble.Load reads its data.
		            bubble.board = board;
		            bubble.bubbleType = bubbleType;

		            bubble.Load(bubbleDataPair.bubbleData);

                    ColoredBubble coloredBubble = bubble as ColoredBubble;
		            // A randomizer is attached only when the bubble allows it and the level
		            // supplied one for its randomType; otherwise the bubble keeps the colour it
		            // loaded.
		            if (coloredBubble != null && coloredBubble.isRandomizable && colorRandomizers.ContainsKey(coloredBubble.randomType) == true)
		            {
			            coloredBubble.colorRandomizer = colorRandomizers[coloredBubble.randomType];
			            coloredBubble.Randomize();
		            }

		            DoubleColorBubble doubleColorBubble = bubble as DoubleColorBubble;
		            if (doubleColorBubble != null)
		            {
                        // Each side of a double-colour bubble is matched with its own randomizer;
                        // Randomize is called afterwards whether or not either side got one.
                        if (doubleColorBubble.isRightRandomizable && colorRandomizers.ContainsKey(doubleColorBubble.rightRandomType) == true)
                        {
                            doubleColorBubble.rightColorRandomizer = colorRandomizers[doubleColorBubble.rightRandomType];
                        }
                        if (doubleColorBubble.isLeftRandomizable && colorRandomizers.ContainsKey(doubleColorBubble.leftRandomType) == true)
                        {
                            doubleColorBubble.leftColorRandomizer = colorRandomizers[doubleColorBubble.leftRandomType];
                        }
                        doubleColorBubble.Randomize();
		            }

		            // The cell comes from the col, row and layer that bubble.Load read from the
		            // data.
		            board.SetCell(bubble.col, bubble.row, bubble, bubble.layer);
	            }

            }
            // Records the colours present right after loading, before any bubble is shot or
            // popped.
            board.levelBubbleColors = board.GetBubbleColorsOnBoard();
            this.UpdateFirstRowIndex();
            this.UpdateCeilingPosition();
        }

		private void CheckColorWeights(ColorWeightPair[] levelDataColorWeights)
		{
		}

		/// <summary>
		/// Raised by the launcher when a bubble leaves it; counts as the player's move, so
		/// ActionEvent fires and the first throw raises FirstActionEvent.
		/// </summary>
		protected virtual void OnBubbleThrown(IBubble thrownBubble)
        {
            ActionEvent();
            didMakeAMove = true;

            IDontLandOnBoard dont = thrownBubble as IDontLandOnBoard;
            if (dont != null)
            {
                // A bubble marked IDontLandOnBoard is activated at once instead of waiting to
                // land.
                thrownBubble.Activate(); // This will drop this bubble since it is assumed to be unanchored.
            }

            // Let any bubbles we're crossing know.
            IBubble[] cells = board.cells;
            // board.cells can hold null entries; the as cast turns those into null, so they are
            // skipped.
            foreach (IBubble bubble in cells)
            {
                IHandleBubbleThrown bubbleThrown = bubble as IHandleBubbleThrown;
                if (bubbleThrown != null)
                    bubbleThrown.OnBubbleThrown(thrownBubble);
            }

            if (thrownBubble.bubbleArt != null)
            {
                SetSortingLayer ssl = thrownBubble.bubbleArt.GetComponent<SetSortingLayer>();
                if (!ssl)
                    ssl = thrownBubble.bubbleArt.AddComponent<SetSortingLayer>();
                // Moves the flying bubble to the Foreground layer so it draws above board bubbles.
                ssl.sortingLayer = "Foreground";

                if (thrownBubble is IDontLandOnBoard)
                    this.OnNonLandingBubbleThrown(thrownBubble);
            }
        }

        /// Set up for the new bubble on the board.
        protected virtual void OnBubbleAddedOnBoard(IBubble bubble)
        {
            // A null bubble is logged and ignored, so none of the handlers below are attached.
            if (bubble == null)
            {
                LogIt.Error(this, "null bubble");
                return;
            }

            // Every board bubble reports drop, pop scheduling, lock, unlock, pop and activation
            // here; OnBubbleRemovedOnBoard removes the same six handlers.
            bubble.DropEvent += OnBubbleDropped;
            bubble.PopScheduledEvent += OnBubbleScheduledToPop;
            bubble.LockEvent += OnBubbleLock;
            bubble.UnlockEvent += OnBubbleUnlock;
            bubble.PopEvent += OnBubblePopped;
            bubble.ActivateEvent += OnBubbleActivated;

            // A bubble that implements IHandleZOrderOnBoard orders itself; otherwise its art gets
            // a sorting order and the Board layer.
            IHandleZOrderOnBoard handler = bubble as IHandleZOrderOnBoard;
            if (handler != null)
                handler.HandleZOrderingOnBoard();
            else if (bubble.bubbleArt != null)
            {
                SortingOrder so = bubble.bubbleArt.GetComponent<SortingOrder>();
                if (!so)
                    so = bubble.bubbleArt.AddComponent<SortingOrder>();
                // Row-major order gives each cell a distinct value, e.g. col 3, row 2 on an
                // 11-column board gives 3 + 2 * 11 = 25, so later rows draw above earlier ones.
                so.sortingOrder = bubble.col + bubble.row * board.colCount;

                SetSortingLayer ssl = bubble.bubbleArt.GetComponent<SetSortingLayer>();
                if (!ssl)
                    ssl = bubble.bubbleArt.AddComponent<SetSortingLayer>();
                ssl.sortingLayer = "Board";
            }
        }

        /// Turns out one pop listener to rule them all is simpler.
        /// Note that any Unbind calls should occur before the GameObject gets destroyed, otherwise this method may never be called.
        protected virtual void OnBubbleRemovedOnBoard(IBubble bubble) 
        {
            // Removing a handler that was never added has no effect, so this is harmless for
            // bubbles that were never subscribed.
            bubble.DropEvent -= OnBubbleDropped;
            bubble.PopScheduledEvent -= OnBubbleScheduledToPop;
            bubble.LockEvent -= OnBubbleLock;
            bubble.UnlockEvent -= OnBubbleUnlock;
            bubble.PopEvent -= OnBubblePopped;
            bubble.ActivateEvent -= OnBubbleActivated;
        }

        /// Set up for the new bubble on the queue.
        protected virtual void OnBubbleAddedOnQueue(IBubble bubble)
        {
            // Only the sorting layer is set for queue bubbles; board handlers are attached when a
            // bubble reaches the board.
            if (bubble == null)
            {
                LogIt.Error(this, "null bubble");
                return;
            }

            if (bubble.bubbleArt != null)
            {
                SetSortingLayer ssl = bubble.bubbleArt.GetComponent<SetSortingLayer>();
                if (!ssl)
                    ssl = bubble.bubbleArt.AddComponent<SetSortingLayer>();
                ssl.sortingLayer = "BubbleQueueMiddle";
            }
        }

        /// <summary>
        /// A swap counts as an action, so ActionEvent listeners see it like a throw; it does not
        /// change didMakeAMove.
        /// </summary>
        protected virtual void OnBubbleSwapped()
        {
            ActionEvent();
        }

        /// To pop a chain of bubbles at once, we need to track which bubbles are scheduled to be popped
        protected virtual void OnBubbleScheduledToPop(IBubble bubble)
		{
			// Adding a bubble that is already in the set changes nothing, so repeated scheduling
			// is harmless.
			bubblesScheduledToPop.Add(bubble);
        }

        /// <summary>
        /// Locked bubbles share the popping set, so areBubblesPopping stays true while any bubble
        /// is locked.
        /// </summary>
        protected virtual void OnBubbleLock(IBubble bubble)
        {
            bubblesScheduledToPop.Add(bubble);
        }

        protected virtual void OnBubbleUnlock(IBubble bubble)
        {
            bubblesScheduledToPop.Remove(bubble);
        }

        /// <summary>
        /// Other bubbles are notified before the cell is cleared, so they can still find the popped
        /// bubble on the board.
        /// </summary>
        protected virtual void OnBubblePopped(IBubble bubble)
        {
            // Let the other bubbles see which bubble popped.
            IBubble[] cells = board.cells;
            foreach (IBubble b in cells)
            {
                IHandleBubblePop bubblePopped = b as IHandleBubblePop;
                if (bubblePopped != null)
                    bubblePopped.OnBubblePopped(bubble);
            }

            board.RemoveCell(bubble.col, bubble.row, bubble.layer);

            this.bubblesScheduledToPop.Remove(bubble);

            // The bubble goes back to the pool only after its pop animation ends, in
            // OnBubblePopEnded.
            bubble.PopEndEvent += OnBubblePopEnded;

            // Only a pop in the default layer can leave bubbles without support, so only that
            // layer triggers a drop check.
            if (bubble.layer == (int)BubbleLayer.BUBBLE_LAYER_DEFAULT)
            {
                this.DropUnanchoredBubbles();
            }
        }

        protected virtual void OnBubblePopEnded(IBubble bubble)
        {
            // Unsubscribed before pooling so a reused instance does not call this handler twice.
            bubble.PopEndEvent -= OnBubblePopEnded;

            // Let the other bubbles see which bubble popped.
            IBubble[] cells = board.cells;
            foreach (IBubble b in cells)
            {
                IHandleBubblePop bubblePopped = b as IHandleBubblePop;
                if (bubblePopped != null)
                    bubblePopped.OnBubblePopEnded(bubble);
            }

            PoolManager.PoolObject(bubble.gameObject);
        }

        /// <summary>
        /// The cell is cleared first, so the unanchored-drop check no longer sees this bubble as
        /// support.
        /// </summary>
        protected virtual void OnBubbleDropped(IBubble bubble)
		{
			// Remove the bubble from the board
			board.RemoveCell(bubble.col, bubble.row, bubble.layer);

			if (this.bubblesScheduledToPop.Contains(bubble) == true)
			{
				this.bubblesScheduledToPop.Remove(bubble);
			}

            // The bubble stays in the dropping set until its DropEndEvent fires, keeping
            // areBubblesDropping true during the fall.
            this.bubblesDropping.Add(bubble);

            // wait until the bubble's drop animation is finished to actually clean it up.
            bubble.DropEndEvent += OnBubbleDropEnded;
		}

        protected virtual void OnBubbleDropEnded(IBubble bubble)
        {
            // Unsubscribed before pooling so a reused instance starts with no handler left from
            // its last drop.
            bubble.DropEndEvent -= OnBubbleDropEnded;
            this.bubblesDropping.Remove(bubble);
            PoolManager.PoolObject(bubble.gameObject);
        }

        /// <summary>
        /// Places the landed bubble, notifies neighbors, activates it, notifies neighbors again,
        /// starts jiggles, then notifies every board bubble. neighborIndices must still hold the
        /// landing neighbors for the second neighbor loop, and GetBubblesToJiggle overwrites them,
        /// so that call must stay after it.
        /// </summary>
        protected virtual void OnBubbleLandedOnBoard(IBubble landedBubble)
        {
            VectorHex v;
            bool ok = this.board.GetNearestAvailableIndexFromWorldPoint((Vector2)landedBubble.gameObject.transform.position, out v);
            // Normal case: the nearest free cell to where the bubble stopped.
            if(ok)
            {
                board.SetCell(v, landedBubble, landedBubble.layer);
            }
            else
            {
                // pop existing bubble, then set cell
                v = this.board.GetIndexFromWorldPoint((Vector2)landedBubble.gameObject.transform.position);
                // Fallback: the cell under the landing point is taken; its default-layer bubble,
                // if any, is popped and the landed bubble is set into that cell anyway.
                IBubble existingBubble = board.GetCell(v, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
                if(existingBubble == null)
                {
					LogIt.Error(this, "Something went wrong. Couldn't find available index on the board but there was no existingBubble found either.");
                }
                else
                {
					LogIt.Error(this, "Something went wrong. Couldn't find available index on the board so popping the blocking bubble.");
                    existingBubble.Pop();
                }
                board.SetCell(v, landedBubble, landedBubble.layer);
            }

            // Grid position captured right after placement; every jiggle uses it to find the bump
            // direction.
            VectorHex originPosition = landedBubble.Position;
            VectorHex.GetNeighborsNonAlloc(originPosition, this.neighborIndices);

            // Notify the neighbors that it is landing, so they 
            // might drop or do special stuff like enlarge.
            foreach (VectorHex index in this.neighborIndices)
            {
                if (!this.board.IsValidGridPosition(index))
                    continue;

                // Each index can hold several bubbles in different layers; count says how many
                // entries of the shared cache belong to this index.
                int count = this.board.GetCellsNonAlloc(ref preAllocatedBubbleCache, index);
                for (int i = 0; i < count; i++)
                {
                    IBubble neighbor = preAllocatedBubbleCache[i];

                    IHandleBubbleTouchBeforeActivation handler = neighbor as IHandleBubbleTouchBeforeActivation;
                    if (handler != null)
                        handler.OnBubbleTouchBeforeActivation(landedBubble);
                }
            }

			// A before-activation handler may already have popped, dropped or scheduled the landed
			// bubble, in which case it is not activated.
			if(!landedBubble.isPopped && !landedBubble.isDropped && !landedBubble.isScheduledToPop)
			{
				landedBubble.Activate();
			}

            // The same neighbor set is read again because activation may have changed which
            // bubbles sit there.
            foreach (VectorHex index in this.neighborIndices)
            {
                if (!this.board.IsValidGridPosition(index))
                    continue;

                int count = this.board.GetCellsNonAlloc(ref preAllocatedBubbleCache, index);
                for (int i = 0; i < count; i++)
                {
                    IBubble neighbor = preAllocatedBubbleCache[i];

                    IHandleBubbleTouchAfterActivation handler = neighbor as IHandleBubbleTouchAfterActivation;
                    if (handler != null)
                        handler.OnBubbleTouchAfterActivation(landedBubble);
                }
            }

            // JiggleEffect ------------------------------------
            IBubble[] bubblesToJiggle = this.GetBubblesToJiggle(landedBubble.col, landedBubble.row);
            // Each jiggling bubble runs its own coroutine, and each one raises the jiggle counter.
            foreach (IBubble bubble in bubblesToJiggle)
            {
                this.StartCoroutine(Jiggle(bubble, originPosition));
            }
            // ------------------------------------

            int bubbleCount = board.GetAllCellsNonAlloc(ref BubbleShooter.preAllocatedBubbleCache); // Use static... reduce garbage collect.
            // Every bubble on the board, not only the neighbors, gets the landed notification,
            // after all neighbor handling is done.
            for (int i = 0; i < bubbleCount; i++) 
            {
                IBubble listener = BubbleShooter.preAllocatedBubbleCache[i];

                IHandleBubbleLanded handler = listener as IHandleBubbleLanded;
                if (handler != null)
                    handler.OnBubbleLanded(landedBubble);
            }
        }

        /// Override this method in a derived class
        protected virtual IBubble[] GetBubblesToJiggle(int originCol, int originRow)
        {
            // A set, so a bubble reached through two neighbors is bumped only once.
            HashSet<IBubble> bubblesToJiggle = new HashSet<IBubble>();

            VectorHex originPosition = VectorHex.FromColumnRowCoordinates(originCol, originRow);
            // neighborIndices is reset to six empty slots if it was replaced with a missing array
            // or one of the wrong size, since GetNeighborsNonAlloc fills exactly that many.
            if(this.neighborIndices == null || this.neighborIndices.Length != VectorHex.c_NEIGHBOR_COUNT)
            {
                LogIt.Error(this, "neighborIndices should have Length 6");
                this.neighborIndices = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];
            }
            VectorHex.GetNeighborsNonAlloc(originPosition, this.neighborIndices);

            // Cells that hold live bubbles, used as starting points for the second ring; a new
            // VectorHex is stored for each because neighborIndices is overwritten in the loop
            // below.
            HashSet<VectorHex> bubblesToJigglesIndices = new HashSet<VectorHex>();

            // Get the neighboring bubbles that will jiggle
            foreach (VectorHex index in this.neighborIndices)
            {
                if (!this.board.IsValidGridPosition(index))
                    continue;

                List<IBubble> bubblesOfInterest = this.board.GetCells(index);
                foreach (IBubble bubble in bubblesOfInterest)
                {
                    // Bubbles that are scheduled to pop, popped or dropped are left still, because
                    // they are already leaving the board.
                    if (bubble.isScheduledToPop == false && bubble.isPopped == false && bubble.isDropped == false)
                    {
                        bubblesToJiggle.Add(bubble);
                        bubblesToJigglesIndices.Add(new VectorHex(index));
                    }
                }
            }

            // From each neighboring bubbles, check its neighbors that will jiggle too.
            foreach (VectorHex index in bubblesToJigglesIndices)
            {
                // neighborIndices now holds this neighbor's neighbors, which reach the origin cell
                // and cells two steps away.
                VectorHex.GetNeighborsNonAlloc(index, this.neighborIndices);
                foreach (VectorHex neighborIndex in this.neighborIndices)
                {
                    // Bubbles must be within board
                    if (!this.board.IsValidGridPosition(neighborIndex))
                        continue;

                    // Don't bump the origin bubble
                    if (neighborIndex.col == originCol && neighborIndex.row == originRow)
                        continue;

                    List<IBubble> bubblesOfInterest = this.board.GetCells(neighborIndex);
                    foreach (IBubble bubble in bubblesOfInterest)
                    {
                        // Bubbles must not go poof already
                        if (bubble.isScheduledToPop == false && bubble.isPopped == false && bubble.isDropped == false)
                        {
                            bubblesToJiggle.Add(bubble);
                        }
                    }
                }
            }

            // Copied into an array because the caller only needs to iterate the result.
            IBubble[] array = new IBubble[bubblesToJiggle.Count];
            bubblesToJiggle.CopyTo(array, 0);
            return array;
        }

        /// Note that this works regardless of the ordering algorithm applied on the boadr.
        /// The VectorHex must always return the correct world position.
        private IEnumerator Jiggle(IBubble bumpedBubble, VectorHex thrownLandingPosition)
        {
            // Counted before the early exit so that exit and every other return can decrement it
            // evenly.
            jigglingBubbles++;

            // It's possible that the bubbles to jiggle actually no longer exist by the time this function is called.
            // Their jiggling is supposed to be a mere visual affect anyway.
            if (bumpedBubble.isDropped || bumpedBubble.isPopped || bumpedBubble.isScheduledToPop)
            {
                // The bubble left the board after the jiggle was queued, so nothing is moved.
                jigglingBubbles -= 1;
                yield break;
            }

            Vector2 landingWorldPosition = this.board.GetWorldPosition(thrownLandingPosition);
            // Points from the bubble toward the landing cell; the shift below subtracts it, so the
            // bubble is pushed away from the landing point.
            Vector2 bumpDirection = landingWorldPosition - (Vector2)bumpedBubble.gameObject.transform.position;
            bumpDirection = bumpDirection.normalized;
            // The initial bump effect will shift the bumped bubble 15% in the bump direction. 
            // The larger the percentage, the greater the jiggling, but too big and its too unmanageable.
            bumpedBubble.gameObject.transform.position -= (Vector3)(bumpDirection * this.board.cellRadius * 2.0f * 0.15f);

            // Each frame the bubble moves toward its cell by Time.deltaTime * 5 of the remaining
            // gap, about 8% at 60 frames per second, until the squared gap is under 0.00001, a
            // distance of about 0.003.
            float distanceFromTargetSqr = 0;
            do
            {
                yield return null;

                // It's possible that the bubbles to jiggle actually no longer exist by the time this function is called.
                // Their jiggling is supposed to be a mere visual affect anyway.
                if (bumpedBubble.isDropped || bumpedBubble.isPopped || bumpedBubble.isScheduledToPop)
                {
                    jigglingBubbles -= 1;
                    yield break;
                }

                // The target is recomputed each frame from the bubble's current grid position; z
                // is kept so draw depth does not change.
                Vector3 target = (Vector3)this.board.GetWorldPosition(bumpedBubble.Position);
                target.z = bumpedBubble.gameObject.transform.position.z;
                bumpedBubble.gameObject.transform.position = Vector3.Lerp(bumpedBubble.gameObject.transform.position, target, Time.deltaTime * 5.0f);
                distanceFromTargetSqr = (target - bumpedBubble.gameObject.transform.position).sqrMagnitude;
            }
            while (distanceFromTargetSqr >= 0.00001f);

            // Snaps exactly onto the cell so the tiny gap left by the loop does not remain.
            Vector3 finalTarget = (Vector3)this.board.GetWorldPosition(bumpedBubble.Position);
            bumpedBubble.gameObject.transform.position = finalTarget;

            jigglingBubbles--;
        }

        /// <summary>
        /// Runs the command built in Initialize; it is called from pops, activations and turn
        /// boundaries.
        /// </summary>
        public void DropUnanchoredBubbles()
        {
            m_dropUnanchoredBubbles.Execute();
        }

        /// <summary>
        /// Drops every bubble still on the board; empty cells and bubbles already popping, popped
        /// or dropped are skipped.
        /// </summary>
        public void DropAllBubbles()
        {
            IBubble[] bubbles = this.board.cells;
            foreach (IBubble bubble in bubbles)
            {
                if (bubble == null)
                    continue;

                if (bubble.isScheduledToPop || bubble.isDropped || bubble.isPopped)
                    continue;

                bubble.Drop();
            }
        }


        /// <summary>
        /// Won when the board reports no bubbles left, or when the cheat flag is set.
        /// </summary>
        public virtual bool IsGameWon()
        {
            if (m_isWinCheatActivated)
                return true;
            // Game is over when there are no more bubbles <=> no bubble on the board.
            return board.GetSize() == 0;
        }

        /// <summary>
        /// Lost when the queue has no bubbles left to shoot; 0 or any negative count counts as
        /// lost.
        /// </summary>
        public virtual bool IsGameLost()
        {
            // Once we run out of rounds, you lose.
            return bubbleQueue.bubbleCount <= 0;
        }

		/// <summary>
		/// Intro, turns, win, lose and second chance all follow the same pattern: a public starter,
		/// a virtual sequence a subclass can override, and a private routine that waits for it.
		/// </summary>
		public void Intro()
		{
			this.StartCoroutine(IntroRoutine());
		}
		
		protected virtual IEnumerator IntroSequence()
		{
			yield break;
		}

        /// <summary>
        /// IntroEvent fires only after the subclass sequence finishes.
        /// </summary>
        private IEnumerator IntroRoutine()
        {
            // If a subclass has an intro sequence to play, waiting for that to finish happens here, (or if there isn't one, then this won't do anything).
            yield return StartCoroutine(this.IntroSequence());
            if (IntroEvent != null)
                IntroEvent();
        }

		public void StartTurn()
		{
			this.StartCoroutine(this.StartTurnRoutine());
		}

		protected virtual IEnumerator StartTurnSequence()
		{
			yield break;
		}

		/// <summary>
		/// turnCount is raised only after the subclass turn sequence has finished.
		/// </summary>
		private IEnumerator StartTurnRoutine()
		{
			// If a subclass has a turn sequence to play, waiting for that to finish happens here, (or if there isn't one, then this won't do anything)
			yield return StartCoroutine(this.StartTurnSequence());

			this.turnCount++;

			IBubble[] bubbles = this.board.cells;

			// Notify all non-null bubbles.
			foreach (IBubble bubble in bubbles)
			{
				IHandleTurnStart handler = bubble as IHandleTurnStart;
				if (handler != null)
				{
					handler.OnTurnStart();
				}
			}

			// Turn-start handlers may have removed bubbles, so unanchored ones are dropped before
			// TurnStartEvent fires.
			DropUnanchoredBubbles();

			if (TurnStartEvent != null)
			{
				TurnStartEvent();
			}
		}

		public void EndTurn()
		{
			this.StartCoroutine(this.EndTurnRoutine());
		}

		protected virtual IEnumerator EndTurnSequence()
		{
			yield break;
		}

		private IEnumerator EndTurnRoutine()
		{
			// If a subclass has a turn sequence to play, waiting for that to finish happens here, (or if there isn't one, then this won't do anything)
			yield return StartCoroutine(this.EndTurnSequence());

			IBubble[] bubbles = this.board.cells;

			// Notify all non-null bubbles.
			foreach (IBubble bubble in bubbles)
			{
				IHandleTurnEnd handler = bubble as IHandleTurnEnd;
				if (handler != null)
				{
					handler.OnTurnEnd();
				}
			}

			// As at turn start, handlers run first, then unanchored bubbles drop, then
			// TurnEndEvent fires.
			DropUnanchoredBubbles();

			if (TurnEndEvent != null)
			{
				TurnEndEvent();
			}
		}

        /// <summary>
        /// WinEventStart fires at once; GameOverEvent(true) follows only after the win sequence
        /// finishes.
        /// </summary>
        public void Win()
        {
            if (WinEventStart != null)
                WinEventStart();
            this.StartCoroutine(WinRoutine());
        }

        /// <summary>
        /// Every launched firework bubble lowers the queue count by one, e.g. 5 remaining bubbles
        /// start 5 fireworks and the count falls to 0; each popped firework bubble goes back to the
        /// pool.
        /// </summary>
        protected virtual IEnumerator WinSequence()
        {   
            // Subscribe to events for the Bubble Firework being launched
            // and the bubble popping
            // We will use these events to keep the queue count up to date
            // and to pool objects
            this.bubbleFireworkLauncher.BubbleLaunchedEvent += OnFireworkBubbleLaunched;
            this.bubbleFireworkLauncher.BubblePopEndedEvent += OnLaunchedBubblePopEnded;

            ///Start of firework
            this.bubbleFireworkLauncher.StartBubbleFireworks(this.bubbleQueue.bubbleCount);
            //Need to wait a single frame before checking
            //if the firework is playing, so we yield a null
            yield return null;

            // Waits one frame after starting so isPlaying reflects the new fireworks before it is
            // polled.
            while (this.bubbleFireworkLauncher.isPlaying)
            {
                yield return null;
            }
        }

        protected virtual void OnFireworkBubbleLaunched(IBubble launchedBubble)
        {
            this.bubbleQueue.bubbleCount -= 1;
        }

        protected virtual void OnLaunchedBubblePopEnded(IBubble launchedBubble)
        {
            PoolManager.PoolObject(launchedBubble.gameObject);
        }


        /// <summary>
        /// isGameOver is set before GameOverEvent so listeners see the game as over.
        /// </summary>
        private IEnumerator WinRoutine()
        {
            // If a subclass has an intro sequence to play, waiting for that to finish happens here, (or if there isn't one, then this won't do anything).
            yield return StartCoroutine(WinSequence());

            // donelevel
            this.isGameOver = true;
            if (GameOverEvent != null)
                GameOverEvent(true);

            yield break;
        }

        public void Lose()
        {
            this.StartCoroutine(LoseRoutine());
        }

        protected virtual IEnumerator LoseSequence()
        {
            yield break;
        }

        /// <summary>
        /// Same as WinRoutine but reports false, with no firework sequence in the base class.
        /// </summary>
        private IEnumerator LoseRoutine()
        {
            // If a subclass has an intro sequence to play, waiting for that to finish happens here, (or if there isn't one, then this won't do anything).
            yield return StartCoroutine(LoseSequence());

            // donelevel
            this.isGameOver = true;
            if (GameOverEvent != null)
                GameOverEvent(false);
        }

        public void SecondChance()
        {
            this.StartCoroutine(SecondChanceRoutine());
        }

        /// <summary>
        /// The count is replaced, not added to: with the constant at 5, a queue with 0 left gets
        /// exactly 5. If the constant is missing, 5 is used.
        /// </summary>
        protected virtual IEnumerator SecondChanceSequence()
        {
            // Get the number of bubbles to give from the game constant.
            int bubblesToAddToQueue = 0;
            string key = GameConstants.ConstantName.SECOND_CHANCE_BUBBLES_GIVEN;
            if (GameConstants.TryGetInt(key, out bubblesToAddToQueue))
            {
                this.bubbleQueue.bubbleCount = bubblesToAddToQueue;
            }
            else
            {
                LogIt.Error("BubbleShooter", "Failed to get SecondChanceBubblesGiven");
                this.bubbleQueue.bubbleCount = 5;
            }

            // Generate bubbles from the new amount.
            while (this.bubbleQueue.bubbles.Length < this.bubbleQueue.size && this.bubbleQueue.bubbles.Length < this.bubbleQueue.bubbleCount)
            {
                // Fills the queue up to the smaller of its size and the new count, e.g. size 3 and
                // count 5 stop at 3; a failed generation ends the loop so it cannot spin forever.
                bool success = this.bubbleQueue.GenerateNextBubble();
                if (!success)
                {
                    Debug.LogError("There was a problem generating all the bubbles needed for the second chance!");
                    break;
                }
            }
            // Lays out the queue bubbles after any were added.
            this.bubbleQueue.Reposition();
            yield break;
        }

        /// <summary>
        /// isGameOver is cleared before SecondChanceEvent fires, so listeners see the game running
        /// again.
        /// </summary>
        private IEnumerator SecondChanceRoutine()
        {
            // If a subclass has an intro sequence to play, waiting for that to finish happens here, (or if there isn't one, then this won't do anything).
            yield return StartCoroutine(SecondChanceSequence());

            // donelevel
            this.isGameOver = false;

            this.DispatchSecondChance();
        }

        /// <summary>
        /// Ignored while input is already disabled or the game is paused. paused is set before
        /// input is disabled, so InputEnabledChangeEvent listeners already see paused as true.
        /// </summary>
        public virtual void Pause()
        {
            if (!this.inputEnabled || this.paused)
                return;

            this.paused = true;
            this.inputEnabled = false;

            if (PauseEvent != null)
				PauseEvent();
        }

        /// <summary>
        /// Input is enabled while paused is still true, so InputEnabledChangeEvent listeners still
        /// see the paused state; paused is cleared just after.
        /// </summary>
        public virtual void Resume()
        {
            if (!this.paused)
                return;

            this.inputEnabled = true;
            this.paused = false;
            if (ResumeEvent != null)
				ResumeEvent();
        }

        /// <summary>
        /// The base game never reports being close to losing.
        /// </summary>
        public virtual bool IsCloseToLosing() { return false; }

        /// <summary>
        /// Unhooks board, launcher and queue events when the component is destroyed; UnBind checks
        /// each for null first.
        /// </summary>
        protected virtual void OnDestroy()
        {
			this.UnBind();
		}

		protected virtual void UpdateFirstRowIndex()
		{
			bool isAnchored = false;
			// Uses the shared static cache; only the first cellCount entries are current.
			int cellCount = this.board.GetAllCellsNonAlloc(ref preAllocatedBubbleCache);
			for (int i = 0; i < cellCount; i++)
			{
				IBubble bubble = preAllocatedBubbleCache[i];
				// One anchor bubble anywhere is enough to pin the first row at 0.
				if (bubble.isAnchor)
				{
					isAnchored = true;
					break;
				}
			}

			if (isAnchored)
			{
				this.firstRowIndex = 0;
			}
			else
			{
				this.firstRowIndex = this.board.firstOccupiedRow;
			}
		}

		private void UpdateCeilingPosition()
		{
            // The ceiling follows firstRowIndex, so UpdateFirstRowIndex must run first, as Load
            // does.
            int position = this.firstRowIndex;

            VectorHex ceilingIndex = VectorHex.FromColumnRowCoordinates(0, position);
            // Only the y of the cell's local position is used; x and z of the ceiling stay as they
            // were.
            float ceilingWorldPosition = this.board.GetLocalPosition(ceilingIndex).y;
            Vector3 ceilingPos = board.ceiling.localPosition;
            ceilingPos.y = ceilingWorldPosition;
            board.ceiling.localPosition = ceilingPos;

			int firstOccupiedRow = this.board.firstOccupiedRow;
			int lastOccupiedRow = this.board.lastOccupiedRow;
			// Number of rows from first to last occupied, inclusive, e.g. rows 3 to 8 give 6; its
			// parity picks one of two texture offsets below.
			int occupiedRowCount = lastOccupiedRow - firstOccupiedRow + 1;
            // Exact float comparison; any ceiling y not exactly -0.5 takes the second branch,
            // which reverses the parity test.
            if (ceilingWorldPosition == -0.5f)
            {
                board.ceiling.GetComponentInChildren<Renderer>().material.mainTextureOffset = (occupiedRowCount % 2 != 0 ? new Vector2(-0.45f, -0.04f) : new Vector2(0.54f, -0.04f));
            }
            else {
                board.ceiling.GetComponentInChildren<Renderer>().material.mainTextureOffset = (occupiedRowCount % 2 == 0 ? new Vector2(-0.46f, -0.04f) : new Vector2(0.06f, -0.04f));
            }
		}
        #endregion
    }
}
