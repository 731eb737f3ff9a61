/*
 * Drives the main game screen from the menu to the start of a match. OnInitialize loads the saved
 * actor, refills the video allowance when a new calendar day has begun, and sets every panel flag
 * and counter on the view model. A start click or the direct-enter event runs GameReadyGoAsync,
 * which creates enemies, shows Ready and then Go, and moves the stage to GameStarting. OnUpdate
 * runs each frame: it hides spent buttons, keeps name labels over their actors, and advances the
 * item cooldown that OnBtnItem_Clicked starts. Those two methods share mCanClick and
 * mCurCountDownTime, and coin, item, kill and player-creation events refresh the matching labels.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Knight.Core;
using Knight.Framework;
using Knight.Framework.Game;
using Knight.Framework.Sound;
using UnityEngine;
using UnityEngine.UI;
using DataBindingAttribute = UnityEngine.UI.DataBindingAttribute;
using Object = UnityEngine.Object;
using ViewController = Game.Core.ViewController;

namespace Game
{
    public class MainFrameController : ViewController
    {
        /// <summary>
        /// ViewModel
        /// </summary>
        [GameBinding("MainFrame")]
        public MainFrameViewModel MainFrame;

        private bool mIsWin = false;
        /// <summary>
        /// False while the item cooldown runs. OnBtnItem_Clicked clears it and OnUpdate sets it
        /// again once the cooldown has passed.
        /// </summary>
        private bool mCanClick;
        /// <summary>
        /// Local count of item uses, shown on screen. It is reloaded from the account when a match
        /// starts and lowered by one on each use.
        /// </summary>
        private int mClickCount;
        /// <summary>
        /// Seconds elapsed in the current cooldown, advanced by Time.deltaTime in OnUpdate and
        /// reset to 0 on each item use.
        /// </summary>
        private float mCurCountDownTime;
        /// <summary>
        /// Cooldown length in seconds, set to 5 in OnInitialize.
        /// </summary>
        private int mTotalCountDownTime;
        /// <summary>
        /// Mirror of the account's remaining video rewards. It is re-read after each daily reset
        /// and after each rewarded view.
        /// </summary>
        private int mVideoCount;
        private int mIsReady=0;
        #region LifeCircle
        protected override async Task OnInitialize()
        {
            await base.OnInitialize();
            View.IsBackCache = true;

            TSingleton<Account>.Instance.GameActor.Load();

            // If the last video date falls on an earlier calendar day, the allowance is refilled
            // and the date is restamped with the current ticks before the count is read below.
            if (CheckCurVedioDateIsOverOneDay())
            {
                TSingleton<Account>.Instance.GameActor.Value.VideoCount = Constant.GetGainCionCountByVideo();
                TSingleton<Account>.Instance.GameActor.Value.VideoDateTime = DateTime.Now.Ticks;
            }
            mVideoCount = TSingleton<Account>.Instance.GameActor.Value.VideoCount;

            TSingleton<AdsManager>.Instance.ShowBannerAds();


            // 开始游戏按钮
            if (!TSingleton<World>.Instance.IsEnterGameStrict)
            {
                // When the world asks for a direct entry, the start button stays hidden and the
                // match is started by the direct-enter event instead.
                MainFrame.IsDisplayGameStart = true;
            }
            else
            {
                MainFrame.IsDisplayGameStart = false;
            }


            // 游戏操作界面
            MainFrame.IsDisplayGamePad = false;


            // 游戏倒计时界面
            MainFrame.IsDisplayGameReadyGo = false;


            // 使用道具按钮
            MainFrame.IsItemActive = false;
            
            // 签到按钮
            MainFrame.IsBtnSignInActive = true;
            
            // 获得视频按钮
            MainFrame.IsBtnAdGetCoinActive = true;
            
            //道具数量
            MainFrame.RushItemCount = TSingleton<Account>.Instance.GetRushItemCount().ToString();

            //显示玩家拥有币值
            MainFrame.PlayerCoin = TSingleton<Account>.Instance.GameActor.Value.CoinCount.ToString();
            //游戏名
            MainFrame.GameName = TSingleton<LocalizationManager>.Instance.GetMultiLanguage(62);
            
            // 读条进度
            mCurCountDownTime = 0;
            // With 5 seconds the cooldown bar runs from 1 down to 0; OnUpdate does the counting.
            mTotalCountDownTime = 5;
            MainFrame.CountDownTimerProcess = 0;
            mCanClick = true;
            mClickCount = TSingleton<Account>.Instance.GetRushItemCount();
            MainFrame.ClickCount = mClickCount.ToString();
            
            // 玩家名字
            MainFrame.PlayerNames = new List<PlayerNameItem>();
        }
        
        #endregion
        
        #region GameEvent
        
        [Event(GameEvent.kEventEnterGameDirect)]
        private void EnterGamePanelDirect(EventArg rEventArg)
        {
            // The flag is cleared before starting, so a repeated event does not run the ready
            // sequence a second time.
            if (TSingleton<World>.Instance.IsEnterGameStrict)
            {
                TSingleton<World>.Instance.IsEnterGameStrict = false;
                GameReadyGoAsync();
            }
        }
        #endregion

        protected override void OnUpdate()
        {
            // Once the received day equals 21 the sign-in button is hidden. Within this class only
            // OnInitialize shows it again.
            if (TSingleton<Account>.Instance.GameSignIn.Value.CurReceivedDay==21)
            {
                MainFrame.IsBtnSignInActive = false;
            }

            // Same one-way hide for the video button once the allowance is spent; OnBtnCoinGet
            // also refuses at zero.
            if (TSingleton<Account>.Instance.GameActor.Value.VideoCount==0)
            {
                MainFrame.IsBtnAdGetCoinActive = false;
            }

            if(MainFrame.PlayerNames!=null){
                // Each label's position is re-read from its actor every frame, so the label
                // follows the actor on screen.
                for(int i=0;i<MainFrame.PlayerNames.Count;i++){
                    //取头顶坐标
                    MainFrame.PlayerNames[i].Pos = MainFrame.PlayerNames[i].Player.GetScreenPosition();
                }
            }

            if (!mCanClick)
            {
                // Trace with the 5-second total: at 2 seconds InverseLerp gives 0.4, so the bar
                // shows 0.6. Once elapsed time exceeds 5, clicks are allowed again and the bar
                // drops to 0.
                if (mCurCountDownTime>mTotalCountDownTime)
                {
                    mCanClick = true;
                    MainFrame.CountDownTimerProcess = 0;
                }
                else
                {
                    float lerpValue = Mathf.InverseLerp(0,mTotalCountDownTime,mCurCountDownTime);
                    MainFrame.CountDownTimerProcess = 1 - lerpValue;
                    // Time is added after the bar is set, so the bar shows the value from before
                    // this frame's delta.
                    mCurCountDownTime += Time.deltaTime;
                }
            }
        }

        #region GameEvent
        
        [Event(GameEvent.kEventUpdateCoin)]
        protected void OnEventUpdateCoin_Handler(EventArg rEventArg)
        {
            MainFrame.PlayerCoin = TSingleton<Account>.Instance.GameActor.Value.CoinCount.ToString();
        }
        
        [Event(GameEvent.kEventUpdateRushItem)]
        protected void OnEventUpdateRushItem_Handler(EventArg rEventArg)
        {
            MainFrame.RushItemCount = TSingleton<Account>.Instance.GetRushItemCount().ToString();
        }
        
        [DataBinding]
        protected void OnBtnStart_Clicked(EventArg rEventArg)
        {
            // The call is async void and is not awaited. The banner is therefore hidden at once
            // while the ready sequence goes on over later frames.
            GameReadyGoAsync();

            //隐藏游戏内横幅
            TSingleton<AdsManager>.Instance.HideBannerAds();
        }

        [DataBinding]
        protected void OnBtnSkinItems_Clicked(EventArg rEventArg)
        {
            FrameManager.Instance.OpenPopupUI("KNGameSkin", null);
        }

        [DataBinding]
        protected void OnBtnTurntable_Clicked(EventArg rEventArg)
        {
            FrameManager.Instance.OpenPopupUI("KNTurntable", null);
        }

        [DataBinding]
        protected void OnBtnSignIn_Clicked(EventArg rEventArg)
        {
            FrameManager.Instance.OpenPopupUI("KNSignIn", null);
        }
        [DataBinding]
        protected void OnBtnCoinGet_Clicked(EventArg rEventArg)
        {

            // The same daily refill as in OnInitialize is done here, so a screen left open past
            // midnight gets a fresh allowance.
            if (CheckCurVedioDateIsOverOneDay())
            {
                TSingleton<Account>.Instance.GameActor.Value.VideoCount = Constant.GetGainCionCountByVideo();
                TSingleton<Account>.Instance.GameActor.Value.VideoDateTime = DateTime.Now.Ticks;
            }
            mVideoCount = TSingleton<Account>.Instance.GameActor.Value.VideoCount;
            if (mVideoCount==0)
            {
                Toast.Instance.Show(TSingleton<LocalizationManager>.Instance.GetMultiLanguage(66),3);
                return;
            }
            // The message box's confirm callback plays a video ad. Nothing is granted unless the
            // ad reports a successful view; the last argument passes no handler for the other
            // button.
            TSingleton<MessageBoxManager>.Instance.Open(TSingleton<LocalizationManager>.Instance.GetMultiLanguage(47),string.Format(TSingleton<LocalizationManager>.Instance.GetMultiLanguage(65),Constant.GetAddCoinNumByVideo()),TSingleton<LocalizationManager>.Instance.GetMultiLanguage(71),TSingleton<LocalizationManager>.Instance.GetMultiLanguage(50),() =>
            {
                TSingleton<AdsManager>.Instance.PlayVideoAds((bIsSuccessfulView, bIsCallToActionClicked) =>
                {
                    if (bIsSuccessfulView)
                    {
                        // 广告看完了，获得奖励
                        TSingleton<Account>.Instance.GameActor.Value.CoinCount += Constant.GetAddCoinNumByVideo();
                        // 显示玩家拥有币值
                        MainFrame.PlayerCoin = TSingleton<Account>.Instance.GameActor.Value.CoinCount.ToString();
                        // The coin toast is skipped when the configured reward is zero or less,
                        // though the amount is still added.
                        if (Constant.GetAddCoinNumByVideo()>0)
                        {
                            Toast.Instance.Show(string.Format(TSingleton<LocalizationManager>.Instance.GetMultiLanguage(63),Constant.GetAddCoinNumByVideo()),3);
                        }
                        // The decrement and Save happen only after a successful view, so the spent
                        // allowance is saved together with the new coin total.
                        TSingleton<Account>.Instance.GameActor.Value.VideoCount--;
                        mVideoCount = TSingleton<Account>.Instance.GameActor.Value.VideoCount;
                        TSingleton<Account>.Instance.GameActor.Save();
                    }
                });
            },null);
           
        }
        
        [DataBinding]
        protected void OnBtnItem_Clicked(EventArg rEventArg)
        {
            // A click needs IsItemActive, which is set at match start when items remain, and
            // mCanClick, which is false during the cooldown.
            if (!MainFrame.IsItemActive)
                return;
            
            if (mCanClick)
            {
                mCanClick = false;
                // Example: with 3 items the counter shows 2 after this click, and the next use
                // waits for the 5-second cooldown.
                mClickCount--;
                MainFrame.ClickCount = mClickCount.ToString();
                
                //道具提供的 buff
                TSingleton<World>.Instance.GameMode.MainPlayer.StartBuff();
                
                //扣除道具
                TSingleton<Account>.Instance.ConsumeRushItem(1);
                                
                // Setting elapsed time back to 0 starts a fresh cooldown that OnUpdate counts up.
                MainFrame.CountDownTimerProcess = 0;
                mCurCountDownTime = 0;
                
                // At zero the item is deactivated. The IsItemActive check above then keeps
                // blocking clicks, even after OnUpdate sets mCanClick true again.
                if (mClickCount==0)
                {
                    mCanClick = false;
                    MainFrame.IsItemActive = false;
                }
            }
        }
        
        [Event(GameEvent.KEventGameRestart)]
        private void OnGameOverResultHandler(EventArg rEventArg)
        {
            // The start button flag is set back before the view is closed.
            MainFrame.IsDisplayGameStart = true;
            FrameManager.Instance.CloseView(GUID);
        }
        
        [Event(GameEvent.kEventCreatePlayer)]
        private void OnGameCreatePlayerHandler(EventArg rEventArg)
        {
            Actor actor = rEventArg.Get<Actor>(0);
            // The same list instance is changed and then reassigned. Adding to a List raises no
            // notification, while the setter always calls PropChanged.
            List<PlayerNameItem> items = MainFrame.PlayerNames;
            items.Add(new PlayerNameItem()
            {
                Name = actor.Name,
                Player = actor,
                Pos = actor.GetScreenPosition()
            });
            MainFrame.PlayerNames = items;
        }
        
        [Event(GameEvent.kEventGameKillEnemy)]
        private void OnGameKillEnemyHandler(EventArg rEventArg)
        {
            // The kill text is a localized format string filled with the game mode's running kill
            // count.
            var killCount = TSingleton<World>.Instance.GameMode.KillCount;
            string txtKiller = TSingleton<LocalizationManager>.Instance.GetMultiLanguage(24);
            MainFrame.KillCount = string.Format(txtKiller,killCount);
        }
        
        #endregion

        /// <summary>
        /// 准备开始游戏
        /// </summary>
        private async void GameReadyGoAsync()
        {
            // The stage stays GameReadyGo while enemies load and Ready and Go are shown. It
            // becomes GameStarting only after both waits.
            TSingleton<World>.Instance.GameMode.StageState = GameStageState.GameReadyGo;

            MainFrame.IsDisplayGameStart = false;
            MainFrame.IsDisplayGameReadyGo = true;
            MainFrame.IsDisplayGamePad = true;
            string killTxt = TSingleton<LocalizationManager>.Instance.GetMultiLanguage(24);
            // The kill label starts each match from 0.
            MainFrame.KillCount = string.Format(killTxt,0);
            // The use count is read from the account again, and the item button is enabled only if
            // the account holds at least one item; the item stays hidden until Go ends.
            mClickCount = TSingleton<Account>.Instance.GetRushItemCount();
            MainFrame.IsItemActive = mClickCount != 0;
            MainFrame.ClickCount = mClickCount.ToString();
            MainFrame.IsItemDisplay = false;
            
            //LOAD敌方玩家
            await TSingleton<World>.Instance.GameMode.CreateEnemyPlayers();
            
            // Ready appears only after enemy creation completes, and Go replaces it 1 second
            // later.
            MainFrame.IsDisplayReady = true;
            MainFrame.IsDisplayGo = false;
            SoundManager.Instance.PlaySingle("game_ready");
            await WaitAsync.WaitForSeconds(1f);

            MainFrame.IsDisplayReady = false;
            MainFrame.IsDisplayGo = true;
            SoundManager.Instance.PlaySingle("game_go");
            await WaitAsync.WaitForSeconds(1.5f);

            MainFrame.IsDisplayReady = false;
            MainFrame.IsDisplayGo = false;
            // The item becomes visible only here, 2.5 seconds after enemy creation finished.
            MainFrame.IsItemDisplay = true;

            TSingleton<World>.Instance.GameMode.StageState = GameStageState.GameStarting;
            
            var players = TSingleton<World>.Instance.GameMode.Players;
            // Every player in the game mode's list starts its run animation once the stage is
            // GameStarting.
            for(int i=0;i<players.Count;i++)
            {
                players[i].PlayRunAnim();
            }
        }
        
        private bool CheckCurVedioDateIsOverOneDay()
        {
            // VideoDateTime holds ticks as written from DateTime.Now.Ticks.
            DateTime lastDateTime = new DateTime(TSingleton<Account>.Instance.GameActor.Value.VideoDateTime);
            // Only the date parts are compared. From 23:50 to 00:10 the next day counts as 1, so
            // the allowance resets. From 08:00 to 22:00 on the same day counts as 0, so it does
            // not.
            int day = (DateTime.Now.Date - lastDateTime.Date).Days;
            return day>=1;
        }
    }
}
