/*
 * Shows a rewards popup and routes its close to one of two endings. PopRewards stores the reward
 * data, sequence type and done callback in fields that the later handlers read, so a second call
 * overwrites the first call's state. Closing without an NPC closes the popup, writes the rewards
 * to the inventory and fires the callback. Closing with an NPC, or a reward that is a single NPC
 * unlock, starts the unlock dialogue FSM instead, and HandleArbitraryNPCUnlockDone must be called
 * later to finish that path.
 */
using System;
using UnityEngine;
using QuameVio.Popups;

namespace QuameVio.Lannodex
{
    public class RewardsSequenceHud : MonoBehaviour
    {
        [SerializeField] private Transform m_coinTarget;
        [SerializeField] private Transform m_heartTarget;
        [SerializeField] private Animator m_heartCollectAnim;
        [SerializeField] private Transform m_boostersTarget;
        [SerializeField] private Animator m_boostersCollectAnim;
        [SerializeField] private CollectionHudManager m_hudManager;

        /// <summary>
        /// Assigned, not added to, in PopRewards, so only the most recent callback is kept.
        /// </summary>
        private event Action RewardSequenceDone;

        private IPopupService m_popupService { get { return NewPopupService.Instance; } }
        private RewardSequenceType m_rewardSequenceType;
        private RewardData m_rewardData;


        /// <summary>
        /// Each early failure calls the caller's callback directly, so the caller is not left
        /// waiting, but no rewards are written to the inventory on those paths.
        /// </summary>
        public void PopRewards(RewardData rewardData, RewardSequenceType sequenceType, string rewardIconId, bool paidToWin, Action rewardSequenceDoneCallback = null)
        {
            m_rewardData = rewardData;

            if (m_popupService == null || m_rewardData == null)
            {
                LogIt.Error(this, "PopRewards experienced a null m_popupService or rewardData");

                if(rewardSequenceDoneCallback != null)
                {
                    rewardSequenceDoneCallback();
                }
                
                return;
            }

            RewardsSequencePopup rewardsSequencePopup = m_popupService.GetPopup<RewardsSequencePopup>("RewardsSequencePopup");
            if (rewardsSequencePopup == null)
            {
                LogIt.Error(this, "PopRewards experienced a null popup");

                if (rewardSequenceDoneCallback != null)
                {
                    rewardSequenceDoneCallback();
                }
                
                return;
            }

            // Removing before adding keeps exactly one subscription per handler when the same
            // popup instance is reused; removing a handler that isn't subscribed does nothing.
            rewardsSequencePopup.closeEventWithoutNPC -= HandleCloseRewardsWithoutNPC;
            rewardsSequencePopup.closeEventWithoutNPC += HandleCloseRewardsWithoutNPC;

            rewardsSequencePopup.closeEventWithNPC -= HandleCloseRewardsWithNPC;
            rewardsSequencePopup.closeEventWithNPC += HandleCloseRewardsWithNPC;

            if(paidToWin)
            {
                BubbleShooter.InputLocker.Reset();
            }

            m_rewardSequenceType = sequenceType;
            RewardSequenceDone = rewardSequenceDoneCallback;

            // Analytics are sent only for PAPAQUEST sequences; questState is null when no
            // PapaQuestService instance exists.
            if( m_rewardSequenceType == RewardSequenceType.PAPAQUEST)
            {
                var questState = PapaQuestService.instance != null ? PapaQuestService.instance.GetCurrentQuestState() : null;
                var rewardId = m_rewardData.id;
                Sony.Analytics.Quest_Event(QuestEffector.REWARDED, questState, rewardId);
            }

            rewardsSequencePopup.SetupPopup(m_rewardData, m_rewardSequenceType, m_hudManager, m_coinTarget, m_heartTarget, m_heartCollectAnim, m_boostersTarget, m_boostersCollectAnim, rewardIconId);

            if (rewardsSequencePopup.movementTarget != null && transform != null)
            {
                rewardsSequencePopup.movementTarget.position = transform.position;
                rewardsSequencePopup.movementTarget.localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);
            }
            else
            {
                LogIt.Error(this, "null movementTarget or transform");
            }


