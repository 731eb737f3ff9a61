/*
 * Bindable state for the main game screen. PlayerNameItem pairs an actor with its name and screen
 * position for floating labels, ScoreItem is a leaderboard row, and MainFrameViewModel holds the
 * screen's visibility flags, counters and lists. Every setter stores its field and calls
 * PropChanged with a name that must match the bound property. It does so on every assignment, even
 * when the value is unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DataBindingAttribute = UnityEngine.UI.DataBindingAttribute;
using ViewModel = Game.Core.ViewModel;

namespace Game
{
    
    [DataBinding]
    public class PlayerNameItem : ViewModel
    {
        private string mName;
        
        [DataBinding]
        public string Name
        {
            get { return mName; }
            set
            {
                mName = value;
                PropChanged("Name");
            }
        }

        /// <summary>
        /// The actor is kept so the controller can re-read its screen position each frame.
        /// </summary>
        private Actor mPlayer;
        
        [DataBinding]
        public Actor Player
        {
            get { return mPlayer; }
            set
            {
                mPlayer = value;
                PropChanged("Player");
            }
        }
        
        /// <summary>
        /// Screen-space position, refreshed from Player in the controller's OnUpdate.
        /// </summary>
        private Vector2 mPos;

        [DataBinding]
        public Vector2 Pos
        {
            get { return mPos; }
            set
            {
                mPos = value;
                PropChanged("Pos");
            }
        }
    }
    
    [DataBinding]
    public class ScoreItem : ViewModel
    {
        /// <summary>
        /// Rank and Score are held as ints, while the screen's other counters are kept as
        /// preformatted strings.
        /// </summary>
        private int mRank;
        
        [DataBinding]
        public int Rank
        {
            get { return mRank; }
            set
            {
                mRank = value;
                PropChanged("Rank");
            }
        }

        private string mName;
        
        [DataBinding]
        public string Name
        {
            get { return mName; }
            set
            {
                mName = value;
                PropChanged("Name");
            }
        }
        
        private int mScore;
        
        [DataBinding]
        public int Score
        {
            get { return mScore; }
            set
            {
                mScore = value;
                PropChanged("Score");
            }
        }
    }
    
    [DataBinding]
    public class MainFrameViewModel : ViewModel
    {
        /// <summary>
        /// True on the menu and after a restart. False once a match begins, and from the start when
        /// entry is direct.
        /// </summary>
        private bool mIsDisplayGameStart;
        
        [DataBinding]
        public bool IsDisplayGameStart
        {
            get { return mIsDisplayGameStart; }
            set
            {
                mIsDisplayGameStart = value;
                PropChanged("IsDisplayGameStart");
            }
        }
        
        /// <summary>
        /// False at initialization; turned on when the ready sequence starts.
        /// </summary>
        private bool mIsDisplayGamePad;
        
        [DataBinding]
        public bool IsDisplayGamePad
        {
            get { return mIsDisplayGamePad; }
            set
            {
                mIsDisplayGamePad = value;
                PropChanged("IsDisplayGamePad");
            }
        }
        
        /// <summary>
        /// Container for the Ready and Go stage; the two flags below pick which word shows.
        /// </summary>
        private bool mIsDisplayGameReadyGo;
        
        [DataBinding]
        public bool IsDisplayGameReadyGo
        {
            get { return mIsDisplayGameReadyGo; }
            set
            {
                mIsDisplayGameReadyGo = value;
                PropChanged("IsDisplayGameReadyGo");
            }
        }
        
        
        /// <summary>
        /// Ready and Go are never both true: Ready shows for 1 second, then Go for 1.5 seconds,
        /// then both turn off.
        /// </summary>
        private bool mIsDisplayReady;

        [DataBinding]
        public bool IsDisplayReady
        {
            get { return mIsDisplayReady; }
            set
            {
                mIsDisplayReady = value;
                PropChanged("IsDisplayReady");
            }
        }

        private bool mIsDisplayGo;

        [DataBinding]
        public bool IsDisplayGo
        {
            get { return mIsDisplayGo; }
            set
            {
                mIsDisplayGo = value;
                PropChanged("IsDisplayGo");
            }
        }
        
        /// <summary>
        /// Backing field for IsItemActive, whose property is declared after GameName. The flag
        /// gates item clicks in the controller.
        /// </summary>
        private bool mIsItemActive;
        
        
        /// <summary>
        /// 游戏名
        /// </summary>
        private string mGameName;

        [DataBinding]
        public string GameName
        {
            get { return mGameName; }
            set
            {
                mGameName = value;
                PropChanged("GameName");
            }
        }

        [DataBinding]
        public bool IsItemActive
        {
            get { return mIsItemActive; }
            set
            {
                mIsItemActive = value;
                PropChanged("IsItemActive");
            }
        }
        
        /// <summary>
        /// Separate from IsItemActive. This flag controls visibility: it is off during Ready and Go
        /// and on afterwards. IsItemActive controls whether a click is accepted.
        /// </summary>
        private bool mIsItemDisplay;

        [DataBinding]
        public bool IsItemDisplay
        {
            get { return mIsItemDisplay; }
            set
            {
                mIsItemDisplay = value;
                PropChanged("IsItemDisplay");
            }
        }

        /// <summary>
        /// Held as an int, unlike ClickCount and RushItemCount, which are preformatted strings.
        /// </summary>
        private int mItemTotalCount;

        [DataBinding]
        public int ItemTotalCount
        {
            get { return mItemTotalCount; }
            set
            {
                mItemTotalCount = value;
                PropChanged("ItemTotalCount");
            }
        }
        
        /// <summary>
        /// Stored as text. The controller formats CoinCount with ToString on init, on the coin
        /// event and after a video reward.
        /// </summary>
        private string mPlayerCoin;
        
        [DataBinding]
        public string PlayerCoin
        {
            get { return mPlayerCoin; }
            set
            {
                mPlayerCoin = value;
                PropChanged("PlayerCoin");
            }
        }

        /// <summary>
        /// Already formatted from a localized template and the kill count.
        /// </summary>
        private string mKillCount;

        [DataBinding]
        public string KillCount
        {
            get { return mKillCount; }
            set
            {
                mKillCount = value;
                PropChanged("KillCount");
            }
        }

        /// <summary>
        /// Uses left in the current match, as text. It counts down from the account's item count
        /// with each item use.
        /// </summary>
        private string mClickCount;
        
        [DataBinding]
        public string ClickCount
        {
            get { return mClickCount; }
            set
            {
                mClickCount = value;
                PropChanged("ClickCount");
            }
        }
        
        /// <summary>
        /// Cooldown bar fill from 0 to 1. It is 0 when idle, then 1 minus the elapsed fraction
        /// during a cooldown, so 0.6 at 2 of 5 seconds.
        /// </summary>
        private float mCountDownTimerProcess;

        [DataBinding]
        public float CountDownTimerProcess
        {
            get { return mCountDownTimerProcess; }
            set
            {
                mCountDownTimerProcess = value;
                PropChanged("CountDownTimerProcess");
            }
        }
        
        /// <summary>
        /// 火箭道具数量
        /// </summary>
        private string mRushItemCount;
        
        /// <summary>
        /// Text of the account's rush item count, refreshed on init and on the rush-item update
        /// event.
        /// </summary>
        [DataBinding]
        public string RushItemCount
        {
            get { return mRushItemCount; }
            set
            {
                mRushItemCount = value;
                PropChanged("RushItemCount");
            }
        }
        
        /// <summary>
        /// 玩家名字
        /// </summary>
        private List<PlayerNameItem> mPlayerNames;
     
        /// <summary>
        /// The controller changes this list in place and reassigns it to raise a notification.
        /// Assigning a new list drops every existing label entry.
        /// </summary>
        [DataBinding]
        public List<PlayerNameItem> PlayerNames
        {
            get { return mPlayerNames; }
            set
            {
                mPlayerNames = value;
                this.PropChanged("PlayerNames");
            }
        }
        
        /// <summary>
        /// 排行榜
        /// </summary>
        private List<ScoreItem> mScoreItems;
     
        /// <summary>
        /// Same rule as PlayerNames: changes inside the list are not announced until the property
        /// is assigned.
        /// </summary>
        [DataBinding]
        public List<ScoreItem> ScoreItems
        {
            get { return mScoreItems; }
            set
            {
                mScoreItems = value;
                this.PropChanged("ScoreItems");
            }
        }
        
        private string mPlayerLevel;

        [DataBinding]
        public string PlayerLevel
        {
            get { return mPlayerLevel; }
            set
            {
                mPlayerLevel = value;
                PropChanged("PlayerLevel");
            }
        }

        private string mWaterText;

        /// <summary>
        /// The notified name is WaterTx, the property's name, not the backing field's name.
        /// </summary>
        [DataBinding]
        public string WaterTx
        {
            get { return mWaterText; }
            set
            {
                mWaterText = value;
                PropChanged("WaterTx");
            }
        }

        /// <summary>
        /// Turned off by the controller's frame update and turned on only at initialization.
        /// </summary>
        private bool mIsBtnSignInActive;
        
        /// <summary>
        /// 是否签到按钮显示
        /// </summary>
        [DataBinding]
        public bool IsBtnSignInActive
        {
            get { return mIsBtnSignInActive; }
            set
            {
                mIsBtnSignInActive = value;
                this.PropChanged("IsBtnSignInActive");
            }
        }
        
        /// <summary>
        /// Turned off once the video allowance reaches zero, and turned on only at initialization.
        /// </summary>
        private bool mIsBtnAdGetCoinActive;
        
        /// <summary>
        /// 是否广告按钮显示
        /// </summary>
        [DataBinding]
        public bool IsBtnAdGetCoinActive
        {
            get { return mIsBtnAdGetCoinActive; }
            set
            {
                mIsBtnAdGetCoinActive = value;
                this.PropChanged("IsBtnAdGetCoinActive");
            }
        }
    }
}
