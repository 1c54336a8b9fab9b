using System;
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds.Api;

using UnityEngine;

using QuameVio.Lannodex;

// The "Advertising" class is a glue code MonoBehaviour designed to standardize
// mobile game ads.
// 
// It should be globally accessible in a singleton object in the game and initialized
// at runtime.

namespace Sony {
  public class Advertising : MonoBehaviour {
    /* *** FIELDS *** */

    // Display Rules
    AdDisplayRules adDisplayRules;
    AdLocation adLocation;

    // Rewarded Video State Tracker
    private enum AdLoadStatus {
      UNLOADED,
      LOADING,
      LOADED
    }
    AdLoadStatus rewardedAdState;

    // Rewarded Video Callbacks and Helpers
    Action onRewardedAdClosed;
    Action onRewardedAdWatched;
    float userSavedVolume = 1.0f;     //the volume the user has set the background music, before setting it to 0 for ads

    // Rewarded Video IDs
    RewardBasedVideoAd currentRewardedAd;
    string rewardedId = "ca-app-pub-0000000000000000/0000000000";
    int requestAttempts;

    // Save Service
    LannodexSaveService SaveService {
      get {
        return LannodexSaveService.Instance;
      }
    }

    #region Singleton
    static Advertising instance;

    string currentAdReward;

    public void Init()
    {
      // The first caller keeps the singleton, and later Init calls leave it unchanged.
      if (instance != null)
      {
        return;
      }

      // Initialize Singleton
      instance = this;
    }

    #endregion

    #region Static Methods

    // Called once during load, but before rewardedVideoReady is accessed
    public static void SetDisplayRulesAndInitRewardedVideo(AdDisplayRules rules) {
      // Requires Init to have run first. Instance is null until then and this line would throw.
      instance.adDisplayRules = rules;

      // Only start running the maintenance loop if there are rewarded ads possible to display
      if (instance.adDisplayRules.allowIngameBooster || instance.adDisplayRules.allowOutOfHearts || instance.adDisplayRules.allowPrelevelBooster || instance.adDisplayRules.allowSecondChance) {
        instance.StartCoroutine(instance.MaintainRewardedVideo());
      } else {
        SonyLog.Log(instance, "No rewarded ad placements enabled. Not starting rewarded ad service.");
        instance.LogAnalyticsEvent(AdEventType.DEBUG, null, "No placements enabled.");
      }
    }

