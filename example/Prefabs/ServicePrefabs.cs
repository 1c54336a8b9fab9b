// The host's part of the services that live through every scene: the save service prefab that the
// game instantiates from Resources, and the objects the first scene held (cloud save, pushes).
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using UnityEngine;

namespace Example
{
    public static class ServicePrefabs
    {
        public static void Register()
        {
            EngineHost.RegisterPrefab("LannodexSaveService", EngineHost.Asset(() =>
            {
                GameObject service = Build.Object("LannodexSaveService");
                service.AddComponent<LannodexSaveService>().Set("m_missionDatabase", Resources.Load<MissionDatabase>("MissionDatabase"));
                return service;
            }));
        }

        /// <summary>
        /// The services a level or the collection scene holds on the object: hearts, coins, the quest
        /// (with its icons), the reward system and the rewarded-video button.
        /// </summary>
        public static PapaQuestService SceneServices(GameObject services, IconDatabase icons)
        {
            HeartService hearts = services.AddComponent<HeartService>();
            MivilinInventory inventory = services.AddComponent<MivilinInventory>();
            PapaQuestService quests = services.AddComponent<PapaQuestService>()
                .Set("m_iconDatabase", icons)
                .Set("m_coinInventory", inventory);
            services.AddComponent<RewardSystemService>()
                .Set("m_rewardDatabase", Resources.Load<RewardDatabase>("RewardDatabase"))
                .Set("m_heartService", hearts)
                .Set("m_coinInventory", inventory);
            services.AddComponent<RewardedVideoAttachment>()
                .Set("m_watchButton", Build.Object("WatchVideo", services.transform).AddComponent<UnityEngine.UI.Button>());
            return quests;
        }

        /// <summary>
        /// The cloud save (its table is the folder "cloud-save" under the persistent data), the push
        /// sender, the rewarded videos and the deeplinks.
        /// </summary>
        public static void CreatePersistent()
        {
            GameObject services = Build.Object("Services");
            Object.DontDestroyOnLoad(services);
            services.AddComponent<LannodexDynamoDB>().Set("m_table", "cloud-save");
            services.AddComponent<TransactionalManager>();
            services.AddComponent<Sony.Advertising>();
            services.AddComponent<Sony.Deeplinks>().Set("purchaseService", services.AddComponent<Sony.DeeplinkPurchasing>());
        }
    }
}
