/*
 * A PlayMaker action that branches on whether the current mission's giver mivilin is available in
 * the placemat's current location. It reads the giver id from the mission service, asks the
 * placemat presenter about that id, and fires yesEvent or noEvent. A missing mission or an empty
 * giver id goes straight to noEvent.
 */
namespace QuameVio.Lannodex
{
    using HutongGames.PlayMaker;
    
    [ActionCategory("Collection")]
    public class IsMissionGiverMivilinAvailableOnPlacematAction : CollectionAction 
    {
        public FsmEvent yesEvent;
        public FsmEvent noEvent;
        
        public override void OnEnter()
        {
            base.OnEnter();
            
            // Null when there is no current mission; the helper logs that case before returning.
            string missionGiverNpcId = GetMissionGiverNpcId();
            if (!string.IsNullOrEmpty(missionGiverNpcId))
            {
                if (this.placematPresenter.IsMivilinAvailableInCurrentLocation(missionGiverNpcId))
                {
                    this.Fsm.Event(yesEvent);
                }
                else
                {
                    this.Fsm.Event(noEvent);
                }
            }
            else
            {
                this.Fsm.Event(noEvent);
            }

            // Reached on every path, after whichever event was fired.
            Finish();
        }
        
        private string GetMissionGiverNpcId()
        {
            MissionInfo missionInfo = missionService.GetCurrentMissionInfo();
            if (missionInfo == null)
            {
                LogIt.Error("PanToMissionGiverAction", "null newMission");
                return null;
            }
            return missionInfo.missionGiverMivilinId;
        }
        
    }
}