    // Separate coroutine to maintain the state of the rewarded video as it shows
    IEnumerator MaintainRewardedVideo() {
      //wait until we have save service and cloudSync is successful before running this code
      bool doContinue = false;

      rewardedAdState = AdLoadStatus.UNLOADED;
      // RewardBasedVideoAd is a shared plugin instance. Handlers are attached once here, and
      // starting this coroutine again would attach them twice.
      currentRewardedAd = RewardBasedVideoAd.Instance;

      AssignCallbacksToRewarded();

      // All gating reads playerData, so nothing is checked until cloud sync has completed and save
      // data exists.
      while(!LannodexSaveService.cloudSyncSuccessful || SaveService == null || SaveService.playerData == null) {
        yield return new WaitForSeconds(5.123f);
      }

      // Install time and today's view count are read once. If either check fails, the coroutine
      // ends and no video loads until it is started again.
      TimeSpan timeSinceInstall = DateTime.Now - SaveService.playerData.timeOfInstall;

      DateTimeOffset dateOfLastView = SaveService.playerData.rvLastViewTime;
      // The count only carries over when the last view was on today's calendar date. Otherwise it
      // is treated as 0, matching the reset in HandleRewardedAdRewarded.
      int viewsToday = dateOfLastView.Date == DateTimeOffset.Now.Date
                          ? SaveService.playerData.rvViewsToday
                          : 0;

      // Check query-once rules
      while (!doContinue) {
        if (SaveService != null && SaveService.playerData != null) {
          if (timeSinceInstall.TotalHours < adDisplayRules.minHrsSinceInstallToView) {
            SonyLog.Log(this, "User has not had the game installed long enough for ads. Current install time: " + timeSinceInstall.TotalHours + ". Required install time: " + adDisplayRules.minHrsSinceInstallToView);
            LogAnalyticsEvent(AdEventType.DEBUG, null, "Install time requirement not reached.");
            yield break;
          } else if (viewsToday >= adDisplayRules.sharedViewsPerDay) {
            SonyLog.Log(this, "Too many rewarded ad views for one day. Views: " + viewsToday + ". Limit: " + adDisplayRules.sharedViewsPerDay + ".");
            LogAnalyticsEvent(AdEventType.DEBUG, null, "View limit reached.");
            yield break;
          }
          doContinue = true;
        } else {
          yield return new WaitForSeconds(1.47f);
        }
      }

      // then, wait until rewarded video can load again forever upon rechecks
      doContinue = false;
      // duplicate checker for booster availability
      while (!doContinue) {
        if (SaveService != null && SaveService.playerData != null) {
          // No videos if a booster has been in use, but not been used AND there is a set last booster
          if (SaveService.playerData.rvLastBoosterUsed == false && SaveService.playerData.rvLastBoosterType != BoosterType.None) {
            SonyLog.Log(this, "Previous booster unused. Delaying ads. Booster to use: " + SaveService.playerData.rvLastBoosterType);
            LogAnalyticsEvent(AdEventType.DEBUG, null, "Previously rewarded booster unused.");
            // The booster and level gates are polled every few seconds until both pass. After that
            // they are not checked again.
            yield return new WaitForSeconds(5.16f);
          } else if (adDisplayRules.minimumLevel > SaveService.playerData.lastLevelCompleted) {
            // Do not load remaining rewarded videos if they have not completed the minimum level
            SonyLog.Log(this, "Not past required level of " + adDisplayRules.minimumLevel + " yet. Can't show ads.");
            yield return new WaitForSeconds(5.98f);
          } else {
            doContinue = true;
          }
        } else {
          yield return new WaitForSeconds(1.32f);
        }
      }

      while (true) {
        if(SaveService != null && SaveService.playerData != null) {
          // Is the time right to show an ad?
          if (DateTimeOffset.Now >= SaveService.playerData.rvLastViewTime.AddMinutes(adDisplayRules.sharedTimer)) {
            // Load new video and check if it succeeded
            if (rewardedAdState == AdLoadStatus.UNLOADED) {
              SonyLog.Log(this, "All conditions met. Rewarded video now loading.");
              rewardedAdState = AdLoadStatus.LOADING;
              bool forChild = CoppaCompliance.underThirteen;
              var builder = new AdRequest.Builder()
                  .TagForChildDirectedTreatment(forChild);
              AdRequest request = builder.Build();
              // On a bad request the state stays LOADING, so after the retry delay the load block
              // is skipped and the wait loop spins forever.
              if (request == null || currentRewardedAd == null || string.IsNullOrEmpty(rewardedId)) {
                SonyLog.Error(this, "Null request or currentRewardedAd or missing rewardedId");
                yield return new WaitForSeconds(15);
                continue;
              }
              currentRewardedAd.LoadAd(request, rewardedId);
              // Counts loads since the last success. The count is sent with the LOADED event and
              // then cleared, so a failure alone does not reset it.
              ++requestAttempts;
            }
            // Wait until finished loading before checking if current video is available
            while (rewardedAdState == AdLoadStatus.LOADING || rewardedAdState == AdLoadStatus.LOADED) {
              yield return new WaitForSeconds(1);
            }
          } else {
            SonyLog.Log(this, "Not yet past timer cooldown. Time remaining: " + (SaveService.playerData.rvLastViewTime.AddMinutes(adDisplayRules.sharedTimer) - DateTimeOffset.Now).TotalMinutes + " minutes.");
          }
        }
        yield return new WaitForSeconds(5f);
      }
    }

    public static bool IsVideoReadyAndAvailable(AdLocation location) {
      // A video must be loaded and the placement must be enabled. Unlisted locations return false.
      if (instance.rewardedAdState != AdLoadStatus.LOADED) return false;

      switch (location) {
        case AdLocation.INGAMEBOOSTER:
          SonyLog.Log(instance, "Seeing if we have an ad video ready. location: " + location.ToString() + ", allowIngameBooster: " + instance.adDisplayRules.allowIngameBooster);
          return instance.adDisplayRules.allowIngameBooster;
        case AdLocation.OUTOFHEARTS:
          SonyLog.Log(instance, "Seeing if we have an ad video ready. location: " + location.ToString() + ", allowOutOfHearts: " + instance.adDisplayRules.allowOutOfHearts);
          return instance.adDisplayRules.allowOutOfHearts;
        case AdLocation.PRELEVELBOOSTER:
        // The random pre-level booster shares the pre-level placement flag.
        case AdLocation.PRERANDOMBOOSTER:
          SonyLog.Log(instance, "Seeing if we have an ad video ready. location: " + location.ToString() + ", allowPrelevelBooster: " + instance.adDisplayRules.allowPrelevelBooster);
          return instance.adDisplayRules.allowPrelevelBooster;
        case AdLocation.SECONDCHANCE:
          SonyLog.Log(instance, "Seeing if we have an ad video ready. location: " + location.ToString() + ", allowSecondChance: " + instance.adDisplayRules.allowSecondChance);
          return instance.adDisplayRules.allowSecondChance;
      }
      return false;
    }

    public static void ShowRewardedVideo(AdLocation location, string reward, Action onWatched, Action onClosed) {
      // Checks the plugin's own loaded flag, not rewardedAdState, so callers should check
      // IsVideoReadyAndAvailable first.
      if (!instance.currentRewardedAd.IsLoaded()) {
        SonyLog.Warning(instance, "Cannot show rewarded video; there is no video loaded. Please check against IsRewardedVideoReady before calling ShowRewardedVideo.");
        return;
      }

      //turn bg music down during ads
      instance.userSavedVolume = AudioManager.instance.bgmVolume;
      AudioManager.instance.SetBackgroundMusicVolume(0);

      // Callbacks from an earlier show are dropped, so each show fires only its own onWatched and
      // onClosed.
      instance.ClearCallbacks();

      instance.adLocation = location;
      instance.onRewardedAdClosed += onClosed;
      instance.onRewardedAdWatched += onWatched;
      instance.currentAdReward = reward;

      instance.currentRewardedAd.Show();
    }

