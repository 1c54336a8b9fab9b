/*
 * Pans the placemat to the current mission's giver mivilin and finishes when the pan's callback
 * runs; drag scrolling is disabled once the pan starts. A missing mission or an empty giver id is
 * logged, and the action finishes at once.
 */
namespace QuameVio.Lannodex
{
    using HutongGames.PlayMaker;
    
    [ActionCategory("Collection")]
    public class PanToMissionGiverAction : CollectionAction 
    {
        public override void OnEnter()
        {
            base.OnEnter();
            string missionGiverNpcId = GetMissionGiverNpcId();
            
            if (string.IsNullOrEmpty(missionGiverNpcId))
            {
                LogIt.Error("PanToMissionGiverAction", "null or empty npcId");
                Finish();
                return;
            }
            
            // Finish is passed as the completion callback, so the state stays active for the
            // length of the pan.
            placematPresenter.PanTo(missionGiverNpcId, this.Finish);
            placematPresenter.DisableScrollRectDragging();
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
