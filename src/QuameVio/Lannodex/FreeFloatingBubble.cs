/*
 * Colored bubble that detaches once no ordinary bubble holds it, then moves cell by cell until
 * something blocks it. When another bubble pops or finishes popping, CheckFreedom runs. It first
 * trusts a cached anchoring bubble, then checks direct neighbours, then flood-fills through
 * connected FreeFloatingBubbles looking for an anchor they can share. If no anchor is found,
 * MivilinBasedLock registers the bubble as a special action and LiftSequence moves it repeatedly.
 * MivilinBasedUnlock reverses that when movement stops or the bubble pops, and OnTurnStart clears
 * the cached anchor so each turn searches afresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;
using DG.Tweening;

namespace QuameVio.Lannodex
{
	public class FreeFloatingBubble : ColoredBubble, IHandleBubblePop, IHandleTurnStart
	{
		private const string animatorMoveKey = "Moving";

		[SerializeField]
		private GameObject m_artPrefab;

		[SerializeField]
		private ColorGameObjectPair[] popEffectPrefabPairs;

		[SerializeField]
		private AudioClip m_hoverAudioClip;

		public float liftSpeed = 1f;
		[SerializeField]
		private AnimationCurve floatCurve;

		/// <summary>
		/// Built lazily from popEffectPrefabPairs on first use. Each color must appear only once
		/// there, because Dictionary.Add throws on a duplicate key.
		/// </summary>
		private Dictionary<BubbleColorMask, GameObject> m_popEffectPrefabs;

		private Dictionary<BubbleColorMask, GameObject> popEffectPrefabs
		{
			get
			{
				if (m_popEffectPrefabs == null)
				{
					m_popEffectPrefabs = new Dictionary<BubbleColorMask, GameObject>();
					foreach (var pair in popEffectPrefabPairs)
					{
						m_popEffectPrefabs.Add(pair.color, pair.gameObject);
					}
				}
				return m_popEffectPrefabs;
			}
		}

		/// <summary>
		/// True from MivilinBasedLock until MivilinBasedUnlock. While it is set, CheckFreedom
		/// returns at once, so a bubble already moving is not started again.
		/// </summary>
		private bool free = false;

		private Animator m_artAnimator;

		/// <summary>
		/// One buffer, refilled by GetNeighborsNonAlloc for each bubble examined. Each fill must be
		/// read completely before the next one overwrites it.
		/// </summary>
		private readonly VectorHex[] neighbors = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];
		/// <summary>
		/// Cached anchor. It is shared across a connected group of free-floating bubbles so that
		/// later checks can stop early.
		/// </summary>
		private IBubble anchoringBubble;

		public override void OnSpawn()
		{
			SetArt(m_artPrefab, this.artPlacement);
			base.OnSpawn();
		}

		public void OnBubblePopped(IBubble bubble)
		{
			// The bubble ignores notifications about its own pop. Every other pop may have removed
			// whatever was holding it.
			if(bubble == this) { return; }
			else
			{
				CheckFreedom();
			}
		}

		public void OnBubblePopEnded(IBubble bubble)
		{
			if(bubble == this) { return; }
			else
			{
				CheckFreedom();
			}
		}

		public void OnTurnStart()
		{
			// Clearing the anchor forces a full neighbour search on the first freedom check of the
			// turn. The animator is looked up lazily under artPlacement.
			anchoringBubble = null;

			if (m_artAnimator == null)
				m_artAnimator = this.artPlacement.GetComponentInChildren<Animator>();
		}

		public override void Pop()
		{
			base.Pop();
			// A bubble popped mid-flight must leave the board's special action list and stop its
			// move animation.
			if(free)
			{
				MivilinBasedUnlock();
			}
		}

		private void MivilinBasedLock()
		{
			MivilinBoard mivilinBoard = board as MivilinBoard;
			// The Contains check keeps the list free of duplicates. On a board that is not a
			// MivilinBoard, only the flag and the animator change.
			if(mivilinBoard != null && !mivilinBoard.specialBubbleActions.Contains(this))
			{
				mivilinBoard.specialBubbleActions.Add(this);
			}

			free = true;

			if (m_artAnimator)
				m_artAnimator.SetBool(animatorMoveKey, true);
		}

		private void MivilinBasedUnlock()
		{
			MivilinBoard mivilinBoard = board as MivilinBoard;
			if (mivilinBoard != null && mivilinBoard.specialBubbleActions.Contains(this))
			{
				mivilinBoard.specialBubbleActions.Remove(this);
			}
			free = false;

			if (m_artAnimator)
				m_artAnimator.SetBool(animatorMoveKey, false);

			// After stopping, the board cell at the bubble's position must hold this bubble. If it
			// holds anything else, the bubble destroys its own GameObject.
			if (board.GetCell(this.Position) != this)
			{
				LogIt.Error(this, "Attempt to move into a cell failed, destroying self. This is likely because there is another FreeFloatingBubble in this cell.");
				Destroy(gameObject);
			}
		}

		private void CheckFreedom()
		{
			if (anchoringBubble != null)
			{
				Debug.DrawLine(anchoringBubble.gameObject.transform.position, this.transform.position, Color.white, 5.0f);
			}

			// The cached anchor still counts only if it is not an ItemBubble, something still
			// occupies its cell, and it is not about to pop.
			bool anchorBubbleValid = anchoringBubble != null &&
				!(anchoringBubble is ItemBubble) &&
				board.GetCells(anchoringBubble.Position).Count > 0 &&
				!anchoringBubble.isScheduledToPop;
			if (free || isScheduledToPop || isPopped || isDropped || anchorBubbleValid)
			{
				return;
			}
			List<FreeFloatingBubble> searchedBubbles = new List<FreeFloatingBubble>();
			VectorHex position = this.Position;
			position.GetNeighborsNonAlloc(neighbors);

			bool neighborsFreedom = true;
			for (int i = 0; i < neighbors.Length; i++)
			{
				var cells = board.GetCells(neighbors[i]);
				IBubble neighborCell = null;
				if (cells != null && cells.Count > 0)
				{
					neighborCell = cells[0];
				}
				// In this first pass, FreeFloatingBubbles, ItemBubbles and bubbles about to pop
				// cannot hold. If several neighbours qualify, the last one in neighbour order
				// becomes the anchor.
				if (neighborCell != null && !(neighborCell is FreeFloatingBubble) && !(neighborCell is ItemBubble) && !neighborCell.isScheduledToPop)
				{
					neighborsFreedom = false;
					anchoringBubble = neighborCell;
				}
			}
			// An ItemBubble left cached as the anchor is dropped when no direct neighbour holds
			// this bubble.
			if(neighborsFreedom && anchoringBubble is ItemBubble)
			{
				anchoringBubble.Drop();
			}
			if (!neighborsFreedom)
			{
				return;
			}

			anchoringBubble = null;
			searchedBubbles.Add(this);

			// searchedBubbles grows while it is walked, so indexing by Count gives a breadth-first
			// search through connected FreeFloatingBubbles, and Contains stops revisits.
			for(int i = 0; i < searchedBubbles.Count; i++)
			{
				FreeFloatingBubble searchedBubble = searchedBubbles[i];
				if (searchedBubble.anchoringBubble != null)
				{
					// A group member's own cached anchor is reused if its cell still has a bubble
					// on the default layer or on layer 1 and that bubble is not scheduled to pop.
					if (board.GetCell(searchedBubble.anchoringBubble.Position, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT) != null ||
						board.GetCell(searchedBubble.anchoringBubble.Position, 1) != null)
					{
						if (!searchedBubble.anchoringBubble.isScheduledToPop)
						{
							anchoringBubble = searchedBubble.anchoringBubble;
						}
					}
				}
				searchedBubble.Position.GetNeighborsNonAlloc(neighbors);
				for (int j = 0; j < neighbors.Length; j++)
				{
					var cells = board.GetCells(neighbors[j]);
					IBubble neighborCell = null;
					if (cells != null && cells.Count > 0)
					{
						neighborCell = cells[0];
					}
					// In the flood fill, any neighbour that is not about to pop and is not
					// free-floating serves as the anchor, and this includes ItemBubbles.
					if (neighborCell != null && !neighborCell.isScheduledToPop)
					{
						FreeFloatingBubble ffNeighbor = neighborCell as FreeFloatingBubble;
						if (ffNeighbor != null)
						{
							if (!searchedBubbles.Contains(ffNeighbor))
							{
								searchedBubbles.Add(ffNeighbor);
							}
						}
						else
						{
							anchoringBubble = neighborCell;
						}
					}
				}
				if(anchoringBubble != null)
				{
					break;
				}
			}

			if (anchoringBubble != null)
			{
				Debug.DrawLine(anchoringBubble.gameObject.transform.position, this.transform.position, Color.white, 5.0f);
				
				// The whole connected group receives the found anchor, so their next CheckFreedom
				// returns at the anchorBubbleValid test without searching.
				for(int i = 0; i < searchedBubbles.Count; i++)
				{
					searchedBubbles[i].anchoringBubble = anchoringBubble;
				}
				return;
			}
			MivilinBasedLock();
			StartCoroutine(LiftSequence());
		}

		private IEnumerator LiftSequence()
		{
			VectorHex initialPos = Position;
			// The next target keeps the column and uses a row index one lower.
			VectorHex targetPos = new VectorHex(initialPos.col, Position.row - 1);
			// When the target column is 10 or more, the target becomes the next column to the left
			// in the same row instead. The sequence waits in steps of liftSpeed until that cell is
			// empty.
			if(targetPos.col >= 10)
			{
				targetPos = new VectorHex(Position.col - 1, Position.row);
				while (board.GetCell(targetPos) != null)
				{
					yield return new WaitForSeconds(liftSpeed);
				}
				if (board.GetCell(targetPos) != null)
				{
					yield return new WaitForSeconds(liftSpeed);
				}
			}

			// An invalid target, or one held by a blocking bubble, ends the movement and unlocks
			// the bubble.
			if (!board.IsValidGridPosition(targetPos) || CollisionCheck(targetPos))
			{
				MivilinBasedUnlock();
				yield break;
			}

			// An occupied target gets one retry after a liftSpeed wait before the movement is
			// abandoned.
			if (board.GetCell(targetPos, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT) != null || board.GetCell(targetPos, 1) != null)
			{
				yield return new WaitForSeconds(liftSpeed);
				if (board.GetCell(targetPos, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT) != null || board.GetCell(targetPos, 1) != null)
				{
					MivilinBasedUnlock();
					yield break;
				}
			}

			VectorHex oldPos = Position;
			// The bubble leaves its old cell before the tween starts. It is written into the
			// target cell only after the move, so it is absent from the board while it travels.
			board.RemoveCell(oldPos);
			Vector3 targetLocalPos = (Vector3)board.GetWorldPosition(targetPos);
			targetLocalPos.z = this.transform.position.z;
			if(m_hoverAudioClip != null)
			{
				AudioManager.instance.PlaySoundEffect(m_hoverAudioClip);
			}
			gameObject.transform.DOLocalMove(targetLocalPos, liftSpeed).SetEase(floatCurve);
			yield return new WaitForSeconds(liftSpeed);
			// If something occupied the target during the move, the sequence waits up to two more
			// liftSpeed periods for it to clear before giving up.
			if(board.GetCell(targetPos) != null)
			{
				yield return new WaitForSeconds(liftSpeed);
				if (board.GetCell(targetPos) != null)
				{
					yield return new WaitForSeconds(liftSpeed);
				}
				if (board.GetCell(targetPos) != null)
				{
					MivilinBasedUnlock();
					yield break;
				}
			}
			board.SetCell(targetPos, this);
			// Each completed step starts a new sequence from the new cell. Movement repeats until
			// one of the exits above is taken.
			StartCoroutine(LiftSequence());
		}

		/// <summary>
		/// Returns true when the target holds a bubble, not about to pop, that is either not
		/// free-floating or is a FreeFloatingBubble whose anchor still exists and is not about to
		/// pop. Other free-floating bubbles do not block.
		/// </summary>
		private bool CollisionCheck(VectorHex targetPos)
		{
			IBubble cell = board.GetCell(targetPos);
			if (cell != null)
			{
				if (!cell.isScheduledToPop)
				{
					FreeFloatingBubble targetBubble = cell as FreeFloatingBubble;
					if (targetBubble == null || ((targetBubble.anchoringBubble != null) &&
						(board.GetCell(targetBubble.anchoringBubble.Position) != null) &&
						(!targetBubble.anchoringBubble.isScheduledToPop)))
					{
						return true;
					}
				}
			}
			return false;
		}

		protected override IEnumerator PopAnimationSequence()
		{
			// When the bubble is off screen, neither the sound nor the particles play.
			if (!IsOnScreen(this)) { yield break; }
			PlayPopSfx();
			yield return StartCoroutine(PlayVFXBasedOnBubble(this.bubbleColorMask));
		}

		private IEnumerator PlayVFXBasedOnBubble(BubbleColorMask colorMask)
		{
			GameObject popEffect = null;
			if (popEffectPrefabs.ContainsKey(colorMask))
			{
				popEffect = PoolManager.GetInstance(popEffectPrefabs[colorMask]);
			}
			if(popEffect == null)
			{
				yield break;
			}
			popEffect.transform.SetParent(this.gameObject.transform);
			popEffect.transform.localPosition = Vector3.zero;
			popEffect.transform.localScale = Vector3.one;
			popEffect.transform.localRotation = Quaternion.identity;
			ParticleSystem childParticleSystem = popEffect.GetComponentInChildren<ParticleSystem>();
			if (childParticleSystem != null)
			{
				childParticleSystem.Play();
			}

			// The collider and art are hidden as soon as the effect starts, while the effect
			// object stays parented to this bubble.
			if (this.collider2d != null)
				this.collider2d.enabled = false;
			if (bubbleArt != null)
				bubbleArt.SetActive(false);
			global::IPopEffectPoolable effectPoolable = popEffect.GetComponent<global::IPopEffectPoolable>();
			if (effectPoolable != null)
			{
				var hud = GameObject.FindObjectOfType<SuperMeterHud>();
				if (hud != null)
				{
					// && binds tighter than ||. For example, with hud.color Red, passing colorMask
					// Red matches when this bubble's mask includes red. A dropped bubble whose
					// mask shares any bit with the HUD color also matches.
					bool canPoolParticles = hud.color == colorMask && (bubbleColorMask & colorMask) != 0 ||
						(isDropped && (hud.color & bubbleColorMask) != 0);

					if (canPoolParticles)
					{
						effectPoolable.InitTarget(hud.MeterOrbLocationTransform);
					}
				}
			}

			// The effect returns to the pool after its particles finish. Without a ParticleSystem,
			// it is pooled at once.
			while (childParticleSystem != null && childParticleSystem.isPlaying)
			{
				yield return null;
			}

			PoolManager.PoolObject(popEffect);
		}
	}
}
