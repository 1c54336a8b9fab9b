using System.Collections;
using UnityEngine;

using QuameVio.BubbleShooter;
using QuameVio.Lannodex;

//! Reload Collection scene if the data outside of it changes.
public class ReloadOnNewDailyGift : MonoBehaviour
{
    //! set to true after cheating reported once to keep from spamming reports.
    static bool cheatingReported = false;

    //! do the checking
    internal void CheckForNewDailyGift(CollectionHudManager hud)
    {
        StartCoroutine(CheckForReloadRoutine(hud));
    }

    //! Reload Scene when dailyGiftDay goes above the expectation
    IEnumerator CheckForReloadRoutine(CollectionHudManager hud)
    {
        var saveService = LannodexSaveService.Instance;

        // Without save data or the HUD there is no streak to compare against, so polling never
        // starts.
        if (saveService == null || saveService.playerData == null || hud == null)
        {
            LogIt.Error(this, "missing playerData or hud");
            yield break;
        }
        // note: guaranteed not null per above
        int initialDay = saveService.playerData.dailyGiftStreak;

        while (saveService.playerData != null)
        {
            // done relying on services here
            if (hud.IsGameLaunching)
                yield break;

			// note: guaranteed not null per above
		    var newDailyGiftDay = saveService.playerData.GetDailyGiftDay(); 
            if(newDailyGiftDay != null)
            {
                // A due day at or below the starting streak is not a new gift; it is logged once
                // per session through the static flag.
                if(newDailyGiftDay.Value <= initialDay)
                {
                    if(! cheatingReported)
                    {
                        LogIt.Error(this, "How do we have a newDailyGiftDay of " + newDailyGiftDay.Value +
							" but our streak was originally already bigger at " + initialDay + "?");
                        cheatingReported = true;
                    }
                }
                else
                {
                    // note: we dont dim/fade because I wanted to just reassure we were intending to do this
					//    rather than some failure case.
                    LogIt.Log(this, "Reloading due to a new Daily Gift day.");
                    // Stops polling right after the reload, since this object goes away with the
                    // scene.
                    ReloadCollectionScene();
                    yield break;
                }
            }

            // check every second - we dont expect the data to instigate a reload regularly
            yield return new WaitForSeconds(1);
        }
    }

    private void ReloadCollectionScene()
    {
        LoadingScreen.LoadLevel("Collection");
    }
}
