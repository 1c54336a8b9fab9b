// Stand-in for the Google Mobile Ads SDK's rewarded video: a requested video loads at once; a
// shown video plays until the host or a test says how it ended (watched to the end, or closed).
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public Builder TagForChildDirectedTreatment(bool childDirected) { return this; }

            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
    }

    public class RewardBasedVideoAd
    {
        static RewardBasedVideoAd s_instance;

        public static RewardBasedVideoAd Instance { get { return s_instance ?? (s_instance = new RewardBasedVideoAd()); } }

        bool m_loaded;

        /// <summary>Whether a video is playing.</summary>
        public bool isShowing { get; private set; }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            m_loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded() { return m_loaded; }

        public void Show()
        {
            if (!m_loaded) return;
            m_loaded = false;
            isShowing = true;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Host or test: the video playing ends, watched to the end (rewarded) or closed early.</summary>
        public void HostFinish(bool watched)
        {
            if (!isShowing) return;
            isShowing = false;
            if (watched) OnAdRewarded?.Invoke(this, new Reward { Type = "reward" });
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        internal static void Reset() { s_instance = null; }
    }
}
