// The host's part of the collection scene ("Collection", the home screen) and of a friend's village
// ("CollectionFriend"): the objects the scene files held, with their serialized fields, the
// collection's state machine (src/Resources/Graphs/Collection.json), the character-unlock dialogue's
// (Graphs/NpcUnlockDialogue.json) and the prefabs they use.
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;
using static Example.PopupPrefabs;

namespace Example
{
    public static class CollectionScene
    {
        public const string Name = "Collection";
        public const string FriendName = "CollectionFriend";

        public static void Register()
        {
            // The hint arrow that the play-button tutorial points with (a BounceArrow by the play button).
            EngineHost.RegisterPrefab("Hints/PlayButtonArrow", EngineHost.Asset(() => Example.Build.Object("PlayButtonArrow").AddComponent<BounceArrow>().gameObject));
            EngineHost.RegisterScene(Name, Build);
            EngineHost.RegisterScene(FriendName, BuildFriend);
        }

        static void Build()
        {
            Example.Build.Camera();
            Transform popupCanvas = PopupPrefabs.PopupCanvas();
            Transform canvas = PlacematScene.Canvas();

            GameObject services = Example.Build.Object("CollectionServices");
            // Services stay inactive until the end of Build. Their Awake and OnEnable then run
            // after every field, HUD and pane they read has been set.
            services.SetActive(false);
            IconDatabase icons = Resources.Load<IconDatabase>("IconDatabase");
            PapaQuestService quests = ServicePrefabs.SceneServices(services, icons);
            // These two must already be on services from SceneServices; GetComponent gives null
            // otherwise.
            HeartService hearts = services.GetComponent<HeartService>();
            MivilinInventory inventory = services.GetComponent<MivilinInventory>();
            MissionService missions = services.AddComponent<MissionService>()
                .Set("m_missionDatabase", Resources.Load<MissionDatabase>("MissionDatabase"));
            ReloadOnNewDailyGift dailyGift = services.AddComponent<ReloadOnNewDailyGift>();
            services.AddComponent<ZDKUI>();
            CollectionStarter starter = services.AddComponent<CollectionStarter>().Set("m_missionService", missions);

            // The village: its background (fade to black between locations) and the placemat.
            RectTransform background = PlacematScene.Rect("Background", canvas, new Vector2(1080f, 1920f), Vector2.zero);
            CollectionViewModel viewModel = background.gameObject.AddComponent<CollectionViewModel>();
            CollectionView view = background.gameObject.AddComponent<CollectionView>()
                .Set("m_viewModel", viewModel)
                .Set("m_backgroundRawImage", PlacematScene.Rect("BackgroundImage", background, new Vector2(1080f, 1920f), Vector2.zero).gameObject.AddComponent<RawImage>())
                .Set("m_blackoutImage", PlacematScene.Rect("Blackout", background, new Vector2(1080f, 1920f), Vector2.zero).gameObject.AddComponent<Image>())
                .Set("m_blackoutFadeSeconds", 0.5f);
            PlacematPresenter placemat = PlacematScene.Placemat(canvas);

            CollectionHudManager hud = Hud(canvas, services.transform, hearts, inventory, missions, icons, placemat);
            // The starter gets its HUD here, because the HUD is only built after the starter.
            starter.Set("m_hud", hud);
            // The sale button on the HUD: its countdown and its button.
            GameObject sale = Example.Build.Object("Sale", hud.transform);
            // The sale button stays inactive until its timer label is set.
            sale.SetActive(false);
            sale.AddComponent<IamSaleButton>().Set("timerLabel", Part<Text>(sale, "SaleTimer"));
            Part<Button>(sale, "SaleButton");
            sale.SetActive(true);
            ZoomAndRecentre(placemat, hud);
            CollectionPanesController panes = Panes(canvas, hud);
            CoinBagController coinBags = services.AddComponent<CoinBagController>()
                .Set("m_coinHudLocation", hud.transform)
                .Set("m_coinBagCoinParent", PlacematScene.Rect("BagCoins", canvas, Vector2.zero, Vector2.zero))
                .Set("m_inventory", inventory)
                .Set("m_hudManager", hud)
                .Set("m_mivilinDatabase", MivilinDatabase.Instance)
                .Set("m_bagCoinPrefab", EngineHost.Asset(BagCoin))
                .Set("m_bagPrefab", EngineHost.Asset(Bag))
                .Set("m_placematPresenter", placemat)
                .Set("m_coinTapSFX", Example.Build.Clip("CoinTap"))
                .Set("m_coinBagTapSFX", Example.Build.Clip("CoinBagTap"));

            // The collection's state machine and what its actions read.
            GameObject flow = Example.Build.Object("CollectionController");
            // The state machine object stays inactive until its templates and its controller's
            // fields are set.
            flow.SetActive(false);
            PlayMakerFSM fsm = flow.AddComponent<PlayMakerFSM>();
            // Resources paths have no extension, so this loads Graphs/Collection.json as a
            // TextAsset.
            fsm.template = Resources.Load<TextAsset>("Graphs/Collection");
            PlayMakerFSM dialogue = Example.Build.Object("NpcUnlockDialogue", flow.transform).AddComponent<PlayMakerFSM>();
            dialogue.template = Resources.Load<TextAsset>("Graphs/NpcUnlockDialogue");
            CollectionController controller = flow.AddComponent<CollectionController>()
                .Set("m_papaQuestService", quests)
                .Set("m_defaultMusic", Example.Build.Clip("CollectionMusic", 60f))
                .Set("m_hud", hud)
                .Set("m_collectionFSM", fsm)
                .Set("m_npcUnlockDialogueFSM", dialogue)
                .Set("m_challengeModeHUD", hud.challengeModeHud);
            flow.AddComponent<CollectionFsmReferences>()
                .Set("m_missionService", missions)
                .Set("m_hud", hud)
                .Set("m_cinematicDatabase", Resources.Load<CinematicDatabase>("CinematicDatabase"))
                .Set("m_mivilinDatabase", MivilinDatabase.Instance)
                .Set("m_collectionController", controller)
                .Set("m_cardContainerTransform", PlacematScene.Rect("Cards", canvas, Vector2.zero, Vector2.zero))
                .Set("m_heartService", hearts)
                .Set("m_coinInventory", inventory)
                .Set("m_placematPresenter", placemat)
                .Set("m_boosterDatabase", Resources.Load<BoosterDatabase>("BoosterDatabase"))
                .Set("m_coinMineController", coinBags)
                .Set("_mIconDatabase", icons)
                .Set("_mDailyGiftReloader", dailyGift)
                .Set("m_collectionViewModel", viewModel)
                .Set("m_collectionView", view)
                .Set("m_collectionPanesController", panes);
            // The location arrows call the controller, as the scene's buttons were wired.
            GameObject.Find("LocationLeft").GetComponent<Button>().onClick.AddListener(controller.HandleLeftArrowLocationClick);
            GameObject.Find("LocationRight").GetComponent<Button>().onClick.AddListener(controller.HandleRightArrowLocationClick);
            // Services are activated before the state machine object, so they are enabled by the
            // time the controller and its graphs start.
            services.SetActive(true);
            flow.SetActive(true);
        }

