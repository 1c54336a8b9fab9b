/*
 * Pooled pop particle effect whose particles are steered by a ParticleTarget2 component toward a
 * given transform. InitTarget sets the target and enables the component after spawning, and
 * OnDespawn disables it while pooled.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
  public class MivilinGenericPopEffectPoolable : ParticleEffectPoolable, IPopEffectPoolable
  {
    [SerializeField]
    private ParticleSystem m_parentParticleSystem;

    [SerializeField]
    private ParticleTarget2 m_particleTarget;

    public void InitTarget(Transform targetTransform)
    {
      // Replace the target with actual target earlier, and init.
      m_particleTarget.TargetAlt = targetTransform;
      m_particleTarget.enabled = true;
      m_particleTarget.Init();
    }

    public override void OnDespawn()
    {
      base.OnDespawn();
      m_particleTarget.enabled = false;
    }
  }
}
