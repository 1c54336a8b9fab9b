using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Shoots the queue's first bubble. The player presses to aim (an aim line shows the path, cut
	/// short unless the aim line is infinite) and releases to shoot toward the point, upward only. The
	/// shot follows its path, bouncing off the side walls, and stops where it meets a bubble or the
	/// ceiling; there it lands, and the board snaps it to a cell. A shot that does not land runs its
	/// whole path through the bubbles.
	/// </summary>
	public class BubbleLauncher : MonoBehaviour
	{
		public enum LaunchMode
		{
			followTrajectory,
		}

		public enum AimLineMode
		{
			normal,
			infinite,
		}

		private const int MAX_BOUNCES = 8;

		[SerializeField]
		private float m_shotSpeed = 20f;

		/// <summary>The smallest angle between a shot and the horizontal, in degrees.</summary>
		[SerializeField]
		private float m_minAimAngle = 10f;

		[SerializeField]
		private float m_normalAimLineLength = 4f;

		[SerializeField]
		private LineRenderer m_aimLine;

		/// <summary>The physics layers of the bubbles a shot stops at.</summary>
		[SerializeField]
		private int m_bubbleLayerMask = 1 << 8;

		private BubbleQueue m_queue;
		private bool m_launching;

		public event Action<IBubble> BubbleThrownEvent;
		public event Action<IBubble> BubbleLandedEvent;

		public bool shootingEnabled { get; set; }
		public LaunchMode launchMode { get; set; }
		public AimLineMode aimLineMode { get; set; }
		public IBoard board { get; private set; }
		public IBubble lastBubbleShot { get; private set; }

		/// <summary>A shot is on its way.</summary>
		public bool isLaunching
		{
			get { return m_launching; }
		}

		public void Init(IBoard board, BubbleQueue queue)
		{
			this.board = board;
			m_queue = queue;
			ShowAimLine(null);
		}

		public void Finish()
		{
			StopAllCoroutines();
			m_launching = false;
			ShowAimLine(null);
		}

		private void Update()
		{
			if (!shootingEnabled || isLaunching || Camera.main == null)
			{
				ShowAimLine(null);
				return;
			}
			if (!Input.GetMouseButton(0) && !Input.GetMouseButtonUp(0))
			{
				return;
			}
			Vector2 origin = transform.position;
			Vector2 direction = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition) - origin;
			bool aimed = direction.sqrMagnitude > 1e-6f && direction.y > 0f && Vector2.Angle(Vector2.right, direction) >= m_minAimAngle
				&& Vector2.Angle(Vector2.right, direction) <= 180f - m_minAimAngle;
			List<Vector2> path = null;
			if (aimed)
			{
				GetTrajectory(origin, direction, false, out path);
			}
			if (Input.GetMouseButtonUp(0))
			{
				ShowAimLine(null);
				if (aimed)
				{
					Shoot(direction);
				}
				return;
			}
			ShowAimLine(path);
		}

		private void ShowAimLine(List<Vector2> path)
		{
			if (m_aimLine == null)
			{
				return;
			}
			m_aimLine.enabled = path != null;
			var points = new List<Vector3>();
			float left = aimLineMode == AimLineMode.infinite ? float.MaxValue : m_normalAimLineLength;
			for (int i = 0; path != null && i < path.Count && left > 0f; i++)
			{
				Vector2 point = path[i];
				if (i > 0)
				{
					float step = Vector2.Distance(path[i - 1], point);
					if (step > left)
					{
						point = path[i - 1] + (point - path[i - 1]).normalized * left;
					}
					left -= step;
				}
				points.Add(point);
			}
			m_aimLine.positionCount = points.Count;
			m_aimLine.SetPositions(points.ToArray());
		}

		/// <summary>Shoots the first bubble of the queue in the direction.</summary>
		private void Shoot(Vector2 direction)
		{
			IBubble bubble = m_queue.TakeActiveBubble();
			if (bubble == null)
			{
				return;
			}
			lastBubbleShot = bubble;
			m_launching = true;
			List<Vector2> path;
			GetTrajectory(transform.position, direction, bubble is IDontLandOnBoard, out path);
			INotifyWhenShot notified = bubble as INotifyWhenShot;
			if (notified != null)
			{
				notified.NotifyShot();
			}
			if (BubbleThrownEvent != null)
			{
				BubbleThrownEvent(bubble);
			}
			StartCoroutine(Fly(bubble, path));
		}

		private IEnumerator Fly(IBubble bubble, List<Vector2> path)
		{
			Transform shot = bubble.gameObject.transform;
			for (int i = 1; i < path.Count; i++)
			{
				while ((Vector2)shot.position != path[i])
				{
					if (bubble.isPopped)
					{
						m_launching = false;
						yield break;
					}
					Vector2 position = shot.position;
					float step = m_shotSpeed * Time.deltaTime;
					Vector2 toTarget = path[i] - position;
					shot.position = toTarget.magnitude <= step ? path[i] : position + toTarget.normalized * step;
					yield return null;
				}
			}
			m_launching = false;
			if (bubble is IDontLandOnBoard)
			{
				bubble.gameObject.SendMessage("FinishedTrajectory", SendMessageOptions.DontRequireReceiver);
				yield break;
			}
			if (bubble.collider2d != null)
			{
				bubble.collider2d.enabled = true;
			}
			if (BubbleLandedEvent != null)
			{
				BubbleLandedEvent(bubble);
			}
		}

		/// <summary>
		/// The path of a shot from the origin in the direction: the origin, each wall bounce, and last
		/// the point where it stops (touching a bubble, unless it passes through them, or at the
		/// ceiling). False when it does not stop within the bounces allowed.
		/// </summary>
		public bool GetTrajectory(Vector2 origin, Vector2 direction, bool passThroughBubbles, out List<Vector2> points)
		{
			points = new List<Vector2> { origin };
			float radius = board.cellRadius;
			Transform container = board.bubbleContainer;
			float leftWall = container.TransformPoint(Vector3.zero).x + radius;
			float rightWall = container.TransformPoint(new Vector3(board.colCount * 2f * radius, 0f, 0f)).x - radius;
			float ceiling = board.ceiling.position.y;
			Vector2 position = origin;
			Vector2 heading = direction.normalized;
			for (int bounce = 0; bounce <= MAX_BOUNCES; bounce++)
			{
				float toWall = heading.x > 0f ? (rightWall - position.x) / heading.x : heading.x < 0f ? (leftWall - position.x) / heading.x : float.MaxValue;
				float toCeiling = heading.y > 0f ? (ceiling - position.y) / heading.y : float.MaxValue;
				float free = Mathf.Max(0f, Mathf.Min(toWall, toCeiling));
				if (!passThroughBubbles)
				{
					RaycastHit2D hit = Physics2D.CircleCast(position, radius * 0.8f, heading, free, m_bubbleLayerMask);
					if (hit)
					{
						points.Add(hit.centroid);
						return true;
					}
				}
				position += heading * free;
				points.Add(position);
				if (toCeiling <= toWall)
				{
					return true;
				}
				heading.x = -heading.x;
			}
			return false;
		}
	}
}
