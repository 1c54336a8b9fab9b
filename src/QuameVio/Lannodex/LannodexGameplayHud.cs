/*
 * Runs the in-level HUD for a bubble shooter. Init stores the shooter, then Setup configures the
 * objective, super meter, boss and booster sub-HUDs, and Bind subscribes to shooter, board, super
 * meter and booster-button events. Pressing a booster button either spends one owned booster from
 * the saved inventory and applies it, or, with none owned, opens a buy popup. From that popup the
 * player can pay coins, be sent to the coin store, or watch a rewarded video. A video reward goes
 * into the inventory, is shown in a success popup, and is applied when that popup closes. The
 * callbacks of this flow share m_boosterForSale, m_currentBuyBoosterPopup and two flags, which
 * track one booster and one popup at a time.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using QuameVio.BubbleShooter;
using QuameVio.Popups;

namespace QuameVio.Lannodex {
	/// <summary>
	/// HUD for the Lannodex bubble shooter: binds to shooter, board, super meter and booster buttons,
	/// and runs the buy-booster, rewarded-video and coin-store popup flow.
	/// </summary>
	public class LannodexGameplayHud : BaseGameplayHUD {
		[SerializeField, Obsolete("Use GameplayItemObjectiveHud")]
		private Text m_rescueCountText;
		[SerializeField, Obsolete("Use GameplayItemObjectiveHud")]
		private RectTransform m_rescueCountParent;

		[SerializeField] private SuperMeterHud m_superMeter;
		[SerializeField] private InGameBoosterHud m_inGameBoosterHud;
		[SerializeField] private BossHud m_bossHud;

		[SerializeField] private BoosterDatabase m_boosterDatabase;
		[SerializeField] private IconDatabase m_iconDatabase;

		[SerializeField] private GameplayItemObjectiveHud m_itemObjectiveHud;
		[SerializeField] private GameplayBubbleObjectiveHud m_bubbleObjectiveHud;

		[SerializeField] private AudioClip m_superActivatedSFX;
		[SerializeField] private AudioClip m_superChargingSFX;
		
		[SerializeField] private GameObject m_pauseButtonBgObject;

		private RewardedVideoAttachment m_rewardedVideoAttachment;
		public InGameBoosterHud BoosterHud { get { return m_inGameBoosterHud; } }
		public BossHud BossHud { get { return m_bossHud; } }

		public GameplayItemObjectiveHud itemObjectiveHud { get { return m_itemObjectiveHud; } }
		public GameplayBubbleObjectiveHud bubbleObjectiveHud { get { return m_bubbleObjectiveHud; } }

		/// <summary>
		/// Looked up with FindObjectOfType on first access and then cached. While no such object
		/// exists, each access searches again and returns null.
		/// </summary>
		private RewardedVideoAttachment rewardedVideoAttachment {
			get {
				if (m_rewardedVideoAttachment == null) {
					m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
				}
				return m_rewardedVideoAttachment;
			}
		}

		/// <summary>
		/// Reset each time the coin store opens and set by a successful purchase. On close it
		/// decides whether a close without purchase is reported.
		/// </summary>
		bool didMakePurchaseInCoinStore = false;
		/// <summary>
		/// Set when a video reward is granted, so that closing the success popup applies the
		/// booster at once. Cleared in that close handler.
		/// </summary>
		bool m_boosterAwardedFromVideo = false;

		#region Bindings

		/// <summary>
		/// Every subscription made here has a matching removal in UnBind. C# events do not
		/// deduplicate +=, so calling Bind twice without UnBind would run each handler twice.
		/// </summary>
		protected override void Bind() {
			base.Bind();
			BindToLannodexBubbleShooter();
			BindToSuperMeterHudButton();
			BindToBoosterHud();
		}

		protected override void UnBind() {
			base.UnBind();
			UnbindFromLannodexBubbleShooter();
			UnbindFromSuperMeterHudButton();
			UnbindFromBoosterHud();
		}

		#endregion

		/// <summary>
		/// interactable starts from the shooter's current input state, and HandleInputChangedEvent
		/// keeps it in step afterwards. Setup runs before Bind, so the sub-HUDs are configured
		/// before any shooter event reaches their handlers.
		/// </summary>
		public override void Init(BubbleShooter.BubbleShooter bubbleShooter) {
			this.bubbleShooter = bubbleShooter;
			interactable = bubbleShooter.inputEnabled;

			Setup();
			Bind();
		}

		private void BindToBoosterHud() {
			m_inGameBoosterHud.RainbowBubbleRequested += HandleRainbowBubbleRequested;
			m_inGameBoosterHud.SuperFillRequested += HandleSuperFillRequested;
			m_inGameBoosterHud.AimLineRequested += HandleAimlineRequested;
		}

		private void UnbindFromBoosterHud() {
			m_inGameBoosterHud.RainbowBubbleRequested -= HandleRainbowBubbleRequested;
			m_inGameBoosterHud.SuperFillRequested -= HandleSuperFillRequested;
			m_inGameBoosterHud.AimLineRequested -= HandleAimlineRequested;
		}

		/// <summary>
		/// Ignored while a rainbow or a super is already running. Otherwise one owned rainbow
		/// bubble is removed from the saved inventory, counted as used and activated. If none is
		/// owned, the buy popup opens instead.
		/// </summary>
		private void HandleRainbowBubbleRequested() {
			if (mivilinBubbleShooter.IsRainbowBoosterActive || mivilinBubbleShooter.IsSuperActive) {
				return;
			}

			// Runs before the inventory check, so it fires whether the booster is used or the
			// store opens.
			mivilinBubbleShooter.ActionEvent();

			if (SaveService.playerData.boosterInventory.GetQuantity(BoosterType.RainbowBubble) >= 1) {
				SaveService.playerData.boosterInventory.Remove(BoosterType.RainbowBubble, 1);
				mivilinBubbleShooter.IncrementUsedBooster(BoosterType.RainbowBubble);
				mivilinBubbleShooter.ActivateRainbowBubble();

				// rvLastBoosterType records the booster last granted by a video. Spending that
				// same type marks the granted booster as used.
				if (SaveService.playerData.rvLastBoosterType == BoosterType.RainbowBubble) {
					SaveService.playerData.rvLastBoosterUsed = true;
				}
				// GetTotalBoosters is read after the removal. For example, spending the only
				// booster left makes it 0, and the boosterUsedLast request then also carries the
				// coin total.
				if (SaveService.playerData.GetTotalBoosters() > 0) {
					Sony.IAM.Request("iam.game.boosterUsed", new System.Collections.Generic.Dictionary<string, string> { { "amount", SaveService.playerData.totalBoostersUsed.ToString() } });
				} else {
					Sony.IAM.Request("iam.game.boosterUsedLast",
						new System.Collections.Generic.Dictionary<string, string> {
							{ "amount", SaveService.playerData.totalBoostersUsed.ToString() },
							{ "coins", SaveService.playerData.GetCoins().ToString() }
						}
					);
				}

			} else {
				OpenBoosterStorePopup(BoosterType.RainbowBubble);
			}
		}

		private void HandleSuperFillRequested() {
			// A full meter (fillValue 1 or more) returns before ActionEvent, so no booster is
			// consumed. Unlike the rainbow handler, the fill is applied before the booster is
			// removed from the inventory.
			if (mivilinBubbleShooter.super.fillValue >= 1) {
				return;
			}
			
			mivilinBubbleShooter.ActionEvent();

			if (SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill) >= 1) {
				mivilinBubbleShooter.super.Fill();
				mivilinBubbleShooter.IncrementUsedBooster(BoosterType.SuperFill);
				SaveService.playerData.boosterInventory.Remove(BoosterType.SuperFill, 1);

				if (SaveService.playerData.rvLastBoosterType == BoosterType.SuperFill) {
					SaveService.playerData.rvLastBoosterUsed = true;
				}
				if (SaveService.playerData.GetTotalBoosters() > 0) {
					Sony.IAM.Request("iam.game.boosterUsed", new System.Collections.Generic.Dictionary<string, string> { { "amount", SaveService.playerData.totalBoostersUsed.ToString() } });
				} else {
					Sony.IAM.Request("iam.game.boosterUsedLast",
						new System.Collections.Generic.Dictionary<string, string> {
							{ "amount", SaveService.playerData.totalBoostersUsed.ToString() },{ "coins", SaveService.playerData.GetCoins().ToString() }
						}
					);
				}
			} else {
				OpenBoosterStorePopup(BoosterType.SuperFill);
			}
		}

		private void HandleAimlineRequested() {
			// A launcher already in infinite mode also returns, after ActionEvent but before the
			// inventory is touched, so an aimline is never spent on an already extended line.
			// Owning one switches the launcher to infinite mode.
			if (mivilinBubbleShooter.IsAimLineBoosterActive) {
				return;
			}

			mivilinBubbleShooter.ActionEvent();

			if (mivilinBubbleShooter.bubbleLauncher.aimLineMode == BubbleLauncher.AimLineMode.infinite) {
				LogIt.Warn("Need to prevent player from clicking on aimline button when aimline is already extended!");
				return;
			}

			if (SaveService.playerData.boosterInventory.GetQuantity(BoosterType.Aimline) >= 1) {
				mivilinBubbleShooter.bubbleLauncher.aimLineMode = BubbleLauncher.AimLineMode.infinite;
				SaveService.playerData.boosterInventory.Remove(BoosterType.Aimline, 1);
				mivilinBubbleShooter.IncrementUsedBooster(BoosterType.Aimline);
				UserLevelStats.boostersUsed_aimline = true;

				if (SaveService.playerData.rvLastBoosterType == BoosterType.Aimline) {
					SaveService.playerData.rvLastBoosterUsed = true;
				}

				if (SaveService.playerData.GetTotalBoosters() > 0) {
					Sony.IAM.Request("iam.game.boosterUsed", new System.Collections.Generic.Dictionary<string, string> { { "amount", SaveService.playerData.totalBoostersUsed.ToString() } });
				} else {
					Sony.IAM.Request("iam.game.boosterUsedLast",
						new System.Collections.Generic.Dictionary<string, string> {
							{ "amount", SaveService.playerData.totalBoostersUsed.ToString() },{ "coins", SaveService.playerData.GetCoins().ToString() }
						}
					);
				}
			} else {
				OpenBoosterStorePopup(BoosterType.Aimline);
			}

		}

		#region Booster Store Confirmations

		/// <summary>
		/// Set when the buy popup opens. Read by the confirm handler, the video-reward handler and
		/// the success-popup close handler. Opening the store again overwrites it.
		/// </summary>
		private BoosterType m_boosterForSale;
		private BuyBoosterPopup m_currentBuyBoosterPopup;

		// Begin booster store popup

		void OpenBoosterStorePopup(BoosterType boost) {
			// While the popup service is mid-transition the request is dropped: no popup opens and
			// nothing is spent.
			if (popupService.isTransitioning) {
				return;
			}

			// set up booster store
			m_boosterForSale = boost;
			m_currentBuyBoosterPopup = popupService.GetPopup<BuyBoosterPopup>("BuyBoosterPopup");
			// Removing each handler before adding it keeps exactly one subscription, even when
			// GetPopup returns a popup that was subscribed earlier.
			m_currentBuyBoosterPopup.CancelEvent -= HandleCancelBuyBooster;
			m_currentBuyBoosterPopup.CancelEvent += HandleCancelBuyBooster;
			m_currentBuyBoosterPopup.ConfirmEvent -= HandleConfirmBuyBooster;
			m_currentBuyBoosterPopup.ConfirmEvent += HandleConfirmBuyBooster;

			// forward it and perform open animation
			popupService.OpenAndCloseOthers(m_currentBuyBoosterPopup);
			m_currentBuyBoosterPopup.DisplayBooster(boost, FindObjectOfType<MivilinInventory>());

			// ad page
			if (Sony.Advertising.IsVideoReadyAndAvailable(Sony.AdLocation.INGAMEBOOSTER)) {
				rewardedVideoAttachment.onVideoWatched -= HandleRewardedVideoWatched;
				rewardedVideoAttachment.onVideoWatched += HandleRewardedVideoWatched;
				rewardedVideoAttachment.placement = Sony.AdLocation.INGAMEBOOSTER;
				rewardedVideoAttachment.Attach(m_currentBuyBoosterPopup.attachPoint, m_boosterForSale.ToString().ToUpper());
			}
		}

		private void HandleCancelBuyBooster() {
			CloseBoosterStorePopup();
		}

		private void HandleConfirmBuyBooster() {
			// Cost is compared with the saved coin total, and an equal amount counts as
			// affordable: 100 coins buys a booster costing 100 and leaves 0. When coins fall
			// short, the buy popup is not closed here and the coin store is put at the front of
			// the queue.
			int boosterCost = m_boosterDatabase.GetCoinCost(m_boosterForSale);
			int coinCount = SaveService.playerData.GetCoins();

			if (coinCount >= boosterCost) {
				Sony.Analytics.VirtualPurchase_Event(m_boosterForSale.ToString(), boosterCost);

				var inventory = FindObjectOfType<MivilinInventory>();
				if (inventory == null) {
					LogIt.Error(this, "null inventory");
					return;
				}

				// Each type is charged under its own CoinEffector tag and flagged in
				// UserLevelStats. Aimline, MoreBubbles and QueueExtend set a bool, while
				// RainbowBubble and SuperFill increment a count.
				switch (m_boosterForSale) {
				case BoosterType.Aimline:
					UserLevelStats.boostersPurchased_aimline = true;
					MivilinInventory.RemoveCoins(boosterCost, CoinEffector.BUYAIMLINE);
					break;
				case BoosterType.MoreBubbles:
					UserLevelStats.boostersPurchased_extraBubbles = true;
					MivilinInventory.RemoveCoins(boosterCost, CoinEffector.BUYEXTRABUBBLES);
					break;
				case BoosterType.QueueExtend:
					UserLevelStats.boostersPurchased_extraSwap = true;
					MivilinInventory.RemoveCoins(boosterCost, CoinEffector.BUYEXTRASWAP);
					break;
				case BoosterType.RainbowBubble:
					UserLevelStats.boostersPurchased_rainbowBubble++;
					MivilinInventory.RemoveCoins(boosterCost, CoinEffector.BUYRAINBOWBUBBLE);
					break;
				case BoosterType.SuperFill:
					UserLevelStats.boostersPurchased_superfill++;
					MivilinInventory.RemoveCoins(boosterCost, CoinEffector.BUYSUPERFILL);
					break;
				}

				// A coin purchase only adds the booster to the inventory and saves. Nothing is
				// applied, because m_boosterAwardedFromVideo stays false, so the player must press
				// the button again.
				SaveService.playerData.boosterInventory.Add(m_boosterForSale, 1);  // add booster to inventory
				SaveService.Save();

				CloseBoosterStorePopup();
				OpenAndSendToFrontPurchaseSuccessfulPopup(m_boosterForSale);
			} else {
				Sony.IAM.Request("iam.shop.noCoinsPopup");
				OpenAndSendToFrontCoinShopPopup();
			}
		}

		/// <summary>
		/// Grants one booster of the type on sale and sets the flag that makes the success popup's
		/// close apply it. The type is also recorded as rvLastBoosterType, so the next use of that
		/// type sets rvLastBoosterUsed.
		/// </summary>
		void HandleConfirmBoosterAwarded() {
			SaveService.playerData.boosterInventory.Add(m_boosterForSale, 1);  // add booster to inventory
			CloseBoosterStorePopup();
			m_boosterAwardedFromVideo = true;
			OpenAndSendToFrontPurchaseSuccessfulPopup(m_boosterForSale);
			SaveService.playerData.rvLastBoosterType = m_boosterForSale;
		}

		void HandleRewardedVideoWatched() {
			// Started on this MonoBehaviour, so the grant depends on this HUD's game object being
			// active.
			StartCoroutine(WaitBeforeOpeningConfirmBooster());
		}

		IEnumerator WaitBeforeOpeningConfirmBooster() {
			// Two end-of-frame waits move the grant out of the call that raised onVideoWatched and
			// into a later frame.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			HandleConfirmBoosterAwarded();
		}

		/// <summary>
		/// Opened with OpenAndGoToFrontOfQueue rather than the OpenAndCloseOthers call the buy
		/// popup uses. Handler subscriptions are de-duplicated the same way as for the buy popup.
		/// </summary>
		void OpenAndSendToFrontCoinShopPopup() {
			var popup = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
			popup.CloseEvent -= HandleCoinCloseEvent;
			popup.CloseEvent += HandleCoinCloseEvent;
			popup.PurchaseSuccessful -= HandleCoinPurchaseSuccessfulEvent;
			popup.PurchaseSuccessful += HandleCoinPurchaseSuccessfulEvent;
			popup.inventory = FindObjectOfType<MivilinInventory>();

			// forward it and perform open animation
			popupService.OpenAndGoToFrontOfQueue(popup);
			Sony.Analytics.Store_Event(StoreEffectorEnum.OPEN);

			// Cleared on each opening, so every visit to the store reports its own close without
			// purchase.
			didMakePurchaseInCoinStore = false;
		}

		// Coin Shop functions

		void HandleCoinPurchaseSuccessfulEvent(string thingPurchased) {
			// A purchase logs PURCHASE and CLOSE itself and then closes the store. The flag set
			// here stops CloseCoinShopPopup from logging a second CLOSE.
			didMakePurchaseInCoinStore = true;
			Sony.Analytics.Store_Event(StoreEffectorEnum.PURCHASE, thingPurchased, GameConstants.GetCoinQuantityForIap(thingPurchased, false));
			Sony.Analytics.Store_Event(StoreEffectorEnum.CLOSE, thingPurchased);
			CloseCoinShopPopup();
		}

		void HandleCoinPurchaseFailedEvent(string iapId, string failReason) {
			Sony.Analytics.Store_Event(StoreEffectorEnum.FAIL, iapId, GameConstants.GetCoinQuantityForIap(iapId, false));
		}

		void HandleCoinCloseEvent() {
			CloseCoinShopPopup();
		}

		void CloseCoinShopPopup() {
			// Handlers are removed before ClosePopup. If closing raises CloseEvent again, this
			// code is no longer attached and is not re-entered.
			var popup = popupService.GetPopup<CoinStorePopup>("CoinStorePopup");
			popup.CloseEvent -= HandleCoinCloseEvent;
			popup.PurchaseSuccessful -= HandleCoinPurchaseSuccessfulEvent;

			popupService.ClosePopup(popup);
			if (didMakePurchaseInCoinStore == false) {
				Sony.IAM.Request("iam.shop.closedWithoutPurchase");
				Sony.Analytics.Store_Event(StoreEffectorEnum.CLOSE);
			}
		}

		// Purchase Success

		public void OpenAndSendToFrontPurchaseSuccessfulPopup(BoosterType soldBooster) {
			// quantity is fixed at 1 because each coin purchase or video reward adds a single
			// booster.
			var popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
			popup.productIcon = m_iconDatabase.GetIcon(soldBooster);
			popup.quantity = 1;
			popup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;
			popup.CloseEvent += HandlePurchaseSuccessfulPopupCloseEvent;

			// forward it
			popupService.OpenAndGoToFrontOfQueue(popup);
		}

		/// <summary>
		/// After a video reward, closing this popup calls the matching request handler, which
		/// spends the booster just added, and then SetBlockIncrement for that type. If the handler
		/// returns early, for example because a rainbow is already active, the booster stays in the
		/// inventory. Types without a case are not applied, and the flag is cleared in every case.
		/// </summary>
		private void HandlePurchaseSuccessfulPopupCloseEvent() {
			var popup = popupService.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
			popup.CloseEvent -= HandlePurchaseSuccessfulPopupCloseEvent;
			popupService.ClosePopup(popup);
			if (m_boosterAwardedFromVideo) {
				switch (m_boosterForSale) {
				case BoosterType.Aimline:
					HandleAimlineRequested();
					RewardedBoosterHelper.SetBlockIncrement(BoosterType.Aimline);
					break;

				case BoosterType.RainbowBubble:
					HandleRainbowBubbleRequested();
					RewardedBoosterHelper.SetBlockIncrement(BoosterType.RainbowBubble);
					break;

				case BoosterType.SuperFill:
					HandleSuperFillRequested();
					RewardedBoosterHelper.SetBlockIncrement(BoosterType.SuperFill);
					break;
				}
				m_boosterAwardedFromVideo = false;
			}
		}

		/// <summary>
		/// Logs and returns when no buy popup has been opened yet. Otherwise it unhooks the popup's
		/// buttons and the video callback, detaches the video offer whether or not one was attached
		/// this time, and closes the popup. m_currentBuyBoosterPopup keeps its value.
		/// </summary>
		void CloseBoosterStorePopup() {
			if (m_currentBuyBoosterPopup == null) {
				LogIt.Error("BoosterHelper", "Cannot close a null booster popup.");
				return;
			}

			m_currentBuyBoosterPopup.CancelEvent -= HandleCancelBuyBooster;
			m_currentBuyBoosterPopup.ConfirmEvent -= HandleConfirmBuyBooster;
			rewardedVideoAttachment.onVideoWatched -= HandleRewardedVideoWatched;
			rewardedVideoAttachment.Detach();

			popupService.ClosePopup(m_currentBuyBoosterPopup);
		}

		#endregion

		/// <summary>
		/// Cast again on every access, so it follows later changes to bubbleShooter. It yields null
		/// for any other shooter type.
		/// </summary>
		private LannodexBubbleShooter mivilinBubbleShooter {
			get {
				return bubbleShooter as LannodexBubbleShooter;
			}
		}

		#region Lannodex hud events

		/// <summary>
		/// A fill is counted only on the step from below 1 to exactly 1. The meter's previous value
		/// is read before being overwritten: 0.8 then 1 counts once, and a repeated 1 does not
		/// count.
		/// </summary>
		void HandleSuperValueUpdated(float superFillValue) {
			if (m_superMeter.superValue < 1 && superFillValue == 1) {
				UserLevelStats.superFillAmount++;
			}

			// Update UI
			m_superMeter.superValue = superFillValue;

			// The charging sound plays only for values strictly between 0 and 1, and
			// PlaySFXOnceWithinOneSecond limits how often it repeats.
			if (m_superMeter.superValue > 0 && m_superMeter.superValue < 1 && m_superChargingSFX) {
				AudioManager.instance.PlaySFXOnceWithinOneSecond(m_superChargingSFX);
			}
		}

		/// <summary>
		/// Sub-HUDs are set up before base.Setup. The super meter is shown only when the shooter
		/// implements ISuperBubbleShooter and reports supers enabled, but its colour is set
		/// whenever the interface is present.
		/// </summary>
		protected override void Setup() {
			m_itemObjectiveHud.Setup(bubbleShooter);
			m_bubbleObjectiveHud.Setup(bubbleShooter);

			var superBubbleShooter = bubbleShooter as ISuperBubbleShooter;
			LogIt.Log("LannodexGameplayHud thinks that supers are enabled: " + (superBubbleShooter != null && superBubbleShooter.super.supersAreEnabled));

			m_superMeter.gameObject.SetActive(superBubbleShooter != null && superBubbleShooter.super.supersAreEnabled);
			if (superBubbleShooter != null) {
				m_superMeter.color = superBubbleShooter.super.superColor;
			}

			m_bossHud.SetUp(bubbleShooter);
			m_inGameBoosterHud.Setup();
			base.Setup();

			// Do not show ui elements on TEST Level
			if (mivilinBubbleShooter.levelIndex == -1) {
				pauseButton.gameObject.SetActive(false);
				if (m_pauseButtonBgObject) {
					m_pauseButtonBgObject.SetActive(false);
				}
			}
		}

		void HandleRescueCountUpdated(ItemProgress itemProgress) {
			m_itemObjectiveHud.UpdateProgress(itemProgress);
		}

		/// <summary>
		/// Uses the same guard as the rainbow booster: a super cannot start while a rainbow or
		/// another super is active. The sound plays before the cast, so a shooter of another type
		/// plays it without activating anything.
		/// </summary>
		void HandleSuperButtonClicked() {
			if (mivilinBubbleShooter.IsRainbowBoosterActive || mivilinBubbleShooter.IsSuperActive) {
				return;
			}

			if (m_superActivatedSFX) {
				AudioManager.instance.PlaySoundEffect(m_superActivatedSFX);
			}

			var lannodexBubbleShooter = bubbleShooter as LannodexBubbleShooter;
			if (lannodexBubbleShooter != null) {
				lannodexBubbleShooter.ActivateSuper();
			}
		}

		private void BindToSuperMeterHudButton() {
			// A missing meter only logs a warning, and binding of the other events goes on.
			// UnbindFromSuperMeterHudButton checks for null the same way.
			if (m_superMeter == null) {
				LogIt.Warn("LannodexGameplayHud expected to have a SuperMeterHud assigned to m_superMeter in the inspector!");
				return;
			}
			m_superMeter.Clicked += HandleSuperButtonClicked;
		}

		private void UnbindFromSuperMeterHudButton() {
			if (m_superMeter != null) {
				m_superMeter.Clicked -= HandleSuperButtonClicked;
			}
		}

		private void BindToLannodexBubbleShooter() {
			// Subscribes through interfaces here, but unbinding casts to LannodexBubbleShooter.
			var rescuer = bubbleShooter as ICollectionBubbleShooter;
			// A shooter that is not an ICollectionBubbleShooter logs an error, but the super,
			// input, win and board events are still bound.
			if (rescuer == null) {
				var name = (bubbleShooter == null ? "null" : bubbleShooter.GetType().ToString());
				LogIt.Error(this, "LannodexGameplayHud expected to receive am ICollectionBubbleShooter but instead we got a bubble shooter of type " + name);
			} else {
				rescuer.CollectionCountUpdated += HandleRescueCountUpdated;
			}

			var superMivilin = bubbleShooter as ISuperBubbleShooter;
			if (superMivilin != null) {
				superMivilin.super.SuperValueUpdated += HandleSuperValueUpdated;
			}

			// The board's add and remove events both refresh the bubble objective count, so it
			// follows every change to the board.
			if (bubbleShooter != null) {
				bubbleShooter.InputEnabledChangeEvent += HandleInputChangedEvent;
				bubbleShooter.WinEventStart += HandleWinEventStart;
				bubbleShooter.board.BubbleAddedEvent += HandleBubbleAddedEvent;
				bubbleShooter.board.BubbleRemovedEvent += HandleBubbleRemovedEvent;
			}
		}

		/// <summary>
		/// Clears isOn and finishes the boss, booster and super meter sub-HUDs together. Begin
		/// reverses each step.
		/// </summary>
		public void Finish() {
			isOn = false;
			m_bossHud.Finish();
			m_inGameBoosterHud.Finish();
			m_superMeter.Finish();
		}

		public void Begin() {
			isOn = true;
			m_bossHud.Begin();
			m_inGameBoosterHud.Begin();
			m_superMeter.Begin();
		}

		void HandleInputChangedEvent(bool inputIsOn) {
			interactable = inputIsOn;
		}

		void HandleWinEventStart() {
			// On a win, input is disabled and the first two objective panels are cloned onto the
			// canvas at /PopupCamera/Canvas. Each clone is placed at its source's world position
			// and reset to unit scale after reparenting. This needs at least two entries in
			// m_objectiveHuds.
			interactable = false;
			// make a copy of the GameplayItemObjectiveHud to put onto the panel
			var panel = GameObject.Find("/PopupCamera/Canvas").transform;
			var itemPanel1 = Instantiate(m_itemObjectiveHud.m_objectiveHuds[0].transform);
			itemPanel1.SetParent(panel);
			itemPanel1.position = m_itemObjectiveHud.m_objectiveHuds[0].transform.position;
			itemPanel1.localScale = Vector3.one;

			var itemPanel2 = Instantiate(m_itemObjectiveHud.m_objectiveHuds[1].transform);
			itemPanel2.SetParent(panel);
			itemPanel2.position = m_itemObjectiveHud.m_objectiveHuds[1].transform.position;
			itemPanel2.localScale = Vector3.one;
		}

		void HandleBubbleAddedEvent(IBubble bubble) {
			m_bubbleObjectiveHud.RefreshBubbleQuantity();
		}

		void HandleBubbleRemovedEvent(IBubble bubble) {
			m_bubbleObjectiveHud.RefreshBubbleQuantity();
		}

		private void UnbindFromLannodexBubbleShooter() {
			// Collection, super, win and input events are removed only for a LannodexBubbleShooter.
			var rescuer = bubbleShooter as LannodexBubbleShooter;
			if (rescuer != null) {
				rescuer.CollectionCountUpdated -= HandleRescueCountUpdated;
				rescuer.super.SuperValueUpdated -= HandleSuperValueUpdated;
				rescuer.WinEventStart -= HandleWinEventStart;
				bubbleShooter.InputEnabledChangeEvent -= HandleInputChangedEvent;
			}
			// Board handlers are removed for any shooter that has a board, matching the board
			// subscriptions in BindToLannodexBubbleShooter.
			if (bubbleShooter != null && bubbleShooter.board != null) {
				bubbleShooter.board.BubbleAddedEvent -= HandleBubbleAddedEvent;
				bubbleShooter.board.BubbleRemovedEvent -= HandleBubbleRemovedEvent;
			}
		}

		#endregion

		#region Convenience

		/// <summary>
		/// Shortcut to the LannodexSaveService singleton.
		/// </summary>
		LannodexSaveService SaveService {
			get {
				return LannodexSaveService.Instance;
			}
		}
		private IPopupService m_popupService;
		private IPopupService popupService {
			get {
				// Cached once NewPopupService.Instance returns a value. Until then it is read
				// again on each access.
				if (m_popupService == null) {
					m_popupService = NewPopupService.Instance;
				}
				return m_popupService;
			}
		}

		#endregion
	}
}
