using UnityEngine;

/// <summary>A pooled pop effect that can send its particles toward a target (the super meter's orb).</summary>
public interface IPopEffectPoolable
{
	void InitTarget(Transform target);
}
