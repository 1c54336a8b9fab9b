/*
 * Stores reward cohorts as a ScriptableObject and resolves reward ids against them. Cohort 0 is
 * the base table, and currentCohort picks the variant used for rewards that take part in A/B
 * testing. The whole object round-trips through encrypted JSON files, and loading overwrites this
 * instance's fields in place.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using System;
using QuameVio.ServerService;

public class RewardDatabase : ScriptableObject
{
    public int currentCohort = 0;

    public List<RewardCohort> cohorts = new List<RewardCohort>();

    public RewardData GetReward(string rewardID)
    {
        if (cohorts == null || cohorts.Count <= 0)
        {
            LogIt.Warn("RewardDatabase doesn't seem to have any Cohorts.");
            return null;
        }

        if (cohorts.Count <= currentCohort)
        {
            LogIt.Warn(
                "RewardDatabase doesn't seem to contain this Cohort.");
            return null;
        }

        // Cohort 0 decides the result. A reward not found there returns null without the current
        // cohort being checked. A reward found with ignoreABTesting false is replaced by the
        // current cohort's entry, so if that cohort lacks the id the result is null even though
        // cohort 0 had it.
        RewardData tmp = cohorts[0].GetReward(rewardID);
        if (tmp != null && tmp.ignoreABTesting == false)
        {
            tmp = cohorts[currentCohort].GetReward(rewardID);
            if (tmp != null)
            {
                return tmp;
            }
        }
        else if (tmp != null)
        {
            return tmp;
        }

        LogIt.Warn("Cannot find RewardData for " + rewardID);
        return null;
    }

    public void SaveToJson(string filename)
    {
        //add encryption
        string rawJSONData = JsonUtility.ToJson(this);
        rawJSONData = QuameVio.Encryption.Encrypt(rawJSONData);
        // The extension is appended here, while LoadFromJson reads the path exactly as given, so
        // SaveToJson("RewardDatabase") writes the file that TestLoadFromJson reads.
        File.WriteAllText(filename + ".json", rawJSONData);
    }

    public void LoadFromJson(string filename)
    {
        string rawJSONData = File.ReadAllText(filename);
        rawJSONData = QuameVio.Encryption.Decrypt(rawJSONData);
        JsonUtility.FromJsonOverwrite(rawJSONData, this);
    }

    //DEBUG ONLY//
    [ContextMenu("Test JSON Load")]
    public void TestLoadFromJson()
    {
        LoadFromJson("RewardDatabase.json");
    }
}
