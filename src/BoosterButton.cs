/*
 * Drives one booster button. The GameObject's active state is its lock. The quantity decides
 * whether a count badge or a buy-more plus is shown, and a highlight marks the booster as active.
 * Clicks from the Unity Button reach the Clicked event unless input is blocked or the booster was
 * enforced active.
 */
using System;
using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BoosterButton : MonoBehaviour {
    public event Action Clicked;

    /// <summary>
    /// Locking deactivates the whole object, which runs OnDisable. Unlocking runs OnEnable, which
    /// clears the highlight and the enforced flag.
    /// </summary>
    public bool isLocked {
        get { return !gameObject.activeSelf; }
        set {
            gameObject.SetActive(!value);
            UpdateQuantityPlus();
        }
    }

    public bool isBoosterActive {
        get { return m_boosterActiveHighlight.gameObject.activeSelf; }
        set {
            // Once the booster is enforced and active, further sets are ignored until the next
            // OnEnable.
            if (!isBoosterActive || !m_enforcedActive) {
                var highlightParentGO = m_boosterActiveHighlight.transform.parent.gameObject;
                if (!highlightParentGO.activeInHierarchy && value) {
                    // Runs on the shared CoroutineRunner rather than this component, so the wait
                    // is not tied to this object's active state.
                    CoroutineRunner.Instance.StartCoroutine(ActivateHighlightWhenAvailable(highlightParentGO));
                } else {
                    m_boosterActiveHighlight.gameObject.SetActive(value);
                }
            }
        }
    }

    IEnumerator ActivateHighlightWhenAvailable(GameObject go) {
        while (go.activeInHierarchy == false) {
            yield return null;
        }
        m_boosterActiveHighlight.gameObject.SetActive(true);
    }

    public void EnforceActive() {
        m_enforcedActive = true;
    }

    public int quantity {
        get { return m_quantity; }
        set {
            m_quantity = value;
            UpdateQuantityPlus();
        }
    }

    void UpdateQuantityPlus() {
        if (m_quantity < 0) {
            LogIt.Error("BoosterButton", "m_quantity is " + m_quantity);
        }
        // Quantity 3 shows the badge reading "3" and hides the plus. Zero or a negative value
        // shows only the plus. When locked, all three are hidden.
        m_buyMorePlus.gameObject.SetActive(!isLocked && !(m_quantity > 0));
        m_quantityBackground.gameObject.SetActive(!isLocked && m_quantity > 0);
        m_quantityText.text = m_quantity.ToString();
        m_quantityText.gameObject.SetActive(!isLocked && m_quantity > 0);
    }

    [SerializeField] UnityEngine.UI.Button m_button;
    [SerializeField] Text m_quantityText;
    [SerializeField] Image m_buyMorePlus;
    [SerializeField] Image m_quantityBackground;
    [SerializeField] Image m_boosterActiveHighlight;
    bool m_enforcedActive;
    int m_quantity;

    void OnEnable() {
        m_button.onClick.AddListener(HandleButtonClick);
        // Each enable starts un-enforced with the highlight off.
        m_enforcedActive = false;
        isBoosterActive = false;
    }

    void OnDisable() {
        m_button.onClick.RemoveListener(HandleButtonClick);
    }

    void HandleButtonClick() {
        if (isLocked || InputLocker.IsLocked(InputLocker.Inputs.BOOST)) {
            return;
        }
        if (isBoosterActive && m_enforcedActive) {
            return;
        }
        if (Clicked == null) {
            LogIt.Error("BoosterButton", "Clicked but no one was listening.");
        } else {
            Clicked.Invoke();
        }
    }

}
