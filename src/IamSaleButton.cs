/*
 * Shows a countdown button for a timed in-app-message sale and hides itself whenever the sale
 * should not be offered. Setup waits for GameConstants to finish loading and resets the stored
 * purchase count when the sale id changes. It then checks player progress, the messaging SDK,
 * connectivity, age, end time and purchase availability before starting the countdown and wiring
 * up the button. While the object is enabled, purchases reported by PurchaseService raise the
 * count stored in PlayerPrefs, and the button hides once that count reaches maxPurchases.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Purchasing;
using QuameVio.Lannodex;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class IamSaleButton : MonoBehaviour
{
    [SerializeField] private Text timerLabel;
    /// <summary>
    /// Trigger name from the sale info, used both to look up the message and to request it on
    /// click.
    /// </summary>
    private string iamTrigger;
    
	void Awake()
	{
		if (GameConstants.ConstantsLoaded)
		{
			Setup();
		}
		else
		{
			// Setup unsubscribes itself on entry, so it runs only once for the load event.
			GameConstants.ConstantsLoadedEvent += Setup;
		}
	}

	private void Setup()
	{
		GameConstants.ConstantsLoadedEvent -= Setup;
		if (GameConstants.iamSaleInfo == null)
		{
			LogIt.Error(this, "null iamSaleInfo");
			if (gameObject != null)
			{
				gameObject.SetActive(false);
			}
			return;
		}
		var saveService = FindObjectOfType<LannodexSaveService>();
		// Hides the button for players whose highest completed level index is negative.
		if (saveService.playerData.highestLevelCompletedIndex < 0)
		{
			gameObject.SetActive(false);
			return;	
		}

		var saleId = GameConstants.iamSaleInfo.saleId;
		iamTrigger = GameConstants.iamSaleInfo.triggerName;
        var purchaseAmount = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
		// The stored sale id and count persist across sessions; a different, non-empty saleId
		// resets the count to 0.
		if (!String.IsNullOrEmpty(saleId) && saleId != PlayerPrefs.GetString("Sony_IamSaleID", String.Empty))
		{
            //New sale event
            PlayerPrefs.SetString("Sony_IamSaleID", saleId);
            PlayerPrefs.SetInt("Sony_IamSalePurchasedAmount", 0);
        }

        // If the SDK has no message for the trigger, there is nothing to open, so the button is
        // hidden.
        if (SwrveComponent.Instance.SDK.GetBaseMessage(iamTrigger, null) == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // Any single condition hides the button, for example maxPurchases of 1 with one purchase
        // stored, a trigger without "iam.", no network, an under-13 flag, an end date already
        // passed, or purchasing disabled.
        var noNeedToShowEventDetail = String.IsNullOrEmpty(iamTrigger) || !iamTrigger.Contains("iam.") ||
                                      String.IsNullOrEmpty(GameConstants.iamSaleInfo.saleSku) || purchaseAmount >= GameConstants.iamSaleInfo.maxPurchases ||
                                      Application.internetReachability == NetworkReachability.NotReachable ||
                                      CoppaCompliance.underThirteen ||
                                      GameConstants.iamSaleInfo.endDate < DateTimeOffset.Now ||
                                      !PurchaseService.Instance.PurchaseEnabled();


        if (noNeedToShowEventDetail && gameObject != null)
        {
            gameObject.SetActive(false);
            return;
        }
        StartCoroutine(Countdown());
        GetComponentInChildren<Button>().onClick.AddListener(ShowIAM);
    }

    /// <summary>
    /// Refreshes once a second while the object is active. Days are folded into hours, so 1 day, 3
    /// hours, 5 minutes and 9 seconds shows as "27:05:09".
    /// </summary>
    private IEnumerator Countdown()
    {
        while (gameObject.activeSelf)
        {
            var timeLeft = GameConstants.iamSaleInfo.endDate - DateTimeOffset.Now;
            timerLabel.text = GetDoubleDigitString(timeLeft.Hours + timeLeft.Days * 24) + ":" +
                              GetDoubleDigitString(timeLeft.Minutes) + ":" + GetDoubleDigitString(timeLeft.Seconds);
            // The label is written before this check, so the button hides on the first tick at or
            // after the end date.
            if (timeLeft.TotalSeconds <= 0)
            {
                    
                gameObject.SetActive(false);
                yield break;
            }
            yield return new WaitForSeconds(1);
        }
    }

    public void ShowIAM()
	{
		if (LoadingScreen.isLoading)
			return;

        var purchaseAmount = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
		// The stored count is checked again on click, because it can reach the limit after Setup
		// has run.
		if (purchaseAmount < GameConstants.iamSaleInfo.maxPurchases)
		{
			Sony.IAM.Request(iamTrigger, null, null);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	void OnSalePurchased(Product p)
	{
		// Matches by substring, so any product id that contains saleSku counts toward the limit.
		if (!p.definition.id.Contains(GameConstants.iamSaleInfo.saleSku))
			return;

        var purchaseAmount = PlayerPrefs.GetInt("Sony_IamSalePurchasedAmount", 0);
        purchaseAmount += 1;
        PlayerPrefs.SetInt("Sony_IamSalePurchasedAmount", purchaseAmount);
        if (purchaseAmount >= GameConstants.iamSaleInfo.maxPurchases)
		{
			gameObject.SetActive(false);
		}
	}

	void OnEnable()
	{
		// Subscribed only while enabled, so a purchase fulfilled while the button is inactive is
		// not counted here.
		PurchaseService.Instance.ProductFulfilled += OnSalePurchased;
	}

	void OnDisable()
	{
		PurchaseService.Instance.ProductFulfilled -= OnSalePurchased;
	}

    private string GetDoubleDigitString(int input)
    {
        if (input < 10)
            return "0" + input.ToString();
        return input.ToString();
    }
}
