/*
 * Drives the boss portrait and life meters during a match. SetUp shows the HUD only for a
 * BossBubbleShooter. It picks the portrait from the level's location, resets every meter to full
 * and subscribes to the boss's life changes, which then set each meter's fill directly. Begin
 * starts the meters and shows the portrait; Finish stops them and hides the whole HUD.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class BossHud : MonoBehaviour
    {
        [SerializeField]
        private ImageFillMeter[] m_bossLifeMeters;
        [SerializeField]
        private Image m_bossImage;
		[SerializeField]
		private Sprite m_gargamelHeadImage;
		[SerializeField]
		private Sprite m_azraelHeadImage;

        public void SetUp(BubbleShooter.BubbleShooter bubbleShooter)
        {
            var bossBubbleShooter = bubbleShooter as BossBubbleShooter;
            if (bossBubbleShooter)
            {
				// Any location other than this exact string, including null, falls through to the
				// Gargamel head sprite.
				if (bossBubbleShooter.levelData.LannodexData.Location == "Azrael's Lair")
				{
					if (m_azraelHeadImage)
						m_bossImage.sprite = m_azraelHeadImage;
					else
						LogIt.Error("BossHud","Azrael Head image sprite not loaded");
				}
				else
				{
					if (m_gargamelHeadImage)
						m_bossImage.sprite = m_gargamelHeadImage;
					else
						LogIt.Error("BossHud", "Gargamel Head image sprite not loaded");
				}
            }

            // Any other shooter type, or null, hides the meters, the portrait and this HUD's own
            // object.
            bool show = bossBubbleShooter != null;
            for (var i = 0; i < m_bossLifeMeters.Length; ++i)
            {
                if (m_bossLifeMeters[i] == null)
                {
                    Debug.LogWarning(Time.frameCount + " BossHud had a null m_bossLifeMeters[" + i + "]");
                    continue;
                }

                m_bossLifeMeters[i].gameObject.SetActive(show);
                // Meters restart at 1 (full), so a new fight begins with no leftover fill.
                m_bossLifeMeters[i].SetInitialValue(1);
                m_bossLifeMeters[i].fillAmount = 1;
            }
            m_bossImage.gameObject.SetActive(show);

            if (show)
            {
                // Removed first, so calling SetUp twice with the same boss handles each change once.
                bossBubbleShooter.BossLifeChanged -= HandleBossLifeChanged;
                bossBubbleShooter.BossLifeChanged += HandleBossLifeChanged;
            }

            gameObject.SetActive(show);
        }

        /// <summary>
        /// newBossLife is written straight into fillAmount, so it is read as a fraction where 1 is
        /// full.
        /// </summary>
        public void HandleBossLifeChanged(float newBossLife)
        {
            for (int i = 0; i < m_bossLifeMeters.Length; ++i)
            {
                m_bossLifeMeters[i].fillAmount = newBossLife;
            }
        }

        internal void Finish()
        {
            for (var i = 0; i < m_bossLifeMeters.Length; ++i)
            {
                m_bossLifeMeters[i].Finish();
            }
            m_bossImage.enabled = false;
            gameObject.SetActive(false);
        }

        internal void Begin()
        {
            for (var i = 0; i < m_bossLifeMeters.Length; ++i)
            {
                m_bossLifeMeters[i].Begin();
            }
            m_bossImage.enabled = true;
        }
    }
}
