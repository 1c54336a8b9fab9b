using System.Collections;
using UnityEngine;

public partial class CollectionStarter : MonoBehaviour
{
    public void Start()
    {
        StartCoroutine(CollectionStartRoutine());
    }

    private IEnumerator CollectionStartRoutine()
    {
        // The find-mivilin popup only follows the progress popup, and only when every item was just
        // collected.
        if (GetMainMissionIsInProgress())
        {
            if (GetItemsWereJustCollected())
            {
                // Show the player their new progress in the level where they started the mission
                yield return StartCoroutine(ShowItemMissionProgress());

                if (GetAllItemsWereJustCollected())
                {
                    yield return StartCoroutine(ShowFindMivilinPopup());
                }
            }
            else
            {
                // The player's mission is still in progress, show nothing
                yield break;
            }
        }
        else
        {
            // The player has just collected their first level's worth of items and should be introduced to the ending of the mission system
            yield return StartCoroutine(ShowNewMainMissionPopup());
        }
    }
}
