// The host's part of the popups: each popup prefab as the scenes held it (its component, and a child
// object for each serialized part, named after the field), and the scene's popup service that
// opens them by name.
using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class PopupPrefabs
    {
        /// <summary>Every popup of the game: its name (the key the code opens it by), its type and its parts.</summary>
        static readonly (string key, Type type, string parts)[] s_popups =
        {
            ("NoHeartsPopup", typeof(NoHeartsPopup), "m_playerCoinText:Text m_heartTimerText:Text m_heartRequestButton:Button m_facebookButton:Button m_neverFacebookObject:GameObject m_regularObject:GameObject attachPoint:Transform"),
            ("NewBoosterUnlockedPopup", typeof(NewBoosterUnlockedPopup), "m_boosterText:Text m_boosterDescriptionText:Text m_boosterImage:Image m_rainbowBoosterSprite:Sprite m_aimLineBoosterSprite:Sprite m_queueExtendBoosterSprite:Sprite m_superFillBoosterSprite:Sprite m_moreBubblesBoosterSprite:Sprite"),
            ("MissionTallyPopup", typeof(MissionTallyPopupView), "m_subHeaderText:Text m_regularButtonsParent:GameObject m_collectButtonParent:GameObject m_homeButton:Button@regularButtonsParent m_collectButton:Button@collectButtonParent m_shareButton:Button@regularButtonsParent m_playButton:Button@regularButtonsParent m_alertBadgeObject:GameObject m_levelBonusObject:Bonus m_levelBonusImage:Image m_levelBonusQty:Text"),
            ("NewLocationPopup", typeof(NewLocationPopupView), "m_closeButtons:Button[] m_locationPrettyNameText:Text m_locationThumbnailImage:Image"),
            ("PapaQuestVictoryFlowPopup", typeof(PapaQuestVictoryFlowPopup), "m_progressText:Text m_objectiveIcon:Image rewardIcon:Image m_progressMeter:ImageFillMeter"),
            ("FtueOnePanelPopup", typeof(FtueOnePanelPopup), "m_ftueInitializer:FtueInitializer"),
            ("FtuePlaceMivilinPopUp", typeof(FtuePlaceMivilinPopup), "m_okayButton:Button"),
            ("FtueStoreMivilinPopUp", typeof(FtueStoreMivilinPopUp), "m_okayButton:Button"),
            ("ExitPopup", typeof(ExitPopup), ""),
            ("PurchaseFailPopup", typeof(ExtraClosePopup), "m_closeButtons:Button[]"),
            ("MissionPopup", typeof(MissionPopup), "m_playButton:Button"),
            ("DimPopup", typeof(DimPopup), ""),
            ("LevelInfoPopup", typeof(MivilinLevelInfoPopup), "m_boosters:LevelInfoBoosterHud m_levelText:Text m_iconDatabase:IconDatabase m_goalPrefab:Prefab.Image m_goalContainer:Transform m_closeButtonObject:Ref.CancelButton"),
            ("BuyBoosterPopup", typeof(BuyBoosterPopup), "m_boosterDatabase:BoosterDatabase m_iconDatabase:IconDatabase m_icon:Image m_nameText:Text m_descriptionText:Text m_priceText:Text m_coinsText:Text attachPoint:Transform"),
            ("SecondChancePopup", typeof(MivilinSecondChancePopup), "m_priceText:Text m_coinsText:Text m_freebeeButton:Button m_ftuePanel:GameObject m_questWarning:GameObject FTUEName:Text FTUEText:Text attachPoint:Transform"),
            ("LosePopup", typeof(MivilinLosePopup), "m_heartsText:Text"),
            ("PausePopup", typeof(PausePopup), "m_levelText:Text m_sfxToggle:Toggle m_bgmToggle:Toggle m_quitButton:Button"),
            ("LoseHeartWarningPopup", typeof(ConfirmCancelPopup), ""),
            ("WontLoseHeartWarningPopup", typeof(ConfirmCancelPopup), ""),
            ("MinimapLoseProgressWarningPopup", typeof(MinimapLoseProgressWarningPopup), "m_levelsToGoText:Text"),
            ("ClearAllBubblesWinPopup", typeof(ClearAllBubblesWinPopup), "m_countText:Text"),
            ("LannodexMinimapEventWinPopup", typeof(LannodexMinimapEventWinPopup), "m_countText:Text"),
            ("CollectItemsWinPopup", typeof(CollectItemsWinPopup), "m_iconDatabase:IconDatabase m_rowPrefab:Prefab.Image m_rowContainer:Transform"),
            ("CollectMivilinWinPopup", typeof(CollectMivilinWinPopup), "m_mivilinDatabase:MivilinDatabase m_iconDatabase:IconDatabase m_nameText:Text m_icon:Image"),
            ("BossBeatenPopup", typeof(BossBeatenPopup), ""),
            ("SeasonalEventVictoryFlowPopup", typeof(SeasonalEventVictoryFlowPopup), "m_progressMeter:ImageFillMeter m_progressText:Text"),
            ("HeftysChallengeLeaderboardPopup", typeof(HeftysChallengeLeaderboardPopup), "m_rowPrefab:Prefab.Text m_rowContainer:Transform m_rankText:Text m_papasQuestRewardImage:Image m_dailyGiftBadge:GameObject m_playButton:Button m_homeButton:Button m_collectButton:Button"),
            ("WinProgressPopup", typeof(WinProgressPopup), "m_nextButton:Button"),
            ("CoinStorePopup", typeof(CoinStorePopup), "m_rowPrefab:Prefab.Button m_rowContainer:Transform m_coinsText:Text"),
            ("PurchaseSuccessPopup", typeof(PurchaseSuccessPopup), "m_quantityText:Text m_productImage:Image"),
            ("NoInternetPopup", typeof(ClosePopup), ""),
            ("PapaQuestIntroPopup", typeof(ClosePopup), ""),
            ("PapaQuestPopup", typeof(ClosePopup), ""),
            ("PressPlayFTUE", typeof(ConfirmPopup), ""),
            ("MissionProgressPopup", typeof(ClosePopup), ""),
            ("FindMivilinPopup", typeof(ClosePopup), ""),
            ("ABTestingCheatPopup", typeof(ABTestingCheatPopup), ""),
            ("AboutPopup", typeof(AboutPopup), "m_supportButton:Button m_newDailyGiftButton:Button m_dialogueDebugButton:Button m_abTestingCheatButton:Button"),
            ("AllLevelsCompletedPopup", typeof(AllLevelsCompletedPopup), ""),
            ("BuyHeartRefillPopup", typeof(BuyHeartRefillPopup), "m_coinsText:Text m_heartCostText:Text m_facebookButton:Button m_requestButton:Button m_sendButton:Button m_acceptButton:Button"),
            ("CinematicDebugPopup", typeof(CinematicDebugPopup), "m_indexText:Text m_doneButton:Button"),
            ("ComingSoonPopup", typeof(LannodexComingSoonPopup), ""),
            ("FacebookConnectPopup", typeof(ConfirmCancelPopup), ""),
            ("LannodexMinimapEventCompletedPopup", typeof(LannodexMinimapEventCompletedPopup), "m_shareButton:Button"),
            ("LeaderboardPopup", typeof(LannodexLeaderboardPopup), "m_rowPrefab:Prefab.Button m_rowContainer:Transform m_facebookButton:Button"),
            ("LeaderboardUserInfoPopup", typeof(LannodexLeaderboardUserInfoPopup), "m_nameText:Text m_rankText:Text m_levelText:Text m_collectionButton:Button"),
            ("MailboxPopup", typeof(MailboxPopup), "m_mailItemPrefab:Prefab.MailItem m_mailItemContainer:Transform m_sendLivesButton:Button m_facebookButton:Button"),
            ("MissionGoalPopup", typeof(MissionGoalPopup), "m_levelText:Text m_rewardImage:Image"),
            ("RewardsSequencePopup", typeof(RewardsSequencePopup), "m_rewardIcon:Image m_rowPrefab:Prefab.Text m_rowContainer:Transform m_movementTarget:Transform"),
            ("SendLivesPopup", typeof(SendLivesPopup), ""),
            ("SettingsPopup", typeof(MivilinSettingsPopup), "m_bgmToggle:Toggle m_sfxToggle:Toggle m_supportButton:Button m_aboutButton:Button m_facebookButton:Button"),
            ("UnlimitedHeartsBoosterPopup", typeof(UnlimitedHeartsBoosterPopup), "m_timeLeftText:Text"),
            ("UnlimitedHeartsEventPopup", typeof(UnlimitedHeartsEventPopup), "m_messageText:Text"),
        };

        /// <summary>
        /// ToDictionary throws on a repeated key, and here that happens while the class
        /// initialises, so every key in s_popups must be unique. A prefab is only built when its
        /// key is first asked for.
        /// </summary>
        static readonly Dictionary<string, Func<GameObject>> s_builders = s_popups.ToDictionary(p => p.key, p => (Func<GameObject>)(() => Make(p.key, p.type, p.parts)));

        /// <summary>The popup prefab of that name.</summary>
        public static GameObject Prefab(string key) { return EngineHost.Asset(s_builders[key]); }

        /// <summary>The scene's popup camera and its canvas, with the popup service under it; returns the canvas.</summary>
        public static Transform PopupCanvas()
        {
            // The canvas is a child of the popup camera object.
            Transform canvas = Build.Object("Canvas", Build.Object("PopupCamera").transform).transform;
            canvas.gameObject.AddComponent<Canvas>();
            Service(canvas);
            return canvas;
        }

        /// <summary>The scene's popup service, under the canvas, with every popup prefab.</summary>
        public static NewPopupService Service(Transform canvas)
        {
            GameObject service = Build.Object("PopupService", canvas);
            // The service stays inactive while its fields are set. Its Awake and OnEnable then run
            // on activation, with every popup prefab and the attach point already in place.
            service.SetActive(false);
            NewPopupService popups = service.AddComponent<NewPopupService>()
                .Set("m_popupPrefabs", s_popups.Select(p => Prefab(p.key)).ToArray())
                .Set("m_attachPoint", Build.Object("Popups", service.transform).transform);
            service.SetActive(true);
            return popups;
        }

        static GameObject Make(string key, Type type, string parts)
        {
            GameObject popup = Build.Object(key);
            var component = (Component)popup.AddComponent(type);
            if (component is AnimatorPopup) component.Set("m_animator", popup.AddComponent<Animator>());
            // A close button where the code listens to one: the confirm-cancel popups close on cancel, the win progress on next.
            if (component is ClosePopup && !(component is ExtraClosePopup || component is ConfirmCancelPopup || component is WinProgressPopup)) component.Set("m_closeButton", Part<Button>(popup, "CloseButton"));
            // The confirm button: the level info's play, the reward's collect.
            string confirm = component is MivilinLevelInfoPopup ? "playButton" : component is RewardsSequencePopup ? "collectButton" : "ConfirmButton";
            if (component is ConfirmPopup || component is ConfirmCancelPopup) component.Set("m_confirmButton", Part<Button>(popup, confirm));
            if (component is ConfirmCancelPopup) component.Set("m_cancelButton", Part<Button>(popup, "CancelButton"));
            // Parts are made in string order, and all of them exist before the NoHeartsPopup click
            // wiring looks up its button.
            foreach (string part in parts.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] field = part.Split(':');
                // The child is named after the field without "m_", so "m_playerCoinText" becomes
                // "playerCoinText" and "attachPoint" stays as it is. The NoHeartsPopup wiring
                // below finds "heartRequestButton" by this rule.
                string name = field[0].StartsWith("m_") ? field[0].Substring(2) : field[0];
                // "Kind@parent": the part stands under another part (a group of buttons).
                string[] kind = field[1].Split('@');
                // The "@parent" name is the child name of an earlier part, such as
                // "regularButtonsParent" for m_regularButtonsParent. That part must come earlier
                // in the string: otherwise Find returns null and `.gameObject` throws.
                component.Set(field[0], Value(kind.Length > 1 ? popup.transform.Find(kind[1]).gameObject : popup, name, kind[0]));
            }
            // The request button's click asks friends for hearts, as the prefab wired it.
            if (component is NoHeartsPopup) Build.OnClick(popup, popup.transform.Find("heartRequestButton").GetComponent<Button>(), nameof(NoHeartsPopup.HandleHeartRequestClickEvent));
            return popup;
        }

        /// <summary>The part of a popup that a serialized field names, made as a child object (or an asset).</summary>
        static object Value(GameObject popup, string name, string kind)
        {
            // "Ref.X" points at a child X that must already exist, made by the button steps above
            // or by an earlier part. For "Ref.CancelButton" that is the cancel button.
            if (kind.StartsWith("Ref.")) return popup.transform.Find(kind.Substring(4)).gameObject;
            // A "Prefab." part is a separate asset, not a child: a row named after the field, with
            // its kind chosen by Row.
            if (kind.StartsWith("Prefab.")) return EngineHost.Asset(() => Row(name, kind.Substring(7)));
            switch (kind)
            {
                case "Toggle": return Part<Toggle>(popup, name);
                // Resources.Load gives null when no asset is at that path.
                case "IconDatabase": return Resources.Load<IconDatabase>("IconDatabase");
                case "BoosterDatabase": return Resources.Load<BoosterDatabase>("BoosterDatabase");
                case "MivilinDatabase": return MivilinDatabase.Instance;
                case "LevelInfoBoosterHud":
                    LevelInfoBoosterHud boosters = Build.Object(name, popup.transform).AddComponent<LevelInfoBoosterHud>();
                    boosters.Set("m_boosterDatabase", Resources.Load<BoosterDatabase>("BoosterDatabase"));
                    foreach (string booster in new[] { "aimline", "queueExtend", "superFill", "moreBubbles" })
                        boosters.Set("m_" + booster + "Button", BoosterButton(boosters.transform, booster + "Button"));
                    return boosters;
                case "Text": return Part<Text>(popup, name);
                case "Image": return Part<Image>(popup, name);
                case "Button": return Part<Button>(popup, name);
                // An array part is two buttons whose names end in 0 and 1, such as "closeButtons0"
                // and "closeButtons1".
                case "Button[]": return new[] { Part<Button>(popup, name + "0"), Part<Button>(popup, name + "1") };
                case "GameObject": return Build.Object(name, popup.transform);
                case "Transform": return Build.Object(name, popup.transform).transform;
                case "Sprite": return Build.Sprite(name);
                case "Bonus":
                    // This part needs a RectTransform, so it is created with one. SetParent with
                    // false keeps its local values.
                    GameObject bonus = new GameObject(name, typeof(RectTransform));
                    bonus.transform.SetParent(popup.transform, false);
                    bonus.AddComponent<CanvasGroup>();
                    // The field takes the RectTransform, not the GameObject.
                    return (RectTransform)bonus.transform;
                case "ImageFillMeter":
                    ImageFillMeter meter = Build.Object(name, popup.transform).AddComponent<ImageFillMeter>();
                    return meter.Set("m_fillImage", Part<Image>(meter.gameObject, "Fill"));
                case "FtueInitializer":
                    // PanelText is made under the popup root, not under the initializer.
                    return Build.Object(name, popup.transform).AddComponent<FtueInitializer>().Set("m_text", Part<Text>(popup, "PanelText"));
            }
            // An unknown kind in s_popups only throws when that popup's prefab is first built.
            throw new ArgumentException("no part of kind " + kind);
        }

        /// <summary>A row of a list (an asset): the component, with a text child.</summary>
        static Component Row(string name, string kind)
        {
            GameObject row = Build.Object(name);
            // Text and mail rows get no Label child.
            if (kind == "Text") return row.AddComponent<Text>();
            if (kind == "MailItem")
                return row.AddComponent<MailItem>()
                    .Set("m_text", Part<Text>(row, "Text"))
                    .Set("m_acceptButton", Part<Button>(row, "acceptButton"))
                    .Set("m_sendButton", Part<Button>(row, "sendButton"));
            Build.Object("Label", row.transform).AddComponent<Text>();
            if (kind == "Image") return row.AddComponent<Image>();
            // Image rows get an Image; a Button row, or any other kind, gets a Button. Both come
            // with a Label child.
            return row.AddComponent<Button>();
        }

        /// <summary>A booster slot: its button, quantity, buy-more plus and the highlight shown while it is on.</summary>
        public static BoosterButton BoosterButton(Transform parent, string name)
        {
            GameObject slot = Build.Object(name, parent);
            // The highlight sits two levels down: slot, then HighlightParent, then Highlight.
            GameObject highlight = Build.Object("Highlight", Build.Object("HighlightParent", slot.transform).transform);
            return slot.AddComponent<BoosterButton>()
                .Set("m_button", slot.AddComponent<Button>())
                .Set("m_quantityText", Build.Object("Quantity", slot.transform).AddComponent<Text>())
                .Set("m_buyMorePlus", Build.Object("Plus", slot.transform).AddComponent<Image>())
                .Set("m_quantityBackground", Build.Object("QuantityBackground", slot.transform).AddComponent<Image>())
                .Set("m_boosterActiveHighlight", highlight.AddComponent<Image>());
        }

        /// <summary>A child object of that name with the component: a part of a popup or a HUD.</summary>
        public static T Part<T>(GameObject popup, string name) where T : Component
        {
            // Every call makes a new child, even when a child of that name already exists.
            return Build.Object(name, popup.transform).AddComponent<T>();
        }
    }
}