            // A popup that is already active is logged and deactivated before it is opened again.
            if (rewardsSequencePopup.gameObjectActive)
            {
                LogIt.Error(this, "already active");
                rewardsSequencePopup.gameObjectActive = false;
            }


            //if there is an NPC unlock, show that right away
            if (m_rewardData.boosters != null && m_rewardData.boosters.Count == 1)
            {
                // Only a list of exactly one booster takes this shortcut; with two or more
                // entries, an NPC unlock among them goes through the popup like any other reward.
                BoosterTouple theOneReward = m_rewardData.boosters[0];

                if (theOneReward == null)
                {
                    LogIt.Error(this, "theOneReward is null");
                    if (rewardSequenceDoneCallback != null)
                    {
                        rewardSequenceDoneCallback();
                    }

                    return;
                }

                // The popup is never opened on this path. The NPC handler detaches both handlers,
                // closes the popup only if it is on, and then starts the unlock dialogue.
                if (theOneReward.booster == BoosterType.NPCUnlock)
                {
                    HandleCloseRewardsWithNPC(theOneReward.NPCID);
                    return;
                }
            }

            m_popupService.OpenAndCloseOthers(rewardsSequencePopup);
        }

        /// <summary>
        /// Finishes the NPC path, because HandleCloseRewardsWithNPC neither writes rewards nor
        /// fires the done callback itself.
        /// </summary>
        public void HandleArbitraryNPCUnlockDone()
        {
            UpdateRewardsInUserProfile();
            DispatchRewardsSequenceDone();
        }

        private void HandleCloseRewardsWithoutNPC()
        {
            CloseRewardsSequence();
            UpdateRewardsInUserProfile();
            DispatchRewardsSequenceDone();
        }

        private void HandleCloseRewardsWithNPC(string npcId)
        {
            // An empty id is only logged; the dialogue is still started with it.
            if (string.IsNullOrEmpty(npcId))
            {
                LogIt.Error(this, "null npcId");
            }

            CloseRewardsSequence();
            
            PlayMakerFSM arbitraryUnlockFsm;

            var fsmList = PlayMakerFSM.FsmList;
            // The loop does not stop at the first match, so every FSM with this name receives the
            // variables and the event. If none exists, the NPC path ends here with no callback.
            for (int i = 0; i < fsmList.Count; ++i)
            {
                if (fsmList[i].FsmName == "Npc Unlock Dialogue FSM")
                {
                    arbitraryUnlockFsm = fsmList[i];
                    arbitraryUnlockFsm.FsmVariables.FindFsmString("unlockNPC").Value = npcId;
                    // For example, npcId "abc" sets the dialog variable to "Foundabc".
                    arbitraryUnlockFsm.FsmVariables.FindFsmString("unlockNPCDialog").Value = "Found" + npcId;
                    arbitraryUnlockFsm.SendEvent("UnlockArbitraryNPC");
                }
            }
        }

        /// <summary>
        /// Fetches the popup again by name and closes it only if it is on, so this also works when
        /// the NPC shortcut never opened it.
        /// </summary>
        private void CloseRewardsSequence()
        {
            RewardsSequencePopup rewardsSequencePopup = m_popupService.GetPopup<RewardsSequencePopup>("RewardsSequencePopup");
            rewardsSequencePopup.closeEventWithoutNPC -= HandleCloseRewardsWithoutNPC;
            rewardsSequencePopup.closeEventWithNPC -= HandleCloseRewardsWithNPC;

            if(rewardsSequencePopup.isOn == true)
            {
                m_popupService.ClosePopup(rewardsSequencePopup);
            }
        }

        /// <summary>
        /// Reached with no listener when PopRewards was given a null callback; that case is logged
        /// instead of invoking a null delegate.
        /// </summary>
        private void DispatchRewardsSequenceDone()
        {
            if (RewardSequenceDone == null)
            {
                LogIt.Error(this, "Wanted to announce RewardSequenceDone but no one is listening.");
                return;
            }
            
            RewardSequenceDone();
        }

        private void UpdateRewardsInUserProfile()
        {
            RewardSystem.UpdateRewardDataInInventory(m_rewardData, m_rewardSequenceType);
        }
    }
}
