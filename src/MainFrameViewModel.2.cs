using Game.Core;

using UI = UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// @file     Script/Game/UI/MainFrameViewModel.cs
/// @brief    UI绑定数据(带有[UI.DataBinding]的属性可以绑定UI,格式参考范例)
/// @date     2012-05-09 14:15:08
/// </summary>
namespace Game 
{
    /// <summary>
    /// View model for the main HUD. Each bound property raises a change notice named after itself,
    /// and that string must match the property name or the bound widget never refreshes.
    /// </summary>
    [UI.DataBinding]
	public class MainFrameViewModel : ViewModel
    {
        public MainFrameViewModel() { }
        #region 数据绑定属性

        private bool mIsDisplayGameStart;
        /// <summary>
        /// The field name differs from the property IsDisplayGamePad; only the string passed to
        /// PropChanged must match the property.
        /// </summary>
        private bool mIsDiplayGamePad;
        private bool mIsDisplayGameReadyGo;
        private bool mIsDisplayReady;
        private bool mIsDisplayGo;
        private string mKillCount;
        private string mRushItemCount;
        private string mGameName;
        private string mPlayerCoin;
        private string mWaterText;
        private string mPlayerLevel;
        /// <summary>
        /// A fraction the bound widget reads as fill progress; nothing here clamps it to a range.
        /// </summary>
        private float mCountDownTimerProcess;
        private string mClickCount;
        private bool mIsItemActive;
        private bool mIsItemDisplay;
        /// <summary>
        /// Replacing the list raises "PlayerNames", but adding to or removing from the same list
        /// does not, so assign a new list to refresh the view.
        /// </summary>
        private List<PlayerNameItem> mPlayerNames;
        private bool mIsBtnSignInActive;
        private bool mIsBtnAdGetCoinActive;

        [UI.DataBinding]
        public bool IsBtnAdGetCoinActive
        {
            get { return mIsBtnAdGetCoinActive; }
            set
            {
                mIsBtnAdGetCoinActive = value;
                PropChanged("IsBtnAdGetCoinActive");
            }
        }
        [UI.DataBinding]
        public bool IsBtnSignInActive
        {
            get { return mIsBtnSignInActive; }
            set
            {
                mIsBtnSignInActive = value;
                PropChanged("IsBtnSignInActive");
            }
        }

        [UI.DataBinding]
        public bool IsItemDisplay
        {
            get { return mIsItemDisplay; }
            set
            {
                mIsItemDisplay = value;
                PropChanged("IsItemDisplay");
            }
        }

        [UI.DataBinding]
        public bool IsItemActive
        {
            get { return mIsItemActive; }
            set
            {
                mIsItemActive = value;
                PropChanged("IsItemActive");
            }
        }
        [UI.DataBinding]
        public float CountDownTimerProcess
        {
            get { return mCountDownTimerProcess; }
            set
            {
                mCountDownTimerProcess = value;
                PropChanged("CountDownTimerProcess");
            }
        }
        [UI.DataBinding]
        public string ClickCount
        {
            get { return mClickCount; }
            set
            {
                mClickCount = value;
                PropChanged("ClickCount");
            }
        }

        [UI.DataBinding]
        public bool IsDisplayGameStart
        {
            get { return mIsDisplayGameStart; }
            set
            {
                mIsDisplayGameStart = value;
                PropChanged("IsDisplayGameStart");
            }
        }
        [UI.DataBinding]
        public bool IsDisplayGamePad
        {
            get { return mIsDiplayGamePad; }
            set
            {
                mIsDiplayGamePad = value;
                PropChanged("IsDisplayGamePad");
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
        public string RushItemCount
        {
            get { return mRushItemCount; }
            set
            {
                mRushItemCount = value;
                PropChanged("RushItemCount");
            }
        }

        [UI.DataBinding]
        public string PlayerCoin
        {
            get { return mPlayerCoin; }
            set
            {
                mPlayerCoin = value;
                PropChanged("PlayerCoin");
            }
        }

        [UI.DataBinding]
        public string PlayerLevel
        {
            get { return mPlayerLevel; }
            set
            {
                mPlayerLevel = value;
                PropChanged("PlayerLevel");
            }
        }

        [UI.DataBinding]
        public string GameName
        {
            get { return mGameName; }
            set
            {
                mGameName = value;
                PropChanged("GameName");
            }
        }
        /// <summary>
        /// The bound name is "WaterTx", not the field's name; a view must bind to "WaterTx".
        /// </summary>
        [UI.DataBinding]
        public string WaterTx
        {
            get { return mWaterText; }
            set
            {
                mWaterText = value;
                PropChanged("WaterTx");
            }
        }
        [UI.DataBinding]
        public bool IsDisplayGameReadyGo
        {
            get { return mIsDisplayGameReadyGo; }
            set
            {
                mIsDisplayGameReadyGo = value;
                PropChanged("IsDisplayGameReadyGo");
            }
        }
        [UI.DataBinding]
        public bool IsDisplayReady
        {
            get { return mIsDisplayReady; }
            set
            {
                mIsDisplayReady = value;
                PropChanged("IsDisplayReady");
            }
        }
        [UI.DataBinding]
        public bool IsDisplayGo
        {
            get { return mIsDisplayGo; }
            set
            {
                mIsDisplayGo = value;
                PropChanged("IsDisplayGo");
            }
        }

        [UI.DataBinding]
        public List<PlayerNameItem> PlayerNames
        {
            get { return mPlayerNames; }
            // Null is accepted and still raises a change notice.
            set
            {
                mPlayerNames = value;
                PropChanged("PlayerNames");
            }
        }

        #endregion
    }
}
