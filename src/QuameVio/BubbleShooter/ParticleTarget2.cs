using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>Steers an effect's particles to a target: from Init on, the emitter travels to the target over the travel time.</summary>
	public class ParticleTarget2 : MonoBehaviour
	{
		[SerializeField]
		private float m_travelSeconds = 0.5f;

		private Vector3 m_start;
		private float m_elapsed;

		public Transform TargetAlt { get; set; }

		public void Init()
		{
			m_start = transform.position;
			m_elapsed = 0f;
		}

		private void Update()
		{
			if (TargetAlt == null)
			{
				return;
			}
			m_elapsed += Time.deltaTime;
			transform.position = Vector3.Lerp(m_start, TargetAlt.position, m_elapsed / m_travelSeconds);
		}
	}
}
