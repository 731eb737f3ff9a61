/*
 * Holds the bindable state of the game-over view, which GameOverController writes. Each setter
 * stores the value and then calls PropChanged with the property's name, which is how bound UI
 * learns of the change. That string must match the property name exactly, including
 * IsEnterDobleCoinAds, whose backing field is spelled differently. Counts are kept as preformatted
 * strings, so the controller converts numbers with ToString before assigning them. A change is
 * raised on every set, even if the value is the same.
 */
using Game.Core;

using UI = UnityEngine.UI;

/// <summary>
/// @file     GameOverViewModel.cs
/// @brief    UI绑定数据(带有[UI.DataBinding]的属性可以绑定UI,格式参考范例)
/// @date     2012-05-09 14:15:08
/// </summary>
namespace Game 
{
    [UI.DataBinding]
	public class GameOverViewModel : ViewModel
    {
        public GameOverViewModel() { }
        #region 数据绑定属性

        /// <summary>
        /// Fill level of the countdown. The controller writes 1 minus the fraction of the current
        /// second, so within each second it falls from 1 toward 0.
        /// </summary>
        private float mCountdownTimerProgress;
        /// <summary>
        /// Remaining whole seconds as text, counting from "5" down to "0".
        /// </summary>
        private string mCountdownTime;
        private string mCoinCount;

        
        private string mReliveCoinCount;

        /// <summary>
        /// The controller sets the two panel flags as a pair, so only one of the revive panel and
        /// the result panel is visible at a time.
        /// </summary>
        private bool mIsDisplayRelivePanel;
        private bool mIsDisplayResultPanel;
        private string mTitleResult;
        private string mRankCount;
        private string mRankCount1;
        private string mKillCount;
        private bool mIsDisplayResultWin;

        private bool mIsEnterDoubleCoinByAds;

        private string mToggleTip;
        private bool mIsBtnAdActive;

        /// <summary>
        /// Shows the button that multiplies the award. It is false when the award is zero.
        /// </summary>
        [UI.DataBinding]
        public bool IsBtnAdActive
        {
            get { return mIsBtnAdActive; }
            set
            {
                mIsBtnAdActive = value;
                PropChanged("IsBtnAdActive");
            }
        }
        [UI.DataBinding]
        public string ToggleTip
        {
            get { return mToggleTip; }
            set
            {
                mToggleTip = value;
                PropChanged("ToggleTip");
            }
        }

        /// <summary>
        /// Bound under the name IsEnterDobleCoinAds. Renaming the property without changing the
        /// string would break the binding.
        /// </summary>
        [UI.DataBinding]
        public bool IsEnterDobleCoinAds
        {
            get { return mIsEnterDoubleCoinByAds; }
            set
            {
                mIsEnterDoubleCoinByAds = value;
                PropChanged("IsEnterDobleCoinAds");
            }
        }

        [UI.DataBinding]
        public string ReliveCoinCount
        {
            get { return mReliveCoinCount; }
            set
            {
                mReliveCoinCount = value;
                PropChanged("ReliveCoinCount");
            }
        }

        /// <summary>
        /// Selects the win variant of the result panel and mirrors GameMode.IsWin.
        /// </summary>
        [UI.DataBinding]
        public bool IsDisplayResultWin
        {
            get { return mIsDisplayResultWin; }
            set
            {
                mIsDisplayResultWin = value;
                PropChanged("IsDisplayResultWin");
            }
        }

        [UI.DataBinding]
        public float CountdownTimerProgress
        {
            get { return mCountdownTimerProgress; }
            set
            {
                mCountdownTimerProgress = value;
                PropChanged("CountdownTimerProgress");
            }
        }

        [UI.DataBinding]
        public string CountdownTime
        {
            get { return mCountdownTime; }
            set
            {
                mCountdownTime = value;
                PropChanged("CountdownTime");
            }
        }

        [UI.DataBinding]
        public string CoinCount
        {
            get { return mCoinCount; }
            set
            {
                mCoinCount = value;
                PropChanged("CoinCount");
            }
        }

        [UI.DataBinding]
        public bool IsDisplayRelivePanel
        {
            get { return mIsDisplayRelivePanel; }
            set
            {
                mIsDisplayRelivePanel = value;
                PropChanged("IsDisplayRelivePanel");
            }
        }
        [UI.DataBinding]
        public bool IsDisplayResultPanel
        {
            get { return mIsDisplayResultPanel; }
            set
            {
                mIsDisplayResultPanel = value;
                PropChanged("IsDisplayResultPanel");
            }
        }
        [UI.DataBinding]
        public string TitleResult
        {
            get { return mTitleResult; }
            set
            {
                mTitleResult = value;
                PropChanged("TitleResult");
            }
        }
        [UI.DataBinding]
        public string RankCount
        {
            get { return mRankCount; }
            set
            {
                mRankCount = value;
                PropChanged("RankCount");
            }
        }
        [UI.DataBinding]
        public string KillCount
        {
            get { return mKillCount; }
            set
            {
                mKillCount = value;
                PropChanged("KillCount");
            }
        }
        [UI.DataBinding]
        public string RankCount1
        {
            get { return mRankCount1; }
            set
            {
                mRankCount1 = value;
                PropChanged("RankCount1");
            }
        }
        #endregion
    }
}
