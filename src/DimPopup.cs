/*
 * Animated popup that sets isOn to false as its outro begins; its outro end does nothing.
 */
using QuameVio.BubbleShooter;

public class DimPopup : AnimatorPopup
{
    protected override void OnOutroStart()
    {
        isOn = false;
    }

    protected override void OnOutroEnd()
    {
    }
}
