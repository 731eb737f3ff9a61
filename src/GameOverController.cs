/*
 * Runs the end-of-round screen. When the view opens, it reads the shared World game mode to learn
 * whether the round was won and whether the player may still revive, and fills the bound
 * GameOverViewModel to match. A lost round with revives left shows a revive panel with a
 * five-second countdown that OnUpdate ticks. When the countdown runs out, or the player skips it,
 * ShowResultPanel switches to the results and an interstitial ad is shown. From there the player
 * either revives (paid in coins or by a rewarded video) or takes the round's coins, possibly
 * multiplied after a video, and the World is reset before the view closes.
 */
using System.Threading.Tasks;

using UI = UnityEngine.UI;

using Knight.Core;


using Game.Core;
using Knight.Framework;
using Knight.Framework.Game;
using UnityEngine;



namespace Game 
{
    /// <summary>
    /// Instance returns the most recently awakened GameOverData. It stays null until Awake has run
    /// on some instance, and a later Awake replaces it.
    /// </summary>
    public class GameOverData : TGameMB<GameOverData>
    {
        [GameBinding("IsMultiTimeToggle")]
        public UI.Toggle IsMultiTimeToggle;

        private static GameOverData __instance;

        public GameOverData()
        {
            
        }

        public static GameOverData Instance
        {
            get { return __instance; }
        }

        public override void Awake()
        {
            __instance = this;
        }
    }
    /// <summary>
    /// Controller for the game-over view. All game state it reads and writes lives in the World,
    /// Account and GameLevelManager singletons, while its own fields only track the countdown and
    /// the chosen reward path.
    /// </summary>
    public class GameOverController : ViewController
    { 

        #region 类级变量
        [GameBinding("GameOver")]
        public GameOverViewModel GameOver;
        #endregion


        /// <summary>
        /// 缓冲倒计时处理
        /// </summary>
        private bool mIsCountEnd = false;
        /// <summary>
        /// Seconds since the revive countdown started, advanced by Time.deltaTime each frame.
        /// </summary>
        private float mCurCountdownTime;
        /// <summary>
        /// Countdown length in whole seconds. It is set only when the revive panel is shown.
        /// </summary>
        private int mTotalCountdownTime;
        /// <summary>
        /// CountCoin recomputes this before crediting, so the values assigned in OnInitialize are
        /// overwritten.
        /// </summary>
        private int mCurGainCoin;
        /// <summary>
        /// When true, ContinueGame may play a video to multiply the award. Only the two continue
        /// buttons set it.
        /// </summary>
        private bool mIsWatchVideo = false;
        /// <summary>
        /// A win calls JumpToNextLevel here, as soon as the view opens and before any button is
        /// pressed.
        /// </summary>
        protected override async Task OnInitialize()
        {
            await base.OnInitialize();

            GameOver.ToggleTip = string.Format(TSingleton<LocalizationManager>.Instance.GetMultiLanguage(68), Constant.GetGameOverGainedCoinMutiNum());

            // The double-coin flag and the ad button both start enabled. ShowResultPanel later
            // hides the button when the award would be zero.
            GameOver.IsEnterDobleCoinAds = true;
            mIsWatchVideo = false;
            GameOver.IsBtnAdActive = true;
            if (TSingleton<World>.Instance.GameMode.IsWin)
            {
                TSingleton<GameLevelManager>.Instance.JumpToNextLevel();
            }
            if (TSingleton<World>.Instance.GameMode.IsWin == false)
            {
                // Revives are offered only while ReliveCount is below the cap. For example, with a
                // cap of 2, the third loss goes straight to the results.
                if (TSingleton<World>.Instance.GameMode.ReliveCount < Constant.GetGameOverReliveCountNum())
                {
                    // Setting mIsCountEnd to false is what lets OnUpdate run the countdown,
                    // starting from zero.
                    mCurCountdownTime = 0;
                    mTotalCountdownTime = 5;
                    mIsCountEnd = false;

                    // CoinCount shows the loss award, stage loss coins plus the kill bonus, which
                    // is what the player gets on giving up.
                    mCurGainCoin = TSingleton<World>.Instance.GameMode.GameSceneManager.CurStageInfo.StageLoseCoin;
                    GameOver.CoinCount = CalculateCoin().ToString();

                    GameOver.IsDisplayRelivePanel = true;
                    GameOver.IsDisplayResultPanel = false;
                }
                else
                {
                    GameOver.IsDisplayRelivePanel = false;
                    GameOver.IsDisplayResultPanel = true;
                    // No countdown runs on this path. Setting mIsCountEnd keeps OnUpdate from
                    // doing anything.
                    mIsCountEnd = true;
                    mCurGainCoin = TSingleton<World>.Instance.GameMode.GameSceneManager.CurStageInfo.StageWinCoin;
                    GameOver.CoinCount = CalculateCoin().ToString();
                    ShowResultPanel();
                    TSingleton<AdsManager>.Instance.ShowInterstitialAd();
                }
            }
            else
            {
                mCurGainCoin = TSingleton<World>.Instance.GameMode.GameSceneManager.CurStageInfo.StageWinCoin;
                GameOver.CoinCount = CalculateCoin().ToString();
                mIsCountEnd = true;
                ShowResultPanel();
                TSingleton<AdsManager>.Instance.ShowInterstitialAd();
            }

            // The revive price text comes from ReliveConsumeCoin, which rises after each paid
            // revive.
            GameOver.ReliveCoinCount = TSingleton<World>.Instance.GameMode.ReliveConsumeCoin.ToString();
        }

