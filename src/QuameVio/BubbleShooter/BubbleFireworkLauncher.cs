/*
 * Takes pooled bubbles one at a time from the queue's firework point and flies each in a straight
 * line to a random board cell, where it pops. Init must give the board and queue before
 * StartBubbleFireworks. isPlaying stays true until every launched bubble's pop has ended, or until
 * Finish.
 */
using System;
using System.Collections;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// At a win, fires the shots left as fireworks: one bubble per shot, launched from the queue's
	/// firework point up over the board, where it pops.
	/// </summary>
	public class BubbleFireworkLauncher : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_fireworkBubblePrefab;

		[SerializeField]
		private float m_launchInterval = 0.15f;

		[SerializeField]
		private float m_flightSeconds = 0.5f;

		private IBoard m_board;
		private BubbleQueue m_queue;
		/// <summary>
		/// Counts bubbles launched whose pop has not yet ended. The launch loop waits for this to
		/// reach zero.
		/// </summary>
		private int m_inFlight;

		public event Action<IBubble> BubbleLaunchedEvent;
		public event Action<IBubble> BubblePopEndedEvent;

		public bool isPlaying { get; private set; }

		public void Init(IBoard board, BubbleQueue queue)
		{
			m_board = board;
			m_queue = queue;
		}

		/// <summary>
		/// Stops the launch loop and every flight at once, so bubbles still in the air never pop.
		/// </summary>
		public void Finish()
		{
			StopAllCoroutines();
			isPlaying = false;
		}

		public void StartBubbleFireworks(int count)
		{
			isPlaying = true;
			StartCoroutine(Fireworks(count));
		}

		private IEnumerator Fireworks(int count)
		{
			for (int i = 0; i < count; i++)
			{
				GameObject firework = PoolManager.GetInstance(m_fireworkBubblePrefab);
				IBubble bubble = firework.GetComponent<IBubble>();
				firework.transform.position = m_queue.bubbleFireworkSpawnPoint.position;
				m_inFlight++;
				if (BubbleLaunchedEvent != null)
				{
					BubbleLaunchedEvent(bubble);
				}
				StartCoroutine(Fly(bubble));
				yield return new WaitForSeconds(m_launchInterval);
			}
			while (m_inFlight > 0)
			{
				yield return null;
			}
			isPlaying = false;
		}

		private IEnumerator Fly(IBubble bubble)
		{
			Transform firework = bubble.gameObject.transform;
			Vector3 from = firework.position;
			int col = UnityEngine.Random.Range(0, m_board.colCount - 1);
			// Integer Random.Range excludes its upper bound, so the row is 0 to 3 and the column 0
			// to colCount - 2. For colCount 10 that is columns 0 to 8.
			Vector3 to = m_board.GetWorldPosition(VectorHex.FromColumnRowCoordinates(col, UnityEngine.Random.Range(0, 4)));
			for (float elapsed = 0f; elapsed < m_flightSeconds; elapsed += Time.deltaTime)
			{
				firework.position = Vector3.Lerp(from, to, elapsed / m_flightSeconds);
				yield return null;
			}
			// Subscribes just before Pop so the handler catches this pop's end. The handler
			// unsubscribes itself because pooled bubbles are reused.
			bubble.PopEndEvent += OnFireworkPopEnded;
			bubble.Pop();
		}

		private void OnFireworkPopEnded(IBubble bubble)
		{
			bubble.PopEndEvent -= OnFireworkPopEnded;
			m_inFlight--;
			if (BubblePopEndedEvent != null)
			{
				BubblePopEndedEvent(bubble);
			}
		}
	}
}
