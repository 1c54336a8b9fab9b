/*
 * Super bubble that, when popped or dropped, plays a sound and a pooled effect animation. It
 * schedules its own pop after one to one and a half seconds and schedules pops in a V-shaped
 * spread of cells above itself.
 */
using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class VeeSuperBubble : BaseSuperBubble
    {
        [SerializeField] private GameObject m_superEffect;
        [SerializeField] private AudioClip m_activateSFX;

        [SerializeField] private float m_effectDelay = 0.2f;

        public override void Activate()
        {
            if (m_activateSFX)
            {
                global::AudioManager.instance.PlaySoundEffect(m_activateSFX);
            }

            AnnounceSuperActivated();
            PlaySuperEffect ();
            SchedulePops();

            base.Activate();
        }

        private void SchedulePops()
        {
            SchedulePop(1f + 0.5f * Random.value);
            // The V's pops start after m_effectDelay, 0.2 by default, plus each row's own delay.
            PopBubbles(m_effectDelay);
        }
        
        private void PlaySuperEffect()
        {
            if (m_superEffect == null)
            {
                this.LogError("There is no VeeSuperBubble effect to play");
                return;
            }

            // The pooled effect is placed at this bubble, given the same parent, and triggered
            // with "On". A missing prefab, instance or Animator is logged and the remaining steps
            // are skipped.
            GameObject superEffectInstance = PoolManager.GetInstance(m_superEffect);
            if (superEffectInstance == null || superEffectInstance.transform == null)
            {
                this.LogError("Error getting super effect instance from the pool.");
                return;
            }

            superEffectInstance.transform.position = transform.position;
            superEffectInstance.transform.SetParent(transform.parent);

            Animator effectAnimator = superEffectInstance.GetComponent<Animator>();
            if (effectAnimator == null)
            {
                this.LogWarn("Vee Super is expecting an Animator attached to it's effect");
                return;
            }
            effectAnimator.SetTrigger("On");

        }

        #region BaseBubble implementations
        public override void Drop()
        {
            Activate();
        }

        public override void Pop()
        {
            // Activate runs before base.Pop, so the effect and the spread pops are always
            // scheduled before the bubble itself goes.
            Activate();
            base.Pop();
        }
        #endregion

        private IEnumerator StartPoppingBubblesAfterDelay(float delay)
        {
           PlaySuperEffect();
            
            yield return new WaitForSeconds(delay);
            
            PopBubbles(delay);
        }
        
        /// <summary>
        /// Four rows of four cells each. In every row the left pair moves up-left and the right
        /// pair moves up-right, so the gap between the pairs grows row by row. Row n waits 0.2 × n
        /// seconds plus initialDelay; with the default start of 0.2, row 3 pops at 0.2 + 0.6 = 0.8
        /// seconds.
        /// </summary>
        private void PopBubbles(float initialDelay = 0f)
        {
            this.Log("PopBubbles new version");

            // a, b,   c, d
            VectorHex[] hexes = new VectorHex[4];
            for (int rowNumber = 1; rowNumber <= 4; rowNumber++)
            {
                if (rowNumber == 1)
                {
                    hexes[0] = Position + VectorHex.UpLeft + VectorHex.Left;
                    hexes[1] = Position + VectorHex.UpLeft;
                    hexes[2] = Position + VectorHex.UpRight;
                    hexes[3] = Position + VectorHex.UpRight + VectorHex.Right;
                }
                else if (rowNumber > 1 && rowNumber <= 4)
                {
                    hexes[0] += VectorHex.UpLeft;
                    hexes[1] += VectorHex.UpLeft;
                    hexes[2] += VectorHex.UpRight;
                    hexes[3] += VectorHex.UpRight;
                }
                else
                {
                    this.LogError("Unexpected rowNumber " + rowNumber);
                }

                float perRowDelay = 1f/5f * rowNumber;
                for(int hexPos = 0; hexPos < hexes.Length; hexPos++)
                {
                    // Positions outside the grid are skipped.
                    if(board.IsValidGridPosition(hexes[hexPos]))
                    {
                        SchedulePopAt(hexes[hexPos], initialDelay + perRowDelay);
                    }
                }
            }
        }
    }
}
