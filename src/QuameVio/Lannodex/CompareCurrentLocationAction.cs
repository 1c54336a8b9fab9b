/*
 * Sends trueEvent when the saved current location id equals compareToLocation by ordinal string
 * comparison, otherwise falseEvent. It never calls Finish, leaving the state change to the sent
 * event.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class CompareCurrentLocationAction : CollectionAction
    {
        public FsmEvent trueEvent;
        public FsmEvent falseEvent;
        public string compareToLocation = string.Empty;
        
        public override void OnEnter()
        {
            base.OnEnter();

            if (saveService.playerData.CurrentCollectionLocationId == compareToLocation)
            {
                Fsm.Event(trueEvent);
            }
            else
            {
                Fsm.Event(falseEvent);
            }
        }
    }
}
