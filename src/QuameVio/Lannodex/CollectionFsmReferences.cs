/*
 * Holds inspector-assigned references to the collection scene's services and views and exposes
 * them read-only; CollectionAction forwards them to its subclasses. popupService, saveService and
 * DynamoDb come from singletons rather than serialized fields. On Start it logs an error for each
 * checked reference that is null, without stopping anything.
 */
using UnityEngine;
using QuameVio.Popups;
using QuameVio.ExampleProject;

namespace QuameVio.Lannodex
{
    public class CollectionFsmReferences:MonoBehaviour
    {
        /// <summary>
        /// Serialized so they are assigned in the Unity inspector; nothing in this class sets them
        /// at runtime.
        /// </summary>
        [SerializeField] private MissionService m_missionService;
        [SerializeField] private CollectionHudManager m_hud;
        [SerializeField] private CinematicDatabase m_cinematicDatabase;
        [SerializeField] private MivilinDatabase m_mivilinDatabase;
        [SerializeField] private CollectionController m_collectionController;
        [SerializeField] private RectTransform m_cardContainerTransform;
        [SerializeField] private HeartService m_heartService;
        [SerializeField] private MivilinInventory m_coinInventory;
        [SerializeField] private PlacematPresenter m_placematPresenter;
        [SerializeField] private BoosterDatabase m_boosterDatabase;
        /// <summary>
        /// Exposed under the name CoinBagController, not under this field's name.
        /// </summary>
        [SerializeField] private CoinBagController m_coinMineController;
        [SerializeField] private IconDatabase _mIconDatabase;
        [SerializeField] private ReloadOnNewDailyGift _mDailyGiftReloader;
        [SerializeField] private CollectionViewModel m_collectionViewModel;
        /// <summary>
        /// Exposed here as CollectionView, though CollectionAction has no forwarding property for
        /// it.
        /// </summary>
        [SerializeField] private CollectionView m_collectionView;
        [SerializeField] private CollectionPanesController m_collectionPanesController;

        //PROPERTIES:
        public IMissionService missionService { get { return m_missionService; } }
        /// <summary>
        /// Read from the singleton on every access, so it reflects whatever instance exists at that
        /// moment, including none.
        /// </summary>
        public IPopupService popupService { get { return NewPopupService.Instance; } }
        public CollectionHudManager hud { get { return m_hud; } }
        public LannodexSaveService saveService {get{return LannodexSaveService.Instance;} }
        public CinematicDatabase cinematicDatabase { get { return m_cinematicDatabase; } }
        public MivilinDatabase mivilinDatabase { get { return m_mivilinDatabase; } }
        public CollectionController collectionController { get { return m_collectionController; } }
        public RectTransform cardContainerTransform { get { return m_cardContainerTransform; } }
        public HeartService heartService { get { return m_heartService; } }
        public MivilinInventory coinInventory { get { return m_coinInventory; } }
        public PlacematPresenter placematPresenter { get { return m_placematPresenter; } }
        public BoosterDatabase boosterDatabase { get { return m_boosterDatabase; } }
        public CoinBagController CoinBagController { get { return m_coinMineController; } }
        public IconDatabase IconDatabase { get { return _mIconDatabase; } }
        public LannodexDynamoDB DynamoDb { get { return LannodexDynamoDB.Instance; } }
        public ReloadOnNewDailyGift DailyGiftReloader { get { return _mDailyGiftReloader; } }
        public CollectionViewModel CollectionViewModel { get { return m_collectionViewModel; } }
        public CollectionView CollectionView { get { return m_collectionView; } }
        public CollectionPanesController PanesController { get { return m_collectionPanesController; } }

        /// <summary>
        /// Validation runs once at Start; references assigned or cleared later are not checked
        /// again.
        /// </summary>
        private void Start()
        {
            CheckForNulls();
        }

        /// <summary>
        /// Only logs, so a null reference still fails later at the point of use. The check covers
        /// the fields listed below plus the save service singleton; the view model, view and panes
        /// controller fields are not part of it.
        /// </summary>
        private void CheckForNulls()
        {
            if (m_missionService == null)                   LogIt.Error(this, "null m_missionService");
            if (m_hud == null)                              LogIt.Error(this, "null m_hud");
            // Checks the singleton through the property, so this reports whether
            // LannodexSaveService.Instance exists at Start rather than testing a serialized field.
            if (saveService == null)                              LogIt.Error(this, "null SaveService");
            if (m_cinematicDatabase == null)                LogIt.Error(this, "null m_cinematicDatabase");
            if (m_mivilinDatabase == null)                    LogIt.Error(this, "null m_mivilinDatabase");
            if (m_collectionController == null)             LogIt.Error(this, "null m_collectionController");
            if (m_cardContainerTransform == null)           LogIt.Error(this, "null m_cardContainerTransform");
            if (m_heartService == null)                     LogIt.Error(this, "null m_heartService");
            if (m_coinInventory == null)                    LogIt.Error(this, "null m_coinInventory");
            if (m_placematPresenter == null)                LogIt.Error(this, "null m_placematPresenter");
            if (m_boosterDatabase == null)                  LogIt.Error(this, "null m_boosterDatabase");
            if (m_coinMineController == null)               LogIt.Error(this, "null m_coinMineController");
            if (_mIconDatabase == null)                     LogIt.Error(this, "null _mIconDatabase");
            if (_mDailyGiftReloader == null)                LogIt.Error(this, "null _mDailyGiftReloader");
        }
    }
}
