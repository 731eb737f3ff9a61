// Stand-in for the DAP ad SDK: loads always succeed, videos play to a completed view; each call prints one line.
using System;

namespace DAP
{
    /// <summary>
    /// Where a banner sits on the screen.
    /// </summary>
    public enum AdPosition
    {
        Bottom,
        Top,
    }

    /// <summary>
    /// A banner ad.
    /// </summary>
    public class BannerAd
    {
        public Action BannerAdLoaded;
        public Action<string> BannerAdError;
        public Action BannerAdClicked;

        private readonly int mPID;
        private readonly AdPosition mPosition;

        public BannerAd(int nPID, AdPosition sPosition)
        {
            mPID = nPID;
            mPosition = sPosition;
        }

        public void LoadAd()
        {
            Console.WriteLine("[Ads] banner " + mPID + " loaded");
            BannerAdLoaded?.Invoke();
        }

        public void Show()
        {
            Console.WriteLine("[Ads] banner " + mPID + " shown at " + mPosition);
        }

        public void HideAd()
        {
            Console.WriteLine("[Ads] banner " + mPID + " hidden");
        }

        public void Dispose()
        {
            Console.WriteLine("[Ads] banner " + mPID + " disposed");
        }
    }

    /// <summary>
    /// A rewarded video: playable after a load, once.
    /// </summary>
    public class VideoAd
    {
        public Action<bool, bool> VideoAdEnd;
        public Action<int> VideoAdError;
        public Action VideoAdPlayable;
        public Action VideoAdStart;

        private readonly int mPID;
        private bool mPlayable;

        public VideoAd(int nPID)
        {
            mPID = nPID;
        }

        public void LoadAd()
        {
            Console.WriteLine("[Ads] video " + mPID + " loaded");
            mPlayable = true;
            VideoAdPlayable?.Invoke();
        }

        public bool IsAdPlayable()
        {
            return mPlayable;
        }

        /// <summary>
        /// Plays the loaded video to the end: VideoAdStart, then VideoAdEnd(completed view, no click).
        /// </summary>
        public void PlayAdVideo()
        {
            if (!mPlayable)
            {
                Console.WriteLine("[Ads] video " + mPID + " not loaded");
                VideoAdError?.Invoke(-1);
                return;
            }
            Console.WriteLine("[Ads] video " + mPID + " played to the end");
            mPlayable = false;
            VideoAdStart?.Invoke();
            VideoAdEnd?.Invoke(true, false);
        }

        public void Dispose()
        {
            Console.WriteLine("[Ads] video " + mPID + " disposed");
            mPlayable = false;
        }
    }

    /// <summary>
    /// A full-screen ad shown once per load.
    /// </summary>
    public class InterstitialAd
    {
        public Action InterstitialAdReceive;
        public Action InterstitialAdPresent;
        public Action InterstitialAdClicked;
        public Action InterstitialAdDismissed;
        public Action<int> InterstitialAdError;

        private readonly int mPID;
        private bool mLoaded;

        public InterstitialAd(int nPID)
        {
            mPID = nPID;
        }

        public void LoadAd()
        {
            Console.WriteLine("[Ads] interstitial " + mPID + " loaded");
            mLoaded = true;
            InterstitialAdReceive?.Invoke();
        }

        /// <summary>
        /// Presents the loaded ad, which the player then dismisses.
        /// </summary>
        public void ShowAd()
        {
            if (!mLoaded)
            {
                Console.WriteLine("[Ads] interstitial " + mPID + " not loaded");
                InterstitialAdError?.Invoke(-1);
                return;
            }
            Console.WriteLine("[Ads] interstitial " + mPID + " shown and dismissed");
            mLoaded = false;
            InterstitialAdPresent?.Invoke();
            InterstitialAdDismissed?.Invoke();
        }
    }

    /// <summary>
    /// The ad shown when the player asks to leave the app.
    /// </summary>
    public class ExitAd
    {
        public Action<int> ExitAdError;
        public Action ExitAdReceived;
        public Action ExitAdCanceled;
        public Action ExitAdClicked;
        public Action ExitAdDismissed;
        public Action ExitAdExit;
        public Action ExitAdPresent;

        private readonly int mPID;

        public ExitAd(int nPID)
        {
            mPID = nPID;
        }

        public void Fill()
        {
            Console.WriteLine("[Ads] exit ad " + mPID + " filled");
        }

        public void Load()
        {
            Console.WriteLine("[Ads] exit ad " + mPID + " loaded");
            ExitAdReceived?.Invoke();
        }

        /// <summary>
        /// Presents the exit ad; the player confirms leaving (ExitAdExit).
        /// </summary>
        public void Show()
        {
            Console.WriteLine("[Ads] exit ad " + mPID + " shown, player confirmed exit");
            ExitAdPresent?.Invoke();
            ExitAdExit?.Invoke();
        }
    }

    /// <summary>
    /// A notification ad; the host reports the player's tap through Tap().
    /// </summary>
    public static class NotificationAd
    {
        public static Action<bool, bool> Callback;

        public static void Load(int nPID)
        {
            Console.WriteLine("[Ads] notification " + nPID + " loaded");
        }

        /// <summary>
        /// The player tapped the notification and watched it through: Callback(true, true).
        /// </summary>
        public static void Tap()
        {
            Console.WriteLine("[Ads] notification tapped");
            Callback?.Invoke(true, true);
        }
    }
}
