/*
 * Wires RewardSystem's static references from inspector fields in Awake. On Start it swaps in a
 * reward database read from a downloaded, encrypted JSON file, when one exists locally and
 * m_lockToLocal is off. Whenever game constants finish loading, it also picks the cohort by
 * passing the PAPAS_QUEST_COHORT string to RewardSystem.SetCohort.
 */
using System;
using QuameVio.Lannodex;
using UnityEngine;
using QuameVio.ServerService;

public class RewardSystemService : MonoBehaviour
{
    [SerializeField] private RewardDatabase m_rewardDatabase;

    [SerializeField] private QuameVio.ExampleProject.HeartService m_heartService;

    [SerializeField] private MivilinInventory m_coinInventory;

    [SerializeField] private bool m_lockToLocal = false;
    
    const string JSON_FILENAME = "RewardDatabase.json";

    LannodexSaveService saveService
    {
        get { return LannodexSaveService.Instance; }
    }

    private CollectionController m_collectionController;

    public void Awake()
    {
        RewardSystem.rewardDatabase = m_rewardDatabase;
        RewardSystem.collectionController = m_collectionController;
        RewardSystem.heartService = m_heartService;
        RewardSystem.coinInventory = m_coinInventory;

        // The callback is added in Awake and removed in OnDestroy, so the cohort keeps updating
        // for as long as this object exists, even while it is disabled.
        GameConstants.ConstantsLoadedEvent += CohortCallback;
    }

    void OnDestroy()
    {
        GameConstants.ConstantsLoadedEvent -= CohortCallback;
    }

    public void Start()
    {
        var dm = QuameVio.ServerService.DownloadManager.Instance;

        string localPath = dm.GetLocalPath(JSON_FILENAME);

        if (! String.IsNullOrEmpty(localPath))
        {
            LoadJSON(localPath);
        }
    }

    void LoadJSON(string localPath)
    {
        // With the lock on, the serialized asset stays in use and the downloaded file is ignored.
        if (m_lockToLocal) 
            return;

        if (System.IO.File.Exists(localPath))
        {
            try
            {
                // A fresh instance is filled from the file, so the serialized asset is never
                // overwritten. RewardSystem is repointed only after LoadFromJson returns, so an
                // exception during loading leaves it on the previous database.
                m_rewardDatabase = ScriptableObject.CreateInstance<RewardDatabase>();
                m_rewardDatabase.LoadFromJson(localPath);

                if (m_rewardDatabase != null)
                {
                    RewardSystem.rewardDatabase = m_rewardDatabase;
                }
            }
            catch (Exception ex)
            {
                LogIt.Error("RewardSystemService", ex.Message);
            }
        }
        else
        {
            LogIt.Error("RewardSystemService", "The file does not exist on the path.");
        }
    }


    [ContextMenu("Clear Oneshot Collected List")]
    public void ClearOneshots()
    {
        // Clearing both lists makes every oneshot reward drawable again and removes all NPC
        // unlocks.
        saveService.playerData.oneTimeRewardsCollected.Clear();
        saveService.playerData.unlockedNPCs.Clear();
    }

    public void CohortCallback()
    {   
        string cohortName = null;

        GameConstants.TryGetString("PAPAS_QUEST_COHORT", out cohortName);
        RewardSystem.SetCohort(cohortName);
    }
}
