/*
 * A PlayMaker action that reads missionService.missionIsInProgress once on entry and fires
 * yesEvent when it is true, noEvent otherwise.
 */
namespace QuameVio.Lannodex
{
    using HutongGames.PlayMaker;
    
    [ActionCategory("Collection")]
    public class IsMissionInProgressAction : CollectionAction 
    {
        public FsmEvent yesEvent;
        public FsmEvent noEvent;
        
        public override void OnEnter()
        {
            base.OnEnter();
            if (missionService.missionIsInProgress)
            {
                this.Fsm.Event(yesEvent);
            }
            else
            {
                this.Fsm.Event(noEvent);
            }
        }
        
    }
}
