/*
 * Fills a confirmation popup with the icon, name and description of a newly unlocked booster, and
 * plays an optional sound when the intro starts. UpdateInfo builds the booster-to-sprite map on
 * first use, then resolves localization keys from two static tables filled once in the static
 * constructor. A booster type missing from a table is logged, and the popup still shows, with the
 * enum name as its title and an empty description.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class NewBoosterUnlockedPopup : ConfirmPopup
    {
        #region Instance vars
        [SerializeField] private Text m_boosterText;
        [SerializeField] private Text m_boosterDescriptionText;
        [SerializeField] private Image m_boosterImage;
        [SerializeField] private Sprite m_rainbowBoosterSprite;
        [SerializeField] private Sprite m_aimLineBoosterSprite;
        [SerializeField] private Sprite m_queueExtendBoosterSprite;
        [SerializeField] private Sprite m_superFillBoosterSprite;
        [SerializeField] private Sprite m_moreBubblesBoosterSprite;
        [SerializeField] private AudioClip m_popupOpenedSFX;     
        /// <summary>
        /// Built by Init on the first UpdateInfo call; the sprites are read from the serialized
        /// fields at that moment.
        /// </summary>
        private Dictionary<BoosterType, Sprite> m_sprites;
        #endregion
        #region Static/const vars
        /// <summary>
        /// Keyed by booster type; filled once in the static constructor and not written anywhere
        /// else in this class.
        /// </summary>
        private static readonly Dictionary<BoosterType, string> L10N_KEYS;
        private static readonly Dictionary<BoosterType, string> L10N_KEYS_DESCRIPTION;
        #endregion
        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            // Unity's bool conversion treats an unassigned clip as false, which makes the sound
            // optional.
            if (m_popupOpenedSFX)
            {
                AudioManager.instance.PlaySoundEffect(m_popupOpenedSFX);
            }
        }
        private void Init()
        {
            if (m_sprites == null)
            {
                // A null sprite still gets an entry; UpdateInfo checks for null separately.
                m_sprites = new Dictionary<BoosterType, Sprite>(5);
                m_sprites[BoosterType.Aimline] = m_aimLineBoosterSprite;
                m_sprites[BoosterType.RainbowBubble] = m_rainbowBoosterSprite;
                m_sprites[BoosterType.QueueExtend] = m_queueExtendBoosterSprite;
                m_sprites[BoosterType.SuperFill] = m_superFillBoosterSprite;
                m_sprites[BoosterType.MoreBubbles] = m_moreBubblesBoosterSprite;
            }
        }
        public void UpdateInfo(BoosterType boosterType)
        {
            Init();
            Sprite boosterSprite;
            // When the type is missing or its sprite is unassigned, the image keeps the sprite it
            // already had and only an error is logged.
            if (m_sprites.TryGetValue(boosterType, out boosterSprite) && boosterSprite != null)
            {
                m_boosterImage.sprite = boosterSprite;
            }
            else
            {
                LogIt.ErrorFormat("NewBoosterUnlockedPopup", "{0} sprite is missing.", boosterType.ToString());
            }
            string key;
            if(L10N_KEYS.TryGetValue(boosterType,out key))
            {
                m_boosterText.text = Localization.GetText(key);
                m_boosterDescriptionText.text = Localization.GetText(key + "_description");
            }
            else
            {
                LogIt.ErrorFormat("NewBoosterUnlockedPopup", "Localization key for {0} is missing.", boosterType.ToString());
                // Falls back to the enum name, for example "SuperFill", so the title still shows
                // some text.
                m_boosterText.text = boosterType.ToString();
                m_boosterDescriptionText.text = string.Empty;
            }
            // The final description comes from this second table in every case; on a miss it is
            // cleared.
            if(L10N_KEYS_DESCRIPTION.TryGetValue(boosterType,out key))
            {
                m_boosterDescriptionText.text = Localization.GetText(key);
            }
            else
            {
                LogIt.ErrorFormat("NewBoosterUnlockedPopup", "Localization description key for {0} is missing.", boosterType.ToString());
                m_boosterDescriptionText.text = string.Empty;
            }
        }
        /// <summary>
        /// Runs once, before the type is first used. Add throws on a duplicate key, so each booster
        /// can appear only once per table.
        /// </summary>
        static NewBoosterUnlockedPopup()
        {
            Dictionary<BoosterType, string> targetDictionary = new Dictionary<BoosterType, string>();
            targetDictionary.Add(BoosterType.Aimline, "Booster - Aimline - Name");
            targetDictionary.Add(BoosterType.RainbowBubble, "Booster - Rainbow Bubble - Name");
            targetDictionary.Add(BoosterType.QueueExtend, "Booster - Queue Extend - Name");
            targetDictionary.Add(BoosterType.SuperFill, "Booster - Super Fill - Name");
            targetDictionary.Add(BoosterType.MoreBubbles, "Booster - More Bubbles - Name");
            L10N_KEYS = targetDictionary;

            targetDictionary = new Dictionary<BoosterType, string>();
            targetDictionary.Add(BoosterType.Aimline, "Booster - Aimline - Description");
            targetDictionary.Add(BoosterType.RainbowBubble, "Booster - Rainbow Bubble - Description");
            targetDictionary.Add(BoosterType.QueueExtend, "Booster - Queue Extend - Description");
            targetDictionary.Add(BoosterType.SuperFill, "Booster - Super Fill - Description");
            targetDictionary.Add(BoosterType.MoreBubbles, "Booster - More Bubbles - Description");
            L10N_KEYS_DESCRIPTION = targetDictionary;
        }
    }
}
