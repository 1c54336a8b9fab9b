using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The grid of cells, each with layers (0 is the bubble itself). Positions are local to the
	/// bubble container; the top-left corner is its origin and rows grow downward.
	/// </summary>
	public interface IBoard
	{
		event Action<IBubble> BubbleAddedEvent;
		event Action<IBubble> BubbleRemovedEvent;

		void Init();
		void Finish();
		/// <summary>Takes every bubble off the board.</summary>
		void Clear();
		void Resize(int colCount, int rowCount);
		/// <summary>Puts every bubble back at its cell's place.</summary>
		void RepositionBubbles();

		int colCount { get; }
		float cellRadius { get; }
		/// <summary>Every bubble on the board, all layers, as a new array.</summary>
		IBubble[] cells { get; }
		Transform bubbleContainer { get; }
		Transform ceiling { get; }

		void SetCell(int col, int row, IBubble bubble, int layer);
		void SetCell(VectorHex position, IBubble bubble, int layer = 0);
		void RemoveCell(int col, int row, int layer);
		void RemoveCell(VectorHex position, int layer = 0);
		IBubble GetCell(int col, int row, int layer);
		IBubble GetCell(VectorHex position, int layer = 0);
		/// <summary>The bubbles of a cell, bottom layer first.</summary>
		List<IBubble> GetCells(VectorHex position);
		int GetCellsNonAlloc(ref IBubble[] buffer, VectorHex position);
		/// <summary>Fills the buffer (made or grown when too small) with every bubble; returns how many.</summary>
		int GetAllCellsNonAlloc(ref IBubble[] buffer);

		bool IsValidGridPosition(VectorHex position);
		Vector2 GetLocalPosition(VectorHex position);
		Vector2 GetWorldPosition(VectorHex position);
		VectorHex GetIndexFromWorldPoint(Vector2 worldPoint);
		/// <summary>The free cell nearest to the point; false when none is near.</summary>
		bool GetNearestAvailableIndexFromWorldPoint(Vector2 worldPoint, out VectorHex index);

		/// <summary>The number of bubbles on the board, all layers.</summary>
		int GetSize();
		int firstOccupiedRow { get; }
		int lastOccupiedRow { get; }
		/// <summary>The colours of the bubbles on the board, together.</summary>
		BubbleColorMask GetBubbleColorsOnBoard();
		/// <summary>The colours the level started with.</summary>
		BubbleColorMask levelBubbleColors { get; set; }
	}
}
