using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A bubble on the board, in the queue or in flight. Pop and drop each run once: the pop or drop
	/// event is raised when it starts, the end event when its animation is over.
	/// </summary>
	public interface IBubble
	{
		IBoard board { get; set; }
		int bubbleType { get; set; }
		/// <summary>The cell, -1 while the bubble has never been on the board.</summary>
		int col { get; set; }
		int row { get; set; }
		int layer { get; }
		VectorHex Position { get; }

		GameObject gameObject { get; }
		GameObject bubbleArt { get; }
		Collider2D collider2d { get; }

		BubbleColorMask bubbleColorMask { get; set; }
		PopCondition wasPoppedBy { get; set; }

		bool isPopped { get; }
		bool isDropped { get; }
		bool isScheduledToPop { get; }
		bool isPoppable { get; }
		bool isAnchor { get; }

		void Load(Dictionary<string, object> data);
		Dictionary<string, object> GetSaveData();

		void Activate();
		void Pop();
		void PopIgnoreDrop();
		void Drop();
		/// <summary>Pops after the delay; with propagate the bubble's own effect (Activate) runs as it pops.</summary>
		void SchedulePop(float delay, bool propagate = false);

		/// <summary>While a bubble holds a lock it cannot be popped.</summary>
		void AddLock();
		void RemoveLock();

		event Action<IBubble> ActivateEvent;
		event Action<IBubble> PopScheduledEvent;
		event Action<IBubble> PopEvent;
		event Action<IBubble> PopEndEvent;
		event Action<IBubble> DropEvent;
		event Action<IBubble> DropEndEvent;
		/// <summary>The board is busy because of this bubble (LockBoard), and no longer (UnlockBoard).</summary>
		event Action<IBubble> LockEvent;
		event Action<IBubble> UnlockEvent;
	}
}
