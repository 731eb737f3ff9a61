/*
 * Runs one round of a bumping game in which actors push each other, and the last one left wins.
 * World is a singleton that owns a GameMode_World, publishes it as the current mode and hands
 * control to the stage manager. Two stage tasks build the mode in order: LoadAssets runs
 * Initialize, CreateScene and CreateMainPlayer, then InitData hides the loading screen. Each frame
 * while play is active, actors update, dead actors are removed and scored, then touching pairs
 * push each other through CalcHitMove. Deaths credit the actor that last hit the victim and decide
 * win or loss, which opens the game-over popup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Game.Core;
using Knight.Core;
using Knight.Framework;
using UnityEngine;
using UnityEngine.UI;
using Knight.Framework.Sound;

namespace Game
{
    /// <summary>
    /// 世界
    /// </summary>
    public class World : TSingleton<World>
    {
        /// <summary>
        /// Null before Initialize and after Destroy; Update and Destroy both check for that.
        /// </summary>
        private GameMode_World mGameMode;
        public bool IsEnterGameStrict = false;//  是否输入挑战 or 自动闯关模式

        /// <summary>
        /// The constructor is private, so code outside the class cannot create a World with new.
        /// </summary>
        private World()
        {
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public Task Initialize()
        {
            mGameMode = new GameMode_World();
            // The delegate reads the field on each call rather than capturing the object, so after
            // Destroy it returns null.
            Game.Core.GameMode.GetCurrentMode = () => mGameMode;
            // The mode is created and registered before the stage manager starts, so stage code
            // that asks for the current mode finds this one. The returned task is the one from
            // StageRunning.
            TSingleton<GameStageManager>.Instance.InitGame();
            TSingleton<GameStageManager>.Instance.StageIntialize();
            return TSingleton<GameStageManager>.Instance.StageRunning();
        }

        public void Destroy()
        {
            if (mGameMode != null)
                mGameMode.Destroy();
            // Clearing the field turns later Update calls into no-ops until Initialize runs again.
            mGameMode = null;
        }

        public GameMode_World GameMode
        {
            get { return mGameMode; }
        }

        public void Update(float fDeltaTime)
        {
            if (mGameMode != null)
                mGameMode.Update(fDeltaTime);                          
        }
    }

    /// <summary>
    ///  玩法模块
    /// </summary>
    public class GameMode_World : GameMode
    {
        public GameMode_World() { }

        /// <summary>
        /// Built in CreateEnemyPlayers from the loaded scene's root object.
        /// </summary>
        public AIPath AIPath { get; set; }
        /// <summary>
        /// 舞台缩放比例，根据根节点大小计算而得
        /// </summary>
        public float StageScale { get; set; }

        /// <summary>
        /// 按钮事件锁
        /// </summary>
        public bool IsInputLock { get; set; }

        /// <summary>
        ///  是否成功结束游戏
        /// </summary>
        public bool IsWin { get; set; }

        /// <summary>
        /// Incremented in OnPlayerDied when the main player was the last actor to hit the victim.
        /// </summary>
        public int KillCount { get; set; }
        public int ReliveCount { get; set; }
        /// <summary>
        /// Read from Constant in Initialize.
        /// </summary>
        public int ReliveConsumeCoin { get; set; }

        /// <summary>
        ///  所有玩家
        /// </summary>
        private List<Actor> mPlayers;

        /// <summary>
        /// Holds the actors still in play. The main player leaves this list when it dies and is
        /// added back by ResetMainPlayer.
        /// </summary>
        public List<Actor> Players
        {
            get { return mPlayers; }
        }

        /// <summary>
        /// 关卡状态
        /// </summary>
        private GameStageState mStageState;

        /// <summary>
        /// OnUpdate reads this value to decide whether a frame runs game logic.
        /// </summary>
        public GameStageState StageState
        {
            get { return mStageState; }
            set { mStageState = value; }
        }

        /// <summary>
        /// 主玩家
        /// </summary>
        private Actor mMainPlayer;

        public Actor MainPlayer
        {
            get { return mMainPlayer; }
            set { mMainPlayer = value; }
        }

        /// <summary>
        /// 主相机
        /// </summary>
        private Camera mMainCamera;

        public Camera MainCamera
        {
            get { return mMainCamera; }
        }

        /// <summary>
        /// 相机控制器
        /// </summary>
        private CameraController mCameraController;

        /// <summary>
        /// 关卡场景管理器
        /// </summary>
        private GameSceneManager mGameSceneMgr;

        public GameSceneManager GameSceneManager
        {
            get { return mGameSceneMgr; }
        }

        /// <summary>
        /// 玩法初始化
        /// </summary>
        public void Initialize()
        {
            StageState = GameStageState.LoadAssets;
            // Must run before CreateMainPlayer and CreateEnemyPlayers, which add to this list. The
            // per-frame death buffer is created here too.
            mPlayers = new List<Actor>();
            mDiedPlayers = new List<Actor>();
            //
            StageScale = 1.0f;
            KillCount = 0;
            ReliveCount = 0;
            ReliveConsumeCoin = Constant.GetReliveConsumeCoint();
        }

        /// <summary>
        /// 玩法释放
        /// </summary>
        protected override void OnDestroy()
        {
            // Expects CreateScene to have run, since the scene manager is created only there.
            mGameSceneMgr.Destroy();
            for (int i = 0; i < Players.Count; ++i)
                Players[i].Destroy();
            Players.Clear();
            if (mMainPlayer != null)
                mMainPlayer.Destroy();

            // The camera controller was added to the main camera in CreateMainPlayer.
            UtilTool.SafeDestroy(mCameraController);
        }

        /// <summary>
        /// 创建场景
        /// </summary>
        public async Task CreateScene()
        {
            RofGameStageRow levelInfo = TSingleton<GameLevelManager>.Instance.GetCurLevelInfo();
            //
            mGameSceneMgr = new GameSceneManager();
            // Camera.main is read only after the load finishes, so a camera tagged MainCamera in
            // the new scene can be found.
            await mGameSceneMgr.LoadScene(levelInfo.ID);
            // 获取相机
            mMainCamera = Camera.main;
        }

        /// <summary>
        /// 创建主玩家
        /// </summary>
        public async Task CreateMainPlayer()
        {
            // Needs CreateScene first, for the born position and for mMainCamera, which the camera
            // setup below uses. Enemies are initialized with the same id.
            mMainPlayer = new Actor();
            await mMainPlayer.Initialize(91101, ActorType.Player);
            mMainPlayer.AvatarGo.transform.position = mGameSceneMgr.GetMainPlayerBornPos();
            // If this child is missing, the player keeps its default color.
            Transform actorColorTrans = mMainPlayer.AvatarGo.transform.Find("Character/Player-CoLor");
            if (actorColorTrans != null)
            {
                MeshRenderer mr = actorColorTrans.GetComponent<MeshRenderer>();
                mr.material.color = Constant.GetRandColor();
            }
            mPlayers.Add(mMainPlayer);
            //
            mCameraController = mMainCamera.gameObject.ReceiveComponent<CameraController>();
            // The camera follows the main player's avatar. Distance is overwritten every active
            // frame in OnUpdate from the player's score.
            mCameraController.CameraSettings = new CameraSetting
                {
                    AngleX = 0,
                    AngleY = 55,
                    Distance = 55,
                    OffsetY = 0,
                    Target = mMainPlayer.AvatarGo,
                };
        }

        /// <summary>
        /// 重置主玩家位置
        /// </summary>
        public void ResetMainPlayerPos()
        {
            // Moves the avatar back to its born position and sets its rotation. Unlike
            // ResetMainPlayer, it leaves IsDied and the player list untouched.
            mMainPlayer.AvatarGo.transform.position = mGameSceneMgr.GetMainPlayerBornPos();
            mMainPlayer.AvatarGo.transform.eulerAngles = UnityEngine.Vector3.forward;
        }

        /// <summary>
        /// 重置主玩家对象
        /// </summary>
        public void ResetMainPlayer()
        {
            // Revives the player after a death. The main player must not already be in mPlayers,
            // as after OnPlayerDied removed it; otherwise it is added a second time.
            mMainPlayer.AvatarGo.transform.position = mGameSceneMgr.GetMainPlayerBornPos();
            mMainPlayer.IsDied = false;
            mPlayers.Add(mMainPlayer);
            // The last rivals may have fallen while the player was out of the list, where the win
            // check in OnPlayerDied cannot see it; coming back alone wins the round.
            if (mPlayers.Count == 1)
            {
                IsWin = true;
                StageState = GameStageState.GameRelive;
                SoundManager.Instance.PlayMulti("victory");
                FrameManager.Instance.OpenPopupUI("KNGameOver");
            }
        }

        /// <summary>
        /// 闪烁主玩家
        /// </summary>
        public async void MainPlayerStartFlicker()
        {
            // Five show/hide cycles of 0.1 s each take 1.0 s in total, after which the avatar is
            // left visible. Because the method is async void, callers cannot await it.
            for (int i = 0; i < 5; ++i)
            {
                mMainPlayer.AvatarGo.SetActive(true);
               await WaitAsync.WaitForSeconds(0.1f);
                mMainPlayer.AvatarGo.SetActive(false);
                await WaitAsync.WaitForSeconds(0.1f);
            }
            mMainPlayer.AvatarGo.SetActive(true);
        }

        /// <summary>
        /// 创建敌人
        /// </summary>
        public async Task CreateEnemyPlayers()
        {
            // One enemy per NPC born position, each with a random yaw. The path object is built
            // only after all enemies are placed.
            List<Vector3> rPosList = mGameSceneMgr.GetAllNpcBornPositions();
            for (int i = 0; i < rPosList.Count; ++i)
            {
                Actor rEnemyPlayer = new Actor();
                await rEnemyPlayer.Initialize(91101, ActorType.Enemy);
                rEnemyPlayer.AvatarGo.transform.position = rPosList[i];
                rEnemyPlayer.AvatarGo.transform.eulerAngles = new Vector3(0, UnityEngine.Random.Range(0.0f, 360.0f), 0);
                mPlayers.Add(rEnemyPlayer);
            }
            AIPath = new AIPath();
            AIPath.Initialize(mGameSceneMgr.SceneGo);
        }

        /// <summary>
        /// 播放特效
        /// </summary>
        /// <param name="rEffetName">特效名</param>
        /// <param name="rPos">位置</param>
        /// <param name="fRecoverTime">回收时间</param>
        public void PlayEffect(string rEffetName, Vector3 rPos, float fRecoverTime)
        {
            // Fire and forget: the coroutine returns the effect to the pool after fRecoverTime.
            TSingleton<CoroutineManager>.Instance.Start(PlayEffectAsync(rEffetName, rPos, fRecoverTime));
        }

        /// <summary>
        /// 获取主玩家排名
        /// </summary>
        public int GetPlayerRank()
        {
            // Rank equals the number of actors still in the list. Example: the main player is
            // listed with 2 rivals, so the rank is 3. If the main player is out of the list (dead)
            // and 3 rivals remain, the rank is 4.
            int nIndex = Players.FindIndex(rItem => rItem == MainPlayer);
            if (nIndex == -1)
                return Players.Count + 1;
            return Players.Count;
        }

        protected System.Collections.IEnumerator PlayEffectAsync(string rEffectName, Vector3 rPos,
            float fRecoverTime)
        {
            // Effects come from a pool and go back under the same name. The particle system is
            // restarted from time 0, and after the wait it is stopped and rewound, so the next
            // user gets a clean instance.
            GameObject rEffectGo = TSingleton<EffectPool>.Instance.Alloc(rEffectName);
            rEffectGo.transform.position = rPos;
            ParticleSystem rParticleSys = rEffectGo.GetComponent<ParticleSystem>();
            if (rParticleSys != null)
            {
                rParticleSys.time = 0;
                rParticleSys.Play();
            }

            yield return new WaitForSeconds(fRecoverTime);

            if (rParticleSys != null)
            {
                rParticleSys.Pause();
                rParticleSys.Stop();
                rParticleSys.time = 0;
            }
            TSingleton<EffectPool>.Instance.Free(rEffectName, rEffectGo);
        }

        /// <summary>
        /// 每帧驱动
        /// </summary>
        protected override void OnUpdate(float fDeltaTime)
        {
            // Frames outside the GameReadyGo..GameRelive span of the enum do nothing, so loading,
            // init data and the end state neither move actors, resolve deaths nor collide.
            if (StageState < GameStageState.GameReadyGo || StageState > GameStageState.GameRelive)
                return;
            //
            if (mPlayers != null)
            {
                // Actors move first, deaths are resolved next and collisions run last, so actors
                // that died this frame are gone before any pair is tested.
                for (int i = 0; i < mPlayers.Count; ++i)
                    mPlayers[i].Update(fDeltaTime);
            }
            DoPlayerDiedProcess();
            DoColliderProcess();

            //设置镜头距离
            if (mMainPlayer != null&&mCameraController!=null)
            {
                // Score picks the camera distance. It is clamped to the table, so a negative score
                // uses the first entry and a score past the end uses the last one.
                mCameraController.CameraSettings.Distance = Constant.CameraDistance[Mathf.Clamp(mMainPlayer.Score, 0,
                    Constant.CameraDistance.Length - 1)];
            }
        }

        /// <summary>
        /// 处理碰撞逻辑
        /// </summary>
        protected void DoColliderProcess()
        {
            if (mPlayers == null)
                return;
            for (int i = 0; i < mPlayers.Count; ++i)
            {
                Actor rActor = mPlayers[i];
                // Each touching pair is handled once per frame: with the main player first when it
                // is one of the two, otherwise in list order. That pass pushes both actors.
                for (int j = 0; j < mPlayers.Count; ++j)
                {
                    Actor rCompareActor = mPlayers[j];
                    // Example: the list is [A, B, M] with M the main player. A checks B; B skips A
                    // because j < i, and both skip M. M checks both A and B, so every pair
                    // involving M has M as the first actor.
                    if (rActor == rCompareActor || (rActor != mMainPlayer && (rCompareActor == mMainPlayer || j < i)))
                        continue;
                    if (rActor.Collider(rCompareActor))
                        OnPlayerCollider(rActor, rCompareActor);
                }
            }
        }


        //每一帧都会待在这边操作
        protected List<Actor> mDiedPlayers;

        /// <summary>
        /// Dead actors are collected into a reused buffer first, because removing from mPlayers
        /// while scanning it would skip entries.
        /// </summary>
        protected void DoPlayerDiedProcess()
        {
            if (mPlayers == null)
                return;
            mDiedPlayers.Clear();
            for (int i = 0; i < mPlayers.Count; ++i)
            {
                if (mPlayers[i].IsDied)
                    mDiedPlayers.Add(mPlayers[i]);
            }
            for (int i = 0; i < mDiedPlayers.Count; ++i)
            {
                Actor rDiedActor = mDiedPlayers[i];
                // Enemies leave the list before OnPlayerDied so its win check sees the new count.
                // The main player is removed inside OnPlayerDied and is never destroyed here,
                // which lets ResetMainPlayer revive it.
                if (rDiedActor != mMainPlayer)
                    mPlayers.Remove(rDiedActor);
                OnPlayerDied(rDiedActor);
                if (rDiedActor != mMainPlayer)
                    rDiedActor.Destroy();
            }
        }

        protected void OnPlayerDied(Actor rDiedPlayer)
        {
            if (rDiedPlayer == mMainPlayer)
                mPlayers.Remove(rDiedPlayer);
            //
            if (rDiedPlayer.LastColliderPlayer != null)
            {
                // The killer gains the victim's score as NewScore, timed from now by
                // ScoreToScaleTime. If no actor ever hit the victim, nobody is credited.
                rDiedPlayer.LastColliderPlayer.NewScore += rDiedPlayer.Score;
                rDiedPlayer.LastColliderPlayer.NewScoreTime = Time.time + Constant.ScoreToScaleTime;
                if (rDiedPlayer.LastColliderPlayer == mMainPlayer) //击杀计数
                {
                    KillCount++;
                    EventManager.Instance.Distribute(FrameEventType.SoloGameKillCountChange);
                }
            }
            //播放掉入水中的效果
            if (mGameSceneMgr.CurStageInfo.HasWaterEffect == 1)
            {
                // The splash is placed at the victim's x and z at height 1 and is recycled after 1
                // s.
                Vector3 rEffectPos = new Vector3(rDiedPlayer.AvatarGo.transform.position.x, 1.0f,
                    rDiedPlayer.AvatarGo.transform.position.z);
                PlayEffect("DropWater", rEffectPos, 1.0f);
            }
            //
            SoundManager.Instance.PlayMulti("fall");
            // A result stands once its popup is asked for (GameRelive), so a later death in the
            // frames before it opens neither flips it nor opens a second one.
            if (StageState != GameStageState.GameEnd && StageState != GameStageState.GameRelive)
            {
                // 当剩下自己一个人的时候，游戏获胜
                if (mPlayers.Count == 1 && mPlayers[0] == mMainPlayer)
                {
                    IsWin = true;
                    StageState = GameStageState.GameRelive;

                    SoundManager.Instance.PlayMulti("victory");
                    FrameManager.Instance.OpenPopupUI("KNGameOver");
                }
                // 如果是自己，游戏失败
                else if (rDiedPlayer == mMainPlayer)
                {
                    IsWin = false;
                    StageState = GameStageState.GameRelive;
                    SoundManager.Instance.PlayMulti("fail");
                    // 打开炸死的界面
                    FrameManager.Instance.OpenPopupUI("KNGameOver");
                }
            }
        }

        protected void OnPlayerCollider(Actor rPlayer1, Actor rPlayer2)
        {
            // Both actors are pushed. The hit counts as a rear hit if either push hit from behind.
            bool isHitArses = CalcHitMove(rPlayer1, rPlayer2);
            isHitArses |= CalcHitMove(rPlayer2, rPlayer1);
            // 设置碰撞特效
            if (rPlayer1 == mMainPlayer)
            {
                Vector3 distVec = rPlayer1.AvatarGo.transform.position - rPlayer2.AvatarGo.transform.position;
                Vector3 dirDistVec = distVec.normalized;
                // The effect sits on the line from rPlayer2 toward rPlayer1, offset by rPlayer2's
                // scale and raised 2 units.
                Vector3 rEffectPos = rPlayer2.AvatarGo.transform.position + dirDistVec * rPlayer2.CalcScale();
                rEffectPos += Vector3.up * 2;
                PlayEffect("Hit", rEffectPos, 0.5f);
                // 碰撞音效
                if (isHitArses)
                    SoundManager.Instance.PlayMulti("hit2");
                else
                    SoundManager.Instance.PlayMulti("hit");

                mMainPlayer.StopBuff();
                rPlayer1.PlayHurtAnim();
                rPlayer2.PlayHurtAnim();
            }
        }

        /// <summary>
        /// 计算碰撞，返回值标识角色是否击中后部
        /// </summary>
        protected bool CalcHitMove(Actor rForceMovePlayer, Actor rColliderPlayer)
        {
            bool hitArses = false;
            // This vector points from the collider to the pushed actor, so the push is directed
            // away. It is blended with any push already under way and normalized.
            Vector3 distVec = rForceMovePlayer.AvatarGo.transform.position - rColliderPlayer.AvatarGo.transform.position;
            distVec.Normalize();
            rForceMovePlayer.ForceMoveDirection = (rForceMovePlayer.ForceMoveDirection + distVec).normalized;
            // 判断玩家受击后被推动的速度
            int scoreDvalue = rColliderPlayer.Score - rForceMovePlayer.Score;
            // The more directly the collider faces the pushed actor, the faster the push. At 0°
            // the lerp gives the max speed, at 90° or more the min, and at 45° the midpoint. Max
            // keeps the stronger push when there are several hits.
            float angle = Mathf.Clamp(Vector3.Angle(rColliderPlayer.AvatarGo.transform.forward, distVec), 0.0f, 90.0f);

            rForceMovePlayer.ForceMoveSpeed = Mathf.Max(rForceMovePlayer.ForceMoveSpeed,
                Mathf.Lerp(Constant.CalcHitMinMoveSpeed(scoreDvalue), Constant.CalcHitMaxMoveSpeed(scoreDvalue),
                    1.0f - (angle / 90.0f)));
            // The push runs within 60° of the way the pushed actor faces, which means it was hit
            // from behind. That case multiplies the speed by the rear-hit rate and starts the
            // smoke effect.
            if (Vector3.Angle(distVec, rForceMovePlayer.AvatarGo.transform.forward) < 60.0f)
            {
                rForceMovePlayer.ForceMoveSpeed *= Constant.CalcHitArsesForceMoveSpeedRate(scoreDvalue);
                rForceMovePlayer.SmokeEffect.gameObject.SetActive(true);
                rForceMovePlayer.SmokeEffect.Play();
                rForceMovePlayer.IsHitArses = true;

                hitArses = true;
            }

            if (rForceMovePlayer.ActorType == ActorType.Player)
            {
                // The factor rises with the current stage index and is capped at 1, so this step
                // never raises the speed.
                float hardRate = Mathf.Min(1.0f, Constant.MainAnyScale + TSingleton<Account>.Instance.GameLevel.Value.CurStageIndex * Constant.HardScaleFactorPer);
                rForceMovePlayer.ForceMoveSpeed *= hardRate;
            }

            // Recorded so that OnPlayerDied can credit the victim's score to the last actor that
            // hit it.
            rForceMovePlayer.LastColliderPlayer = rColliderPlayer;
            rForceMovePlayer.HitScaleTime = Time.time + Constant.HitScaleTime;

            rForceMovePlayer.OnCollider.SafeExecute();
            return hitArses;
        }

        #region 关卡处理代码
        /// <summary>
        /// 构造关卡
        /// </summary>
        protected override void OnBuildStages()
        {
            // Only these two stages are registered, loading assets and then initializing data.
            AddGameStage(GameStageState.LoadAssets, new StageTask_LoadAssets(this));
            AddGameStage(GameStageState.InitData, new StageTask_InitData(this));
        }

        public class StageTask_LoadAssets : StageTask
        {
            public GameMode_World GameMode;

            public StageTask_LoadAssets(GameMode_World rGameMode)
            {
                GameMode = rGameMode;
            }

            protected override bool OnInit()
            {
                name = "LoadAssets";
                GameMode.StageState = GameStageState.LoadAssets;
                return true;
            }

            /// <summary>
            /// The main frame opens first. Initialize, CreateScene and CreateMainPlayer then run in
            /// the order their dependencies need. Any failure is logged and rethrown so the stage
            /// does not finish as if it had succeeded.
            /// </summary>
            protected async override Task OnRun_Async()
            {
                try
                {
                    // 打开主界面
                    await TSingleton<ViewManager>.Instance.OpenAsync("KNMainFrame", View.State.Fixing);

                    GameMode.Initialize();
                    await GameMode.CreateScene();
                    await GameMode.CreateMainPlayer();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    throw;
                }
            }
        }

        public class StageTask_InitData : StageTask
        {
            public GameMode_World GameMode;

            public StageTask_InitData(GameMode_World rGameMode)
            {
                GameMode = rGameMode;
            }

            protected override bool OnInit()
            {
                name = "InitData";
                GameMode.StageState = GameStageState.InitData;
                return true;
            }

            /// <summary>
            /// Runs after loading. It hides the loading screen, sets the state again and announces
            /// that initialization is complete.
            /// </summary>
            protected async override Task OnRun_Async()
            {
                await base.OnRun_Async();
                GameLoading.Instance.Hide();
                GameMode.StageState = GameStageState.InitData;
                Debug.Log("GameStage -- Init data complete.");
                TSingleton<EventManager>.Instance.Distribute(FrameEventType.SogoGameInitComplete);
            }
        }
        #endregion

    }
}
