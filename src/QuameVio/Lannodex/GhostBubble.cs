/*
 * Runs a ghost bubble on layer 1 that sits over an ordinary bubble in the same grid cell and
 * switches between visible and hidden at each turn end. The ghost takes the bubble below as
 * AffectedBubble. It hides that bubble's renderers, copies its colour into the ghost's Animator,
 * and listens for that bubble dropping or popping. Hiding takes the bubble below off the board,
 * turns off its collider and parents it to the ghost. Showing puts it back in the board cell and
 * turns its collider back on. OnSpawn must run first, because every visibility and colour step
 * writes to the Animator that OnSpawn finds; visibility is saved and loaded under its own key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class GhostBubble : BaseBubble, IHandleTurnEnd, IHandleTurnStart
    {
        private IBubble _mAffectedBubble = null;
        /// <summary>
        /// Assigning a new bubble hands the hidden bubble over. The old one gets its renderers back
        /// and loses the event handlers. The new one is hidden, used as the colour source and
        /// subscribed to. Assigning the same value does nothing, and assigning null only releases
        /// the old bubble.
        /// </summary>
        IBubble AffectedBubble
        {
            get
            {
                return _mAffectedBubble;
            }
            set
            {
                if (_mAffectedBubble == value)
                    return;
                UnbindFrom(_mAffectedBubble);
                if (_mAffectedBubble != null)
                {
                    // Turn on prototype render!
                    Renderer[] rends = _mAffectedBubble.bubbleArt.GetComponentsInChildren<Renderer>();
                    for (int i = 0; i < rends.Length; i++)
                        rends[i].enabled = true;
                }
                _mAffectedBubble = value;
                if (_mAffectedBubble != null)
                {
                    // Turn off prototype render!
                    SetColorBasedOn(_mAffectedBubble);
                    Renderer[] rends = _mAffectedBubble.bubbleArt.GetComponentsInChildren<Renderer>();
                    for (int i = 0; i < rends.Length; i++)
                        rends[i].enabled = false;
                }
                BindTo(_mAffectedBubble);
            }
        }
        private void UnbindFrom(IBubble affectedBubble)
        {
            if (affectedBubble == null)
                return;
            affectedBubble.DropEvent -= HandleAffectedBubbleDroppedOrPopped;
            affectedBubble.PopEvent -= HandleAffectedBubbleDroppedOrPopped;
        }
        private void BindTo(IBubble affectedBubble)
        {
            if (affectedBubble == null)
                return;
            // Each handler is removed before it is added, so calling BindTo twice on the same
            // bubble still leaves a single subscription per event.
            affectedBubble.DropEvent -= HandleAffectedBubbleDroppedOrPopped;
            affectedBubble.DropEvent += HandleAffectedBubbleDroppedOrPopped;
            affectedBubble.PopEvent -= HandleAffectedBubbleDroppedOrPopped;
            affectedBubble.PopEvent += HandleAffectedBubbleDroppedOrPopped;
        }
        /// <summary>
        /// Runs when the hidden bubble drops or pops. A mismatch in identity or position is only
        /// logged. The bubble is then released, which restores its renderers and unsubscribes, and
        /// the ghost pops itself.
        /// </summary>
        private void HandleAffectedBubbleDroppedOrPopped(IBubble droppedOrPoppedBubble)
        {
            if (droppedOrPoppedBubble != AffectedBubble)
            {
                this.LogError ("Ghost's affected bubble mismatch.");
            }
            if (droppedOrPoppedBubble.Position != Position)
            {
                this.LogError ("Ghost and droppedOrPoppedBubble position mismatch");
            }
            AffectedBubble = null;
            Pop();
        }

        private Animator ArtAnimator {
            get;
            set;
        }

        /// <summary>
        /// Art prefab built in OnSpawn; its child Animator holds the IsVisible and colour bools.
        /// </summary>
        [SerializeField] private GameObject artPrefab;

        /// <summary>
        /// Backing field for IsVisible. Load writes it directly without applying it, so a loaded
        /// state only shows at the next UpdateVisibility call, such as at turn start.
        /// </summary>
        private bool m_IsVisible;
        private const string kVisibleKey = "GhostVis";
        /// <summary>
        /// FindAffectedBubble looks one layer below this value, 1 - 1 = 0; the layer property also
        /// returns 1.
        /// </summary>
        private const int GhostLayer = 1;

        #region IHandleTurnEnd implementation

        /// <summary>
        /// Reapplies the current state without changing it, so a state loaded from a save takes
        /// effect here.
        /// </summary>
        public void OnTurnStart()
        {
            UpdateVisibility();
        }

        /// <summary>
        /// Flips the state at each turn end, so a ghost that is visible on one turn is hidden on
        /// the next; the IsVisible setter applies the change at once.
        /// </summary>
        public void OnTurnEnd()
        {
            IsVisible = !IsVisible;
        }
        #endregion

        private void MakeInvisible()
        {
            // Board changes happen only during play. In the level editor, only the colour and the
            // Animator state below are set.
            if (!InLevelEditor)
            {
                // A ghost that is already popped, about to pop or dropped returns here and does
                // not even update its Animator.
                if (isPopped || isScheduledToPop || isDropped)
                    return;

                if (AffectedBubble != null)
                {
                    // RemoveLock releases the lock taken in OnSpawn before the ghost pops.
                    if (AffectedBubble.isPopped || AffectedBubble.isDropped)
                    {
                        // The under bubble is already gone, no sense in making ourselves invisible.
                        RemoveLock();
                        Pop();
                        return;
                    }
                }

                if (AffectedBubble == null)
                {
                    // Unexpected at this point, but we can recover.
                    AffectedBubble = board.GetCell(Position, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);

            		if (AffectedBubble == null) {
            			this.LogError ("GhostBubble at Position " + Position + " could not find an underBubble");
                        Pop();
                        return;
            		}
                }

                // Disable the collider while the ghost is hidden.
                if (AffectedBubble.collider2d == null)
                {
                    this.LogError("Expected a collider2d");
                }
                else
                {
                    AffectedBubble.collider2d.enabled = false;
                }

                // Whatever sits in the default layer of this cell is taken off the board. If it is
                // not the cached bubble, it pops after 0.65 seconds. In either case the cached
                // bubble is then parented to the ghost, so while hidden it moves with the ghost
                // instead of living in the board.
                IBubble cellAtMyPosition = board.GetCell(Position, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
                if (cellAtMyPosition != null)
                {
                    board.RemoveCell(Position, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
                    if (AffectedBubble != null && AffectedBubble != cellAtMyPosition)
                        cellAtMyPosition.SchedulePop(0.65f, false);

                    // Attach to parent
                    AffectedBubble.gameObject.transform.SetParent (transform);
                }

            }
            // Colour is still set whenever a board exists, falling back to the board cell when no
            // bubble is cached. In the editor, a missing board and bubble is not logged.
            if (AffectedBubble == null && board == null)
            {
                if (!InLevelEditor)
                {
                    this.LogError ("No AffectedBubble and no board is available to get one.");
                }
            }
            else
            {
                // Set our color to our AffectedBubble, or if missing, the bubble in our position.
                IBubble underBubbleToCheck = AffectedBubble;
                if (underBubbleToCheck == null)
                {
                    // We have no AffectedBubble cached, so find the bubble in our spot.
                    underBubbleToCheck = board.GetCell(Position, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
                    if (underBubbleToCheck == null)
                    {
                        this.LogError ("How does the ghost at " + Position + " we not have an AffectedBubble nor an under?");
                    }
                }
                SetColorBasedOn (underBubbleToCheck);
            }

            // Set the animator state.
            ArtAnimator.SetBool("IsVisible", false);
        }

        /// <summary>
        /// Reads the board before any check, so a board must be set even in the level editor.
        /// </summary>
        private void MakeVisible()
        {
            // Turn on the animator state.
            ArtAnimator.SetBool("IsVisible", true);

            IBubble underBubble = board.GetCell(Position, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
            if (InLevelEditor)
            {
                SetColorBasedOn(underBubble);
                return;
            }

            // An empty cell means the ghost was holding its bubble, so that bubble goes back into
            // the cell with its collider on. If there is no bubble to put back, the ghost pops.
            if (underBubble == null)
            {
                if (AffectedBubble == null)
                {
                    this.LogError ("What happened to the affected bubble?");
                    Pop();
                    return;
                }
                SetColorBasedOn(AffectedBubble);

                // Re-enable the collider -- needed to match old bubbles in the board.
                if (AffectedBubble.collider2d != null)
                    AffectedBubble.collider2d.enabled = true;
                board.SetCell(Position, AffectedBubble, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
            }
            else if (AffectedBubble == null)
            {
                SetColorBasedOn(underBubble);
            }
            else
            {
                // Both exist. If a different bubble filled the cell while the ghost was hidden,
                // that bubble's renderers are turned back on and it pops. The cached bubble then
                // takes the cell back.
                if (AffectedBubble != underBubble)
                {
                    Renderer[] rends = underBubble.bubbleArt.GetComponentsInChildren<Renderer>();
                    for (int i = 0; i < rends.Length; i++)
                        rends[i].enabled = true;
                    underBubble.Pop();
                }
                SetColorBasedOn(AffectedBubble);
                board.SetCell(Position, AffectedBubble, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);

            	// Re-enable the collider -- needed to match old bubbles in the board.
            	if (AffectedBubble.collider2d != null)
                	AffectedBubble.collider2d.enabled = true;
            }
        }

        /// <summary>
        /// When the mask is one of the six listed colours, exactly one colour bool ends up true.
        /// For null or any other value, such as None, all six are cleared so no colour state stays
        /// on from before.
        /// </summary>
        private void SetColorBasedOn(IBubble underBubble)
        {
            bool isBlue = false;
            bool isRed = false;
            bool isPurple = false;
            bool isGreen = false;
            bool isTeal = false;
            bool isYellow = false;

            if (underBubble != null)
            {
                switch (underBubble.bubbleColorMask)
                {
                case BubbleColorMask.Blue:
                    isBlue = true;
                    break;
                case BubbleColorMask.Green:
                    isGreen = true;
                    break;
                case BubbleColorMask.Purple:
                    isPurple = true;
                    break;
                case BubbleColorMask.Red:
                    isRed = true;
                    break;
                case BubbleColorMask.Teal:
                    isTeal = true;
                    break;
                case BubbleColorMask.Yellow:
                    isYellow = true;
                    break;
                default:
                    this.LogError ("Could not find a single color for the GhostBubble. underBubble.bubbleColorMask: " + underBubble.bubbleColorMask);
                    break;
                }
            }
            else
            {
                this.LogError ("GhostBubble.SetColorBasedOn(null)");
            }

            ArtAnimator.SetBool("IsBlue", isBlue);
            ArtAnimator.SetBool("IsGreen", isGreen);
            ArtAnimator.SetBool("IsPurple", isPurple);
            ArtAnimator.SetBool("IsRed", isRed);
            ArtAnimator.SetBool("IsTeal", isTeal);
            ArtAnimator.SetBool("IsYellow", isYellow);
        }

        /// <summary>
        /// Recomputed from the active scene name on each read and matched without regard to case,
        /// so a scene named LevelEditor_Main counts.
        /// </summary>
        private static bool InLevelEditor
        {
            get
            {
                return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.ToLower().Contains("leveleditor");
            }
        }

        #region BaseBubble overrides
        public override int layer
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// A hidden ghost reports not poppable, whatever the base class says.
        /// </summary>
        public override bool isPoppable
        {
            get
            {
                return IsVisible && base.isPoppable;
            }
        }
        /// <summary>
        /// Colour reads and writes pass through to the hidden bubble, which is looked up from the
        /// board when none is cached. If none is found, a read returns None and a write is dropped;
        /// both are logged.
        /// </summary>
        public override BubbleColorMask bubbleColorMask {
            get {
                if (AffectedBubble == null)
                {
                    AffectedBubble = FindAffectedBubble();
                    if (AffectedBubble == null)
                    {
                        this.LogError("Null _mAffectedBubble. Cannot get bubbleColorMask.");
                        return BubbleColorMask.None;
                    }
                }
                return AffectedBubble.bubbleColorMask;
            }
            set {
                if (AffectedBubble == null)
                {
                    AffectedBubble = FindAffectedBubble();
                    if (AffectedBubble == null)
                    {
                        this.LogError("Null _mAffectedBubble. Cannot set bubbleColorMask.");
                        return;
                    }
                }
                AffectedBubble.bubbleColorMask = value;
            }
        }

        private IBubble FindAffectedBubble()
        {
            return board.GetCell(Position, GhostLayer - 1);
        }

        /// <summary>
        /// Dropping is handled as popping.
        /// </summary>
        public override void Drop()
        {
            Pop();
        }
        #endregion

        /// <summary>
        /// While the ghost and its bubble both remain, the bubble's collider is kept on only while
        /// the ghost is visible, checked every frame.
        /// </summary>
        private void Update()
        {
            if (!isPopped && AffectedBubble != null && !AffectedBubble.isPopped && !AffectedBubble.isDropped)
                if (AffectedBubble.collider2d != null)
                {
                    AffectedBubble.collider2d.enabled = IsVisible;
                }
        }

        /// <summary>
        /// First pops the bubble in this cell after turning its renderers back on. Then it pops the
        /// cached bubble too if that is a different one, and finally the ghost itself.
        /// </summary>
        public override void Pop()
        {
            IBubble cellAtMyPosition = board.GetCell(Position, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
            if (cellAtMyPosition != null)
            {
                // Turn on prototype render!
                Renderer[] rends = cellAtMyPosition.bubbleArt.GetComponentsInChildren<Renderer>();
                for (int i = 0; i < rends.Length; i++)
                    rends[i].enabled = true;
                cellAtMyPosition.Pop();
            }
            if (AffectedBubble != null && cellAtMyPosition != AffectedBubble)
            {
                // Turn on prototype render!
                Renderer[] rends = AffectedBubble.bubbleArt.GetComponentsInChildren<Renderer>();
                for (int i = 0; i < rends.Length; i++)
                    rends[i].enabled = true;
                AffectedBubble.Pop();
                AffectedBubble = null;
            }
            base.Pop();
        }

        /// <summary>
        /// The art must exist before its Animator can be looked up, and every later visibility or
        /// colour call uses that Animator. The lock added at the end is released in MakeInvisible
        /// when the bubble below is already gone.
        /// </summary>
        public override void OnSpawn()
        {
            base.OnSpawn ();

            SetArt(artPrefab, artPlacement);
            ArtAnimator = bubbleArt.GetComponentInChildren<Animator>();
            if (ArtAnimator == null)
            {
                this.LogError("Missing an ArtAnimator.");
            }

            if (InLevelEditor)
            {
                StartCoroutine(UpdateEditorArtRoutine());
            }
            AddLock ();
        }

        /// <summary>
        /// While a level editor scene is active, reapplies visibility at random intervals of up to
        /// one second.
        /// </summary>
        private IEnumerator UpdateEditorArtRoutine()
        {
            // Currently not in the level editor
            if (!InLevelEditor)
            {
                yield break;
            }

            while (InLevelEditor)
            {
                UpdateVisibility();
                yield return new WaitForSeconds(Random.value);
            }
        }

		public override void Load(Dictionary<string, object> saveData) {
			base.Load (saveData);
			object visibleAsObj = null;
			// If the key is missing, the error is logged and the field keeps its current value.
			bool foundValue = saveData.TryGetValue(kVisibleKey, out visibleAsObj);
			if (foundValue) {
				this.m_IsVisible = (bool)visibleAsObj;
			} else {
				this.LogError ("No visible key found.");
			}
		}

		public override Dictionary<string, object> GetSaveData() {
			Dictionary<string, object> saveData = base.GetSaveData ();
			saveData [kVisibleKey] = IsVisible;
			return saveData;
		}

        private bool IsVisible {
            get {
                return m_IsVisible;
            }
            set {
                m_IsVisible = value;
                UpdateVisibility();
            }
        }

        private void UpdateVisibility()
        {
            if (m_IsVisible)
            {
                this.MakeVisible();
                return;
            }
            this.MakeInvisible();
        }

        /// <summary>
        /// Public inverse of IsVisible; setting it applies the change immediately through
        /// MakeVisible or MakeInvisible.
        /// </summary>
        public bool IsInvisible
        {
            get
            {
                return !IsVisible;
            }
            set
            {
                IsVisible = !value;
            }
        }
    }
}
