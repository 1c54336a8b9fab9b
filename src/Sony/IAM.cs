using System;
using System.Collections.Generic;
using SwrveUnity;

namespace Sony
{
	/// <summary>In-app messages: a trigger is sent to Swrve as an event, and its message is shown when Swrve has one for it.</summary>
	public static class IAM
	{
		/// <summary>Displayed while Swrve shows a message.</summary>
		public static IAMState InAppMessageStatus
		{
			get { return SwrveComponent.Instance.SDK.IsMessageDisplaying() ? IAMState.DISPLAYED : IAMState.INACTIVE; }
		}

		/// <summary>Calls back with whether a message was shown.</summary>
		public static void Request(string trigger, Dictionary<string, string> payload = null, Action<bool> onDone = null)
		{
			SwrveSDK sdk = SwrveComponent.Instance.SDK;
			sdk.NamedEvent(trigger, payload);
			bool shown = sdk.ShowMessage(trigger);
			if (onDone != null)
			{
				onDone(shown);
			}
		}
	}
}
