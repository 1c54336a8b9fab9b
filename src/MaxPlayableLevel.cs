using UnityEngine;

/// <summary>
/// Provides convenient access to an amount of levels that the user is allowed to play through in the current version of the client.
/// </summary>
public static class MaxPlayableLevel
{
    /// <summary>
    /// Clamps the level cap to the range from LevelsUnlockedOnPublish up to the client's bundled
    /// maximum.
    /// </summary>
    const string LOG_KEY = "MaxPlayableLevel";

    // This file is included in the project, and so levels up to but NOT including this index are unlocked.
    public const int MaxLevelNumberIncludedWithClient = 730;
    public const int LevelsUnlockedOnPublish = 640;

    /// <summary>
    /// Cautiously returns MaxLevelNumberIncludedWithClient or less, taking into account what value has been downloaded from the Swrve level pack.
    /// </summary>
    public static int MaxLevelNumber
    {
        get
        {
            /// Calling GameConstants.GetMaxLevel() available depends on the load order.
            /// if we try to access GameConstants.GetMaxLevel() too early in the load order, we will
            /// get back 0 which will mean that the max level is 0, no matter much how Swrve tried
            /// to set the correct max level after the download the Swrve level packs. If we
            /// after GameConstants.GetMaxLevel() and the result is 0, we should flag it
            /// as a possible load order problem.

            int maxLevelFromSwrve = GameConstants.GetMaxLevel();
            LogIt.Log(LOG_KEY, "maxLevelFromSwrve: " + maxLevelFromSwrve);

            // The downloaded value can only lower the cap, never raise it above 730. For example,
            // Swrve 700 gives 700, and Swrve 900 gives 730.
            int result = Mathf.Min(MaxLevelNumberIncludedWithClient, maxLevelFromSwrve);

            // A too-early read where GetMaxLevel returns 0 ends here, so the floor of 640 always
            // applies.
            if (result < LevelsUnlockedOnPublish)
            {
                LogIt.Warn(LOG_KEY,"maxLevel " + result + " is expected to be higher than " + LevelsUnlockedOnPublish);
                result = LevelsUnlockedOnPublish;
            }

            return result;
        }
    }
}
