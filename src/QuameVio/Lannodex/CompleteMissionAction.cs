/*
 * Completes the mission service's current mission through its own logic and then finishes
 * immediately.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class CompleteMissionAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            missionService.CompleteCurrentMission();
            Finish();
        }
    }
}
