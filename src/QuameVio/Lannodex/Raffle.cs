using System.Collections.Generic;

namespace QuameVio.Lannodex
{
	/// <summary>Draws one entry at random, each as likely as its weight.</summary>
	public class Raffle<T>
	{
		private readonly List<KeyValuePair<T, float>> m_weights = new List<KeyValuePair<T, float>>();

		public void SetWeight(T entry, float weight)
		{
			m_weights.RemoveAll(pair => EqualityComparer<T>.Default.Equals(pair.Key, entry));
			m_weights.Add(new KeyValuePair<T, float>(entry, weight));
		}

		public void ClearAllWeights()
		{
			m_weights.Clear();
		}

		/// <summary>The drawn entry; the default value when there is nothing to draw.</summary>
		public T PickWinner()
		{
			float total = 0f;
			foreach (KeyValuePair<T, float> pair in m_weights)
			{
				total += pair.Value;
			}
			float roll = UnityEngine.Random.value * total;
			foreach (KeyValuePair<T, float> pair in m_weights)
			{
				roll -= pair.Value;
				if (roll < 0f && pair.Value > 0f)
				{
					return pair.Key;
				}
			}
			return m_weights.Count > 0 ? m_weights[m_weights.Count - 1].Key : default(T);
		}
	}
}
