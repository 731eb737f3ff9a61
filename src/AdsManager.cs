/*
 * Wraps the DAP banner, video, exit, interstitial and notification ads behind one singleton.
 * CreateAds builds all five; each Create method constructs its ad, wires its callbacks and starts
 * loading. The banner, interstitial and exit ads record readiness in flags that those callbacks
 * set. The Show and Play methods check readiness and, when an ad isn't ready, start another load
 * instead of showing it. Update must be called every frame so that Escape can open the exit ad.
 */
using DAP;
using Knight.Core;
using Knight.Framework;
using UnityEngine;
using System;

namespace Game
{
    public class AdsManager : TSingleton<AdsManager>
    {
        /// <summary>
        /// IDs passed to each ad type's constructor or load call.
        /// </summary>
        private int mBannerPID = 160528;
        private int mVideoPID = 160531;
        private int mExitPID = 160529;
        private int mInterstitialPID = 160530;
        private int mNotifyPID = 160532;

        private BannerAd mBannerAd;
        private bool     mBannerLoadComplete;

        private VideoAd mVideoAd;

        private bool mExitAdInit;
        private ExitAd mExitAd;

        private InterstitialAd mInterstitialAd;
        private bool mInterstitialLoadComplete;

        /// <summary>
        /// Completion handler of the latest PlayVideoAds call, invoked with the two flags from
        /// VideoAdEnd; each call replaces it.
        /// </summary>
        private Action<bool, bool> mVieoPlayCompleted;

        private AdsManager()
        {
        }

        public void CreateAds()
        {
            CreateExitAds(null);
            CreateBannerAds(null);
            CreateVideoAds();
            CreateInterstitialAd();
            CreateNotifyAds();
        }

        #region 横幅广告
        /// <summary>
        /// Disposes any earlier banner first. rCreateCompleted runs after the load on success and
        /// on error alike, so a waiting caller is released either way; on success the banner is
        /// also shown at once.
        /// </summary>
        public void CreateBannerAds(Action rCreateCompleted)
        {
            DisposeBannerAds();
            mBannerAd = new BannerAd(mBannerPID, DAP.AdPosition.Bottom);

            mBannerAd.BannerAdLoaded = () =>
            {
                mBannerLoadComplete = true;
                ShowBannerAds();
                UtilTool.SafeExecute(rCreateCompleted);
                Debug.Log($"------------------------------------BannerAd Loaded");
            };
            mBannerAd.BannerAdError = (errorMessage) =>
            {
                mBannerLoadComplete = false;
                UtilTool.SafeExecute(rCreateCompleted);
                Debug.Log($"------------------------------------BannerAdError : {errorMessage}");
            };
            mBannerAd.BannerAdClicked = () =>
            {
                Debug.Log($"-----------------------------BannerAdClicked");
            };

            mBannerAd.LoadAd();
        }

        public void ShowBannerAds()
        {
            // Without a loaded banner this only starts a load, and the loaded callback then shows
            // it, so an early call still ends with the banner shown.
            if (mBannerLoadComplete == false)
            {
                if (mBannerAd != null)
                {
                    mBannerAd.LoadAd();
                }
            }
            else
            {
                Debug.Log($"---------------------------------Show banner ads");
                if (mBannerAd != null)
                {
                    mBannerAd.Show();
                }
            }
        }

        public void HideBannerAds()
        {
            if (mBannerAd != null)
            {
                mBannerAd.HideAd();
            }
        }

        public void DisposeBannerAds()
        {
            if (mBannerAd != null)
            {
                mBannerAd.Dispose();
            }
        }
        #endregion 横幅广告

        #region 视频广告
        public void CreateVideoAds()
        {
            // 创建一个 VideoAd 对象并且指定返回结果的回调函数
            mVideoAd = new VideoAd(mVideoPID);
            Debug.Log($"----------------------------- video playable : {mVideoAd.IsAdPlayable()}");
            // The handler is read from mVieoPlayCompleted when the video ends, so the result goes
            // to whoever called PlayVideoAds last.
            mVideoAd.VideoAdEnd = (isSuccessfulView, isCallToActionClicked) =>
            {
                UtilTool.SafeExecute(mVieoPlayCompleted, isSuccessfulView, isCallToActionClicked);
                Debug.Log($"isSuccessfulView : {isSuccessfulView}, isCallToActionClicked : {isCallToActionClicked}");
                mVideoAd.LoadAd(); // 重新加载视频广告，防止可能存在没有加载成功的情况
            };
            mVideoAd.VideoAdError = (errorCode) =>
            {
                Debug.Log($"----------------------------- video errorCode : {errorCode}");
            };
            mVideoAd.VideoAdPlayable = () =>
            {
                Debug.Log($"------------------------------- VideoAdPlayable");
            };
            mVideoAd.VideoAdStart = () =>
            {
                Debug.Log($"---------------------------------- VideoAdStart");
            };
            mVideoAd.LoadAd();
        }

        public void PlayVideoAds(Action<bool, bool> rPlayCompleted)
        {
            // A video that isn't playable only starts loading here. If the check just after still
            // fails, the caller is answered at once with (false, false) and nothing plays.
            if (mVideoAd != null && mVideoAd.IsAdPlayable() == false)
            {
                mVideoAd.LoadAd();
            }

            mVieoPlayCompleted = rPlayCompleted;
            if (mVideoAd != null && mVideoAd.IsAdPlayable()) // 广告是否正常加载
            {
                Debug.Log($"videoAd.IsAdPlayable() :{mVideoAd.IsAdPlayable()}");
                if (mVideoAd.IsAdPlayable())
                {
                    mVideoAd.PlayAdVideo();
                }
            }
            else
            {
                UtilTool.SafeExecute(rPlayCompleted, false, false);
            }
        }

