/*
 * xUnit tests that play whole rounds through GameRun. Each test boots with chosen save tables,
 * starts a round, moves actors by writing their avatar transforms, advances game time with Wait,
 * and then checks the game state, the view models, the saved JSON tables and the lines written to
 * the captured output. Round, Bump, Win, Fall and Hold build the setups that recur across tests.
 * Ai, Effect and GameRun.Get reach non-public fields through reflection. Each run ends with Clean,
 * which fails the test if any exception was logged along the way.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RoundTests
    {
        /// <summary>
        /// One 30 Hz step. Speeds below are checked as the distance covered in one such Wait.
        /// </summary>
        private const float Frame = 1f / 30f;
        /// <summary>
        /// A GameBag save holding two of item 1401, the rush item that OnBtnItem_Clicked spends.
        /// </summary>
        private const string TwoRush = "{\"Items\":[{\"ItemID\":1401,\"Count\":2}]}";

        [Fact]
        public void StartRoundSpawnsNamedRivalsAndRunsReadyGo()
        {
            using (GameRun rRun = new GameRun())
            {
                rRun.Start();
                // The click is checked at once, before any Wait, so the state must already be
                // GameReadyGo and the banner hidden.
                rRun.Run("click KNMainFrame OnBtnStart_Clicked");
                Has(rRun, "[Ads] banner 160528 hidden");
                Assert.Equal(GameStageState.GameReadyGo, rRun.Mode.StageState);
                rRun.Wait(0.3f);
                Actor[] rRivals = rRun.Rivals();
                // The rivals must stand exactly on the three NPCBorn points of the arena stage, in
                // child order.
                Assert.Equal(new[] { new Vector3(12, 0, 0), new Vector3(-12, 0, 0), new Vector3(0, 0, 12) }, rRivals.Select(Pos));
                Assert.All(rRivals, r => Assert.Matches("^【(北京|上海|广州|深圳|杭州)】.+$", r.Name));
                List<PlayerNameItem> rTags = Hud(rRun).PlayerNames;
                Assert.Equal(rRivals.Select(r => r.Name), rTags.Select(r => r.Name));
                // Each name tag must sit at its actor's screen position, compared as a Vector2.
                Assert.All(rTags, r => Assert.True(r.Pos == (Vector2)r.Player.GetScreenPosition()));
                Assert.All(rRivals.SelectMany(r => r.ShadowEffect.Concat(r.HaloEffect)), r => Assert.Matches("^(Shadow|Halo)_0[1-3]$", r.name));
                // At least one rival must carry a shadow or halo effect or have a material other
                // than mat_white, so that the rivals do not all look alike.
                Assert.Contains(rRivals, r => r.ShadowEffect.Count + r.HaloEffect.Count > 0 || r.AvatarGo.GetComponent<ActorMaterialManager>().Renderer.sharedMaterial.name != "mat_white");

                Assert.True(Hud(rRun).IsDisplayReady);
                Has(rRun, "[Sound] game_ready");
                // After 0.3 s only the Ready sound may have played; Go comes later, after the 1 s
                // wait below.
                Assert.DoesNotContain("game_go", rRun.Output);
                rRun.Wait(1f);
                Assert.True(Hud(rRun).IsDisplayGo);
                Has(rRun, "[Sound] game_go");
                Vector2 rTag = rTags[0].Pos;
                rRun.Wait(1.5f);
                Assert.Equal(GameStageState.GameStarting, rRun.Mode.StageState);
                Assert.True(Hud(rRun).IsItemDisplay);
                Assert.All(rRun.Mode.Players, r => Assert.True(Anim(r, "IsRun")));
                Vector3[] rFrom = rRun.Mode.Players.Select(Pos).ToArray();
                rRun.Wait(0.3f);
                // After 0.3 s of running, each actor must have moved more than 1 unit from where
                // it stood.
                Assert.All(rRun.Mode.Players.Select((r, i) => Vector3.Distance(rFrom[i], Pos(r))), f => Assert.True(f > 1f));
                Assert.True(rTags[0].Pos != rTag);
                Clean(rRun);
            }
        }

        [Fact]
        public void DragTurnsAndScoreSetsSpeedScaleAndCamera()
        {
            using (GameRun rRun = Round())
            {
                Transform rTrans = rRun.Player.AvatarGo.transform;
                // The screen is 1080 x 1920, so (540, 960) is its centre.
                rRun.Run("touch began 540 960");
                // A drag of +200 in screen x and +200 in screen y must turn the avatar to face
                // (1,0,1) normalized: screen x maps to world x and screen y to world z.
                rRun.Run("touch moved 740 1160");
                Vector3 rDir = new Vector3(1, 0, 1).normalized;
                Near(rDir, rTrans.forward);
                Vector3 rFrom = rTrans.position;
                rRun.Wait(Frame);
                // At score 0 one frame covers 1.1/3, about 0.367 units, along the facing, and the
                // avatar rides at y = -0.1.
                Near(rFrom + rDir * (1.1f / 3f), rTrans.position);
                Assert.Equal(-0.1f, rTrans.position.y, 3);

                // Both Score and NewScore are set so that the game sees score 5 at once.
                rRun.Player.Score = rRun.Player.NewScore = 5;
                rFrom = rTrans.position;
                rRun.Wait(Frame);
                // At score 5 one frame covers only 1.08/3, about 0.36, while the scale grows to
                // 1.6 and the camera backs off to 62.5 from the avatar.
                Near(rFrom + rDir * (1.08f / 3f), rTrans.position);
                Assert.Equal(1.6f, rTrans.localScale.x, 3);
                Assert.Equal(62.5f, Vector3.Distance(Camera.main.transform.position, rTrans.position), 2);

                // Lifted to y = 3 above the road, the avatar must be back at -0.1 one frame later.
                rTrans.position = new Vector3(0, 3, 0);
                rRun.Wait(Frame);
                Assert.Equal(-0.1f, rTrans.position.y, 3);
                // x = 25 is off the 40 x 40 road, whose half-width is 20, so the avatar must drop
                // from 0 to -0.75 in one frame.
                rTrans.position = new Vector3(25, 0, 0);
                rRun.Wait(Frame);
                Assert.Equal(-0.75f, rTrans.position.y, 3);
                Clean(rRun);
            }
        }

        [Fact]
        public void RivalOutsideTheArenaTurnsBackInside()
        {
            using (GameRun rRun = Round())
            {
                Actor[] rRivals = rRun.Rivals();
                // The player and the other two rivals are parked in corners, and Hold pins them so
                // that only rivals[0] moves.
                Put(rRun.Player, -16, 16, Vector3.forward);
                Put(rRivals[1], -16, -16, Vector3.forward);
                Put(rRivals[2], 0, 16, Vector3.forward);
                // (16, -14) lies outside the arena, and the rival faces further out, away from the
                // centre.
                Put(rRivals[0], 16, -14, new Vector3(1, 0, -1).normalized);
                AIProperty rAI = Ai(rRivals[0]);
                Assert.False(rAI.IsInside());

                Hold(rRun, 0.4f, rRun.Player, rRivals[1], rRivals[2]);
                // The rival is expected to steer toward the path node at (12, 0), compared at the
                // riding height of -0.1.
                Vector3 rToNode = new Vector3(12, -0.1f, 0) - Pos(rRivals[0]);
                Assert.True(Vector3.Angle(rRivals[0].AvatarGo.transform.forward, rToNode) < 10f);
                Hold(rRun, 1.4f, rRun.Player, rRivals[1], rRivals[2]);
                Assert.True(rAI.IsInside());

                // The actor it just hit is passed to be skipped: the next nearest is chased.
                MethodInfo rSearch = typeof(AIProperty).GetMethod("SearchMinDistancePlayer", BindingFlags.Instance | BindingFlags.NonPublic);
                // SearchMinDistancePlayer takes the actors to skip. An empty array gives the
                // nearest actor, and passing that one must give a different actor that is not the
                // searcher itself.
                Actor rNearest = (Actor)rSearch.Invoke(rAI, new object[] { new Actor[0] });
                Actor rNext = (Actor)rSearch.Invoke(rAI, new object[] { new[] { rNearest } });
                Assert.True(rNext != null && rNext != rNearest && rNext != rRivals[0]);
                Clean(rRun);
            }
        }

        [Fact]
        public void TouchingActorsAreKnockedApartWithHitEffect()
        {
            using (GameRun rRun = Round())
            {
                Actor rPlayer = rRun.Player;
                Actor rRival = rRun.Rivals()[0];
                // Bump leaves the rival 2.5 ahead of the player and facing it, so the two collide
                // in that frame.
                Bump(rRun, rRival);
                Vector3 rP = Pos(rPlayer);
                Vector3 rR = Pos(rRival);
                Has(rRun, "[Sound] hit");
                Assert.DoesNotContain("hit2", rRun.Output);
                // The hit effect appears one unit from the rival toward the player and 2 units up.
                Near(rR + (rP - rR).normalized + Vector3.up * 2f, Effect("Hit").transform.position);
                // Each actor is pushed away from the other: the player at z -10 goes back (-z) and
                // the rival ahead goes forward (+z).
                Near(Vector3.back, rPlayer.ForceMoveDirection);
                Near(Vector3.forward, rRival.ForceMoveDirection);
                Assert.True(rPlayer.ForceMoveSpeed > 0 && rRival.ForceMoveSpeed > 0);
                Assert.Same(rRival, rPlayer.LastColliderPlayer);
                Assert.True(Anim(rPlayer, "IsHurt") && Anim(rRival, "IsHurt"));

                // Two frames later each must have moved in its push direction; after 0.4 s more
                // the push speed is 0 and the run animation is back.
                rRun.Wait(2 * Frame);
                Assert.True(Pos(rPlayer).z < rP.z && Pos(rRival).z > rR.z);
                rRun.Wait(0.4f);
                Assert.Equal(0f, rPlayer.ForceMoveSpeed);
                Assert.True(Anim(rPlayer, "IsRun") && !Anim(rPlayer, "IsHurt"));
                Clean(rRun);
            }
        }

        [Fact]
        public void FallsKillAndTheLastOneStandingWins()
        {
            // The saved level starts this round at CurStageIndex 1.
            using (GameRun rRun = Round(null, null, "{\"CurStageIndex\":1}"))
            {
                Actor[] rRivals = rRun.Rivals();
                Bump(rRun, rRivals[0]);
                Vector3 rAt = Pos(rRivals[0]);
                // Fall drops the rival to y = -6 in the frame after the player bumped it, so the
                // player is credited with the kill.
                Fall(rRivals[0]);
                rRun.Wait(Frame);
                Has(rRun, "[Sound] fall");
                Assert.DoesNotContain(rRivals[0], rRun.Mode.Players);
                Vector3 rWater = Effect("DropWater").transform.position;
                // The DropWater effect sits at y = 1 and lands within 2.5 units, horizontally, of
                // where the rival fell.
                Assert.Equal(1f, rWater.y);
                Assert.True(Vector3.Distance(new Vector3(rWater.x, rAt.y, rWater.z), rAt) < 2.5f);
                Assert.Equal("Kill 1", Hud(rRun).KillCount);
                rRun.Wait(0.4f);
                // The kill raises the player's score to 2 within 0.4 s.
                Assert.Equal(2, rRun.Player.Score);

                // the player, already falling off the road, drops out a frame after the last rival
                rRun.Player.AvatarGo.transform.position = new Vector3(25f, -4f, 0f);
                Fall(rRivals[1]);
                Fall(rRivals[2]);
                rRun.Wait(0.2f);
                Has(rRun, "[Sound] victory");
                Assert.DoesNotContain("[Sound] fail", rRun.Output);
                Assert.True(rRun.Mode.IsWin && Over(rRun).IsDisplayResultWin);
                Clean(rRun);
            }
        }

        [Fact]
        public void GameOverCountsDownSkipsToResultsAndContinueStartsTheNextRound()
        {
            using (GameRun rRun = Round("{\"CoinCount\":5}"))
            {
                // The old mode is kept to show later that Continue builds a new GameMode_World.
                GameMode_World rOldMode = rRun.Mode;
                Fall(rRun.Player);
                rRun.Wait(0.2f);
                Has(rRun, "[Sound] fail");
                GameOverViewModel rOver = Over(rRun);
                Assert.True(rOver.IsDisplayRelivePanel);
                // The revive countdown starts at 5 and reads 3 after 2 s. The revive price is 20
                // coins.
                Assert.Equal("5", rOver.CountdownTime);
                Assert.Equal("20", rOver.ReliveCoinCount);
                rRun.Wait(2f);
                Assert.Equal("3", rOver.CountdownTime);

                rRun.Run("click KNGameOver OnBtnTxtContinue_Clicked");
                // Skipping the countdown shows a loss: rank 4 of the four actors, 0 kills and 10
                // coins, along with an interstitial ad.
                Assert.True(rOver.IsDisplayResultPanel && !rOver.IsDisplayResultWin);
                Assert.Equal("4 0 10", Results(rRun));
                Has(rRun, "[Ads] interstitial 160530 shown");
                Assert.Equal(GameStageState.GameEnd, rRun.Mode.StageState);

                rRun.Run("click KNGameOver OnBtnContinue_Clicked");
                // Continue pays the 10 coins, so the saved 5 becomes 15, closes the results and
                // starts a fresh round.
                Has(rRun, "[Toast] Got 10 coins");
                Coins(rRun, 15);
                Assert.False(rRun.IsOpen("KNGameOver"));
                rRun.Wait(0.2f);
                Assert.NotSame(rOldMode, rRun.Mode);
                Assert.Equal("15", Hud(rRun).PlayerCoin);
                // 0.2 s plus 2.8 s covers Ready and Go of the new round, which again has three
                // rivals.
                rRun.Wait(2.8f);
                Assert.Equal(GameStageState.GameStarting, rRun.Mode.StageState);
                Assert.Equal(3, rRun.Rivals().Length);
                Clean(rRun);
            }
        }

        [Fact]
        public void RushItemBoostsSpendsOneAndLocksForTheCooldown()
        {
            using (GameRun rRun = Round(null, TwoRush))
            {
                MainFrameViewModel rMain = Hud(rRun);
                Actor rPlayer = rRun.Player;
                Vector3 rFrom = Pos(rPlayer);
                rRun.Run("click KNMainFrame OnBtnItem_Clicked");
                Has(rRun, "[Sound] accelerate");
                Assert.Equal(10f, rPlayer.MoveSpeedFactor);
                // The boost moves the player at once by one frame's 1.1/3 step multiplied by the
                // factor 10, that is 11/3, about 3.67.
                Assert.Equal(11f / 3f, Vector3.Distance(rFrom, Pos(rPlayer)), 2);
                // The rush effect is parented to the player's avatar, so it follows the player.
                Assert.Same(rPlayer.AvatarGo.transform, Effect("ChongCi_01").transform.parent);
                Assert.Equal("1", rMain.ClickCount);
                // One of the two items is spent and saved at once.
                Assert.Contains("\"Count\":1", rRun.Saved("GameBag"));

                rRun.Wait(0.2f);
                Assert.Equal(1f, rPlayer.MoveSpeedFactor);
                // With a five-second cooldown, 0.2 s gone leaves about 0.96 of the bar, between
                // 0.9 and 1.
                Assert.True(rMain.CountDownTimerProcess > 0.9f && rMain.CountDownTimerProcess < 1f);
                Clean(rRun);
            }
            // An item gained while the main screen is open counts at the next round.
            using (GameRun rRun = new GameRun())
            {
                rRun.Start();
                // An item added on the main screen must show in the HUD count when the next round
                // starts, and using it empties and disables the button.
                Account.Instance.AddBagItem(1401, 1);
                rRun.StartRound();
                Assert.Equal("1", Hud(rRun).ClickCount);
                rRun.Run("click KNMainFrame OnBtnItem_Clicked");
                Assert.Equal("0", Hud(rRun).ClickCount);
                Assert.False(Hud(rRun).IsItemActive);
                Clean(rRun);
            }
        }

        [Fact]
        public void Collision_HitFromBehindScalesBySpeedRateAndScoreDifference()
        {
            using (GameRun rRun = Round())
            {
                Actor rPlayer = rRun.Player;
                Actor[] rRivals = rRun.Rivals();
                Actor rRival = rRivals[0];
                // The rival stands 2 units behind the player and faces the same way, so it runs
                // into the player's back.
                Put(rPlayer, 0, -14, Vector3.forward);
                Put(rRival, 0, -16, Vector3.forward);
                Put(rRivals[1], -16, 16, Vector3.forward);
                Put(rRivals[2], -16, 14, Vector3.forward);
                // The rival's score of 5 gives the player the score difference of -4 named in the
                // comment below.
                rRival.Score = rRival.NewScore = 5;
                rRun.Wait(Frame);
                Has(rRun, "[Sound] hit2");
                // Only the actor hit from behind is flagged, and its smoke effect plays.
                Assert.True(rPlayer.IsHitArses && !rRival.IsHitArses);
                Assert.True(rPlayer.SmokeEffect.gameObject.activeSelf && rPlayer.SmokeEffect.isPlaying);
                // Score -4: 2.8 .. 6.75 by the angle, x 1.14 from behind, x 0.875 on level 1.
                Vector3 rPush = (Pos(rPlayer) - Pos(rRival)).normalized;
                float fAngle = Mathf.Clamp(Vector3.Angle(rRival.AvatarGo.transform.forward, rPush), 0f, 90f);
                Assert.Equal(Mathf.Lerp(2.8f, 6.75f, 1f - fAngle / 90f) * 1.14f * 0.875f, rPlayer.ForceMoveSpeed, 3);
                // Score +4, hit by a player facing away: the minimum.
                Assert.Equal(1.6f, rRival.ForceMoveSpeed, 3);
                // Rivals of one score, one hit from behind: scaled by 1.1 once for the one contact.
                rPush = (Pos(rRivals[1]) - Pos(rRivals[2])).normalized;
                fAngle = Mathf.Clamp(Vector3.Angle(rRivals[2].AvatarGo.transform.forward, rPush), 0f, 90f);
                // rivals[2] sits 2 behind rivals[1], both facing +z, so rivals[1] is hit from
                // behind at equal scores.
                Assert.Equal(Mathf.Lerp(2.2f, 5.85f, 1f - fAngle / 90f) * 1.1f, rRivals[1].ForceMoveSpeed, 3);

                // After 0.7 s with the rivals pinned, the player's push and its hit-from-behind
                // state, with its smoke, must be over.
                Hold(rRun, 0.7f, rRivals);
                Assert.Equal(0f, rPlayer.ForceMoveSpeed);
                Assert.False(rPlayer.IsHitArses || rPlayer.SmokeEffect.gameObject.activeSelf);
                Clean(rRun);
            }
        }

        [Fact]
        public void Collision_RivalThatHitLastGetsTheKillNotThePlayer()
        {
            using (GameRun rRun = Round())
            {
                Actor[] rRivals = rRun.Rivals();
                Put(rRivals[0], -10, 10, Vector3.forward);
                // The two rivals stand 2 apart, facing each other, and well away from the player,
                // who starts at (0, 0, -10).
                Put(rRivals[1], -10, 12, Vector3.back);
                rRun.Wait(Frame);
                Assert.Same(rRivals[1], rRivals[0].LastColliderPlayer);
                // A collision between rivals alone plays no hit sound.
                Assert.DoesNotContain("[Sound] hit", rRun.Output);
                Fall(rRivals[0]);
                rRun.Wait(0.4f);
                // The rival that hit last takes the kill score, 2, while the round's kill count
                // and its DropWater effect stay for the player's kills only.
                Assert.Equal(2, rRivals[1].Score);
                Assert.Equal(0, rRun.Mode.KillCount);
                Assert.Null(Effect("DropWater"));
                Clean(rRun);
            }
        }

        [Fact]
        public void Ai_PathSearchIsGreedyAndADeadEndGivesNoPath()
        {
            using (GameRun rRun = Round())
            {
                AIPath rArena = rRun.Mode.AIPath;
                // Each outer arena node lies 12 from the centre, within the 8 + 8 of their radii,
                // but about 17 from its neighbours, so the asserted shape is one hub with four
                // spokes.
                Assert.Equal(4, rArena.Links[0].Links.Count);
                Assert.All(rArena.Links.Skip(1), r => Assert.Single(r.Links));
                // A start beyond the first node goes in front; an end short of the last replaces it.
                Path(rArena.SearchPath(new Vector3(15, 0, 0), new Vector3(-9, 0, 0)), 15, 0, 12, 0, 0, 0, -9, 0);
                // Both ends nearest the same node: no detour, the actor heads straight for its target.
                Assert.Empty(rArena.SearchPath(new Vector3(1, 0, 0), new Vector3(-1, 0, 1)));

                GameObject rRoot = new GameObject("Stage");
                Transform rNodes = new GameObject("AIPath").transform;
                rNodes.SetParent(new GameObject("Platform_Config").transform);
                rNodes.parent.SetParent(rRoot.transform);
                // Triples of x, z and sphere radius for six nodes: (0,0,5), (8,-2,4), (18,0,3),
                // (0,9,5), (9,9,5), (16,6,4).
                float[] rGraph = { 0, 0, 5, 8, -2, 4, 18, 0, 3, 0, 9, 5, 9, 9, 5, 16, 6, 4 };
                for (int i = 0; i < rGraph.Length; i += 3)
                {
                    GameObject rNode = new GameObject("N" + i);
                    rNode.transform.SetParent(rNodes);
                    rNode.transform.position = new Vector3(rGraph[i], 0, rGraph[i + 1]);
                    rNode.AddComponent<SphereCollider>().radius = rGraph[i + 2];
                }
                // A child without a SphereCollider must be skipped with a logged message, leaving
                // 6 nodes.
                new GameObject("NoCollider").transform.SetParent(rNodes);
                AIPath rPath = new AIPath();
                rPath.Initialize(rRoot);
                Has(rRun, "有一个节点没有SphereCollider");
                Assert.Equal(6, rPath.Links.Count);
                // From (0, 9) the route runs through (9, 9) and (16, 6), whose centres lie 9,
                // about 7.6 and about 6.3 apart, and ends on the target (18, 0).
                Path(rPath.SearchPath(new Vector3(0, 0, 9), new Vector3(18, 0, 0)), 0, 9, 9, 9, 16, 6, 18, 0);
                // From (0,0) the nearer neighbour (8,-2) is a dead end, though (0,9) leads to the end.
                Assert.Empty(rPath.SearchPath(Vector3.zero, new Vector3(18, 0, 0)));

                AIPath rNone = new AIPath();
                // A stage without a Platform_Config/AIPath branch gives no nodes and an empty path
                // rather than an error.
                rNone.Initialize(new GameObject("Empty"));
                Assert.Empty(rNone.Links);
                Assert.Empty(rNone.SearchPath(Vector3.zero, Vector3.one));
                Clean(rRun);
            }
        }

        [Fact]
        public void Revive_PaidPriceRisesRevivesRunOutAndVideoRevivesFree()
        {
            using (GameRun rRun = Round("{\"CoinCount\":100}"))
            {
                Fall(rRun.Player);
                rRun.Wait(0.2f);
                // A paid revive closes the results, takes 20 of the 100 coins, puts the player
                // back on the MainBorn point (0, 0, -10) and resumes play.
                rRun.Run("click KNGameOver OnBtnRelive_Clicked");
                Assert.False(rRun.IsOpen("KNGameOver"));
                Coins(rRun, 80);
                Assert.Equal("80", Hud(rRun).PlayerCoin);
                Near(new Vector3(0, 0, -10), Pos(rRun.Player));
                Assert.Equal(GameStageState.GameStarting, rRun.Mode.StageState);
                rRun.Wait(1.6f);
                Assert.Contains(rRun.Player, rRun.Mode.Players);

                Fall(rRun.Player);
                rRun.Wait(0.2f);
                // After one revive the game goes straight to results. The price shown has risen
                // from 20 to 30, and neither the paid button nor the video button revives again;
                // coins stay 80.
                Assert.True(Over(rRun).IsDisplayResultPanel);
                Assert.Equal("30", Over(rRun).ReliveCoinCount);
                rRun.Run("click KNGameOver OnBtnRelive_Clicked");
                rRun.Run("click KNGameOver OnBtnVedio_Clicked");
                Has(rRun, "[Toast] No revives left");
                Coins(rRun, 80);

                rRun.Run("click KNGameOver OnBtnContinue_Clicked");
                // The next round resets the revive rules: the price is back to 20 and the video
                // revive is free.
                rRun.Wait(3f);
                Fall(rRun.Player);
                rRun.Wait(0.2f);
                Assert.Equal("20", Over(rRun).ReliveCoinCount);
                int nMark = rRun.Output.Length;
                rRun.Run("click KNGameOver OnBtnVedio_Clicked");
                Assert.Contains("[Ads] video 160531 played to the end", rRun.Output.Substring(nMark));
                Assert.False(rRun.IsOpen("KNGameOver"));
                // the last rivals fall before the revived player is back
                foreach (Actor rRival in rRun.Rivals())
                {
                    Fall(rRival);
                }
                rRun.Wait(1.6f);
                Assert.Contains(rRun.Player, rRun.Mode.Players);
                Has(rRun, "[Sound] victory");
                Assert.True(rRun.Mode.IsWin && Over(rRun).IsDisplayResultWin);
                // 90 is the 80 left after paying plus the 10 paid for the lost round at Continue.
                // The win is not counted yet because no results button has been clicked for it.
                Coins(rRun, 90);
                Clean(rRun);
            }
        }

        [Fact]
        public void Revive_TooFewCoinsToastsAndTheCountdownEndsInResults()
        {
            using (GameRun rRun = Round("{\"CoinCount\":10}"))
            {
                Fall(rRun.Player);
                rRun.Wait(0.2f);
                rRun.Run("click KNGameOver OnBtnRelive_Clicked");
                // With 10 coins the price of 20 is refused, the revive panel stays and no ad is
                // shown.
                Has(rRun, "[Toast] Not enough coins to revive");
                Coins(rRun, 10);
                GameOverViewModel rOver = Over(rRun);
                Assert.True(rOver.IsDisplayRelivePanel);
                Assert.DoesNotContain("interstitial 160530 shown", rRun.Output);
                // The countdown of 5 runs out to "0" and opens the results with the interstitial.
                rRun.Wait(5f);
                Assert.True(rOver.IsDisplayResultPanel);
                Assert.Equal("0", rOver.CountdownTime);
                Has(rRun, "[Ads] interstitial 160530 shown");
                Clean(rRun);
            }
        }

        [Fact]
        public void GameOver_WinMovesToTheNextLevelAndCoinsAddKills()
        {
            using (GameRun rRun = Round())
            {
                Win(rRun, true);
                // A win with one kill on the first stage gives rank 1, 1 kill and 60 coins, and
                // advances the saved level to index 1.
                Assert.Equal("1 1 60", Results(rRun));
                Assert.Contains("\"CurStageIndex\":1", rRun.Saved("GameLevel"));
                rRun.Run("click KNGameOver OnBtnHome_Clicked");
                Has(rRun, "[Toast] Got 60 coins");
                rRun.Wait(0.3f);
                Assert.True(Hud(rRun).IsDisplayGameStart);
                Assert.Equal("60", Hud(rRun).PlayerCoin);
                // Back home the next stage, ID 1002, is loaded and waits in InitData.
                Assert.Equal(1002, rRun.Mode.GameSceneManager.CurStageInfo.ID);
                Assert.Equal(GameStageState.InitData, rRun.Mode.StageState);

                // A loss on stage 1002 pays its 12 coins plus 10 a kill, and keeps the level.
                rRun.StartRound();
                Bump(rRun, rRun.Rivals()[0]);
                Fall(rRun.Rivals()[0]);
                rRun.Wait(Frame);
                Fall(rRun.Player);
                rRun.Wait(0.2f);
                rRun.Run("click KNGameOver OnBtnTxtContinue_Clicked");
                // The player falls with two rivals left, so rank 3; 12 coins plus 10 for the kill
                // make 22, and 60 + 22 = 82.
                Assert.Equal("3 1 22", Results(rRun));
                rRun.Run("click KNGameOver OnBtnHome_Clicked");
                Has(rRun, "[Toast] Got 22 coins");
                Coins(rRun, 82);
                Assert.Contains("\"CurStageIndex\":1", rRun.Saved("GameLevel"));
                Clean(rRun);
            }
        }

        [Fact]
        public void GameOver_DoubleCoinsPlayAVideoOnlyWithAKillAndAHitRoll()
        {
            // The cases are a kill with a winning roll, a kill with a losing roll, and no kill
            // with a winning roll.
            foreach (bool[] rCase in new[] { new[] { true, true }, new[] { true, false }, new[] { false, true } })
            {
                using (GameRun rRun = Round())
                {
                    // A multiplier of 3 in the parameter table.
                    typeof(RofParameterRow).GetProperty("Param1").SetValue(RofManager.Instance.RofParameterTable.GetDataByID(6), 3);
                    Win(rRun, rCase[0]);
                    // The game rolls Random.Range(0, 1000) and plays the video at 500 or less.
                    int nSeed = 0;
                    do
                    {
                        Random.InitState(++nSeed);
                    }
                    while (Random.Range(0, 1000) <= 500 != rCase[1]);
                    Random.InitState(nSeed);
                    int nMark = rRun.Output.Length;
                    rRun.Run("click KNGameOver OnBtnDoubleContinue_Clicked");
                    string sNew = rRun.Output.Substring(nMark);
                    bool bVideo = rCase[0] && rCase[1];
                    // 50 for the win plus 10 for the kill makes 60, and the video triples it to
                    // 180. Without a kill no video plays, whatever the roll.
                    int nCoins = bVideo ? 180 : rCase[0] ? 60 : 50;
                    Assert.Equal(bVideo, sNew.Contains("[Ads] video 160531 played to the end"));
                    Assert.Contains("[Toast] Got " + nCoins + " coins", sNew);
                    Coins(rRun, nCoins);
                    Clean(rRun);
                }
            }
        }

        [Fact]
        public void Rush_CooldownUnlocksAfterFiveSecondsAndTheLastItemLocks()
        {
            using (GameRun rRun = Round(null, TwoRush))
            {
                MainFrameViewModel rMain = Hud(rRun);
                Actor[] rAll = rRun.Mode.Players.ToArray();
                rRun.Run("click KNMainFrame OnBtnItem_Clicked");
                // At 4.8 s the cooldown is not yet over, so the second click must not accelerate
                // again.
                Hold(rRun, 4.8f, rAll);
                Assert.True(rMain.CountDownTimerProcess > 0f);
                rRun.Run("click KNMainFrame OnBtnItem_Clicked");
                Assert.Single(Regex.Matches(rRun.Output, "accelerate"));
                Hold(rRun, 0.4f, rAll);
                // By 5.2 s the cooldown is cleared, so the next click spends the last item.
                Assert.Equal(0f, rMain.CountDownTimerProcess);

                rRun.Run("click KNMainFrame OnBtnItem_Clicked");
                Assert.Equal(2, Regex.Matches(rRun.Output, "accelerate").Count);
                Assert.Equal("0", rMain.ClickCount);
                Assert.False(rMain.IsItemActive);
                Assert.Contains("\"Count\":0", rRun.Saved("GameBag"));
                // With none left, a click after the cooldown must do nothing.
                Hold(rRun, 5.5f, rAll);
                rRun.Run("click KNMainFrame OnBtnItem_Clicked");
                Assert.Equal(2, Regex.Matches(rRun.Output, "accelerate").Count);
                Clean(rRun);
            }
        }

        // Boots with these saves and starts a round through Ready and Go.
        private static GameRun Round(string sActor = null, string sBag = null, string sLevel = null)
        {
            GameRun rRun = new GameRun();
            // Pairs of table name and JSON; a null JSON writes no file for that table.
            string[] rSaves = { "GameActor", sActor, "GameBag", sBag, "GameLevel", sLevel };
            for (int i = 0; i < rSaves.Length; i += 2)
            {
                if (rSaves[i + 1] != null)
                {
                    rRun.Save(rSaves[i], rSaves[i + 1]);
                }
            }
            rRun.Start();
            rRun.StartRound();
            return rRun;
        }

        // A rival facing the player just in front of it, and the frame of the hit.
        private static void Bump(GameRun rRun, Actor rRival)
        {
            Vector3 rPos = Pos(rRun.Player);
            // The rival is placed 2.5 ahead on z, facing back toward the player.
            Put(rRival, rPos.x, rPos.z + 2.5f, Vector3.back);
            rRun.Wait(Frame);
            // The hit must register within this one frame, or the setups built on Bump would not
            // hold.
            Assert.Same(rRun.Player, rRival.LastColliderPlayer);
        }

        private static void Win(GameRun rRun, bool bKill)
        {
            Actor[] rRivals = rRun.Rivals();
            if (bKill)
            {
                Bump(rRun, rRivals[0]);
            }
            foreach (Actor rRival in rRivals)
            {
                Fall(rRival);
            }
            rRun.Wait(0.2f);
            Assert.True(rRun.Mode.IsWin);
            // Bump is the only way the player scores a kill here, so the kill count must be 1 with
            // it and 0 without.
            Assert.Equal(bKill ? 1 : 0, rRun.Mode.KillCount);
        }

        private static Vector3 Pos(Actor rActor)
        {
            return rActor.AvatarGo.transform.position;
        }

        private static void Put(Actor rActor, float fX, float fZ, Vector3 rForward)
        {
            rActor.AvatarGo.transform.position = new Vector3(fX, 0f, fZ);
            rActor.AvatarGo.transform.forward = rForward;
        }

        private static void Fall(Actor rActor)
        {
            Vector3 rPos = Pos(rActor);
            // y = -6 keeps x and z, and the tests expect it to count as a fall within about 0.2 s.
            rActor.AvatarGo.transform.position = new Vector3(rPos.x, -6f, rPos.z);
        }

        // Steps frame by frame, putting the actors back after each frame.
        private static void Hold(GameRun rRun, float fSeconds, params Actor[] rActors)
        {
            Vector3[] rPos = rActors.Select(Pos).ToArray();
            // The frame count is rounded: 0.4 s gives 12 frames and 4.8 s gives 144. Resetting the
            // positions after each frame keeps the listed actors where they were while the others
            // move.
            for (int n = (int)System.Math.Round(fSeconds / Frame); n > 0; n--)
            {
                rRun.Wait(Frame);
                for (int i = 0; i < rActors.Length; i++)
                {
                    rActors[i].AvatarGo.transform.position = rPos[i];
                }
            }
        }

        private static MainFrameViewModel Hud(GameRun rRun)
        {
            return rRun.View<MainFrameController>("KNMainFrame").MainFrame;
        }

        private static GameOverViewModel Over(GameRun rRun)
        {
            return rRun.View<GameOverController>("KNGameOver").GameOver;
        }

        // Rank, kills and coins on the results panel.
        private static string Results(GameRun rRun)
        {
            return Over(rRun).RankCount + " " + Over(rRun).KillCount + " " + Over(rRun).CoinCount;
        }

        private static AIProperty Ai(Actor rActor)
        {
            // The AI state is held two levels deep in non-public fields, read through GameRun.Get.
            return (AIProperty)GameRun.Get(GameRun.Get(rActor, "mActorController"), "mAIProperty");
        }

        private static bool Anim(Actor rActor, string sName)
        {
            return rActor.AvatarGo.GetComponent<Animator>().GetBool(sName);
        }

        // The active object of an effect's pool, or null.
        private static GameObject Effect(string sName)
        {
            IDictionary rPools = (IDictionary)GameRun.Get(EffectPool.Instance, "mEffectPools");
            return rPools.Contains(sName) ? ((List<GameObject>)GameRun.Get(rPools[sName], "mAll")).FirstOrDefault(r => r.activeSelf) : null;
        }

        private static void Path(List<Vector3> rPath, params float[] rXZ)
        {
            // rXZ holds x, z pairs, and each path point is compared at y = 0.
            Assert.Equal(rXZ.Length / 2, rPath.Count);
            for (int i = 0; i < rPath.Count; i++)
            {
                Near(new Vector3(rXZ[2 * i], 0, rXZ[2 * i + 1]), rPath[i]);
            }
        }

        private static void Near(Vector3 rExpected, Vector3 rActual)
        {
            // Vectors count as equal within 0.001, and the message shows both values on failure.
            Assert.True(Vector3.Distance(rExpected, rActual) < 1e-3f, rExpected + " vs " + rActual);
        }

        private static void Has(GameRun rRun, string sLine)
        {
            Assert.Contains(sLine, rRun.Output);
        }

        private static void Coins(GameRun rRun, int nCoins)
        {
            // The \D after the number keeps 15 from matching a saved 150.
            Assert.Matches("\"CoinCount\":" + nCoins + "\\D", rRun.Saved("GameActor"));
        }

        private static void Clean(GameRun rRun)
        {
            Assert.DoesNotContain("[Exception]", rRun.Output);
        }
    }
}
