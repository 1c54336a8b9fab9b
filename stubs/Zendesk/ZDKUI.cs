// Stand-in for the Zendesk support SDK's UI: it records that the help center was shown.
using UnityEngine;

public class ZDKUI : MonoBehaviour
{
    /// <summary>Whether the help center is on screen.</summary>
    public static bool IsDisplayed { get; private set; }

    public void DisplayHelpCenter(bool showContactUs)
    {
        IsDisplayed = true;
        Debug.Log("[Zendesk] help center" + (showContactUs ? " with contact us" : ""));
    }

    /// <summary>Host: the player closes the help center.</summary>
    public static void HostClose() { IsDisplayed = false; }
}
