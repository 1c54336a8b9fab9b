/*
 * Routes deeplink strings to game actions: coin purchases through a purchasing component, free
 * coin and booster grants, a social login with an optional coin reward, a support email, store
 * pages and in-scene popups. Process checks the link by substring in a fixed order and then falls
 * back to exact command names. Which popup it opens depends on the active scene name. Pending
 * purchase amounts are kept in PlayerPrefs, and callers of ProcessSavedDeeplink are held until the
 * popup flag is cleared. Init must run first, because the purchase, social login and email
 * branches go through the stored instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuameVio;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using WWW = UnityEngine.WWW;
using Newtonsoft.Json;
using UnityEngine.Purchasing;

namespace Sony
{
    public class Deeplinks : MonoBehaviour
    {
        /// <summary>
        /// Set to true only when the saved link is "showShop" or "showSettings".
        /// WaitForDeeplinkDismissal polls it once per frame and holds the completion callback while
        /// it stays true.
        /// </summary>
        public static bool deeplinkPopupOpen;
        /// <summary>
        /// Starts empty. Processing an empty link matches no branch or case, so nothing happens
        /// apart from the scene lookups.
        /// </summary>
        public static string savedDeeplink = string.Empty;
        [SerializeField] private DeeplinkPurchasing purchaseService;
        private static Deeplinks instance;
        /// <summary>
        /// Set from the text after the first dash of a connectFacebook link. It is kept between
        /// calls, so a later link without a dash reuses the earlier amount.
        /// </summary>
        private int fbConnectRewardAmount;
        public const string PlayerPrefsRewardKey = "deepRewards";

        /// <summary>
        /// The first component to call Init becomes the shared instance, and later calls are
        /// ignored. The static methods read the purchase service and the reward field through this
        /// instance.
        /// </summary>
        public void Init()
        {
            if (Deeplinks.instance == null)
            {
                Deeplinks.instance = this;
            }
        }

        /// <summary>
        /// The popup flag is set before Process runs, so the coroutine sees it right away. Without
        /// an instance, onComplete runs at once and does not wait for the popup.
        /// </summary>
        public static void ProcessSavedDeeplink(System.Action onComplete)
        {
            deeplinkPopupOpen = savedDeeplink == "showShop" || savedDeeplink == "showSettings";


            Process(savedDeeplink);

            if (Deeplinks.instance != null)
            {
                Deeplinks.instance.StartCoroutine(Deeplinks.instance.WaitForDeeplinkDismissal(onComplete));
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// Looks up the scene objects on every call. Any of them may be null when the matching
        /// scene is not loaded. The substring checks run in order, so a link containing "iap-" is
        /// handled as a purchase even if it also contains another command.
        /// </summary>
        public static void Process(string link)
        {
            CollectionHudManager colHud = FindObjectOfType<CollectionHudManager>();
            CollectionController col = FindObjectOfType<CollectionController>();
            LannodexActualGame game = FindObjectOfType<LannodexActualGame>();
            MivilinInventory mat = FindObjectOfType<MivilinInventory>();

            if (link.Contains("iap-"))
            {
                int rewardAmount;
                // Example: "iap-pack1-250" becomes "pack1-250" and splits into ["pack1", "250"].
                // The amount is 250 and the product id is the fixed prefix followed by "pack1".
                string reward = link.Replace("iap-", string.Empty);
                string[] linkSplit = reward.Split('-');
                if (int.TryParse(linkSplit[1].ToString(), out rewardAmount))
                {

                    string productId = "com.sonypicturestelevision.smurfslostvillage." + linkSplit[0];
                    // The purchase service calls this back. On success, coins are added only if an
                    // inventory exists in the scene. The fulfill action runs only after the save
                    // call, and it is skipped when the save service is missing.
                    Action<bool, Action> callback = (success, fulfill) =>
                    {
                        if (success)
                        {
                            Analytics.Store_Event(StoreEffectorEnum.PURCHASE, productId, rewardAmount, "Deeplink");
                            if (mat == null)
                            {
                                SonyLog.Error(instance, "Null inventory");
                                return;
                            }
                            // Only the "Collection" and "LannodexGameplay" scenes get a popup. In
                            // any other scene the coins are still added, but no popup opens.
                            if (SceneManager.GetActiveScene().name == "Collection")
                            {
                                colHud.OpenPurchaseSuccessPopup(rewardAmount);
                            }
                            else if (SceneManager.GetActiveScene().name == "LannodexGameplay")
                            {
                                game.OpenBoosterGrantedPopup(BoosterType.CoinsSingle, rewardAmount);
                            }
                            MivilinInventory.AddCoins(rewardAmount, CoinEffector.BUYCOINS);
                            var savingService = LannodexSaveService.Instance;
                            // Cleared before saving, so the pending-reward record and the coin
                            // grant are written in the same save.
                            ClearRewardAmount(productId);
                            if (savingService == null)
                            {
                                SonyLog.Error(instance, "Null SaveService");
                                return;
                            }
                            savingService.Save();

                            if (fulfill == null)
                            {
                                SonyLog.Error(instance, "Null fulfill");
                                return;
                            }
                            fulfill();

                        }
                        else
                        {
                            Analytics.Store_Event(StoreEffectorEnum.FAIL, productId, rewardAmount, "Deeplink");
                            if (SceneManager.GetActiveScene().name == "Collection")
                            {
                                colHud.OpenPurchaseFailedPopup();
                            }
                            else if (SceneManager.GetActiveScene().name == "LannodexGameplay")
                            {
                                game.OpenPurchaseFailedPopup();
                            }
                        }
                    };
                    // The amount is stored before the purchase starts, so GetRewardAmount can
                    // still recover it for this product id if the callback never runs.
                    SaveRewardAmount(productId, rewardAmount);
                    instance.purchaseService.Purchase(productId, callback, rewardAmount);
                    Analytics.Store_Event(StoreEffectorEnum.ATTEMPT, productId, rewardAmount, "Deeplink");
                }
                else
                {
                    SonyLog.Warning(instance, "Cannot parse IAM reward amount.");
                }
            }
            else if (link.Contains("grantCoins-"))
            {
                // Example: "grantCoins-100" splits into ["100"]. It grants 100 coins, saves, and
                // opens no URL. A second segment is opened in the browser.
                link = link.Replace("grantCoins-", string.Empty);
                string[] linkSplit = link.Split('-');
                int rewardAmount = 0;
                if (int.TryParse(linkSplit[0], out rewardAmount))
                {
                    MivilinInventory.AddCoins(rewardAmount, CoinEffector.GIFTIAM);
                    LannodexSaveService.Instance.Save();
                    if (SceneManager.GetActiveScene().name == "Collection")
                    {
                        colHud.OpenPurchaseSuccessPopup(rewardAmount);
                    }
                    else if (SceneManager.GetActiveScene().name == "LannodexGameplay")
                    {
                        game.OpenBoosterGrantedPopup(BoosterType.CoinsSingle, rewardAmount);
                    }
                }
                else
                {
                    SonyLog.Warning(instance, "Cannot parse IAM reward amount.");
                }

                if (linkSplit.Length == 2) // href was passed, open url in browser.
                {
                    Application.OpenURL(linkSplit[1]);
                }
            }
            else if (link.Contains("grantBooster-"))
            {
                // Example: "grantBooster-aimLine-3" gives Aimline with amount 3. An unknown
                // booster name logs a warning and returns before any popup opens.
                link = link.Replace("grantBooster-", string.Empty);
                string[] linkSplit = link.Split('-');
                BoosterType boosterType;
                switch (linkSplit[0])
                {
                    case "aimLine":
                        boosterType = BoosterType.Aimline;
                        break;
                    case "moreBubbles":
                        boosterType = BoosterType.MoreBubbles;
                        break;
                    case "queueExtend":
                        boosterType = BoosterType.QueueExtend;
                        break;
                    case "rainbowBubble":
                        boosterType = BoosterType.RainbowBubble;
                        break;
                    case "superFill":
                        boosterType = BoosterType.SuperFill;
                        break;
                    case "unlimitedHearts":
                        boosterType = BoosterType.UnlimitedHearts;
                        break;
                    default:
                        SonyLog.Warning(instance, "Cannot parse IAM reward type.");
                        return;
                }

                // Defaults to 1 when the link has no amount segment. If the segment is present but
                // not a number, TryParse leaves the value at 0. For example,
                // "grantBooster-aimLine-x" opens the popup with 0.
                int rewardAmount = 1;
                if (linkSplit.Length > 1 && !int.TryParse(linkSplit[1], out rewardAmount))
                {
                    SonyLog.Warning(instance, "Cannot parse IAM reward amount.");
                }

                // This branch only opens the granted popup for the current scene. No inventory or
                // save call happens here.
                if (SceneManager.GetActiveScene().name == "Collection")
                {
                    colHud.OpenBoosterGrantedPopup(boosterType, rewardAmount);
                }
                else if (SceneManager.GetActiveScene().name == "LannodexGameplay")
                {
                    game.OpenBoosterGrantedPopup(boosterType, rewardAmount);
                }


                if (linkSplit.Length == 3) // href was passed, open url in browser.
                {
                    Application.OpenURL(linkSplit[2]);
                }
            }
            else if (link.Contains("connectFacebook"))
            {
                if (link.Contains("-")) //Check to see if we are given the reward amount
                {
                    // Reads the text after the first dash. For example, "connectFacebook-50"
                    // stores 50. If parsing fails, TryParse writes 0 and no reward handler is
                    // attached.
                    int.TryParse(link.Substring(link.IndexOf("-") + 1), out instance.fbConnectRewardAmount);
                }
                if (instance.fbConnectRewardAmount != 0)
                {
                    // The handler is attached before Login starts, so a successful login pays the
                    // reward. The handler detaches itself after it runs.
                    FbService.instance.LoginSuccessEvent += instance.HandleFBConnectReward;
                }
                string[] permissions = new string[] { "public_profile", "email", "user_friends" };
                FbService.instance.Login(permissions);
            }
            else
            {
                // Exact command names. A name not listed here falls through and does nothing.
                switch (link)
                {
                    case "emailSupport":
                        {
                            instance.EmailSupport();
                            break;
                        }
                    case "showShop":
                        {
                            if (SceneManager.GetActiveScene().name == "Collection")
                            {
                                colHud.HandleCoinShopRequested();
                            }
                            else if (SceneManager.GetActiveScene().name == "LannodexGameplay")
                            {
                                game.OpenCoinStoreFromDeeplink();
                            }
                            break;
                        }
                    case "showSettings":
                        {
                            // These cases call the collection HUD directly, so they assume the
                            // collection scene's HUD is present.
                            colHud.OpenSettingsPopup();
                            break;
                        }
                    case "heartSend":
                        {
                            colHud.HandleLeaderboardButtonClicked();
                            break;
                        }
                    case "heartReceived":
                        {
                            colHud.OpenMailboxPopup();
                            break;
                        }
                    case "startLevel":
                        {
                            colHud.HandleGameplayRequested();
                            break;
                        }
                    case "heftysChallenge":
                        {
                            colHud.HandleHeftysChallengeGameplayRequested();
                            break;
                        }
                    case "mission":
                        {
                            break;
                        }
                    case "missionBook":
                        {
                            break;
                        }
                    case "papaQuest":
                        {
                            // Each of these HUD lookups is checked for null first, so the command
                            // is silently skipped when that object is not in the scene.
                            if (FindObjectOfType<PapaQuestHUD>() != null)
                            {
                                FindObjectOfType<PapaQuestHUD>().PopQuestPopup();
                            }
                            break;
                        }
                    case "minimap":
                        {
                            if (FindObjectOfType<LannodexMinimapEventHUD>() != null)
                            {
                                FindObjectOfType<LannodexMinimapEventHUD>().OnClick();
                            }
                            break;
                        }
                    case "levelsChallenge":
                        {
                            if (FindObjectOfType<SeasonalEventHUD>() != null)
                            {
                                FindObjectOfType<SeasonalEventHUD>().OnClick();
                            }
                            break;
                        }
                    case "saleIAM":
                        {
                            if (FindObjectOfType<IamSaleButton>() != null)
                            {
                                FindObjectOfType<IamSaleButton>().ShowIAM();
                            }
                            break;
                        }
                    case "showAppReviewPage":
                        {
                            // Both store commands open the same store page in the browser.
                            string appLinkAndroid = "https://play.google.com/store/apps/details?id=com.sonypicturestelevision.smurfslostvillage";
                            Application.OpenURL(appLinkAndroid);
                            break;
                        }
                    case "showAppStore":
                        {
                            string appLinkAndroid = "https://play.google.com/store/apps/details?id=com.sonypicturestelevision.smurfslostvillage";
                            Application.OpenURL(appLinkAndroid);
                            break;
                        }
                    case "showMoreGames":
                        {
                            string appLinkAndroid = "https://play.google.com/store/apps/developer?id=Example+Games+Studio";
                            Application.OpenURL(appLinkAndroid);
                            break;
                        }
                    case "requestPushPermission":
                        {
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Reads an encrypted JSON dictionary of product id to amount from the base key. A missing
        /// or empty value yields an empty dictionary. The value is re-encrypted and written back
        /// only when the product id was present. Decryption or parse errors are logged and not
        /// rethrown.
        /// </summary>
        public static void ClearRewardAmount(string productId)
        {
            try
            {
                string temp = PlayerPrefs.GetString(PlayerPrefsRewardKey, null);
                Dictionary<string, int> reward = new Dictionary<string, int>();
                if (!string.IsNullOrEmpty(temp))
                {
                    temp = Encryption.Decrypt(temp);
                    reward = JsonConvert.DeserializeObject<Dictionary<string, int>>(temp);
                }
                if (reward.ContainsKey(productId))
                {
                    reward.Remove(productId);
                    temp = JsonConvert.SerializeObject(reward);
                    temp = Encryption.Encrypt(temp);
                    PlayerPrefs.SetString(PlayerPrefsRewardKey, temp);
                }
            }
            catch (Exception x)
            {
                SonyLog.Error(instance, "SaveRewardAmount got "+x+": "+x.Message);
            }
        }

        /// <summary>
        /// Stored under the base key plus "_" plus the product id. For example, with product id P
        /// the key is "deepRewards_P".
        /// </summary>
        private static void SaveRewardAmount(string productId, int rewardAmount)
        {
            PlayerPrefs.SetInt(PlayerPrefsRewardKey + "_" + productId, rewardAmount);
        }

        /// <summary>
        /// Reads the amount only once: a found value is deleted before it is returned. -1 marks a
        /// missing entry, so a stored -1 also comes back as null.
        /// </summary>
        public static int? GetRewardAmount(string productId)
        {
            int returnValue = PlayerPrefs.GetInt(PlayerPrefsRewardKey + "_" + productId, -1);
            if (returnValue == -1)
            {
                return null;
            }
            PlayerPrefs.DeleteKey(PlayerPrefsRewardKey + "_" + productId);
            return returnValue;
        }

        /// <summary>
        /// Pays the amount captured when the link was processed, then saves. It unsubscribes itself
        /// so a later login does not pay again. It uses the collection HUD for the popup.
        /// </summary>
        private void HandleFBConnectReward()
        {
            CollectionHudManager colHud = FindObjectOfType<CollectionHudManager>();
            colHud.OpenPurchaseSuccessPopup(fbConnectRewardAmount);
            MivilinInventory.AddCoins(fbConnectRewardAmount, CoinEffector.GIFTFBCONNECT);
            LannodexSaveService.Instance.Save();
            FbService.instance.LoginSuccessEvent -= HandleFBConnectReward;
        }
        /// <summary>
        /// Started on the shared instance. It yields one frame at a time while the flag is true,
        /// then runs the callback once.
        /// </summary>
        private IEnumerator WaitForDeeplinkDismissal(Action onComplete)
        {
            while (deeplinkPopupOpen) { yield return null; }

            onComplete?.Invoke();
        }


        private void EmailSupport()
        {
            LannodexSaveService obj = LannodexSaveService.Instance;
            // EscapeURL encodes spaces as "+". These are replaced with "%20" so the mail client
            // shows spaces in the subject and body.
            string subject = WWW.EscapeURL("Lannodex");
            subject = subject.Replace("+", "%20");
            string facebookIdText = string.Empty;

            // This first value is always replaced below. The final text is either the token's user
            // id followed by " (Logged In)", or "(Not Logged In)".
            if (Facebook.Unity.AccessToken.CurrentAccessToken != null)
            {
                facebookIdText = Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
            }

            if (Facebook.Unity.FB.IsLoggedIn)
            {
                facebookIdText = Facebook.Unity.AccessToken.CurrentAccessToken.UserId + " (Logged In)";
            }
            else
            {
                facebookIdText = "(Not Logged In)";
            }

            // The body collects device, user, social-login, client version and OS details, so a
            // support request identifies the player and build.
            string message = "Add any additional details of the issue here" +
                             "\n\nDevice ID: " + SystemInfo.deviceUniqueIdentifier
                             + "\nUser ID: " + obj.userId
                             + "\nFacebook ID: " + facebookIdText
                             + "\nDevice Version: " + SystemInfo.deviceModel
                             + "\nClient Version: " + CurrentBundleVersion.version
                             + "\nOS: " + SystemInfo.operatingSystem;

            message = WWW.EscapeURL(message);
            message = message.Replace("+", "%20");

            string recipient = "gamesupport@studio.example";

            // Builds a mailto URI from the escaped subject and body. The platform opens it with
            // the device's mail handler.
            string url = "mailto:" + recipient + "?subject=" + subject + "&body=" + message;

            Application.OpenURL(url);
        }
    }
}