        /// <summary>The HUD: coins, hearts, play, mail, the event HUDs, the mission HUDs and the reward sequence.</summary>
        public static CollectionHudManager Hud(Transform canvas, Transform services, HeartService hearts, MivilinInventory inventory, MissionService missions, IconDatabase icons, PlacematPresenter placemat)
        {
            GameObject root = PlacematScene.Rect("CollectionHud", canvas, new Vector2(1080f, 1920f), Vector2.zero).gameObject;
            // The HUD root stays inactive while its fields are set. Activating it at the end also
            // makes the location arrows findable by name.
            root.SetActive(false);
            Transform t = root.transform;
            GameObject heart = Example.Build.Object("HeartCounter", t);
            HeartCounter heartCounter = heart.AddComponent<HeartCounter>()
                .Set("m_heartService", hearts)
                .Set("m_heartsText", Part<Text>(heart, "Hearts"))
                .Set("m_timerText", Part<Text>(heart, "Timer"))
                .Set("m_button", Part<Button>(heart, "HeartPlus"));
            GameObject play = Example.Build.Object("PlayButton", t);
            // The play button's pulse animator is on the play object itself. The rewards sequence
            // later targets that same transform for boosters.
            play.AddComponent<PulsePlayButton>().Set("m_pulseAnimation", play.AddComponent<Animator>());
            PlayButtonHud playButton = play.AddComponent<PlayButtonHud>()
                .Set("m_button", Part<Button>(play, "Play"))
                .Set("m_levelText", Part<Text>(play, "PlayLevel"));
            GameObject goal = Example.Build.Object("MissionGoal", t);
            GameObject complete = Example.Build.Object("MissionComplete", t);
            GameObject mail = Example.Build.Object("Mail", t);
            GameObject rewards = Example.Build.Object("RewardsSequence", t);
            // The manager is made before the sub-HUDs so they can be given it as m_hud in the same
            // chain.
            CollectionHudManager hud = root.AddComponent<CollectionHudManager>();
            hud.Set("m_inventory", inventory)
                .Set("m_heartService", hearts)
                .Set("m_coinCountPrefab", EngineHost.Asset(() => CoinCount(inventory)))
                .Set("m_coinCountParent", t)
                .Set("m_heartCounter", heartCounter)
                .Set("m_playButtonHud", playButton)
                .Set("m_mailButton", mail.AddComponent<Button>())
                .Set("m_mailboxBadgeObject", Example.Build.Object("MailBadge", mail.transform))
                .Set("m_mailboxBadgeText", Part<Text>(mail, "MailCount"))
                .Set("m_papapQuestHud", Example.Build.Object("PapaQuestHud", t).AddComponent<PapaQuestHUD>().Set("m_hud", hud))
                .Set("m_missionGoalHud", goal.AddComponent<MissionGoalHud>()
                    .Set("m_icon", Part<Image>(goal, "GoalIcon"))
                    .Set("m_levelText", Part<Text>(goal, "GoalLevel"))
                    .Set("m_button", Part<Button>(goal, "MissionGoalButton")))
                .Set("m_missionCompleteHud", complete.AddComponent<MissionCompleteHud>()
                    .Set("m_icon", Part<Image>(complete, "CompleteIcon"))
                    .Set("m_button", Part<Button>(complete, "MissionCompleteButton")))
                .Set("m_missionService", missions)
                .Set("m_seasonalEventHud", Example.Build.Object("SeasonalEventHud", t).AddComponent<SeasonalEventHUD>().Set("m_hud", hud))
                .Set("m_challengeModeHud", Example.Build.Object("ChallengeModeHud", t).AddComponent<ChallengeModeHUD>().Set("m_hud", hud))
                .Set("m_minimapHud", Example.Build.Object("MinimapHud", t).AddComponent<LannodexMinimapEventHUD>())
                .Set("m_rewardSequenceHud", rewards.AddComponent<RewardsSequenceHud>()
                    .Set("m_coinTarget", Example.Build.Object("CoinTarget", rewards.transform).transform)
                    .Set("m_heartTarget", heart.transform)
                    .Set("m_heartCollectAnim", heart.AddComponent<Animator>())
                    .Set("m_boostersTarget", play.transform)
                    .Set("m_boostersCollectAnim", Example.Build.Object("BoostersCollect", rewards.transform).AddComponent<Animator>())
                    .Set("m_hudManager", hud))
                .Set("m_iconDatabase", icons)
                .Set("m_mivilinDatabase", MivilinDatabase.Instance)
                .Set("m_placematPresenter", placemat)
                .Set("m_mivilinPlacementPosition", PlacematScene.Rect("PlacementPosition", placemat.GetComponent<PlacematView>().npcsParent, Vector2.zero, Vector2.zero));
            Part<Button>(root, "Settings").onClick.AddListener(hud.OpenSettingsPopup);
            Button leaderboard = Part<Button>(root, "Leaderboard");
            leaderboard.onClick.AddListener(hud.HandleLeaderboardButtonClicked);
            leaderboard.gameObject.AddComponent<AgeGatedElement>();
            // These are found by name from Build and wired to the controller there. The friend
            // village has no HUD and so no arrows.
            Example.Build.Object("LocationLeft", t).AddComponent<Button>();
            Example.Build.Object("LocationRight", t).AddComponent<Button>();
            root.SetActive(true);
            return hud;
        }

