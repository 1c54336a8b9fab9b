/*
 * A tappable bag that sets the animator bool named by m_animatorTrigger, then passes itself to the
 * one callback given through Init.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class CoinMineBag : MonoBehaviour
    {

        [SerializeField] private Animator m_animator;

        [SerializeField] private string m_animatorTrigger = "Pop";

        private event Action<CoinMineBag> OnTapEvent;

        public void CallTapEvent()
        {
            m_animator.SetBool(m_animatorTrigger, true);

            if(OnTapEvent != null)
                OnTapEvent(this);
        }

        public void Init(Action<CoinMineBag> onTap)
        {
            // Plain assignment replaces any earlier callback.
            OnTapEvent = onTap;
        }
    }
}