        public void VideoDispose()
        {
            if (mVideoAd != null)
            {
                mVideoAd.Dispose();
            }
        }
        #endregion 视频广告

        #region EscapeAd
        // EscapeAd 只支持 Android 平台
        public void CreateExitAds(Action rCreateCompleted)
        {
            // The flag is set once the exit ad is received, so Escape never calls Show while it
            // is still loading.
            mExitAd = new ExitAd(mExitPID);

            // An error releases rCreateCompleted without setting mExitAdInit, so Escape then does
            // nothing.
            mExitAd.ExitAdError = (errorCode) =>
            {
                UtilTool.SafeExecute(rCreateCompleted);
                Debug.Log($"--------------------------------ExitAdError : {errorCode}");
            };
            mExitAd.ExitAdReceived = () =>
            {
                mExitAdInit = true;
                UtilTool.SafeExecute(rCreateCompleted);
                Debug.Log("--------------------------------ExitAdReceived");
            };
            mExitAd.ExitAdCanceled = () =>
            {
                Debug.Log("--------------------------------ExitAdCanceled");
            };
            mExitAd.ExitAdClicked = () =>
            {
                Debug.Log("--------------------------------ExitAdClicked");
            };
            mExitAd.ExitAdDismissed = () =>
            {
                Debug.Log("--------------------------------ExitAdDismissed");
            };
            // Choosing exit from this ad quits the application.
            mExitAd.ExitAdExit = () =>
            {
                Debug.Log("--------------------------------ExitAdExit");
                Application.Quit();
            };
            mExitAd.ExitAdPresent = () =>
            {
                Debug.Log("--------------------------------ExitAdPresent");
            };

            mExitAd.Fill();
            mExitAd.Load();
        }
        #endregion

        #region 插屏广告
        public void CreateInterstitialAd()
        {
            mInterstitialAd = new InterstitialAd(mInterstitialPID);
            // The ready flag is set only here. Errors leave it false, so ShowInterstitialAd keeps
            // retrying the load.
            mInterstitialAd.InterstitialAdReceive = () =>
            {
                mInterstitialLoadComplete = true;
                Debug.Log("InterstitialAdReceive");
            };
            mInterstitialAd.InterstitialAdPresent = () =>
            {
                Debug.Log("InterstitialAdPresent");
            };
            mInterstitialAd.InterstitialAdClicked = () =>
            {
                Debug.Log("InterstitialAdClicked");
            };
            mInterstitialAd.InterstitialAdDismissed = () =>
            {
                Debug.Log("InterstitialAdDismissed");
            };
            mInterstitialAd.InterstitialAdError = (errorCode) =>
            {
                Debug.Log($"InterstitialAdError : {errorCode}");
            };
            mInterstitialAd.LoadAd();
        }

        public void ShowInterstitialAd()
        {
            // When not ready, this call only starts a load and shows nothing; unlike the banner,
            // the interstitial doesn't show itself when loaded.
            if (mInterstitialLoadComplete == false)
            {
                if (mInterstitialAd != null)
                {
                    mInterstitialAd.LoadAd();
                }
            }
            else
            {
                if (mInterstitialAd != null)
                {
                    // After showing, the flag is cleared and the next ad loads at once, so a later
                    // call shows only after another InterstitialAdReceive.
                    mInterstitialAd.ShowAd();
                    mInterstitialLoadComplete = false;
                    mInterstitialAd.LoadAd();
                }
            }
        }
        #endregion 插屏广告


        #region notificationAd 
        public void CreateNotifyAds()
        {
            // The notification ad is loaded and configured through static members of
            // NotificationAd rather than a stored instance.
            NotificationAd.Load(mNotifyPID);
            // After the notification ad ends, the turntable popup opens and the notify-ads event is sent
            // once the view is ready.
            NotificationAd.Callback = (isSuccessfulView, isCallToActionClicked) =>
            {
                Debug.Log($"isSuccessfulView : {isSuccessfulView}, isCallToActionClicked : {isCallToActionClicked}");
                FrameManager.Instance.OpenPopupUI("KNTurntable", (rView) =>
                {
                    TSingleton<EventManager>.Instance.Distribute(GameEvent.kEventNotifyAds);
                });
            };
        }
        #endregion notificationAd 
        #region 退出游戏广告
        /// <summary>
        /// GetKeyDown is true only in the frame the key goes down, so this must run every frame. It
        /// returns early when CreateExitAds has never run.
        /// </summary>
        public void Update()
        {
            if (mExitAd == null) { return; }

            // 一定要加上 escapeAdInit 的判断，否则 ExitAd 初次加载时可能会出异常
            // 因为 DAP 合作渠道的退出提前广告一次只需要设置一次即可，所以代码全部放到了这里
            if (Input.GetKeyDown(KeyCode.Escape) && mExitAdInit)
            {
                Debug.Log("GetKeyDown Escape");
                mExitAd.Show();
            }
        }
        #endregion
    }
}
