/*
 * Spawns coin bags through the shared CoinBagController reference and then finishes the action
 * immediately.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class CoinMineAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            CoinBagController.SpawnCoinBags();
            Finish();
        }
    }
}