    #endregion

    #region Event Handlers
    void HandleRewardedAdLoaded(object sender, EventArgs args) {
      SonyLog.Log(this, "Rewarded video loaded.");
      rewardedAdState = AdLoadStatus.LOADED;
      // The attempt count goes in the error field, because LogAnalyticsEvent has no other
      // free-text slot.
      LogAnalyticsEvent(AdEventType.LOADED, null, requestAttempts.ToString());
      requestAttempts = 0;
    }

    void HandleRewardedAdFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
      SonyLog.Log(this, "Rewarded video failed to load. Error: " + args.Message);
      rewardedAdState = AdLoadStatus.UNLOADED;
      LogAnalyticsEvent(AdEventType.FAILED, null, args.Message);
    }

    void HandleRewardedAdOpened(object sender, EventArgs args) {
    }

    void HandleRewardedAdClosed(object sender, EventArgs args) {
      StartCoroutine(HandleRewardedAdClosedCR());
    }

    IEnumerator HandleRewardedAdClosedCR() {
      //fixes pt subsequent ad rewarded multiple times
      yield return null;
      // Three yielded frames delay the close handling, so callbacks set by a ShowRewardedVideo
      // call in the same frames are not run twice.
      yield return null;
      yield return null;

      if (onRewardedAdClosed != null) {
        onRewardedAdClosed();
      }
      // Resetting to UNLOADED after the close callback is what lets MaintainRewardedVideo leave
      // its wait loop and request the next video.
      rewardedAdState = AdLoadStatus.UNLOADED;
      AudioManager.instance.SetBackgroundMusicVolume(userSavedVolume);
    }

    void HandleRewardedAdLeavingApplication(object sender, EventArgs args) {
    }

    void HandleRewardedAdStarted(object sender, EventArgs args) {
      LogAnalyticsEvent(AdEventType.STARTED, currentAdReward);
    }

    void HandleRewardedAdRewarded(object sender, Reward args) {
      // The watched callback runs before the view is recorded and saved, so it sees the previous
      // view time and count.
      if (onRewardedAdWatched != null) {
        onRewardedAdWatched();
      }

      // Resets the daily count on the first reward of a new date before incrementing, so the first
      // view of the day stores 1.
      if (SaveService.playerData.rvLastViewTime.Date != DateTimeOffset.Now.Date) {
        SaveService.playerData.rvViewsToday = 0;
      }
      SaveService.playerData.rvLastViewTime = DateTimeOffset.Now;
      SaveService.playerData.rvViewsToday++;
      SaveService.Save();

      LogAnalyticsEvent(AdEventType.REWARDED, currentAdReward);
    }
    #endregion

    #region Private Methods
    void AssignCallbacksToRewarded() {
      if (currentRewardedAd == null) {
        SonyLog.Error(this, "Null currentRewardedAd");
        return;
      }

      currentRewardedAd.OnAdLoaded += HandleRewardedAdLoaded;
      currentRewardedAd.OnAdFailedToLoad += HandleRewardedAdFailedToLoad;
      currentRewardedAd.OnAdOpening += HandleRewardedAdOpened;
      currentRewardedAd.OnAdClosed += HandleRewardedAdClosed;
      currentRewardedAd.OnAdLeavingApplication += HandleRewardedAdLeavingApplication;
      currentRewardedAd.OnAdStarted += HandleRewardedAdStarted;
      currentRewardedAd.OnAdRewarded += HandleRewardedAdRewarded;
    }

    void ClearCallbacks() {
      onRewardedAdClosed = null;
      onRewardedAdWatched = null;
    }
    #endregion

    #region Coding Analytics
    private enum AdEventType {
      FAILED = 0,     //NOT VIEWED, possible cause: ad could not be shown due to network error or no ads available
      LOADED = 1,     //NOT VIEWED, possible cause: amount of time it took for a ad to be returned to unity program through sdk plugin
      STARTED = 2,
      REWARDED = 3,   //VIEWED
      DEBUG = 4,      //NOT VIEWED
    }

    private void LogAnalyticsEvent(AdEventType triggerType, string rewardType = null, string error = null) {
      Dictionary<string, object> eventParams = new Dictionary<string, object>();
      // AdType
      eventParams.Add("adLocation", adLocation.ToString());
      // ActionTrigger
      eventParams.Add("adEventTrigger", triggerType.ToString());
      // Optionally add adReward or error
      if (!string.IsNullOrEmpty(rewardType)) eventParams.Add("adReward", rewardType);
      if (!string.IsNullOrEmpty(error)) eventParams.Add("adError", error);
      // Send off analytics event
      Analytics.Custom_Event("advertising", eventParams);
    }
    #endregion
  }
}