        /// <summary>The coin counter prefab that the HUD instantiates; the count is the text it requires.</summary>
        static CoinCountHud CoinCount(MivilinInventory inventory)
        {
            // This is an asset that the HUD instantiates; the inventory is set on the prefab
            // itself.
            GameObject counter = Example.Build.Object("CoinCount");
            return counter.AddComponent<CoinCountHud>()
                .Set("m_coinShopButton", Part<Button>(counter, "CoinShop"))
                .Set("m_inventory", inventory)
                .Set("m_collectAnim", counter.AddComponent<Animator>());
        }

        /// <summary>Pinch to zoom on the map, between the scene's limits, and the recentre when the HUD leaves for a level.</summary>
        public static void ZoomAndRecentre(PlacematPresenter placemat, CollectionHudManager hud)
        {
            PlacematView view = placemat.GetComponent<PlacematView>();
            PinchToZoom zoom = placemat.gameObject.AddComponent<PinchToZoom>();
            zoom.Set("m_transformToScale", view.scalerParent)
                .Set("m_inputToDisable", (UnityEngine.EventSystems.StandaloneInputModule)view.inputModule)
                .Set("m_scrollRectToDisable", view.scrollRect)
                .Set("m_collectionHudManager", hud)
                .Set("m_targetScale", 1f);
            // If the object is active, OnEnable already ran at AddComponent, before any field was
            // set. Turning the component off and on runs OnDisable and OnEnable again with the
            // fields in place.
            zoom.enabled = false;
            zoom.enabled = true;
            view.Set("m_pinchToZoom", zoom);
            placemat.gameObject.AddComponent<PlacematReturnToCenterOnGameplay>()
                .Set("m_hudManager", hud)
                .Set("m_scrollRect", view.scrollRect);
        }

