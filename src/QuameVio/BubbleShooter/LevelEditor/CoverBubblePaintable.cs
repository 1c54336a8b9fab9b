/*
 * Level-editor brush that places a cover bubble only where a ColoredBubble already holds the
 * default layer. It then writes the new bubble to the cover bubble's own layer and replaces
 * anything that already sits on that layer. The colored bubble underneath is left in place.
 */
#region

using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using UnityEngine;

#endregion

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class CoverBubblePaintable : BubblePaintable
    {
        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            Debug.Log("CoverBubblePaintable.OnClick(" + levelEditor + ", " + gridPosition + ") is running.");
            // The check reads the default layer, not the layer being painted. A cell that is empty
            // there, or that holds a bubble that is not a ColoredBubble, gets no cover.
            var existingBubble = levelEditor.board.GetCell(gridPosition, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
            var existingColoredBubble = existingBubble as ColoredBubble;
            if (existingColoredBubble == null)
            {
                Debug.Log(System.DateTimeOffset.Now.ToString("T") + " CoverBubblePaintable could not find a regular " +
                          "colored bubble to cover.");
                return;
            }

            var bubble = GetBubble(levelEditor);
            if (bubble == null)
            {
                Debug.LogError("Unable to get bubble type " + bubbleType);
                return;
            }

            SetCell(levelEditor.board, gridPosition, bubble);
        }

        /// <summary>
        /// An existing bubble on the target layer is removed from the board before its GameObject
        /// is destroyed, so the board holds no entry for a destroyed object.
        /// </summary>
        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
        {
            Debug.Log("CoverBubblePaintable is going to try to paint on the level editor. Checking for bubble at layer " +
                      bubble.layer);
            // bubble.layer is used throughout, so for a CoverBubble (layer 1) the colored bubble
            // on layer 0 is never touched.
            var existingBubble = board.GetCell(gridPosition, bubble.layer);
            Debug.Log("CoverBubblePaintable found existing bubble " + existingBubble + " at " + gridPosition);
            if (existingBubble != null)
            {
                Debug.Log("Removing existing from layer " + bubble.layer);
                board.RemoveCell(gridPosition, bubble.layer);

                Debug.Log("Destroying the old bubble art.");
                Object.Destroy(existingBubble.gameObject);
            }

            Debug.Log("Setting " + bubble.GetType() + " to layer " + bubble.layer);
            board.SetCell(gridPosition, bubble, bubble.layer);
        }
    }
}
