/*
 * Shows and voices the boss. Awake hides its renderer and animator object, Intro reveals them, and
 * the other calls fire Animator triggers or parameters along with sounds. Sounds sent through
 * PlaySFX are held back while the intro clip is still playing, which is tracked by the id Intro
 * stores. The delayed cast clip uses a separate play call that skips that check.
 */
using System.Collections;
using UnityEngine;

public class BossAnimationController : MonoBehaviour {

    [System.Serializable]
    public struct AudioCoupling {
        public string language;
        public AudioClip bossSFX;
    }

    [SerializeField] private Animator m_bossAnimator;
    [SerializeField] private SortingLayer m_sortingLayer;
    [SerializeField] private MeshRenderer m_renderer;
    [SerializeField] private AudioClip m_bossHitSFX;
    [SerializeField] private AudioClip m_bossIntroSFX;
    [SerializeField] private LocalizedAudio m_bossCastSFX = new LocalizedAudio();
    [SerializeField] private LocalizedAudio m_bossRaiseBubblesSFX = new LocalizedAudio();
    /// <summary>
    /// Holds the id of the intro clip. It is null when no intro clip was started or its play
    /// failed. PlaySFX reads it so that other clips don't play over the intro.
    /// </summary>
    private int? m_introSfxId = null;

    /// <summary>
    /// The hash is compared by GetHit with the current state's short name hash on layer 0.
    /// </summary>
    private readonly int GetHitStateHash = Animator.StringToHash("Get Hit");

    private void Awake() {
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Awake() is running. Setting renderer.enabled to false.");
        // The boss stays invisible, with its animator inactive, until Intro runs.
        m_renderer.enabled = false;
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Awake() set renderer.enabled to false. Going to deactivate the m_bossAnimator.gameObject");
        m_bossAnimator.gameObject.SetActive(false);
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Awake() deactivated the m_bossAnimator.gameObject. Setting m_introSfxId to null");
        m_introSfxId = null;
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Awake() complete");
    }

    public void Intro() {
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() is running. Going to StartCoroutine(WaitThenPlaySound(2.6f))");
        // After 2.6 seconds the coroutine plays the clip from m_bossCastSFX, not the intro clip.
        StartCoroutine(WaitThenPlaySound(2.6f));
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() started coroutine(WaitThenPlaySound(2.6f)). Now setting m_introSfxId");
        // On the first Intro m_introSfxId is still null, so the intro clip can play. A second
        // Intro while that clip still plays gets null back and so clears the id.
        m_introSfxId = PlaySFX(m_bossIntroSFX);
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() set m_introSfxId to " + m_introSfxId + ". Setting boss animator game object to true.");
        m_bossAnimator.gameObject.SetActive(true);
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() set boss animator game object to true. Going to start the show renderer coroutine");
        StartCoroutine(ShowRenderer());
        LogIt.Log(this, Time.frameCount + " BossAnimationController.Intro() is done");
    }

    IEnumerator ShowRenderer() {
        LogIt.Log(this, Time.frameCount + " BossAnimationController.ShowRenderer is running. Going to wait for end of frame.");
        // The renderer is enabled only after the current frame has rendered, so the mesh is not
        // drawn in the same frame the animator object was activated.
        yield return new WaitForEndOfFrame();
        LogIt.Log(this, Time.frameCount + " BossAnimationController.ShowRenderer waited for the end of frame. Going to enable the renderer now.");
        m_renderer.enabled = true;
        LogIt.Log(this, Time.frameCount + " BossAnimationController.ShowRenderer renderer is enabled. Coroutine complete");
    }

    internal void GetHit() {
        PlaySFX(m_bossHitSFX);
        // The trigger fires only when layer 0 is not already in "Get Hit". This keeps a hit during
        // the reaction from leaving a trigger set that would replay it afterwards.
        if (m_bossAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != GetHitStateHash) {
            m_bossAnimator.SetTrigger("GetHitState");
        }
    }

    internal void Cast() {
        StartCoroutine(WaitThenPlaySound(1.1f));
        m_bossAnimator.SetTrigger("CastState");
    }

    IEnumerator WaitThenPlaySound(float delay) {
        yield return new WaitForSeconds(delay);
        // This AudioManager call limits the clip to once within a second and ignores whether the
        // intro clip is playing.
        AudioManager.instance.PlaySFXOnceWithinOneSecond(m_bossCastSFX.audio);
    }

    internal void Die() {
        m_bossAnimator.SetTrigger("DeathState");
        m_sortingLayer.sortingLayerName = "Default";
    }

    internal void LowHealth() {
        // Selects idle variant 1; nothing in this class sets it back.
        m_bossAnimator.SetInteger("WhichIdle", 1);
    }

    internal void RaiseBubbles() {
        PlaySFX(m_bossRaiseBubblesSFX.audio);
        m_bossAnimator.SetTrigger("RaiseBubblesState");
    }

    /// <summary>
    /// Returns an id only when the clip is non-null, the intro clip is not known to be playing, and
    /// AudioManager reports that the clip started. Every other case returns null, which GetHit and
    /// RaiseBubbles discard.
    /// </summary>
    private int? PlaySFX(AudioClip sfx) {
        LogIt.Log(this, Time.frameCount + " PlaySFX is running.");
        int id = 0;
        if (sfx != null) {
            if (!m_introSfxId.HasValue || !AudioManager.instance.IsSoundEffectPlaying(m_introSfxId.Value)) {
                if (AudioManager.instance.PlaySoundEffect(sfx, out id)) {
                    LogIt.Log(this, Time.frameCount + " Got the id of the boss sound effect playing.");
                    return id;
                }
            }
        }
        LogIt.Log(this, Time.frameCount + " did not play sound effect. returning null.");
        return null;
    }
}