        /// <summary>The side panes: the characters, decorations, locations and mission tabs, their rows and badges.</summary>
        static CollectionPanesController Panes(Transform canvas, CollectionHudManager hud)
        {
            GameObject root = PlacematScene.Rect("Panes", canvas, new Vector2(1080f, 1920f), Vector2.zero).gameObject;
            // The panes root stays inactive until the controller's fields are set.
            root.SetActive(false);
            Transform t = root.transform;
            GameObject lannodex = Example.Build.Object("LannodexPane", t);
            GameObject decorations = Example.Build.Object("DecorationsPane", t);
            GameObject locations = Example.Build.Object("LocationsPane", t);
            GameObject mission = Example.Build.Object("MissionPane", t);
            // The panes' controller rests in IdleOut, where a pane's close ends.
            Animator paneAnimator = root.AddComponent<Animator>();
            // The panes start in IdleOut, the state a pane's close ends in.
            paneAnimator.runtimeAnimatorController = new RuntimeAnimatorController { name = "Panes", defaultState = "IdleOut" };
            CollectionPanesController panes = root.AddComponent<CollectionPanesController>()
                .Set("m_lannodexTabButton", Part<Button>(root, "LannodexTab"))
                .Set("m_lannodexPaneView", lannodex.AddComponent<LannodexPaneView>().Set("m_rowPrefab", EngineHost.Asset(() => Row("LannodexRow"))).Set("m_rowContainer", lannodex.transform))
                .Set("m_decorationsTabButton", Part<Button>(root, "DecorationsTab"))
                .Set("m_decorationsPaneView", decorations.AddComponent<DecorationsPaneView>().Set("m_rowPrefab", EngineHost.Asset(() => Row("DecorationRow"))).Set("m_rowContainer", decorations.transform).Set("m_infoButton", Part<Button>(decorations, "DecorationsInfo")))
                .Set("m_locationsTabButton", Part<Button>(root, "LocationsTab"))
                .Set("m_locationsPaneView", locations.AddComponent<LocationsPaneView>().Set("m_rowPrefab", EngineHost.Asset(() => Row("LocationRow"))).Set("m_rowContainer", locations.transform).Set("m_ftueHint", Example.Build.Object("LocationHint", locations.transform)))
                .Set("m_missionTabButton", Part<Button>(root, "MissionTab"))
                .Set("m_missionPaneView", mission.AddComponent<MissionPaneView>()
                    .Set("m_levelText", Part<Text>(mission, "MissionPaneLevel"))
                    .Set("m_missionIcon", Part<Image>(mission, "MissionIcon"))
                    .Set("m_missionLevelText", Part<Text>(mission, "MissionLevel"))
                    .Set("m_playButton", Part<Button>(mission, "MissionPlay"))
                    .Set("m_heftysPlayButton", Part<Button>(mission, "ChallengePlay")))
                .Set("m_paneAnimator", paneAnimator)
                .Set("m_closeButton", Part<Button>(root, "PanesClose"))
                .Set("m_closeScrimButton", Part<Button>(root, "PanesScrim"))
                .Set("m_collectionHudManager", hud)
                .Set("m_lannodexTabBadge", Example.Build.Object("LannodexBadge", t))
                .Set("m_lannodexBadgeValue", Part<Text>(root, "LannodexBadgeCount"))
                .Set("m_decorationsTabBadge", Example.Build.Object("DecorationsBadge", t))
                .Set("m_decorationBadgeValue", Part<Text>(root, "DecorationsBadgeCount"))
                .Set("m_locationsTabBadge", Example.Build.Object("LocationsBadge", t))
                .Set("m_locationBadgeValue", Part<Text>(root, "LocationsBadgeCount"))
                .Set("m_FTUEPurchase_DecorationObject", Example.Build.Object("DecorationHint", t))
                .Set("m_FTUEPurchase_DecorationButton", Part<Button>(root, "DecorationHintButton"))
                .Set("m_npcDropSFX", Example.Build.Clip("NpcDrop"));
            root.SetActive(true);
            return panes;
        }

