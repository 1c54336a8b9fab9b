using System;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The shots: how many are left, and the bubbles shown in the slots (the first is the one the
	/// launcher shoots next). A tap on a slot swaps the bubbles round. A new bubble takes the level's
	/// starting colours first, then a colour drawn by the level's weights among the colours still on
	/// the board.
	/// </summary>
	public class BubbleQueue : MonoBehaviour
	{
		[SerializeField]
		private BubbleDatabase m_bubbleDatabase;

		/// <summary>Where each slot's bubble sits; the first is the launcher's.</summary>
		[SerializeField]
		private Transform[] m_spawnPoints = new Transform[0];

		[SerializeField]
		private Transform m_bubbleFireworkSpawnPoint;

		[SerializeField]
		private int m_size = 2;

		/// <summary>How near a slot a tap must be, in world units.</summary>
		[SerializeField]
		private float m_tapRadius = 0.6f;

		private readonly List<IBubble> m_bubbles = new List<IBubble>();
		private readonly Queue<BubbleColorMask> m_startingBubbles = new Queue<BubbleColorMask>();
		private ColorWeightPair[] m_weights = new ColorWeightPair[0];
		private IBoard m_board;

		public event Action<IBubble> BubbleAddedEvent;
		public event Action BubbleSwapEvent;

		/// <summary>The count and whether the queue had already held this few (or fewer) before.</summary>
		public event Action<int, bool> BubbleCountChangeEvent;

		private int m_bubbleCount;
		private int m_fewest = int.MaxValue;

		public int bubbleCount
		{
			get { return m_bubbleCount; }
			set
			{
				m_bubbleCount = value;
				bool hasBeenLow = value >= m_fewest;
				m_fewest = Math.Min(m_fewest, value);
				if (BubbleCountChangeEvent != null)
				{
					BubbleCountChangeEvent(value, hasBeenLow);
				}
			}
		}

		public int size
		{
			get { return m_size; }
		}

		public bool swappingEnabled { get; set; }

		public IBubble[] bubbles
		{
			get { return m_bubbles.ToArray(); }
		}

		public Transform bubbleFireworkSpawnPoint
		{
			get { return m_bubbleFireworkSpawnPoint; }
		}

		public void Init(IBoard board)
		{
			m_board = board;
		}

		public void Finish()
		{
			foreach (IBubble bubble in m_bubbles)
			{
				PoolManager.PoolObject(bubble.gameObject);
			}
			m_bubbles.Clear();
		}

		public void SetStartingBubbles(BubbleColorMask[] colors)
		{
			m_startingBubbles.Clear();
			foreach (BubbleColorMask color in colors ?? new BubbleColorMask[0])
			{
				m_startingBubbles.Enqueue(color);
			}
		}

		public void SetBubbleWeights(ColorWeightPair[] weights)
		{
			m_weights = weights ?? new ColorWeightPair[0];
		}

		/// <summary>Adds a bubble at the end while a slot is free and a shot is left for it.</summary>
		public bool GenerateNextBubble()
		{
			if (m_bubbles.Count >= m_size || m_bubbles.Count >= bubbleCount)
			{
				return false;
			}
			m_bubbles.Add(MakeBubble(BubbleType.NormalColored));
			Announce(m_bubbles[m_bubbles.Count - 1]);
			return true;
		}

		/// <summary>Puts a bubble of the type first, pushing the others back; one pushed out of the last slot is put away.</summary>
		public IBubble InsertBubbleInQueue(int bubbleType)
		{
			IBubble bubble = MakeBubble(bubbleType);
			m_bubbles.Insert(0, bubble);
			if (m_bubbles.Count > m_size)
			{
				PoolManager.PoolObject(m_bubbles[m_bubbles.Count - 1].gameObject);
				m_bubbles.RemoveAt(m_bubbles.Count - 1);
			}
			Announce(bubble);
			return bubble;
		}

		/// <summary>Swaps the first bubble for one of the type.</summary>
		public IBubble ReplaceActiveBubble(int bubbleType)
		{
			IBubble bubble = MakeBubble(bubbleType);
			if (m_bubbles.Count > 0)
			{
				PoolManager.PoolObject(m_bubbles[0].gameObject);
				m_bubbles[0] = bubble;
			}
			else
			{
				m_bubbles.Add(bubble);
			}
			Announce(bubble);
			return bubble;
		}

		/// <summary>One more slot, filled at once.</summary>
		public void Extend()
		{
			m_size++;
			GenerateNextBubble();
			Reposition();
		}

		/// <summary>Moves each bubble to its slot.</summary>
		public void Reposition()
		{
			for (int i = 0; i < m_bubbles.Count; i++)
			{
				Transform bubbleTransform = m_bubbles[i].gameObject.transform;
				bubbleTransform.SetParent(transform, true);
				bubbleTransform.DOMove(GetPositionOfSpawnPoint(Mathf.Min(i, m_spawnPoints.Length - 1)), 0.15f);
			}
		}

		/// <summary>The slot's position, or zero when there is no such slot.</summary>
		public Vector3 GetPositionOfSpawnPoint(int index)
		{
			return index >= 0 && index < m_spawnPoints.Length && m_spawnPoints[index] != null ? m_spawnPoints[index].position : Vector3.zero;
		}

		/// <summary>The launcher takes the first bubble to shoot it: a shot is spent and the slots move up.</summary>
		public IBubble TakeActiveBubble()
		{
			if (m_bubbles.Count == 0)
			{
				return null;
			}
			IBubble bubble = m_bubbles[0];
			m_bubbles.RemoveAt(0);
			bubbleCount--;
			GenerateNextBubble();
			Reposition();
			return bubble;
		}

		private void Update()
		{
			if (!swappingEnabled || m_bubbles.Count < 2 || !Input.GetMouseButtonUp(0) || Camera.main == null)
			{
				return;
			}
			Vector2 tap = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			for (int i = 0; i < m_bubbles.Count; i++)
			{
				if (Vector2.Distance(tap, GetPositionOfSpawnPoint(i)) <= m_tapRadius)
				{
					Swap();
					return;
				}
			}
		}

		private void Swap()
		{
			IBubble first = m_bubbles[0];
			m_bubbles.RemoveAt(0);
			m_bubbles.Add(first);
			Reposition();
			if (BubbleSwapEvent != null)
			{
				BubbleSwapEvent();
			}
		}

		private IBubble MakeBubble(int bubbleType)
		{
			GameObject bubbleObject = PoolManager.GetInstance(m_bubbleDatabase.GetBubblePrefab(bubbleType));
			IBubble bubble = bubbleObject.GetComponent<IBubble>();
			bubble.board = m_board;
			bubble.bubbleType = bubbleType;
			if (bubble is ColoredBubble)
			{
				bubble.bubbleColorMask = NextColor();
			}
			if (bubble.collider2d != null)
			{
				bubble.collider2d.enabled = false;
			}
			bubbleObject.transform.SetParent(transform, false);
			bubbleObject.transform.position = GetPositionOfSpawnPoint(m_spawnPoints.Length - 1);
			return bubble;
		}

		private BubbleColorMask NextColor()
		{
			if (m_startingBubbles.Count > 0)
			{
				return m_startingBubbles.Dequeue();
			}
			BubbleColorMask onBoard = m_board.GetBubbleColorsOnBoard();
			var choices = new List<ColorWeightPair>();
			foreach (ColorWeightPair pair in m_weights)
			{
				if (pair.weight > 0 && onBoard.IsColor(pair.color))
				{
					choices.Add(pair);
				}
			}
			if (choices.Count == 0)
			{
				choices.AddRange(m_weights);
			}
			int total = 0;
			foreach (ColorWeightPair pair in choices)
			{
				total += pair.weight;
			}
			int roll = UnityEngine.Random.Range(0, total);
			foreach (ColorWeightPair pair in choices)
			{
				roll -= pair.weight;
				if (roll < 0)
				{
					return pair.color;
				}
			}
			return BubbleColorMask.Red;
		}

		private void Announce(IBubble bubble)
		{
			if (BubbleAddedEvent != null)
			{
				BubbleAddedEvent(bubble);
			}
		}
	}
}
