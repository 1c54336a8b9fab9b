using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
  public class LannodexDuplicatorBubblePaintable : BubblePaintable
  {
    /// <summary>
    /// A duplicator replaces whatever is on both layers of the cell and is always placed on layer
    /// 1.
    /// </summary>
    protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
    {
      IBubble existingBubble = board.GetCell(gridPosition, 1);

      // If bubble exists on upper layer, remove it
      if (existingBubble != null)
      {
        board.RemoveCell(gridPosition, 1);
        Destroy(existingBubble.gameObject);
      }

      existingBubble = board.GetCell(gridPosition, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
      // If bubble exists on lower layer, remove it
      if (existingBubble != null)
      {
        board.RemoveCell(gridPosition, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
        Destroy(existingBubble.gameObject);
      }

      Debug.Log("Setting " + bubble.GetType() + " to layer " + bubble.layer);
      // Assign new bubble to upper layer
      board.SetCell(gridPosition, bubble, 1);
    }
  }
}
