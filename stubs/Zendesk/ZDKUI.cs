// Stand-in for the Zendesk support SDK's UI: it records that the help center was shown; Android back closes it.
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

    /// <summary>Host: the help center closes (a new world).</summary>
    public static void HostClose() { IsDisplayed = false; }

    /// <summary>Android back goes to the help center on screen (after the game's own Update has seen it displayed) and closes it.</summary>
    void LateUpdate()
    {
        if (Input.GetKeyUp(KeyCode.Escape)) IsDisplayed = false;
    }
}
