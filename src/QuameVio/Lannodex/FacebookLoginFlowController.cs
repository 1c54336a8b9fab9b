using System;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Signs the player in to Facebook and moves their save to the Facebook id (syncing it with the
	/// cloud), then reports whether all of it worked.
	/// </summary>
	public class FacebookLoginFlowController
	{
		private static readonly string[] Permissions = { "public_profile", "user_friends" };

		public event Action<FacebookLoginFlowController> FinishEvent;

		public bool isFacebookLoginSuccessful { get; private set; }

		public void StartFlow()
		{
			isFacebookLoginSuccessful = false;
			FbService.instance.Login(Permissions, loggedIn =>
			{
				if (!loggedIn)
				{
					Finish(false);
					return;
				}
				LannodexSaveService.Instance.SetFacebookUser(FbService.instance.UserID);
				LannodexSaveService.Instance.SyncPlayerData(Finish);
			});
		}

		private void Finish(bool success)
		{
			isFacebookLoginSuccessful = success;
			if (FinishEvent != null)
			{
				FinishEvent(this);
			}
		}
	}
}
