/*
 * Holds one named set of rewards that can be looked up by id or reordered in place. Sort first
 * bubble-sorts by id using RewardData's comparer, then bubble-sorts again by pool. Because the
 * second pass swaps only on a strict difference, rewards that share a pool keep their id order.
 */
using System.Collections.Generic;

[System.Serializable]
public class RewardCohort
{
    public bool drawer;

    public string name = "CONTROL";
    public List<RewardData> rewards = new List<RewardData>();

    /// <summary>
    /// Scans the list in order and returns the first reward whose id matches; an empty list or no
    /// match gives null with a warning.
    /// </summary>
    public RewardData GetReward(string rewardID)
    {
        if (rewards == null || rewards.Count <= 0)
        {
            LogIt.Warn("MissionDatabase doesn't seem to have any MissionInfos.");
            return null;
        }

        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i].id == rewardID)
            {
                return rewards[i];
            }
        }

        LogIt.Warn("Cannot find MissionInfo for " + rewardID);
        return null;
    }

    public void Sort()
    {
        Sort(rewards);
        bool stillDoingPasses = true;

        while (stillDoingPasses)
        {
            stillDoingPasses = false;
            for (int pickID = 1; pickID < rewards.Count; pickID++)
            {
                // Moving the larger pool forward sorts descending: pools 0, 2, 1 end as 2, 1, 0.
                if (rewards[pickID].pool > rewards[pickID - 1].pool)
                {
                    RewardData temp = rewards[pickID - 1];
                    rewards[pickID - 1] = rewards[pickID];
                    rewards[pickID] = temp;
                    stillDoingPasses = true;
                }
            }
        }
    }


    public void Sort<T>(List<T> listing) where T : System.Collections.Generic.IComparer<T>
    {
        bool stillDoingPasses = true;

        while (stillDoingPasses)
        {
            stillDoingPasses = false;
            for (int pickID = 1; pickID < listing.Count; pickID++)
            {
                // Each element compares itself with its left neighbour and swaps when it is
                // greater, so the list ends in descending order; for RewardData that means
                // descending ordinal id.
                if (listing[pickID].Compare(listing[pickID], listing[pickID - 1]) > 0)
                {
                    T temp = listing[pickID - 1];
                    listing[pickID - 1] = listing[pickID];
                    listing[pickID] = temp;
                    stillDoingPasses = true;
                }
            }
        }
    }
}
