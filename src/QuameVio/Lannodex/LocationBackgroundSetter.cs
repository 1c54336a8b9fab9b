using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Swaps the background sprite whenever the initializer reports loaded level data.
    /// </summary>
    public class LocationBackgroundSetter : MonoBehaviour
    {
        /// <summary>
        /// The Standard Sprite Renderer that we can switch out to set the background image
        /// </summary>
        [SerializeField]
        private SpriteRenderer m_backgroundSpriteRenderer;

        /// <summary>
        /// The initializer responsible for loading the level.
        /// </summary>
        [SerializeField]
        private MivilinGameInitializer m_gameInitializer;

        void OnEnable()
        {
            m_gameInitializer.LevelDataLoaded += HandleLevelDataLoaded;
        }

        void OnDisable()
        {
            m_gameInitializer.LevelDataLoaded -= HandleLevelDataLoaded;
        }

        private void HandleLevelDataLoaded(ILevelData loadedLevelData)
        {
            // Only logs. A missing location still goes through the lookup below and usually ends
            // in the fallback.
            if (string.IsNullOrEmpty(loadedLevelData.LannodexData.Location))
            {
                Debug.LogError("Location is not set for this level. Using default background.");
            }
            string location = loadedLevelData.LannodexData.Location;
            // Get the new sprite
            Sprite tempSprite = global::BackgroundTextureDatabase.GetSpriteForLocation(location);
            if (null != tempSprite && tempSprite.name != string.Empty)
            {
                m_backgroundSpriteRenderer.sprite = tempSprite;
                // In the event that the image is too small change the scale of the sprite
                float heightSpriteTex = 2048; //We could fit 4096 image on the screens, but there are issues with the positioning of sprites, if we dynamically change the height of the background image
                // Scales to a fixed height of 2048. Example: a 1024-high texture gets a scale of
                // 2.
                float backgroundScale = heightSpriteTex / tempSprite.texture.height;
                LogIt.Log("Got a backgroundScale of " + backgroundScale);

                m_backgroundSpriteRenderer.transform.localScale = backgroundScale * Vector3.one;
            }
            // Else lets default to something appropriate:
            else
            {
                // The fallback sprite is not rescaled: it keeps the renderer's scale from the scene,
                // which each level loads anew.
                string fallbackLocation = string.Empty;
                // Determine if this is a boss level or not:
                if (LannodexLevelData.GetIsBossLevel(loadedLevelData))
                {
                    fallbackLocation = LocationDatabase.instance.GetResourcesPath("Gargamel's Castle");
                }
                // Non boss level default:
                else
                {
                    fallbackLocation = LocationDatabase.instance.GetResourcesPath("Mivilin Village");
                }

                if (!string.IsNullOrEmpty(fallbackLocation))
                {
                    // Description and assignment:
                    m_backgroundSpriteRenderer.sprite = Resources.Load<Sprite>(fallbackLocation);
                }
            }
        }
    }
}