        /// <summary>A pane's row: a button with a label.</summary>
        static Button Row(string name)
        {
            GameObject row = Example.Build.Object(name);
            Part<Text>(row, "Label");
            return row.AddComponent<Button>();
        }

        /// <summary>The coin bag a character holds: tapping it opens it (the button's click, as the prefab wired it).</summary>
        static GameObject Bag()
        {
            GameObject bag = Example.Build.Object("CoinBag");
            GameObject art = Example.Build.Object("BagArt", bag.transform);
            // The bag's animator is on its art child and is opened by the "Open" trigger.
            bag.AddComponent<CoinBag>().Set("m_animator", art.AddComponent<Animator>()).Set("m_animatorTrigger", "Open");
            Example.Build.OnClick(bag, bag.AddComponent<Button>(), nameof(CoinMineBag.CallTapEvent));
            return bag;
        }

        /// <summary>A coin that flies from an opened bag to the coin counter.</summary>
        static GameObject BagCoin()
        {
            GameObject coin = Example.Build.Object("BagCoin");
            coin.AddComponent<CoinBagCoin>();
            return coin;
        }

        /// <summary>A friend's village: the placemat read-only, the friend's name, rank and level, and back.</summary>
        static void BuildFriend()
        {
            Example.Build.Camera();
            Transform popupCanvas = PopupPrefabs.PopupCanvas();
            Transform canvas = PlacematScene.Canvas();
            PlacematPresenter placemat = PlacematScene.Placemat(canvas);
            GameObject root = PlacematScene.Rect("FriendHud", canvas, new Vector2(1080f, 1920f), Vector2.zero).gameObject;
            // The friend HUD stays inactive until the friend controller's fields are set.
            root.SetActive(false);
            root.AddComponent<QuameVio.Lannodex.Collection.CollectionFriendController>()
                .Set("m_backButton", Part<Button>(root, "Back"))
                .Set("mivilinDatabase", MivilinDatabase.Instance)
                .Set("m_userName", Part<Text>(root, "FriendName"))
                .Set("m_userRank", Part<Text>(root, "FriendRank"))
                .Set("m_userFBSprite", Part<Image>(root, "FriendPicture"))
                .Set("m_userLevel", Part<Text>(root, "FriendLevel"))
                .Set("m_placementPresenter", placemat)
                .Set("m_backgroundRawImage", Part<RawImage>(root, "FriendBackground"))
                .Set("m_loadingIndicator", Example.Build.Object("Loading", root.transform));
            root.SetActive(true);
        }
    }
}
