/*
 * Abstract base for the collection PlayMaker actions. It locates a CollectionFsmReferences
 * component and exposes that component's members as protected properties, so subclasses reach
 * scene services without their own lookups. saveService and DynamoDb read singletons directly
 * instead.
 */
using HutongGames.PlayMaker;
using QuameVio.Popups;

namespace QuameVio.Lannodex
{
    public abstract class CollectionAction : FsmStateAction
    {
        /// <summary>
        /// Stays null until Awake or FindFsmReferences finds the component. Every forwarding
        /// property except saveService and DynamoDb dereferences it, so they throw
        /// NullReferenceException while it is null.
        /// </summary>
        private CollectionFsmReferences m_fsmReferences;

        protected IMissionService missionService { get { return m_fsmReferences.missionService; } }
        protected IPopupService popupService { get { return m_fsmReferences.popupService; } }
        protected CollectionHudManager hud { get { return m_fsmReferences.hud; } }
        protected LannodexSaveService saveService { get { return LannodexSaveService.Instance; } }
        protected ReloadOnNewDailyGift DailyGiftReloader { get { return m_fsmReferences.DailyGiftReloader; } }
        protected CinematicDatabase cinematicDatabase { get { return m_fsmReferences.cinematicDatabase; } }
        protected MivilinDatabase mivilinDatabase { get { return m_fsmReferences.mivilinDatabase; } }
        protected CollectionController collectionController { get { return m_fsmReferences.collectionController; } }
        protected QuameVio.ExampleProject.HeartService heartService { get { return m_fsmReferences.heartService; } }
        protected MivilinInventory coinInventory { get { return m_fsmReferences.coinInventory; } }
        protected PlacematPresenter placematPresenter { get { return m_fsmReferences.placematPresenter; } }
        protected BoosterDatabase boosterDatabase { get { return m_fsmReferences.boosterDatabase; } }
        protected CoinBagController CoinBagController { get { return m_fsmReferences.CoinBagController; } }
        protected IconDatabase IconDatabase { get { return m_fsmReferences.IconDatabase; } }
        protected LannodexDynamoDB DynamoDb { get { return LannodexDynamoDB.Instance; } }
        protected CollectionViewModel CollectionViewModel { get { return m_fsmReferences.CollectionViewModel; } }
        protected CollectionPanesController PanesController { get { return m_fsmReferences.PanesController; } }
        protected UnityEngine.RectTransform cardContainerTransform { get { return m_fsmReferences.cardContainerTransform; } }

        /// <summary>
        /// Looks only on the owner GameObject, and only when no reference is cached yet and an
        /// owner exists.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            if (m_fsmReferences == null && Owner != null)
            {
                m_fsmReferences = Owner.GetComponent<CollectionFsmReferences>();
            }
        }

        /// <summary>
        /// Adds a scene-wide fallback to the owner lookup. FindObjectOfType returns whichever
        /// active instance it finds first, so with several CollectionFsmReferences in the scene the
        /// result may not be the owner's.
        /// </summary>
        protected void FindFsmReferences()
        {
            if (m_fsmReferences == null && Owner != null)
            {
                m_fsmReferences = Owner.GetComponent<CollectionFsmReferences>();
            }
            if (m_fsmReferences == null)
            {
                m_fsmReferences = UnityEngine.Object.FindObjectOfType<CollectionFsmReferences>();
            }
        }
    }
}
