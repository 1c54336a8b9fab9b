/*
 * Moves the collection scene to the player's current collection location as a coroutine. When
 * isInstant is set and the initial location FTUE is not yet completed, the location is first
 * forced to the village. The routine clears placemat NPCs, updates the location, swaps the
 * background and fades in. Only the non-instant mode fades out first and repositions NPCs
 * afterward.
 */
using System.Collections;
using QuameVio.Lannodex;

public class ChangeCollectionLocationBackgroundAction : CollectionAction
{
    public bool isInstant = false;

    public override void OnEnter()
    {
        if (isInstant && !saveService.playerData.completedFtues.Contains("INITIAL_LOCATION_FTUE"))
        {
            // Start implicitly in the main town for the initial location FTUE
            saveService.playerData.CurrentCollectionLocationId = "villageLocation";
        }

        StartCoroutine(BackgroundChangeRoutine());
    }

    private IEnumerator BackgroundChangeRoutine()
    {
        if (!isInstant)
        {
            yield return StartCoroutine(CollectionViewModel.FadeToBlackRoutine());
        }

        placematPresenter.StopRepositioning();
        placematPresenter.RemoveAllNpcs();
        placematPresenter.StopAllCoroutines();

        placematPresenter.UpdateCurrentLocation(saveService.playerData.CurrentCollectionLocationId);
        string newBackgroundId = saveService.playerData.CurrentCollectionLocationId;
        yield return StartCoroutine(CollectionViewModel.ChangeBackgroundRoutine(newBackgroundId));

        yield return StartCoroutine(CollectionViewModel.FadeFromBlackRoutine());

        if (!isInstant)
        {
            placematPresenter.RepositionNpcs();
            placematPresenter.Touch();
        }

        CoinBagController.SpawnCoinBags();

        // Waits one frame after spawning the coin bags before finishing the action.
        yield return null;
        Finish();
    }
}
