/*
 * Shows the player's coin total and opens the coin shop on request. While enabled, it listens to
 * the inventory's CoinCountChanged event and pushes each new count into the UITextInteger; Start
 * seeds both the amount and the initial value from the current total. The m_bound flag keeps
 * OnEnable and the inventory setter from subscribing twice, and OnDisable removes both
 * subscriptions.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    [RequireComponent(typeof(UITextInteger))]
    public class CoinCountHud : MonoBehaviour
    {
        [FormerlySerializedAs("m_smurfberryText")] [SerializeField]
        private UITextInteger m_coinCountText;
        [SerializeField]
        private Button m_coinShopButton;
        [SerializeField]
        private MivilinInventory m_inventory;
        public MivilinInventory inventory
        {
            get
            {
                return m_inventory;
            }
            set
            {
                // Swapping inventories detaches from the old one first, then binds the new one and
                // re-seeds the display by calling Start directly.
                Unbind();
                m_inventory = value;
                Bind();
                Start();
            }
        }

        [SerializeField]
        private Animator m_collectAnim;
        [SerializeField]
        private string m_collectAnimName = "Hit";

        private bool m_bound;

        public event Action CoinShopRequested;

        public void PlayCoinCollectAnim()
        {
            m_collectAnim.SetTrigger(m_collectAnimName);
        }

        private void Awake()
        {
            // Falls back to the required UITextInteger on this object when none was assigned in
            // the inspector.
            if (m_coinCountText == null)
            {
                m_coinCountText = GetComponent<UITextInteger>();
            }
        }

        void Start()
        {
            if (m_inventory != null)
            {
                m_coinCountText.amount = m_inventory.coinCount;
                m_coinCountText.SetInitialValue(m_inventory.coinCount);
            }
        }

        void OnEnable()
        {
            Bind();
        }

        void Bind()
        {
            if (m_bound)
            {
                return;
            }

            if (m_inventory != null)
            {
                m_inventory.CoinCountChanged -= HandleNewCoinCount;
                m_inventory.CoinCountChanged += HandleNewCoinCount;
                // The button listener is added only together with an inventory; with no inventory,
                // m_bound stays false, so a later Bind can still succeed.
                m_coinShopButton.onClick.AddListener(HandleCoinShopButtonClicked);
                m_bound = true;
            }
        }

        void Unbind()
        {
            if (m_inventory != null)
            {
                m_inventory.CoinCountChanged -= HandleNewCoinCount;
            }
            m_coinShopButton.onClick.RemoveListener(HandleCoinShopButtonClicked);
            m_bound = false;
        }

        void OnDisable()
        {
            Unbind();
        }

        void HandleCoinShopButtonClicked()
        {		
            //Check internet
            var netRea = Application.internetReachability;
            bool conElbANDpurEnd = netRea == NetworkReachability.NotReachable;
            // Either no network or disabled purchasing raises the generic no-internet event
            // instead of raising CoinShopRequested.
            if (conElbANDpurEnd || !Purchasing.PurchaseService.Instance.PurchaseEnabled())
            {
                NetworkServiceErrorHandler.CallGenericNoInternetEvent(null);
                return;
            }
            LogIt.Log(this, "CoinCountHud click detected.");
            if (CoinShopRequested != null)
            {
                CoinShopRequested();
            }
        }

        void HandleNewCoinCount(int newCount)
        {
            m_coinCountText.amount = newCount;
        }
    }
}
