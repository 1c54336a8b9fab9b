/*
 * Runs only the base OnEnter and finishes at once, adding no behavior of its own.
 */
using HutongGames.PlayMaker;
namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class AnnounceStateNameAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            Finish();
        }
    }
}
