/*
 * PlayMaker action that plays a named clip on the board's mivilin animator. With m_loopAndFinish
 * set, it starts the clip looping and finishes at once. Without an animator, it finishes
 * immediately.
 */
using QuameVio.BubbleShooter;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Bubble Shooter")]
    public class PlaySuperMivilinAnimAction : BubbleShooterAction
    {
        public FsmString m_clipName;
        public FsmBool m_loopAndFinish;

        public override void OnEnter()
        {
            base.OnEnter();
            // 1. Get the mivilin anim from the board
            MivilinBoard mivilinBoard = bubbleShooter.board as MivilinBoard;
            if (null != mivilinBoard)
            {
                if (m_loopAndFinish.Value || null == mivilinBoard.mivilinAnim)
                {
                    if (null != mivilinBoard.mivilinAnim)
                    {
                        mivilinBoard.mivilinAnim.LoopSuperMivilinAnim(m_clipName.Value);
                    }
                    Finish();
                    return;
                }
            }
            // 2. Play the animation
            if (null != mivilinBoard)
            {
                // Finish is passed as the completion callback, so the state machine stays in this
                // action until the clip ends.
                mivilinBoard.mivilinAnim.PlaySuperMivilinAnim(m_clipName.Value, Finish);
            }
        }
    }
}
