/*
 * Level-editor brush that puts down a three-way blast bubble using the blast index and rotation
 * direction set in the inspector. If the clicked cell already holds a bubble of the same type on
 * the same layer, it reconfigures that bubble instead of replacing it. In both cases the values
 * are written before UpdateTheArt, so the art turns to match them.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class ThreeWayBlastBubblePaintable : BubblePaintable
    {
        // Where 0 = UpLeft and UpRight, 1 = Right and DownRight, 2 = Left and DownLeft
        [SerializeField]
        private int m_blastIndex;
        /// <summary>
        /// Passed to RotationDirection, whose setter turns 0 into 1 and clamps other values into
        /// -1..1, so 5 is stored as 1.
        /// </summary>
        [SerializeField]
        private int m_rotationDirection;
        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            IBubble bubbleToPaint = GetBubble(levelEditor);
            IBubble bubbleCurrentlyOnBoard = levelEditor.board.GetCell(gridPosition, bubbleToPaint.layer);

            // 1st check if we're trying to paint the same type onto the same bubble
            if (null != bubbleCurrentlyOnBoard && bubbleCurrentlyOnBoard.bubbleType == bubbleToPaint.bubbleType)
            {
                // The newly created bubble is not needed when the existing one is reused, so it is
                // destroyed before the existing bubble is reconfigured.
                Object.Destroy(bubbleToPaint.gameObject);
                Lannodex.ThreeWayBlastBubble blastBubble = bubbleCurrentlyOnBoard as Lannodex.ThreeWayBlastBubble;
                if (null == blastBubble)
                {
                    Debug.LogError("How did we get a matching bubble but it's not a ThreeWayBlastBubble?");
                    return;
                }
                blastBubble.BlastIndex = m_blastIndex;
                blastBubble.RotationDirection = m_rotationDirection;
                blastBubble.UpdateTheArt();
                return;
            }

            // 2. We're not painting onto a matching bubble, so paint.
            SetCell(levelEditor.board, gridPosition, bubbleToPaint);
            Lannodex.ThreeWayBlastBubble blastToPaint = bubbleToPaint as Lannodex.ThreeWayBlastBubble;
            if (null == blastToPaint)
            {
                Debug.LogError("How are we trying to put down something that is not a ThreeWayBlastBubble?");
                return;
            }
            // UpdateTheArt may rewrite BlastIndex. With a negative rotation, -1 becomes 2. With a
            // positive rotation, any index other than -1, 0 or 1 becomes -1.
            blastToPaint.BlastIndex = m_blastIndex;
            blastToPaint.RotationDirection = m_rotationDirection;
            blastToPaint.UpdateTheArt();
        }
    }
}
