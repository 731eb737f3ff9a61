/*
 * Drives the game end to end through a GameRun harness: each test seeds saved tables as JSON with
 * Save, calls Start, then sends "click", "key" and "notify" commands and advances game time with
 * Wait. Results are read from three places: view properties, the log text in Output and the
 * Shown() dump of open views, and the JSON written back by Saved. The helpers at the bottom turn
 * those outputs into values: Saved and BagCount read fields from stored JSON, Awards and Lines
 * parse text, and Spin, Region and Slot read the turntable's rotation. Save must come before
 * Start, and popups need a Wait before their views are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Game;
using Knight.Framework;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Coin videos, skins, turntable, sign-in, message box, award popup, levels, ads.
    /// </summary>
    public class ScreenTests
    {
        [Fact]
        public void CoinVideoPaysSpendsTheDaysVideosAndRefillsNextDay()
        {
            using (GameRun rRun = new GameRun())
            {
                // Seeds 10 coins and one video stamped now, so no refill happens and the button
                // starts visible. Confirming pays 50 (10 + 50 = 60), drops the video count to 0
                // and hides the button.
                rRun.Save("GameActor", "{\"CoinCount\":10,\"VideoCount\":1,\"VideoDateTime\":" + Ago(0) + "}");
                rRun.Start();
                MainFrameController rMain = rRun.View<MainFrameController>("KNMainFrame");
                Assert.True(rMain.MainFrame.IsBtnAdGetCoinActive);

                rRun.Run("click KNMainFrame OnBtnCoinGet_Clicked");
                rRun.Wait(0.2f);
                Assert.Contains("MessageInfo.MessageTips = Watch a video for 50 coins?", rRun.Shown());
                rRun.Run("click KNMessageBox OnBtnConfirm_Clicked");
                Assert.Contains("[Ads] video 160531 played to the end", rRun.Output);
                Assert.Contains("[Toast] Got 50 coins", rRun.Output);
                Assert.Equal("60", rMain.MainFrame.PlayerCoin);
                Assert.Equal(60, Saved(rRun, "GameActor", "CoinCount"));
                Assert.Equal(0, Saved(rRun, "GameActor", "VideoCount"));
                Assert.False(rMain.MainFrame.IsBtnAdGetCoinActive);

                // Output only grows, so its current length marks where this second attempt's log
                // starts. The asserts below look only past the mark: the click must toast, play no
                // video and open no message box.
                int nMark = rRun.Output.Length;
                rRun.Run("click KNMainFrame OnBtnCoinGet_Clicked");
                rRun.Wait(0.2f);
                Assert.Contains("[Toast] No more videos today", rRun.Output.Substring(nMark));
                Assert.DoesNotContain("[Ads] video 160531 played", rRun.Output.Substring(nMark));
                Assert.False(rRun.IsOpen("KNMessageBox"));
            }
            using (GameRun rRun = new GameRun())
            {
                // Zero videos, stamped 24 hours ago, so the day has turned by Start. The count is
                // refilled to 3 and the button shows again.
                rRun.Save("GameActor", "{\"VideoCount\":0,\"VideoDateTime\":" + Ago(24) + "}");
                rRun.Start();
                Assert.True(rRun.View<MainFrameController>("KNMainFrame").MainFrame.IsBtnAdGetCoinActive);
                // Data() reads the live actor record, not the saved JSON.
                Assert.Equal(3, Data().VideoCount);
            }
        }

        [Fact]
        public void SkinsBuyAfterConfirmShowAwardAndEquip()
        {
            using (GameRun rRun = new GameRun())
            {
                // 250 coins covers the 200-coin Red Skin and leaves 50, which the saved count, the
                // main frame label and the award popup are checked against.
                rRun.Save("GameActor", "{\"CoinCount\":250}");
                rRun.Start();
                rRun.Run("click KNMainFrame OnBtnSkinItems_Clicked");
                rRun.Wait(0.2f);
                SkinController rSkin = rRun.View<SkinController>("KNGameSkin");
                // Tab 0 lists skins 1101 to 1105 and tab 2 lists 1301 to 1303; the test switches
                // back to tab 0 so that index 1 below is skin 1102.
                Assert.Equal(new[] { 1101, 1102, 1103, 1104, 1105 }, rSkin.GameSkin.SkinItems.Select(rItem => rItem.SkinID));
                rRun.Run("click KNGameSkin OnTabChangedFunc 2");
                Assert.Equal(new[] { 1301, 1302, 1303 }, rSkin.GameSkin.SkinItems.Select(rItem => rItem.SkinID));
                rRun.Run("click KNGameSkin OnTabChangedFunc 0");

                rRun.Run("click KNGameSkin OnBtnSelect_Clicked 1");
                Assert.Equal("Red Skin", rSkin.CurSkinItem.SkinName);
                Assert.Equal("Buy", rSkin.GameSkin.ChoseBtnText);
                Assert.True(rSkin.GameSkin.IsLockImgActive);
                rRun.Run("click KNGameSkin OnBtnChosen_Clicked");
                rRun.Wait(0.2f);
                Assert.Contains("MessageInfo.MessageTips = Spend 200 coins?", rRun.Shown());
                // The confirm box is up but nothing is spent yet; coins only move once the box is
                // confirmed.
                Assert.Equal(250, Data().CoinCount);

                List<string> rChanged = new List<string>();
                // Collects the names the second item raises through PropertyChanged, so the unlock
                // must be announced to the view and not only change IsLocked.
                rSkin.GameSkin.SkinItems[1].PropertyChanged += rChanged.Add;
                rRun.Run("click KNMessageBox OnBtnConfirm_Clicked");
                rRun.Wait(0.2f);
                Assert.Contains("IsLocked", rChanged);
                Assert.Equal(50, Saved(rRun, "GameActor", "CoinCount"));
                Assert.Equal(1, BagCount(rRun, 1102));
                Assert.Equal("50", rRun.View<MainFrameController>("KNMainFrame").MainFrame.PlayerCoin);
                Assert.Equal(new[] { "Red Skin|icon_mat_red" }, Awards(rRun));
                Assert.False(rSkin.GameSkin.SkinItems[1].IsLocked);
                Assert.Equal("Equip", rSkin.GameSkin.ChoseBtnText);

                // With the award popup closed, pressing the same button again equips instead of
                // buying. It saves ChosenSkinID 1102, flips the label and IsChosen, and puts
                // mat_red on the player avatar's renderer.
                rRun.Run("click KNAwardMassageBox OnBtnConfirm_Clicked");
                rRun.Run("click KNGameSkin OnBtnChosen_Clicked");
                Assert.Equal(1102, Saved(rRun, "GameActor", "ChosenSkinID"));
                Assert.Equal("Equipped", rSkin.GameSkin.ChoseBtnText);
                Assert.True(rSkin.GameSkin.SkinItems[1].IsChosen);
                Assert.Equal("mat_red", rRun.Player.AvatarGo.GetComponent<ActorMaterialManager>().Renderer.material.name);
            }
        }

        [Fact]
        public void TurntableSpinsAfterVideoOrFreeAfterNotifyAndRefillsNextDay()
        {
            using (GameRun rRun = new GameRun())
            {
                // Zero spins stamped 24 hours ago, so opening the wheel refills LotteryCount to 3
                // and labels the button "Spin".
                rRun.Save("GameActor", "{\"CoinCount\":0,\"LotteryCount\":0,\"LotteryDateTime\":" + Ago(24) + "}");
                rRun.Start();
                rRun.Run("click KNMainFrame OnBtnTurntable_Clicked");
                rRun.Wait(0.2f);
                TurnTableController rTable = rRun.View<TurnTableController>("KNTurntable");
                Assert.Equal("Spin", rTable.TurnTable.LotteryName);
                Assert.Equal(3, Data().LotteryCount);

                // Two clicks back to back log one video and spend one spin (3 to 2). The second
                // click lands while the wheel is still turning and does nothing.
                rRun.Run("click KNTurntable OnBtnLottery_Clicked");
                rRun.Run("click KNTurntable OnBtnLottery_Clicked");
                Assert.Single(Lines(rRun.Output, "video 160531 played to the end"));
                Assert.Equal(2, Saved(rRun, "GameActor", "LotteryCount"));
                // Spin waits for the wheel to stop and returns the award name of the region it
                // landed in. The popup must list that name with the same region's AwardImg slot.
                string sAward = Spin(rRun, rTable);
                Assert.Equal(2, Data().LotteryCount);
                Assert.Equal(new[] { sAward + "|" + Slot(rTable, "AwardImg", Region(rTable)) }, Awards(rRun));

                rRun.Run("click KNAwardMassageBox OnBtnConfirm_Clicked");
                rRun.Run("click KNTurntable OnBtnClose_Clicked");
                Assert.False(rRun.IsOpen("KNTurntable"));
                // "notify" reopens the wheel as a new view, so rTable is fetched again. The next
                // spin plays no ad and leaves LotteryCount at 2.
                rRun.Run("notify");
                rRun.Wait(0.2f);
                rTable = rRun.View<TurnTableController>("KNTurntable");
                int nMark = rRun.Output.Length;
                rRun.Run("click KNTurntable OnBtnLottery_Clicked");
                Assert.DoesNotContain("[Ads] video", rRun.Output.Substring(nMark));
                Spin(rRun, rTable);
                Assert.Equal(2, Data().LotteryCount);
                Assert.Single(Awards(rRun));

                // closed before the wheel stops, the spent spin still pays its award
                rRun.Run("click KNAwardMassageBox OnBtnConfirm_Clicked");
                // Adds coins to the summed counts of every bag item, so the check below passes
                // whether the draw paid coins or an item. The spin is spent at once (saved count 2
                // to 1), even though the view closes after one second.
                int nBefore = Data().CoinCount + Account.Instance.GameBag.Value.Items.Sum(rItem => rItem.Count);
                rRun.Run("click KNTurntable OnBtnLottery_Clicked");
                rRun.Wait(1f);
                rRun.Run("click KNTurntable OnBtnClose_Clicked");
                Assert.False(rRun.IsOpen("KNTurntable"));
                Assert.Equal(1, Saved(rRun, "GameActor", "LotteryCount"));
                Assert.True(Data().CoinCount + Account.Instance.GameBag.Value.Items.Sum(rItem => rItem.Count) > nBefore);
            }
        }

        [Fact]
        public void SignInClaimsOncePerDayAndHidesAfter21()
        {
            using (GameRun rRun = new GameRun())
            {
                rRun.Start();
                rRun.Run("click KNMainFrame OnBtnSignIn_Clicked");
                rRun.Wait(0.2f);
                SignInController rSign = rRun.View<SignInController>("KNSignIn");
                // A fresh save shows days 1 to 6 as items and day 7 on its own, with Green Skin as
                // its award. Day 1 pays x50 coins.
                Assert.Equal(new[] { "Day 1", "Day 2", "Day 3", "Day 4", "Day 5", "Day 6" }, rSign.SignIn.Items.Select(rItem => rItem.DayBg));
                Assert.Equal("x50", rSign.SignIn.Items[0].AwardCount);
                Assert.Equal("Day 7", rSign.SignIn.Award7TitleName);
                Assert.Equal("Green Skin", rSign.SignIn.Award7ItemName);
                Assert.Equal("Claim", rSign.SignIn.BtnReceiveSprite);

                // The first claim pays 50 coins from 0, saves CurReceivedDay 1, marks item 0 and
                // shows one coin award.
                rRun.Run("click KNSignIn OnBtnReceived_Clicked");
                rRun.Wait(0.2f);
                Assert.Equal(50, Saved(rRun, "GameActor", "CoinCount"));
                Assert.Equal(1, Saved(rRun, "GameSignIn", "CurReceivedDay"));
                Assert.True(rSign.SignIn.Items[0].IsReceived);
                Assert.Equal("Claimed", rSign.SignIn.BtnReceiveSprite);
                Assert.Equal(new[] { "Coins x50|icon_yinzhang" }, Awards(rRun));
                Assert.Equal("50", rRun.View<MainFrameController>("KNMainFrame").MainFrame.PlayerCoin);

                rRun.Run("click KNAwardMassageBox OnBtnConfirm_Clicked");
                // A second claim on the same day keeps CurReceivedDay at 1 and opens no award
                // popup.
                rRun.Run("click KNSignIn OnBtnReceived_Clicked");
                rRun.Wait(0.2f);
                Assert.Equal(1, Saved(rRun, "GameSignIn", "CurReceivedDay"));
                Assert.False(rRun.IsOpen("KNAwardMassageBox"));
            }
            using (GameRun rRun = new GameRun())
            {
                // After 21 claims the sign-in button on the main frame is hidden, even though the
                // last claim was 30 hours ago.
                rRun.Save("GameSignIn", "{\"CurReceivedDay\":21,\"DateTime\":" + Ago(30) + "}");
                rRun.Start();
                Assert.False(rRun.View<MainFrameController>("KNMainFrame").MainFrame.IsBtnSignInActive);
            }
        }

        [Fact]
        public void MessageBoxShowsOpenersTextsAndRunsItsActions()
        {
            using (GameRun rRun = new GameRun())
            {
                rRun.Start();
                List<string> rCalls = new List<string>();
                // Each pass opens a new box with a distinct title and closes it with a different
                // button. Confirm runs the confirm action, while Cancel and Close both run the
                // cancel action, giving confirm, cancel, cancel.
                foreach (string sButton in new[] { "Confirm", "Cancel", "Close" })
                {
                    MessageBoxManager.Instance.Open("T " + sButton, "Text", "Yes", "No", () => rCalls.Add("confirm"), () => rCalls.Add("cancel"));
                    rRun.Wait(0.2f);
                    string sShown = rRun.Shown();
                    Assert.Contains("MessageInfo.MessageTitle = T " + sButton, sShown);
                    Assert.Contains("MessageInfo.MessageTips = Text", sShown);
                    Assert.Contains("MessageInfo.ConfirmName = Yes", sShown);
                    Assert.Contains("MessageInfo.CancelName = No", sShown);
                    // Builds the handler name from the loop value, for example OnBtnClose_Clicked.
                    rRun.Run("click KNMessageBox OnBtn" + sButton + "_Clicked");
                    Assert.False(rRun.IsOpen("KNMessageBox"));
                }
                Assert.Equal(new[] { "confirm", "cancel", "cancel" }, rCalls);
            }
        }

        [Fact]
        public void AwardPopupListsCoinsAsTextAndItemsByIconAndName()
        {
            using (GameRun rRun = new GameRun())
            {
                rRun.Start();
                // The popup is opened with a callback that distributes event 60001 with two
                // AwardConfigItem values. ID 1 with Count 70 is listed as the text "Coins x70"
                // with the coin icon, and ID 1401 as "Rush" with its icon, its count 2 not shown
                // in the name.
                FrameManager.Instance.OpenPopupUI("KNAwardMassageBox", rView =>
                {
                    EventManager.Instance.Distribute(60001, new AwardConfigItem { ID = 1, Count = 70 }, new AwardConfigItem { ID = 1401, Count = 2 });
                });
                rRun.Wait(0.2f);
                Assert.Equal(new[] { "Coins x70|icon_yinzhang", "Rush|icon_rush" }, Awards(rRun));
                rRun.Run("click KNAwardMassageBox OnBtnConfirm_Clicked");
                Assert.False(rRun.IsOpen("KNAwardMassageBox"));
            }
        }

        [Fact]
        public void KeysDAndAJumpLevelsRebuildRestartAndSave()
        {
            using (GameRun rRun = new GameRun())
            {
                rRun.Start();
                // With no GameLevel save the game starts on stage 1001, index 0.
                Assert.Equal(1001, rRun.Mode.GameSceneManager.CurStageInfo.ID);
                Actor rOldPlayer = rRun.Player;

                // D moves to stage 1002 and saves index 1. It builds a new player Actor placed at
                // (0, 0, -10) and shows the start state on the main frame again.
                rRun.Run("key D");
                rRun.Wait(1f);
                Assert.Contains("[Toast] 进入下一关", rRun.Output);
                Assert.Equal(1002, rRun.Mode.GameSceneManager.CurStageInfo.ID);
                Assert.Equal(1, Saved(rRun, "GameLevel", "CurStageIndex"));
                Assert.NotSame(rOldPlayer, rRun.Player);
                Assert.Equal(new Vector3(0, 0, -10), rRun.Player.AvatarGo.transform.position);
                Assert.True(rRun.View<MainFrameController>("KNMainFrame").MainFrame.IsDisplayGameStart);

                // A steps back to 1001 and saves index 0. The StartRound after both jumps must log
                // no exception.
                rRun.Run("key A");
                rRun.Wait(1f);
                Assert.Contains("[Toast] 进入上一关", rRun.Output);
                Assert.Equal(1001, rRun.Mode.GameSceneManager.CurStageInfo.ID);
                Assert.Equal(0, Saved(rRun, "GameLevel", "CurStageIndex"));
                rRun.StartRound();
                Assert.DoesNotContain("[Exception]", rRun.Output);
            }
        }

        [Fact]
        public void AdsBannerInterstitialExitAndNotification()
        {
            // Built with false, unlike the other tests. The banner is logged as shown at Start and
            // hidden once the start button is pressed.
            using (GameRun rRun = new GameRun(false))
            {
                rRun.Start();
                Assert.Contains("[Ads] banner 160528 shown at Bottom", rRun.Output);
                rRun.Run("click KNMainFrame OnBtnStart_Clicked");
                Assert.Contains("[Ads] banner 160528 hidden", rRun.Output);
                int nMark = rRun.Output.Length;
                // Polls for the game-over view in 0.1-second steps, up to 200 steps or 20 seconds
                // of game time, without failing on its own.
                for (int i = 0; i < 200 && !rRun.IsOpen("KNGameOver"); i++)
                {
                    rRun.Wait(0.1f);
                }
                rRun.Run("click KNGameOver OnBtnTxtContinue_Clicked");
                string sAfter = rRun.Output.Substring(nMark);
                // After Continue exactly one interstitial is shown. A fresh "loaded" line must
                // follow that show, so the next interstitial is requested again.
                Assert.Single(Lines(sAfter, "[Ads] interstitial 160530 shown and dismissed"));
                Assert.Contains("[Ads] interstitial 160530 loaded", sAfter.Substring(sAfter.IndexOf("shown and dismissed")));

                rRun.Run("notify");
                rRun.Wait(0.2f);
                Assert.True(rRun.IsOpen("KNTurntable"));

                // Escape logs the exit ad with the player confirming, and Engine.IsQuit must then
                // be set.
                rRun.Run("key Escape");
                Assert.Contains("[Ads] exit ad 160529 shown, player confirmed exit", rRun.Output);
                Assert.True(Engine.IsQuit);
            }
        }

        // ---- rules, branches and error paths ----

        [Fact]
        public void Turntable_PicksByWeightStopsOnThePickAndPaysCoinsOrBag()
        {
            // The weights add up to 30 + 20 + 15 + 10 + 10 + 5 + 5 + 4 = 99, which is why the
            // expected share below divides by 99. rItemIDs maps each non-coin award name to the
            // bag item it pays.
            int[] rWeights = { 30, 20, 15, 10, 10, 5, 5, 4 };
            Dictionary<string, int> rItemIDs = new Dictionary<string, int> { { "Rush", 1401 }, { "Blue Skin", 1103 }, { "Blue Shadow", 1202 }, { "Fire Halo", 1302 } };
            const int Spins = 300;
            using (GameRun rRun = new GameRun())
            {
                // 300 spins stamped now, so nothing is refilled and every spin below is paid from
                // this count.
                rRun.Save("GameActor", "{\"LotteryCount\":" + Spins + ",\"LotteryDateTime\":" + Ago(0) + "}");
                rRun.Start();
                rRun.Run("click KNMainFrame OnBtnTurntable_Clicked");
                rRun.Wait(0.2f);
                TurnTableController rTable = rRun.View<TurnTableController>("KNTurntable");
                int[] rCounts = new int[8];
                int nCoins = 0;
                Dictionary<int, int> rBag = new Dictionary<int, int>();
                for (int i = 0; i < Spins; i++)
                {
                    rRun.Run("click KNTurntable OnBtnLottery_Clicked");
                    string sAward = Spin(rRun, rTable);
                    // Regions count the other way from the weight table: region 7 counts toward
                    // weight index 0 (30) and region 0 toward index 7 (4).
                    rCounts[7 - Region(rTable)]++;
                    Assert.Equal(sAward, Awards(rRun).Single().Split('|')[0]);
                    if (sAward.StartsWith("Coins x"))
                    {
                        // "Coins x" is 7 characters, so "Coins x70" adds 70.
                        nCoins += int.Parse(sAward.Substring(7));
                    }
                    else
                    {
                        int nID = rItemIDs[sAward];
                        rBag[nID] = rBag.GetValueOrDefault(nID) + 1;
                    }
                    rRun.Run("click KNAwardMassageBox OnBtnConfirm_Clicked");
                }
                for (int k = 0; k < 8; k++)
                {
                    // Binomial-style band around the mean. For weight 30: 300 × 30 / 99 ≈ 90.9,
                    // sqrt ≈ 9.53, so the count must lie in about 51.8 to 130.0. For weight 4 the
                    // mean ≈ 12.1 and the band is about -2.9 to 27.1.
                    float fExpected = Spins * rWeights[k] / 99f;
                    Assert.InRange(rCounts[k], fExpected - 4 * MathF.Sqrt(fExpected) - 1, fExpected + 4 * MathF.Sqrt(fExpected) + 1);
                }
                // The seed sets no coins, so the saved count must equal the coin awards summed
                // over all spins. Each item award must match its bag count.
                Assert.Equal(nCoins, Saved(rRun, "GameActor", "CoinCount"));
                foreach (KeyValuePair<int, int> rPair in rBag)
                {
                    Assert.Equal(rPair.Value, BagCount(rRun, rPair.Key));
                }
                // With the spins used up, the button reads "Watch video" and is grayed out. A
                // click only toasts and plays no ad.
                Assert.Equal("Watch video", rTable.TurnTable.LotteryName);
                Assert.True(rTable.TurnTable.IsLoterryBtnGray);

                int nMark = rRun.Output.Length;
                rRun.Run("click KNTurntable OnBtnLottery_Clicked");
                rRun.Wait(0.2f);
                Assert.Contains("[Toast] No spins left today, come back tomorrow", rRun.Output.Substring(nMark));
                Assert.DoesNotContain("[Ads] video", rRun.Output.Substring(nMark));

                // the day turns while the wheel stays open
                Data().LotteryDateTime = DateTime.Now.AddDays(-1).Ticks;
                // The next click finds the date a day old, refills to 3, plays the video and
                // spends one spin, leaving 2.
                nMark = rRun.Output.Length;
                rRun.Run("click KNTurntable OnBtnLottery_Clicked");
                Assert.Contains("[Ads] video 160531 played to the end", rRun.Output.Substring(nMark));
                Spin(rRun, rTable);
                Assert.Equal(2, Data().LotteryCount);
                Assert.DoesNotContain("[Exception]", rRun.Output);
            }
        }

        [Fact]
        public void CoinVideo_DayTurningWhileOpenRefillsOnce()
        {
            using (GameRun rRun = new GameRun())
            {
                rRun.Save("GameActor", "{\"VideoCount\":1,\"VideoDateTime\":" + Ago(0) + "}");
                rRun.Start();
                // The stamp is moved back a day after Start, so the refill happens on the first
                // click. The loop expects the counts 2, 1 and 0, not a new refill on each click,
                // and 3 × 50 = 150 coins.
                Data().VideoDateTime = DateTime.Now.AddDays(-1).Ticks;
                for (int i = 2; i >= 0; i--)
                {
                    rRun.Run("click KNMainFrame OnBtnCoinGet_Clicked");
                    rRun.Wait(0.2f);
                    rRun.Run("click KNMessageBox OnBtnConfirm_Clicked");
                    Assert.Equal(i, Saved(rRun, "GameActor", "VideoCount"));
                }
                Assert.Equal(150, Saved(rRun, "GameActor", "CoinCount"));
                rRun.Run("click KNMainFrame OnBtnCoinGet_Clicked");
                // A fourth click ends on the no-more-videos toast, which must be the last logged
                // line.
                Assert.EndsWith("[Toast] No more videos today", rRun.Output.TrimEnd());
            }
        }

        [Fact]
        public void SignIn_WindowMovesAfterAWeekWithTheSeventhDayApart()
        {
            // Six claims with the last one 23 hours ago: claiming leaves CurReceivedDay at 6 and
            // opens no award popup.
            using (GameRun rRun = OpenSignIn(6, 23))
            {
                SignInController rSign = rRun.View<SignInController>("KNSignIn");
                Assert.False(rSign.SignIn.IsCurDayReceived);
                rRun.Run("click KNSignIn OnBtnReceived_Clicked");
                rRun.Wait(0.2f);
                Assert.Equal(6, Account.Instance.GameSignIn.Value.CurReceivedDay);
                Assert.False(rRun.IsOpen("KNAwardMassageBox"));
            }
            // Twenty-five hours after six claims, days 1 to 6 show received and day 7 does not.
            // Claiming pays Green Skin (item 1104) into the bag while the window still shows days
            // 1 to 7.
            using (GameRun rRun = OpenSignIn(6, 25))
            {
                SignInController rSign = rRun.View<SignInController>("KNSignIn");
                Assert.True(rSign.SignIn.Items.All(rItem => rItem.IsReceived));
                Assert.False(rSign.SignIn.Is7Reveived);
                rRun.Run("click KNSignIn OnBtnReceived_Clicked");
                rRun.Wait(0.2f);
                Assert.Equal(1, BagCount(rRun, 1104));
                Assert.Equal(new[] { "Green Skin|icon_mat_green" }, Awards(rRun));
                Assert.True(rSign.SignIn.Is7Reveived);
                Assert.Equal("Day 7", rSign.SignIn.Award7TitleName);
                Assert.Equal("Day 1", rSign.SignIn.Items[0].DayBg);
            }
            // After seven claims the window moves one week on: days 8 to 13 as items, day 14 apart
            // with Gold Shadow. Claiming saves day 8, pays 50 coins and marks only the first item.
            using (GameRun rRun = OpenSignIn(7, 25))
            {
                SignInController rSign = rRun.View<SignInController>("KNSignIn");
                Assert.Equal(new[] { "Day 8", "Day 9", "Day 10", "Day 11", "Day 12", "Day 13" }, rSign.SignIn.Items.Select(rItem => rItem.DayBg));
                Assert.True(rSign.SignIn.Items.All(rItem => !rItem.IsReceived));
                Assert.Equal("Day 14", rSign.SignIn.Award7TitleName);
                Assert.Equal("Gold Shadow", rSign.SignIn.Award7ItemName);
                Assert.False(rSign.SignIn.Is7Reveived);
                rRun.Run("click KNSignIn OnBtnReceived_Clicked");
                rRun.Wait(0.2f);
                Assert.Equal(8, Saved(rRun, "GameSignIn", "CurReceivedDay"));
                Assert.Equal(50, Saved(rRun, "GameActor", "CoinCount"));
                Assert.True(rSign.SignIn.Items[0].IsReceived);
                Assert.False(rSign.SignIn.Items[1].IsReceived);
            }
        }

        [Fact]
        public void Skins_TooFewCoinsRedirectsAndOtherTabsEquip()
        {
            using (GameRun rRun = new GameRun())
            {
                // 199 coins is one short of the 200 the Red Skin cost above. The bag already holds
                // shadow 1202 and halo 1303.
                rRun.Save("GameActor", "{\"CoinCount\":199,\"ChosenSkinID\":1101}");
                rRun.Save("GameBag", "{\"Items\":[{\"ItemID\":1202,\"Count\":1},{\"ItemID\":1303,\"Count\":1}]}");
                rRun.Start();
                rRun.Run("click KNMainFrame OnBtnSkinItems_Clicked");
                rRun.Wait(0.2f);
                rRun.Run("click KNGameSkin OnBtnSelect_Clicked 1");
                rRun.Run("click KNGameSkin OnBtnChosen_Clicked");
                rRun.Wait(0.2f);
                Assert.Contains("[Toast] Not enough coins", rRun.Output);
                Assert.False(rRun.IsOpen("KNMessageBox"));
                Assert.Equal(199, Data().CoinCount);

                // On tab 1, index 1 is shadow 1202, and on tab 2, index 2 is halo 1303; both are
                // owned, so choosing equips them. Each is saved under its own field, the skin
                // stays 1101, and the player's effects become Shadow_02 and Halo_03.
                foreach (int nTab in new[] { 1, 2 })
                {
                    rRun.Run("click KNGameSkin OnTabChangedFunc " + nTab);
                    rRun.Run("click KNGameSkin OnBtnSelect_Clicked " + nTab);
                    rRun.Run("click KNGameSkin OnBtnChosen_Clicked");
                }
                Assert.Equal(1202, Saved(rRun, "GameActor", "ChosenShandowID"));
                Assert.Equal(1303, Saved(rRun, "GameActor", "ChosenHaloID"));
                Assert.Equal(1101, Saved(rRun, "GameActor", "ChosenSkinID"));
                Assert.Equal("Shadow_02", rRun.Player.ShadowEffect[0].name);
                Assert.Equal("Halo_03", rRun.Player.HaloEffect[0].name);

                // An unowned skin at index 2 sends the player to the turntable, and the one at
                // index 3 to sign-in; the skin view closes both times. These match where Blue Skin
                // (1103) and Green Skin (1104) are paid in the tests above.
                rRun.Run("click KNGameSkin OnTabChangedFunc 0");
                rRun.Run("click KNGameSkin OnBtnSelect_Clicked 2");
                rRun.Run("click KNGameSkin OnBtnChosen_Clicked");
                rRun.Wait(0.2f);
                Assert.True(rRun.IsOpen("KNTurntable"));
                Assert.False(rRun.IsOpen("KNGameSkin"));
                rRun.Run("click KNTurntable OnBtnClose_Clicked");
                rRun.Run("click KNMainFrame OnBtnSkinItems_Clicked");
                rRun.Wait(0.2f);
                rRun.Run("click KNGameSkin OnBtnSelect_Clicked 3");
                rRun.Run("click KNGameSkin OnBtnChosen_Clicked");
                rRun.Wait(0.2f);
                Assert.True(rRun.IsOpen("KNSignIn"));
                Assert.False(rRun.IsOpen("KNGameSkin"));
                Assert.DoesNotContain("[Exception]", rRun.Output);
            }
        }

        [Fact]
        public void Levels_FollowStageIndexThenRandomPastTheEnds()
        {
            using (GameRun rRun = new GameRun())
            {
                // Index 1 loads stage 1002 and D moves to 1003 at index 2.
                rRun.Save("GameLevel", "{\"CurStageIndex\":1}");
                rRun.Start();
                Assert.Equal(1002, rRun.Mode.GameSceneManager.CurStageInfo.ID);
                rRun.Run("key D");
                rRun.Wait(0.5f);
                Assert.Equal(1003, rRun.Mode.GameSceneManager.CurStageInfo.ID);
                HashSet<int> rPast = new HashSet<int>();
                // Indexes 3 to 8 run past the three stages. The index is still saved as is, but
                // the stage is drawn from 1001 to 1003, and more than one distinct stage must turn
                // up over six steps.
                for (int i = 3; i < 9; i++)
                {
                    rRun.Run("key D");
                    rRun.Wait(0.5f);
                    Assert.Equal(i, Saved(rRun, "GameLevel", "CurStageIndex"));
                    rPast.Add(rRun.Mode.GameSceneManager.CurStageInfo.ID);
                }
                Assert.True(rPast.Count > 1);
                Assert.Subset(new HashSet<int> { 1001, 1002, 1003 }, rPast);
            }
            using (GameRun rRun = new GameRun())
            {
                // From index 0, A saves -1 and still builds the player. After a second A and then
                // D the saved index is -1 again with a stage loaded, and one more D reaches 1001.
                rRun.Save("GameLevel", "{\"CurStageIndex\":0}");
                rRun.Start();
                rRun.Run("key A");
                rRun.Wait(0.5f);
                Assert.Equal(-1, Saved(rRun, "GameLevel", "CurStageIndex"));
                Assert.NotNull(rRun.Player.AvatarGo);
                rRun.Run("key A");
                rRun.Wait(0.5f);
                rRun.Run("key D");
                rRun.Wait(0.5f);
                Assert.Equal(-1, Saved(rRun, "GameLevel", "CurStageIndex"));
                Assert.NotNull(rRun.Mode.GameSceneManager.CurStageInfo);
                rRun.Run("key D");
                rRun.Wait(0.5f);
                Assert.Equal(1001, rRun.Mode.GameSceneManager.CurStageInfo.ID);
                Assert.DoesNotContain("[Exception]", rRun.Output);
            }
            // Below the first stage or past the last, a restart and a step back still play a stage.
            foreach (string sLevel in new[] { "-1", "8" })
            {
                using (GameRun rRun = new GameRun())
                {
                    // Seeds an index outside 0 to 2 from the start; both Start and a following A
                    // must leave a stage loaded without an exception.
                    rRun.Save("GameLevel", "{\"CurStageIndex\":" + sLevel + "}");
                    rRun.Start();
                    Assert.NotNull(rRun.Mode.GameSceneManager.CurStageInfo);
                    rRun.Run("key A");
                    rRun.Wait(0.5f);
                    Assert.NotNull(rRun.Mode.GameSceneManager.CurStageInfo);
                    Assert.DoesNotContain("[Exception]", rRun.Output);
                }
            }
        }

        // ---- helpers ----

        private static GameRun OpenSignIn(int nClaims, int nHoursAgo)
        {
            // Seeds the claim count and the last claim time nHoursAgo, starts the game and opens
            // sign-in. The caller disposes the returned run, as the using blocks above do.
            GameRun rRun = new GameRun();
            rRun.Save("GameSignIn", "{\"CurReceivedDay\":" + nClaims + ",\"DateTime\":" + Ago(nHoursAgo) + "}");
            rRun.Start();
            rRun.Run("click KNMainFrame OnBtnSignIn_Clicked");
            rRun.Wait(0.2f);
            return rRun;
        }

        /// <summary>
        /// Lets a started spin run out and checks the wheel stopped inside its region, 10 degrees
        /// off its edges; gives the award shown in that region's slot.
        /// </summary>
        private static string Spin(GameRun rRun, TurnTableController rTable)
        {
            // Waits three seconds for the wheel to stop. The private click flag must then be
            // cleared, so the spin has ended and a new one can start.
            rRun.Wait(3f);
            Assert.False((bool)GameRun.Get(rTable, "mIsClickedBtnLottery"));
            float fAngle = rTable.TurnTable.RealRotateAngle.z;
            // Between five turns (-1800) and six turns (-2160). For -1900: 100 / 45 gives region
            // 2, and 100 - 90 = 10 degrees into it, so the stop sits 10 to 35 degrees inside a
            // 45-degree region.
            Assert.InRange(fAngle, -2160f, -1800f);
            float fInRegion = -(fAngle + 1800f) - 45 * Region(rTable);
            Assert.InRange(fInRegion, 9.99f, 35.01f);
            return Slot(rTable, "AwardName", Region(rTable));
        }

        private static int Region(TurnTableController rTable)
        {
            // Degrees past five full turns, divided into 45-degree regions. The cast truncates,
            // which floors the values from 0 up that Spin accepts, giving regions 0 to 7.
            return (int)(-(rTable.TurnTable.RealRotateAngle.z + 1800f) / 45f);
        }

        private static string Slot(TurnTableController rTable, string sName, int nSlot)
        {
            // Reads the numbered property by reflection, for example AwardName3. If no such
            // property exists, GetProperty returns null and GetValue throws.
            return (string)rTable.TurnTable.GetType().GetProperty(sName + nSlot).GetValue(rTable.TurnTable);
        }

        /// <summary>
        /// "name|icon" of each award the open award popup lists.
        /// </summary>
        private static string[] Awards(GameRun rRun)
        {
            // Only text from the popup's header onward is searched, so earlier views' fields are
            // ignored.
            string sShown = rRun.Shown();
            int nStart = sShown.IndexOf("[View] KNAwardMassageBox");
            Assert.True(nStart >= 0, "no award popup");
            string[] rNames = Lines(sShown.Substring(nStart), "] CurAwardName = ");
            string[] rIcons = Lines(sShown.Substring(nStart), "] CurAwardImg = ");
            // Pairs names and icons by position, so the two lists must be in the same order and
            // icons must be at least as many as names.
            return rNames.Select((sName, i) => sName + "|" + rIcons[i]).ToArray();
        }

        private static string[] Lines(string sText, string sKey)
        {
            // Keeps each line that contains sKey and returns what follows its first occurrence,
            // trimmed. For "[Ads] video 160531 played to the end" with that phrase as the key, the
            // result is empty, so callers using such keys only count the matches.
            return sText.Split('\n').Where(sLine => sLine.Contains(sKey)).Select(sLine => sLine.Substring(sLine.IndexOf(sKey) + sKey.Length).Trim()).ToArray();
        }

        private static ActorData Data()
        {
            // The live actor record; tests edit its date stamps directly to make the day turn
            // while views are open.
            return Account.Instance.GameActor.Value;
        }

        private static long Saved(GameRun rRun, string sTable, string sField)
        {
            // Parses the table's stored JSON and reads one field as a 64-bit integer. A missing
            // field throws instead of returning a default.
            return JsonDocument.Parse(rRun.Saved(sTable)).RootElement.GetProperty(sField).GetInt64();
        }

        private static int BagCount(GameRun rRun, int nItemID)
        {
            // Returns the count of the first bag entry with this ItemID, or 0 if the saved bag has
            // none.
            foreach (JsonElement rItem in JsonDocument.Parse(rRun.Saved("GameBag")).RootElement.GetProperty("Items").EnumerateArray())
            {
                if (rItem.GetProperty("ItemID").GetInt32() == nItemID)
                {
                    return rItem.GetProperty("Count").GetInt32();
                }
            }
            return 0;
        }

        private static long Ago(int nHours)
        {
            // Local time moved back by nHours, as ticks, the form the saved date fields take in
            // these seeds. Ago(0) is now and Ago(24) is a day earlier.
            return DateTime.Now.AddHours(-nHours).Ticks;
        }
    }
}
