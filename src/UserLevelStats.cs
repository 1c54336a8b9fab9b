/*
 * Gathers per-level play statistics in static fields, resets them in BeginTracking and sends them
 * as one levelComplete custom analytics event in FinishTracking. Coroutines sample the frame rate
 * every quarter second. A PlayerPrefs attempt count goes up after each finish that is not a
 * victory and is included in the event. Quitting in the middle of a level still sends the event
 * with a CLOSED outcome.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class UserLevelStats : MonoBehaviour
{
    /// <summary>
    /// True from BeginTracking until FinishTracking, so each begun level sends at most one event
    /// and quitting only reports a level that has not finished.
    /// </summary>
    private static bool isTracking;
    private static bool isTrackingFPS;
    private static Coroutine s_fpsRoutine;
    public static int bubblesRemaining;
    public static int bubblesUsed;
    public static float currencySpentHard;
    public static int currencySpentSoft;
    public static int secondChancesPurchased;
    public static LevelOutcome levelOutcome;
    /// <summary>
    /// FinishTracking reads attempts into a local variable of the same name, so this field is not
    /// written there.
    /// </summary>
    public static int retryAmount;
    public static float framerate;
    /// <summary>
    /// BeginTracking leaves isHeftyLevel and isMinimapLevel unchanged; FinishTracking clears only
    /// isHeftyLevel, after sending.
    /// </summary>
    public static bool isHeftyLevel;
    public static string heftyLevelDifficulty;
    public static int heftyLevelNumber;
    public static bool isMinimapLevel;
    public static string minimapId;
    public static int minimapLevelNumber;
    public static int superFillAmount;
    public static int superUsedAmount;

//  Events
    public static  bool boostersUsed_aimline;
    public static  bool boostersUsed_aimline_pre;
    public static  bool boostersUsed_extraSwap;
    public static  bool boostersUsed_extraBubbles;
    public static int boostersUsed_superfill; 
    public static int boostersUsed_rainbowBubble;

    public static  bool boostersPurchased_aimline;
    public static  bool boostersPurchased_aimline_pre;
    public static  bool boostersPurchased_extraSwap;
    public static  bool boostersPurchased_extraBubbles;
    public static int boostersPurchased_superfill; 
    public static int boostersPurchased_rainbowBubble;


    /// <summary>
    /// Must be called before FinishTracking, which otherwise logs an error and sends nothing.
    /// Counters go to zero or false and the level labels go to "n/a".
    /// </summary>
    public static void BeginTracking()
    {
        isTracking = true;
        isTrackingFPS = true;
        bubblesRemaining = 0;
        bubblesUsed = 0;
        currencySpentHard = 0;
        currencySpentSoft = 0;
        secondChancesPurchased = 0;
        framerate = 0;
        superFillAmount = 0;
        superUsedAmount = 0; 

        boostersUsed_aimline = false;
        boostersUsed_aimline_pre = false;
        boostersUsed_extraSwap = false;
        boostersUsed_extraBubbles = false;
        boostersUsed_superfill = 0; 
        boostersUsed_rainbowBubble = 0; 

        boostersPurchased_aimline = false;
        boostersPurchased_aimline_pre = false;
        boostersPurchased_extraSwap = false;
        boostersPurchased_extraBubbles = false;
        boostersPurchased_superfill = 0; 
        boostersPurchased_rainbowBubble = 0; 

        //Reset these values
        heftyLevelNumber = 0;
        heftyLevelDifficulty = "n/a";
        minimapLevelNumber = 0;
        minimapId = "n/a";

        // Each call stops the endless loop that the last call started on the runner and starts
        // another; Start adds one for its own object. They all write the same framerate field.
        if (s_fpsRoutine != null)
        {
            CoroutineRunner.Instance.StopCoroutine(s_fpsRoutine);
        }
        s_fpsRoutine = CoroutineRunner.Instance.StartCoroutine(TrackFPS());
    }

    /// <summary>
    /// The coroutines keep looping but stop updating framerate until the next BeginTracking turns
    /// sampling back on.
    /// </summary>
    public static void StopFPS()
    {
        isTrackingFPS = false;
    }

    void Start()
    {
        StartCoroutine(TrackFPS());
    }

    /// <summary>
    /// Rate is frames elapsed divided by real seconds elapsed, rounded; 15 frames in 0.25 seconds
    /// gives 60. The wait uses scaled time but the measurement uses realtimeSinceStartup, so a
    /// lower timeScale lengthens the window without skewing the result. The loop never ends by
    /// itself; only stopping it or destroying its host ends it.
    /// </summary>
    public static IEnumerator TrackFPS()
    {
        while (true)
        {
            int lastFrameCount = Time.frameCount;
            float lastTime = Time.realtimeSinceStartup;

            yield return new WaitForSeconds(0.25f);

            if (isTrackingFPS)
            {
                float deltaTime = Time.realtimeSinceStartup - lastTime;
                int deltaFrames = Time.frameCount - lastFrameCount;
                framerate = Mathf.RoundToInt(deltaFrames / deltaTime);
            }


        }
    }

    public static void FinishTracking(LevelOutcome outcome, bool retried = false)
    {
        if (!isTracking)
        {
            Debug.LogError("Attempting to finalize level tracking before it has begun.");
            return;
        }

        levelOutcome = outcome;
        isTracking = false;

        //Get Number of previous attempts
        int retryAmount = PlayerPrefs.GetInt("currentLevelAttempts", 0);

        // retryAmount is the stored attempt count from before this finish. currencySpentHard is
        // sent as whole hundredths, so 1.99 becomes 199. "amount" carries the latest frame rate
        // sample.
        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            {"bubblesRemaining", bubblesRemaining},
            {"bubblesUsed", bubblesUsed},
             {"currencySpentHard", System.Convert.ToInt32(currencySpentHard * 100)},
            {"currencySpentSoft", currencySpentSoft},
            {"secondChancesPurchased", secondChancesPurchased},
            {"levelOutcome", levelOutcome},
            {"levelRetried", retried},
            {"retryAmount", retryAmount},
            {"isHeftyLevel", isHeftyLevel},
            {"heftyLevelNumer", heftyLevelNumber},
            {"heftyLevelDifficulty", heftyLevelDifficulty},
            {"isMinimapLevel", isMinimapLevel},
            {"minimapId", minimapId},
            {"miniMapLevelNumber", minimapLevelNumber},
            {"superFillAmount", superFillAmount},
            {"superUsedAmount", superUsedAmount},
            
            //  Booster Tracking
            {"boostersUsed_aimline", boostersUsed_aimline},
            {"boostersUsed_aimline_pre", boostersUsed_aimline_pre},
            {"boostersUsed_superfill", boostersUsed_superfill},
            {"boostersUsed_rainbowBubble", boostersUsed_rainbowBubble},
            {"boostersUsed_extraSwap", boostersUsed_extraSwap},
            {"boostersUsed_extraBubbles", boostersUsed_extraBubbles},
            
            {"boostersPurchased_aimline", boostersPurchased_aimline},
            {"boostersPurchased_aimline_pre", boostersPurchased_aimline_pre},
            {"boostersPurchased_superfill", boostersPurchased_superfill},
            {"boostersPurchased_rainbowBubble", boostersPurchased_rainbowBubble},
            {"boostersPurchased_extraSwap", boostersPurchased_extraSwap},
            {"boostersPurchased_extraBubbles", boostersPurchased_extraBubbles},

            {"amount",  framerate},
            {"levelDataGroup",  GameConstants.GetString("LEVEL_DATA_GROUP")},

            {"deviceName",  DeltaDNA.ClientInfo.DeviceName},

        };

        Sony.Analytics.Custom_Event("levelComplete", parameters);

        isHeftyLevel = false;

        //Increment number of tries if the level was unsuccesfull, or reset it if it was successful
        if (levelOutcome != LevelOutcome.VICTORY)
        {
            // Every outcome other than a victory, CLOSED included, adds one attempt for the next
            // event; the victory branch only sends a PassedFriend notification.
            retryAmount++;
            PlayerPrefs.SetInt("currentLevelAttempts", retryAmount);
        }
        else
        {
            TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.PassedFriend);
        }
    }

    void OnApplicationQuit()
    {
        //If we logout of the app in the middle of a level, make sure we finish the tracking still
        if (isTracking)
        {
            FinishTracking(LevelOutcome.CLOSED);
        }
    }
}
