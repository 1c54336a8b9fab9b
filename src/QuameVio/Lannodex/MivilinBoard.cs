/*
 * Keeps which bubble sits in which cell and layer, places its object under the container, and
 * raises added and removed events as the contents change. SetCell and RemoveCell are the only
 * paths that change the contents. Position queries convert between cells, local points and world
 * points, and the bounds check uses the column and row counts. Init must run before
 * specialBubbleActions is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The board of the game: a hex grid of cells, each with layers, under the bubble container. Cell
	/// centres are local to the container, whose origin is the top-left corner of the board; odd rows
	/// are shifted half a cell right and hold one cell fewer. It also holds the character that plays
	/// the super animations, and the special bubbles whose actions are still running.
	/// </summary>
	public class MivilinBoard : MonoBehaviour, IBoard
	{
		[SerializeField]
		private int m_colCount = 11;

		[SerializeField]
		private int m_rowCount = 12;

		[SerializeField]
		private float m_cellRadius = 0.5f;

		[SerializeField]
		private Transform m_bubbleContainer;

		[SerializeField]
		private Transform m_ceiling;

		/// <summary>The character who plays the super of a super type, and the sound of that super.</summary>
		[Serializable]
		public class SuperMivilin
		{
			public string superType;
			public BaseNpcAnimationController anim;
			public AudioClip superSfx;
		}

		[SerializeField]
		private SuperMivilin[] m_superMivilins = new SuperMivilin[0];

		private SuperMivilin m_shownMivilin;

		/// <summary>
		/// Each cell maps layer to bubble in a SortedDictionary, so a cell's bubbles come out in
		/// ascending layer order. A cell that becomes empty is removed, so every key holds at least
		/// one bubble; firstOccupiedRow and lastOccupiedRow rely on this.
		/// </summary>
		private readonly Dictionary<VectorHex, SortedDictionary<int, IBubble>> m_cells = new Dictionary<VectorHex, SortedDictionary<int, IBubble>>();

		public event Action<IBubble> BubbleAddedEvent;
		public event Action<IBubble> BubbleRemovedEvent;
		/// <summary>A super bubble went off.</summary>
		public event Action<IBubble> SuperActivated;

		/// <summary>Special bubbles whose actions are still running; the turn waits for them.</summary>
		public HashSet<IBubble> specialBubbleActions { get; private set; }

		/// <summary>The character shown for the level's super; null when none is.</summary>
		public BaseNpcAnimationController mivilinAnim
		{
			get { return m_shownMivilin == null ? null : m_shownMivilin.anim; }
		}

		public AudioClip mivilinSfxSuper
		{
			get { return m_shownMivilin == null ? null : m_shownMivilin.superSfx; }
		}

		/// <summary>Shows the character of the super type and hides the others.</summary>
		public void ShowSuperMivilinAnim(string superType)
		{
			// Reset first, so a super type that no entry matches leaves mivilinAnim and
			// mivilinSfxSuper null. If several entries match, the last one wins.
			m_shownMivilin = null;
			foreach (SuperMivilin mivilin in m_superMivilins)
			{
				bool shown = mivilin.superType == superType;
				mivilin.anim.gameObject.SetActive(shown);
				if (shown)
				{
					m_shownMivilin = mivilin;
				}
			}
		}

		public int colCount
		{
			get { return m_colCount; }
		}

		public float cellRadius
		{
			get { return m_cellRadius; }
		}

		public Transform bubbleContainer
		{
			get { return m_bubbleContainer; }
		}

		public Transform ceiling
		{
			get { return m_ceiling; }
		}

		public BubbleColorMask levelBubbleColors { get; set; }

		private float rowHeight
		{
			// Vertical distance between row centres in a packed hex grid. With a radius of 0.5 it
			// is about 0.866.
			get { return m_cellRadius * Mathf.Sqrt(3f); }
		}

		public void Init()
		{
			specialBubbleActions = new HashSet<IBubble>();
		}

		public void Finish()
		{
			Clear();
		}

		public void Clear()
		{
			// cells returns a new array, so removing from m_cells inside the loop does not disturb
			// it. LayerOf must run before RemoveCell, while the bubble is still recorded.
			foreach (IBubble bubble in cells)
			{
				RemoveCell(bubble.col, bubble.row, LayerOf(bubble));
				PoolManager.PoolObject(bubble.gameObject);
			}
		}

		public void Resize(int colCount, int rowCount)
		{
			// Only the bounds used by IsValidGridPosition change; bubbles already placed stay
			// where they are.
			m_colCount = colCount;
			m_rowCount = rowCount;
		}

		/// <summary>Puts every bubble back at its cell's place.</summary>
		public void RepositionBubbles()
		{
			foreach (KeyValuePair<VectorHex, SortedDictionary<int, IBubble>> cell in m_cells)
			{
				foreach (IBubble bubble in cell.Value.Values)
				{
					bubble.gameObject.transform.localPosition = GetLocalPosition(cell.Key);
				}
			}
		}

		public void AnnounceSuperActivated(IBubble superBubble)
		{
			if (SuperActivated != null)
			{
				SuperActivated(superBubble);
			}
		}

		public IBubble[] cells
		{
			get
			{
				// Ordered by row, then column, then ascending layer, and built anew on each call.
				return m_cells.OrderBy(c => c.Key.row).ThenBy(c => c.Key.col)
					.SelectMany(c => c.Value.Values).ToArray();
			}
		}

		public void SetCell(int col, int row, IBubble bubble, int layer)
		{
			SetCell(VectorHex.FromColumnRowCoordinates(col, row), bubble, layer);
		}

		/// <summary>Puts the bubble in the cell (moving it when it is already on the board) and under the container.</summary>
		public void SetCell(VectorHex position, IBubble bubble, int layer = 0)
		{
			IBubble current = GetCell(position, layer);
			// Putting a bubble back on its own cell and layer does nothing and raises no event.
			if (current == bubble)
			{
				return;
			}
			if (current != null)
			{
				// The bubble displaced from the target layer raises BubbleRemovedEvent but is
				// neither pooled nor moved.
				RemoveCell(position, layer);
			}
			bool moving = Contains(bubble);
			if (moving)
			{
				VectorHex from = bubble.Position;
				// The bubble's old position and layer are read before col and row are overwritten
				// below.
				m_cells[from].Remove(LayerOf(bubble));
				if (m_cells[from].Count == 0)
				{
					m_cells.Remove(from);
				}
			}
			SortedDictionary<int, IBubble> cell;
			if (!m_cells.TryGetValue(position, out cell))
			{
				cell = m_cells[position] = new SortedDictionary<int, IBubble>();
			}
			cell[layer] = bubble;
			bubble.col = position.col;
			bubble.row = position.row;
			bubble.board = this;
			bubble.gameObject.transform.SetParent(m_bubbleContainer, false);
			bubble.gameObject.transform.localPosition = GetLocalPosition(position);
			// A move raises no added event; only a bubble newly on the board does.
			if (!moving && BubbleAddedEvent != null)
			{
				BubbleAddedEvent(bubble);
			}
		}

		public void RemoveCell(int col, int row, int layer)
		{
			RemoveCell(VectorHex.FromColumnRowCoordinates(col, row), layer);
		}

		public void RemoveCell(VectorHex position, int layer = 0)
		{
			SortedDictionary<int, IBubble> cell;
			IBubble bubble;
			// A missing cell or layer is ignored and raises no event.
			if (!m_cells.TryGetValue(position, out cell) || !cell.TryGetValue(layer, out bubble))
			{
				return;
			}
			// The removed bubble keeps its col, row and board values.
			cell.Remove(layer);
			if (cell.Count == 0)
			{
				m_cells.Remove(position);
			}
			if (BubbleRemovedEvent != null)
			{
				BubbleRemovedEvent(bubble);
			}
		}

		public IBubble GetCell(int col, int row, int layer)
		{
			return GetCell(VectorHex.FromColumnRowCoordinates(col, row), layer);
		}

		public IBubble GetCell(VectorHex position, int layer = 0)
		{
			SortedDictionary<int, IBubble> cell;
			IBubble bubble;
			return m_cells.TryGetValue(position, out cell) && cell.TryGetValue(layer, out bubble) ? bubble : null;
		}

		public List<IBubble> GetCells(VectorHex position)
		{
			SortedDictionary<int, IBubble> cell;
			return m_cells.TryGetValue(position, out cell) ? cell.Values.ToList() : new List<IBubble>();
		}

		public int GetCellsNonAlloc(ref IBubble[] buffer, VectorHex position)
		{
			return Fill(ref buffer, GetCells(position));
		}

		public int GetAllCellsNonAlloc(ref IBubble[] buffer)
		{
			return Fill(ref buffer, cells);
		}

		private static int Fill(ref IBubble[] buffer, IList<IBubble> bubbles)
		{
			// The buffer is replaced with one of exactly the needed length only when too small.
			// Entries past the returned count keep stale contents, so callers read only that many.
			if (buffer == null || buffer.Length < bubbles.Count)
			{
				buffer = new IBubble[bubbles.Count];
			}
			bubbles.CopyTo(buffer, 0);
			return bubbles.Count;
		}

		public bool IsValidGridPosition(VectorHex position)
		{
			// With 11 columns, even rows take columns 0 to 10 and odd rows 0 to 9.
			int colsInRow = position.row % 2 == 0 ? m_colCount : m_colCount - 1;
			return position.row >= 0 && position.row < m_rowCount && position.col >= 0 && position.col < colsInRow;
		}

		public Vector2 GetLocalPosition(VectorHex position)
		{
			// With radius 0.5, column 2 in row 1 gives x = 0.5 + 2 + 0.5 = 3.0 and y = -(0.5 +
			// 0.866) = -1.366.
			float x = m_cellRadius + position.col * 2f * m_cellRadius + (position.row % 2 != 0 ? m_cellRadius : 0f);
			float y = -(m_cellRadius + position.row * rowHeight);
			return new Vector2(x, y);
		}

		public Vector2 GetWorldPosition(VectorHex position)
		{
			return m_bubbleContainer.TransformPoint(GetLocalPosition(position));
		}

		/// <summary>The cell whose centre is nearest to the point, valid or not.</summary>
		public VectorHex GetIndexFromWorldPoint(Vector2 worldPoint)
		{
			Vector2 local = m_bubbleContainer.InverseTransformPoint(worldPoint);
			// Rounding on a rectangular grid gives only a guess. Near a cell's slanted edges it
			// can be off by one, so the guess.GetInRange(1) candidates are compared by true
			// distance.
			int row = Mathf.RoundToInt((-local.y - m_cellRadius) / rowHeight);
			float shift = row % 2 != 0 ? m_cellRadius : 0f;
			int col = Mathf.RoundToInt((local.x - m_cellRadius - shift) / (2f * m_cellRadius));
			VectorHex guess = VectorHex.FromColumnRowCoordinates(col, row);
			return guess.GetInRange(1).OrderBy(p => (GetLocalPosition(p) - local).sqrMagnitude).First();
		}

		public bool GetNearestAvailableIndexFromWorldPoint(Vector2 worldPoint, out VectorHex index)
		{
			Vector2 local = m_bubbleContainer.InverseTransformPoint(worldPoint);
			// Candidates come from GetInRange(2) around the nearest cell. They must be in bounds
			// and have an empty default layer, and the closest one wins. With none, index is
			// default and the result is false.
			VectorHex[] free = GetIndexFromWorldPoint(worldPoint).GetInRange(2)
				.Where(p => IsValidGridPosition(p) && GetCell(p, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT) == null)
				.OrderBy(p => (GetLocalPosition(p) - local).sqrMagnitude).ToArray();
			index = free.Length > 0 ? free[0] : default(VectorHex);
			return free.Length > 0;
		}

		public int GetSize()
		{
			return m_cells.Values.Sum(c => c.Count);
		}

		public int firstOccupiedRow
		{
			// An empty board yields 0 here and -1 for lastOccupiedRow, so a loop from first to
			// last runs zero times.
			get { return m_cells.Count == 0 ? 0 : m_cells.Keys.Min(p => p.row); }
		}

		public int lastOccupiedRow
		{
			get { return m_cells.Count == 0 ? -1 : m_cells.Keys.Max(p => p.row); }
		}

		public BubbleColorMask GetBubbleColorsOnBoard()
		{
			BubbleColorMask colors = BubbleColorMask.None;
			foreach (IBubble bubble in cells)
			{
				colors |= bubble.bubbleColorMask;
			}
			return colors;
		}

		private bool Contains(IBubble bubble)
		{
			// A bubble with a negative row counts as not on the board without any lookup.
			return bubble.row >= 0 && GetCells(bubble.Position).Contains(bubble);
		}

		private int LayerOf(IBubble bubble)
		{
			// The bubble must be recorded at its Position, or the dictionary lookup or First
			// throws.
			return m_cells[bubble.Position].First(pair => pair.Value == bubble).Key;
		}
	}
}
