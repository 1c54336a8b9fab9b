using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// A brush of the level editor: a left click picks it as paint 1, a right click as paint 2.
	/// Painting a cell makes a bubble of its type and puts it there, over what was on its layer.
	/// </summary>
	public class BubblePaintable : MonoBehaviour, IPointerClickHandler
	{
		public int bubbleType;

		public virtual void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			IBubble bubble = GetBubble(levelEditor);
			if (bubble == null)
			{
				Debug.LogError("Unable to get bubble type " + bubbleType);
				return;
			}
			SetCell(levelEditor.board, gridPosition, bubble);
		}

		/// <summary>Puts the bubble in the cell; what was on its layer goes back to the pool.</summary>
		protected virtual void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
		{
			IBubble existing = board.GetCell(gridPosition, bubble.layer);
			if (existing != null)
			{
				board.RemoveCell(gridPosition, bubble.layer);
				PoolManager.PoolObject(existing.gameObject);
			}
			board.SetCell(gridPosition, bubble, bubble.layer);
		}

		/// <summary>A new bubble of this brush's type from the editor's database (spawned from the pool); null when there is none.</summary>
		protected IBubble GetBubble(LevelEditor levelEditor)
		{
			GameObject prefab = levelEditor.bubbleDatabase.GetBubblePrefab(bubbleType);
			if (prefab == null)
			{
				return null;
			}
			IBubble bubble = PoolManager.GetInstance(prefab).GetComponent<IBubble>();
			bubble.bubbleType = bubbleType;
			bubble.board = levelEditor.board;
			return bubble;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Right)
			{
				OnRightClick(eventData);
			}
			else
			{
				OnLeftClick(eventData);
			}
		}

		protected virtual void OnLeftClick(PointerEventData eventData)
		{
			FindObjectOfType<LevelEditor>().activePaint1 = this;
		}

		protected virtual void OnRightClick(PointerEventData eventData)
		{
			FindObjectOfType<LevelEditor>().activePaint2 = this;
		}
	}
}
