using System;
using System.Collections;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;

/// <summary>
/// The mission half of the collection start: the main mission is the mission service's current
/// mission; its items were just collected when the level won last left a character to award, and
/// all of them when that character is the mission's own.
/// </summary>
public partial class CollectionStarter
{
    [SerializeField]
    private MissionService m_missionService;

    [SerializeField]
    private CollectionHudManager m_hud;

    private static LannodexPlayerData playerData
    {
        get { return LannodexSaveService.Instance.playerData; }
    }

    private bool GetMainMissionIsInProgress()
    {
        return m_missionService.missionIsInProgress;
    }

    private bool GetItemsWereJustCollected()
    {
        return !string.IsNullOrEmpty(playerData.missionNpcNotYetAwarded);
    }

    private bool GetAllItemsWereJustCollected()
    {
        MissionInfo mission = m_missionService.GetCurrentMissionInfo();
        return mission != null && mission.unlocksMivilinId == playerData.missionNpcNotYetAwarded;
    }

    private IEnumerator ShowItemMissionProgress()
    {
        return ShowUntilClosed("MissionProgressPopup");
    }

    private IEnumerator ShowFindMivilinPopup()
    {
        return ShowUntilClosed("FindMivilinPopup");
    }

    /// <summary>The new mission's popup; its Play closes it and plays the next level, as the HUD's Play does (while Play is locked, it does nothing).</summary>
    private IEnumerator ShowNewMainMissionPopup()
    {
        MissionPopup popup = NewPopupService.Instance.GetPopup<MissionPopup>("MissionPopup");
        bool played = false;
        Action play = () =>
        {
            if (InputLocker.IsLocked(InputLocker.Inputs.PLAY_LEVEL))
            {
                return;
            }
            played = true;
            NewPopupService.Instance.ClosePopup(popup);
            m_hud.HandleGameplayRequested();
        };
        popup.PlayEvent += play;
        yield return ShowUntilClosed("MissionPopup", () => played);
        popup.PlayEvent -= play;
    }

    /// <summary>
    /// Opens the popup of that name and waits until the player closes it, or until ended is true.
    /// Another popup opened over it in the meantime waits in the queue until then.
    /// </summary>
    private static IEnumerator ShowUntilClosed(string key, Func<bool> ended = null)
    {
        IPopupService popupService = NewPopupService.Instance;
        ClosePopup popup = popupService.GetPopup<ClosePopup>(key);
        if (popup == null)
        {
            yield break;
        }
        bool closed = false;
        popup.CloseOnNextClose(popupService, () => closed = true);
        while (!closed && (ended == null || !ended()))
        {
            if (!popup.isOn)
            {
                popupService.OpenAndGoToFrontOfQueue(popup);
            }
            yield return null;
        }
    }
}
