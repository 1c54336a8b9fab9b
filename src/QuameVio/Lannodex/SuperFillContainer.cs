/*
 * Counts bubbles toward the super meter and reports the fill as a fraction from 0 to 1 through
 * SuperFillChanged. A negative requirement turns the meter off: fillValue reads -1 and no events
 * are sent. A requirement of zero always reads as full. Increment does not raise the event; the
 * caller must call DispatchChangedEvent afterwards.
 */
#region

using System;
using UnityEngine;

#endregion

namespace QuameVio.Lannodex
{
    public class SuperFillContainer
    {
        public event Action<float> SuperFillChanged;
        private int m_bubblesNeededForSuper;
        private int m_bubblesSoFar;

        public float fillValue
        {
            get
            {
                if (bubblesNeededForSuper < 0)
                    return -1;
                if (bubblesNeededForSuper == 0)
                    return 1;
                // For example, 3 of 8 bubbles gives 0.375.
                return Mathf.Clamp(m_bubblesSoFar / (float) bubblesNeededForSuper, 0, 1);
            }
        }

        public int bubblesNeededForSuper
        {
            get { return m_bubblesNeededForSuper; }
            set
            {
                // Setting the same requirement again raises no event.
                if (m_bubblesNeededForSuper != value)
                {
                    m_bubblesNeededForSuper = value;
                    DispatchChangedEvent();
                }
            }
        }

        internal void Increment()
        {
            // Guards the + 1 below against integer overflow.
            if (m_bubblesSoFar == int.MaxValue)
            {
                Debug.LogError("Holy moly we have a lot of bubbles in our fill container.");
                return;
            }

            // The clamp stops the count at the requirement, so extra bubbles after the meter is
            // full are not stored.
            m_bubblesSoFar = Mathf.Clamp(m_bubblesSoFar + 1, 0, bubblesNeededForSuper);
        }

        internal void Reset()
        {
            m_bubblesSoFar = 0;
            DispatchChangedEvent();
        }

        public void DispatchChangedEvent()
        {
            if (bubblesNeededForSuper < 0)
                return;

            if (SuperFillChanged != null)
            {
                if (bubblesNeededForSuper == 0)
                    SuperFillChanged(1);
                else
                {
                    SuperFillChanged(fillValue);
                }
            }
        }

        internal void Fill()
        {
            // Raises an event only if the count actually changed.
            if (m_bubblesSoFar != bubblesNeededForSuper)
            {
                m_bubblesSoFar = bubblesNeededForSuper;
                DispatchChangedEvent();
            }
        }
    }
}
