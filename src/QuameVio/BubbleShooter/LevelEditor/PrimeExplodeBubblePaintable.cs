/*
 * Level-editor brush that places a PrimeExplodeBubble with the primed state set in the inspector.
 * OnClick gets a fresh bubble from GetBubble. If the clicked cell already holds a bubble of the
 * same type on that layer, the fresh one is destroyed and only the existing bubble's primed flag
 * is overwritten. Otherwise the fresh bubble is placed through SetCell and then given the flag.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
  public class PrimeExplodeBubblePaintable : BubblePaintable
  {
    [SerializeField]
    private bool primed;

    public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
    {
      IBubble xBubble = GetBubble(levelEditor);

      // Check if the bubble is same type
      IBubble xOldBubble = levelEditor.board.GetCell(gridPosition, xBubble.layer);
      if (xOldBubble != null && xOldBubble.bubbleType == xBubble.bubbleType)
      {
        // Destroy the new-regen bubble
        Destroy(xBubble.gameObject);

        // Just set the Prime explode bubble's primed value to new one
        QuameVio.Lannodex.PrimeExplodeBubble xPrimeExplodeBubble = xOldBubble as QuameVio.Lannodex.PrimeExplodeBubble;
        if (xPrimeExplodeBubble == null)
        {
          Debug.LogError("How did we get a matching bubble but it's not a PrimeExplodeBubble?");
          return;
        }

        // Repainting a filled cell keeps the existing bubble and only changes its primed state.
        xPrimeExplodeBubble.primed = primed;
      }
      else
      {
        SetCell(levelEditor.board, gridPosition, xBubble);

        // Primed this mine bubble
        QuameVio.Lannodex.PrimeExplodeBubble xPrimeExplodeBubble = xBubble as QuameVio.Lannodex.PrimeExplodeBubble;
        if (xPrimeExplodeBubble == null)
        {
          Debug.LogError("How are we trying to put down something that is not a PrimeExplodeBubble?");
          return;
        }

        xPrimeExplodeBubble.primed = primed;
      }
    }
  }
}
