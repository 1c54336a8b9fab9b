/*
 * Overwrites InputLocker's static allowed-inputs value with the configured inputToAllow, replacing
 * whatever was allowed before, then finishes immediately.
 */
using QuameVio.BubbleShooter;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class AllowInputInInputLockerAction : CollectionAction
    {
        public InputLocker.Inputs inputToAllow;

        public override void OnEnter()
        {
            base.OnEnter();
            InputLocker.allowedInputs = inputToAllow;
            Finish();
        }
    }
}
