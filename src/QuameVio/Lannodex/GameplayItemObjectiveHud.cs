/*
 * Shows one objective slot per item collection goal, up to the number of slots, and keeps their
 * counts current. Setup fills the slots from the shooter's collection goals, UpdateProgress later
 * matches incoming progress to a slot by item id, and GetItemTransform and the two icon properties
 * hand out icon positions. Slots are matched by the itemId that Setup writes, so lookups only find
 * items after Setup has run for a collection level.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class GameplayItemObjectiveHud : MonoBehaviour
	{
		[SerializeField]
		public SingleItemObjectiveHud[] m_objectiveHuds;

		/// <summary>
		/// for tutorial highlight
		/// </summary> 
		public RectTransform firstIconTransform {
            get 
			{
                if (m_objectiveHuds != null && m_objectiveHuds.Length >= 1)
                    return m_objectiveHuds[0].iconTransform;
                return null;
            }
        }

        /// <summary>
        /// Returns null when fewer than two slots exist, just as the first-icon property does with
        /// none.
        /// </summary>
        public RectTransform secondIconTransform {
            get {
                if (m_objectiveHuds != null && m_objectiveHuds.Length >= 2)
                    return m_objectiveHuds[1].iconTransform;
                return null;
            }
        }

		/// <summary>
		/// Hides all objectives on non-collection and boss levels, otherwise shows one slot per
		/// collection goal. Shooters that are not LannodexBubbleShooter leave the slots unchanged.
		/// </summary>
		public void Setup(BubbleShooter.BubbleShooter bubbleShooter)
		{
			// The collection interface supplies the goal list; the concrete Lannodex type is
			// needed separately for levelData.
			var itemsShooter = bubbleShooter as ICollectionBubbleShooter;
			if (itemsShooter == null)
			{
				string typeString = (bubbleShooter == null) ? "null" : bubbleShooter.GetType().ToString();
				Debug.LogError("LannodexGameplayHud expected to receive am ICollectionBubbleShooter but instead we got a bubble shooter of type " + typeString);
				return;
			}

            //Don't show in boss boats collection is always 0 just hide it
            var mivilinBubbleShooter = bubbleShooter as LannodexBubbleShooter;
            if (mivilinBubbleShooter != null)
            {
                BubbleShooter.ILevelData levelData = mivilinBubbleShooter.levelData;
                
                if (!itemsShooter.isCollectionLevel || IsBossLevel(levelData))
                {
                    // Ensure not shown when replaying from levels that have items
                    Hide();
                }
                else
                {
                    Show();
                    var items = itemsShooter.collectionGoals;
                    for (var i = 0; i < m_objectiveHuds.Length; i++)
                    {
                        // Slots beyond the goal count are hidden; with three slots and two goals,
                        // slots 0 and 1 are filled and slot 2 is switched off.
                        bool showItem = i + 1 <= items.Length;
                        m_objectiveHuds[i].gameObject.SetActive(showItem);
                        if (showItem)
                        {
                            m_objectiveHuds[i].itemId = items[i].itemName;
                            m_objectiveHuds[i].completedQuantity = items[i].currentQuantity;
                            m_objectiveHuds[i].requiredQuantity = items[i].totalQuantity;
                        }
                    }
                }
            }
        }

        private void Show()
        {
            for (int i = 0; i < m_objectiveHuds.Length; i++) {
                // Show and Hide skip empty slot entries.
                if (m_objectiveHuds [i] != null && m_objectiveHuds [i].gameObject != null)
                    m_objectiveHuds [i].gameObject.SetActive (true);
			}
        }

        private void Hide()
        {
            for (int i = 0; i < m_objectiveHuds.Length; i++) {
                if (m_objectiveHuds [i] != null && m_objectiveHuds [i].gameObject != null)
                    m_objectiveHuds [i].gameObject.SetActive (false);
			}
        }

        private bool IsBossLevel(BubbleShooter.ILevelData lData)
        {
            // GameMode is stored as a string, so each enum value is compared by its name.
            return lData.GameMode == GameMode.BossOnly.ToString() || lData.GameMode == GameMode.BossWithNpc.ToString();
        }

		public void UpdateProgress (ItemProgress itemProgress) {
			
			if (string.IsNullOrEmpty(itemProgress.stringId))
			{
				LogIt.Error("GameplayItemObjectiveHud", "Received a null or empty id");
				return;
			}
			
			for (var j = 0; j < m_objectiveHuds.Length; j++)
			{
				if (m_objectiveHuds[j].itemId == itemProgress.stringId)
				{
					// Progress is clamped to the goal: an afterQuantity of 7 with totalQuantity 5
					// shows 5, and a negative value shows 0. Only the first slot with the id is
					// updated, and an unknown id changes nothing.
					m_objectiveHuds[j].completedQuantity 
						= Mathf.Clamp(itemProgress.afterQuantity, 0, itemProgress.totalQuantity);
					return;
				}
			}			
		}
		
		public RectTransform GetItemTransform (string itemId)
		{	
			if (m_objectiveHuds == null || m_objectiveHuds.Length <= 0 || string.IsNullOrEmpty (itemId))
			{
				LogIt.Error("GameplayItemObjectiveHud", "Missing m_objectiveHuds or bad item");
				return null;
			}
			
			for (int i = 0; i < m_objectiveHuds.Length; i++) 
			{
				if (m_objectiveHuds[i] != null && m_objectiveHuds[i].itemId == itemId)
				{
					return m_objectiveHuds[i].iconTransform;
				}
			}
			
			// An unmatched id still returns slot 0's icon, so callers get a position rather than
			// null.
			LogIt.Warn("Could not find item transform for " + itemId + ". So, using the first icon transform from objective hud.");
			return m_objectiveHuds[0].iconTransform;
		}      
	}
}
