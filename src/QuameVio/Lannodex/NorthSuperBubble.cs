using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// When activated it pops the nine rows above it, two or three hexes per row, further rows a
    /// little later.
    /// </summary>
    public class NorthSuperBubble : BaseSuperBubble
    {
        [SerializeField] private GameObject m_superEffect;
        [SerializeField] private AudioClip m_activateSFX;

        //Note: the North Super Bubble will always pop the entire column above it. This
        //constant is used to hardcode the distance from this bubble to the surface so we
        //don't have to search for it.
        private const int SUPER_HEIGHT = 9;

        [SerializeField] private float m_effectDelay = 0.2f;

        public override void Activate ()
        {
            if(m_activateSFX != null)
            {
            	global::AudioManager.instance.PlaySoundEffect (m_activateSFX);
            }

            AnnounceSuperActivated();
            StartCoroutine (StartPoppingBubblesAfterDelay (m_effectDelay));
            // Pops itself after a random 1 to 1.5 seconds, after the column effect has started.
            SchedulePop (1f + 0.5f * Random.value);

            base.Activate ();
        }
        
        private IEnumerator StartPoppingBubblesAfterDelay(float delay)
        {
            GameObject superEffectInstance = PoolManager.GetInstance (m_superEffect);
            superEffectInstance.transform.position = transform.position;
            superEffectInstance.GetComponent<Animator>().SetTrigger ("On");
            PopBubbles (delay);
            yield break;
        }
        
        private void PopBubbles(float initialDelay = 0f)
        {
            int row = this.row;
            int col = this.col;
            //check row parity
            bool rowIsEven = ((row % 2) != 1);
            int colMod = rowIsEven ? -1 : 1;
            //Go through the entire column upwards and schedule each bubble to pop.
            for (int i = 1; i <= SUPER_HEIGHT; i++)
            {
                //The row of this hex in the column.
                int rr = row-i;

                // Step i pops 0.09 * i seconds after the initial delay; row 9 pops at 0.2 + 0.81 =
                // 1.01 seconds.
                float individualDelay = i * 0.09f;

                //The column of this hex in the column depends on the parity of its row.
                if ((i % 2) == 1)
                {
                    SchedulePopAt(VectorHex.FromColumnRowCoordinates(col + colMod, rr), initialDelay + individualDelay);
                    SchedulePopAt(VectorHex.FromColumnRowCoordinates(col, rr), initialDelay + individualDelay);
                }
                else
                {
                    // Even steps return to the original row parity and take the three cells
                    // centered on col.
                    SchedulePopAt(VectorHex.FromColumnRowCoordinates(col - 1, rr), initialDelay + individualDelay);
                    SchedulePopAt(VectorHex.FromColumnRowCoordinates(col, rr), initialDelay + individualDelay);
                    SchedulePopAt(VectorHex.FromColumnRowCoordinates(col + 1, rr), initialDelay + individualDelay);
                }
            }
        }

        #region BaseBubble implementations
        public override void Drop()
        {
            Activate();
        }

        /// <summary>
        /// Pop and Drop both activate; Pop then runs the base pop as well.
        /// </summary>
        public override void Pop()
        {
            Activate();
            base.Pop();
        }
        #endregion
    }
}