        /// <summary>
        /// Ticks until mIsCountEnd is set by expiry, a revive or a skip. With a total of 5: at 0 s
        /// it shows "5" with progress 1. At 2.3 s the floor is 2, so it shows "3" with progress
        /// 0.7. Because the test is strict, it shows "0" from 5 s until a frame passes 5, and then
        /// it switches to the results.
        /// </summary>
        protected override void OnUpdate()
        {
            if (mIsCountEnd)
            {
                return;
            }

            if (mCurCountdownTime > mTotalCountdownTime)
            {
                mIsCountEnd = true;
                GameOver.CountdownTime = "0";
                ShowResultPanel();
                TSingleton<AdsManager>.Instance.ShowInterstitialAd();
            }
            else
            {
                float fWholeSeconds = Mathf.Floor(mCurCountdownTime);
                float fSecondFraction = (mCurCountdownTime - fWholeSeconds);
                GameOver.CountdownTime = (mTotalCountdownTime - fWholeSeconds).ToString();
                GameOver.CountdownTimerProgress = 1 - fSecondFraction;
                mCurCountdownTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// Marks the stage as ended and fills in the result texts. The award is recomputed from
        /// live game state, not taken from mCurGainCoin. The ad button is hidden when the award is
        /// 0, since multiplying it gains nothing.
        /// </summary>
        private void ShowResultPanel()
        {
            TSingleton<World>.Instance.GameMode.StageState = GameStageState.GameEnd;

            GameOver.IsBtnAdActive = CalculateCoin() != 0;

            GameOver.IsDisplayRelivePanel = false;
            GameOver.IsDisplayResultPanel = true;
            GameOver.IsDisplayResultWin = TSingleton<World>.Instance.GameMode.IsWin;
            GameOver.CoinCount = CalculateCoin().ToString();
            GameOver.RankCount = TSingleton<World>.Instance.GameMode.GetPlayerRank().ToString();
            GameOver.KillCount = TSingleton<World>.Instance.GameMode.KillCount.ToString();
        }

        /// <summary>
        /// This is async void and is not awaited, so the 1.5 s wait runs after the view has closed.
        /// During it the player flickers at the reset position until ResetMainPlayer finishes.
        /// ReliveCount goes up first, so later cap checks include this revive.
        /// </summary>
        private async void StartRelive()
        {
            TSingleton<World>.Instance.GameMode.ReliveCount += 1;
            TSingleton<World>.Instance.GameMode.ResetMainPlayerPos();
            TSingleton<World>.Instance.GameMode.StageState = GameStageState.GameStarting;
            TSingleton<World>.Instance.GameMode.MainPlayerStartFlicker();

            await WaitAsync.WaitForSeconds(1.5f);
            TSingleton<World>.Instance.GameMode.ResetMainPlayer();
        }

        /// <summary>
        /// Paid revive. It returns at the cap and shows a toast when coins are short. Otherwise it
        /// deducts the price and saves the account, raises the next price by 10 (for example 50
        /// becomes 60), and notifies coin listeners. mIsCountEnd is set before closing so the
        /// countdown cannot switch to the results.
        /// </summary>
        [UI.DataBinding]
        private void OnBtnRelive_Clicked(EventArg rEventArg)
        {
            if (TSingleton<World>.Instance.GameMode.ReliveCount >= Constant.GetGameOverReliveCountNum())
            {
                return;
            }

            int currenCoin = TSingleton<Account>.Instance.GameActor.Value.CoinCount;

            int consumeCoin = TSingleton<World>.Instance.GameMode.ReliveConsumeCoin;

            if (currenCoin < consumeCoin)
            {
                UI.Toast.Instance.Show(TSingleton<LocalizationManager>.Instance.GetMultiLanguage(64), 3.0f);
                return;
            }

            TSingleton<Account>.Instance.GameActor.Value.CoinCount -= consumeCoin;
            TSingleton<Account>.Instance.GameActor.Save();

            TSingleton<World>.Instance.GameMode.ReliveConsumeCoin += 10;

            TSingleton<EventManager>.Instance.Distribute(EventType.OnCoinValueChanged);

            mIsCountEnd = true;
            FrameManager.Instance.CloseView(GUID);
            StartRelive();
        }

        /// <summary>
        /// Video revive. The countdown stops before the ad plays so it cannot expire meanwhile.
        /// Only a successful view closes the view and revives; no coins are charged and the price
        /// stays the same.
        /// </summary>
        [UI.DataBinding]
        private void OnBtnVedio_Clicked(EventArg rEventArg)
        {
            if (TSingleton<World>.Instance.GameMode.ReliveCount >= Constant.GetGameOverReliveCountNum())
            {
                UI.Toast.Instance.Show(TSingleton<LocalizationManager>.Instance.GetMultiLanguage(69), 3.0f);
                return;
            }

            mIsCountEnd = true;
            TSingleton<AdsManager>.Instance.PlayVideoAds((bIsSuccessfulView, bIsCallToActionClicked) =>
            {
                if (bIsSuccessfulView)
                {
                    FrameManager.Instance.CloseView(GUID);
                    StartRelive();
                }
            });
        }

        /// <summary>
        /// Both continue buttons set IsEnterGameStrict and differ only in mIsWatchVideo. Here it is
        /// false, so the award is never multiplied.
        /// </summary>
        [UI.DataBinding]
        private void OnBtnContinue_Clicked(EventArg rEventArg)
        {
            TSingleton<World>.Instance.IsEnterGameStrict = true;
            mIsWatchVideo = false;
            ContinueGame();
        }

        /// <summary>
        /// Asks for the multiplied award, but CoinDoubleByVedio may still fall back to the plain
        /// award.
        /// </summary>
        [UI.DataBinding]
        private void OnBtnDoubleContinue_Clicked(EventArg rEventArg)
        {
            TSingleton<World>.Instance.IsEnterGameStrict = true;
            mIsWatchVideo = true;
            ContinueGame();
        }

        /// <summary>
        /// Credits the plain award without offering a video. It then does the same teardown as
        /// ContinueGame: save levels, Destroy and then Initialize the World, broadcast
        /// OnGameAbortHandler, and close the view.
        /// </summary>
        [UI.DataBinding]
        private void OnBtnHome_Clicked(EventArg rEventArg)
        {
            CountCoin(false);
            TSingleton<GameLevelManager>.Instance.Save();
            TSingleton<World>.Instance.Destroy();
            TSingleton<World>.Instance.Initialize();
            TSingleton<EventManager>.Instance.Distribute(EventType.OnGameAbortHandler);
            FrameManager.Instance.CloseView(GUID);
        }

        /// <summary>
        /// The teardown is passed as a callback so that, when a video plays, it waits until the ad
        /// ends and the coins are credited.
        /// </summary>
        private void ContinueGame()
        {

            CoinDoubleByVedio(() =>
            {
                TSingleton<GameLevelManager>.Instance.Save();
                TSingleton<World>.Instance.Destroy();
                TSingleton<World>.Instance.Initialize();
                TSingleton<EventManager>.Instance.Distribute(EventType.OnGameAbortHandler);
                FrameManager.Instance.CloseView(GUID);
            });
        }

        /// <summary>
        /// Falls back to the plain award and runs the callback at once when no video was requested,
        /// there are no kills, or the random roll misses. On every path the coins are credited
        /// before the callback runs.
        /// </summary>
        private void CoinDoubleByVedio(System.Action rPlayCompleted)
        {
            if (mIsWatchVideo == false)
            {
                CountCoin(false);
                UtilTool.SafeExecute(rPlayCompleted);
                return;
            }

            if (TSingleton<World>.Instance.GameMode.KillCount <= 0)
            {
                CountCoin(false);
                UtilTool.SafeExecute(rPlayCompleted);
                return;
            }

            // Range with int arguments excludes 1000, so the roll is 0 to 999. The video path is
            // taken when roll ≤ ratio; a ratio of 300 gives 301 chances in 1000.
            int randomNum = UnityEngine.Random.Range(0, 1000);
            if (randomNum > Constant.GetGameOverGainedCoinMutiRatio())
            {
                CountCoin(false);
                UtilTool.SafeExecute(rPlayCompleted);
                return;
            }

            // A failed or skipped view still credits the plain award.
            TSingleton<AdsManager>.Instance.PlayVideoAds((bIsSuccessfulView, bIsCallToActionClicked) =>
            {
                if (bIsSuccessfulView)
                {
                    CountCoin(true);
                }
                else
                {
                    CountCoin(false);
                }
                UtilTool.SafeExecute(rPlayCompleted);
            });
        }

        /// <summary>
        /// Award = stage win or loss coins + kills × coins per kill. For example, 100 win coins and
        /// 3 kills at 10 each gives 130.
        /// </summary>
        private int CalculateCoin()
        {
            int nGainCoin = 0;
            if (TSingleton<World>.Instance.GameMode.IsWin)
            {
                nGainCoin = TSingleton<World>.Instance.GameMode.GameSceneManager.CurStageInfo.StageWinCoin + TSingleton<World>.Instance.GameMode.KillCount * Constant.GetCionCountByKill();
            }
            else
            {
                nGainCoin = TSingleton<World>.Instance.GameMode.GameSceneManager.CurStageInfo.StageLoseCoin + TSingleton<World>.Instance.GameMode.KillCount * Constant.GetCionCountByKill();
            }
            return nGainCoin;
        }

        /// <summary>
        /// Same formula as CalculateCoin, optionally multiplied (130 × 2 = 260), then added to the
        /// account and saved. Each call credits again, so calling it twice pays twice.
        /// </summary>
        private void CountCoin(bool bIsDoubleCoin)
        {
            mCurGainCoin = 0;
            if (TSingleton<World>.Instance.GameMode.IsWin)
            {
                mCurGainCoin = TSingleton<World>.Instance.GameMode.GameSceneManager.CurStageInfo.StageWinCoin + TSingleton<World>.Instance.GameMode.KillCount * Constant.GetCionCountByKill();
            }
            else
            {
                mCurGainCoin = TSingleton<World>.Instance.GameMode.GameSceneManager.CurStageInfo.StageLoseCoin + TSingleton<World>.Instance.GameMode.KillCount * Constant.GetCionCountByKill();
            }

            if (bIsDoubleCoin)
            {
                mCurGainCoin *= Constant.GetGameOverGainedCoinMutiNum();
            }

            TSingleton<Account>.Instance.GameActor.Value.CoinCount += mCurGainCoin;
            TSingleton<Account>.Instance.GameActor.Save();

            // Listeners are notified even when the award is 0, but the toast appears only for a
            // positive award.
            TSingleton<EventManager>.Instance.Distribute(EventType.OnCoinValueChanged);

            if (mCurGainCoin > 0)
            {
                UI.Toast.Instance.Show(string.Format(TSingleton<LocalizationManager>.Instance.GetMultiLanguage(63), mCurGainCoin), 3.0f);
            }
        }

        /// <summary>
        /// Skips the countdown and goes straight to the results with an interstitial, the same as
        /// when the countdown expires.
        /// </summary>
        [UI.DataBinding]
        private void OnBtnTxtContinue_Clicked(EventArg rEventArg)
        {
            mIsCountEnd = true;
            ShowResultPanel();
            TSingleton<AdsManager>.Instance.ShowInterstitialAd();
        }
    }
}
