using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>The mouse or the first touch, as one pointer.</summary>
	public static class MouseInput
	{
		/// <summary>Whether the pointer is held down now.</summary>
		public static bool GetMouseDown()
		{
			if (Input.touchCount > 0)
			{
				TouchPhase phase = Input.GetTouch(0).phase;
				return phase != TouchPhase.Ended && phase != TouchPhase.Canceled;
			}
			return Input.GetMouseButton(0);
		}

		/// <summary>Whether the pointer was released this frame.</summary>
		public static bool GetMouseUp()
		{
			if (Input.touchCount > 0)
			{
				return Input.GetTouch(0).phase == TouchPhase.Ended;
			}
			return Input.GetMouseButtonUp(0);
		}
	}
}
