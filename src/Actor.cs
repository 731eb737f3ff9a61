/*
 * Ties a hero table row, its avatar row and a loaded avatar GameObject together, and holds the
 * per-round state that the controllers read and write: score, relive count, collision push, death
 * flag and target yaw. Initialize must finish first, because the other members use the AvatarGo
 * and controllers it sets. It looks up the hero and avatar rows, awaits the avatar asset, then
 * sets up a pooled smoke effect. By ActorType it then builds either a PlayerController with a buff
 * manager or an EnemyController with a random name and random cosmetics. Update drives the
 * controller and buff manager and detects a fall below the map. Shadow and halo effects are pooled
 * objects bound to avatar bones by item JSON; they go back to the pool on every refresh and in
 * Destroy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

using Knight.Core;
using Knight.Framework;

namespace Game
{
    public class Actor
    {
        /// <summary>
        /// Hero信息.
        /// </summary>
        public RofAvatarRow AvatarInfo { get; set; }

        /// <summary>
        /// Assigned together with AvatarInfo and AvatarGo only after every lookup and the asset
        /// load succeed, so it stays null when Initialize returns early.
        /// </summary>
        public RofHeroRow HeroInfo { get; set; }

        /// <summary>
        /// 角色对象
        /// </summary>
        public GameObject AvatarGo { get; set; }

        /// <summary>
        /// 角色评分.
        /// </summary>
        public int Score { get; set; }

        /// <summary>
        /// 下一次加分.
        /// </summary>
        public int NewScore { get; set; }

        /// <summary>
        /// 角色复活次数.
        /// </summary>
        public int ReliveCount { get; set; }

        /// <summary>
        /// 角色类型.
        /// </summary>
        public ActorType ActorType { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 强制位移的方向.
        /// </summary>
        public Vector3 ForceMoveDirection { get; set; }

        /// <summary>
        /// 强制移动速度.
        /// </summary>
        public float ForceMoveSpeed { get; set; }

        /// <summary>
        /// Read by MoveForce to add extra decay while the push points roughly backward from the
        /// avatar's facing; MoveForce clears it once the push speed reaches zero.
        /// </summary>
        public bool IsHitArses { get; set; }

        /// <summary>
        /// Holds a PlayerController or an EnemyController, chosen by ActorType in Initialize;
        /// Update skips it while it is null.
        /// </summary>
        private ActorController mActorController;
        /// <summary>
        /// Created only for player actors, so enemies never run buffs; Update skips it when null.
        /// </summary>
        private ActorBuffManager mActorBuffMgr;
        private ActorAnimController mActorAnimController;

        /// <summary>
        /// 最后一次碰撞的角色.
        /// </summary>
        public Actor LastColliderPlayer { get; set; }

        /// <summary>
        /// 加分时间.
        /// </summary>
        public float NewScoreTime { get; set; }

        /// <summary>
        /// 碰撞缩放时间.
        /// </summary>
        public float HitScaleTime { get; set; }

        /// <summary>
        /// Set by Update when the avatar falls below y -5; both controllers stop steering and
        /// moving once it is true.
        /// </summary>
        public bool IsDied { get; set; }

        /// <summary>
        /// Local yaw in degrees that AIAutoRatation turns toward while NeedAutoRotate is true; it
        /// is reset to 0 when reached.
        /// </summary>
        public float TargetYaw { get; set; }

        public bool NeedAutoRotate { get; set; }

        /// <summary>
        /// Multiplies the base speed in MoveBase: it is 1 normally, and ActorBuffManager sets it to
        /// 10 while a boost runs.
        /// </summary>
        public float MoveSpeedFactor { get; set; }

        /// <summary>
        /// Reused buffer for GetScreenPosition; because Vector3 is a struct, callers receive a copy
        /// rather than this field.
        /// </summary>
        private Vector3 mTempPos = Vector3.zero;

        /// <summary>
        /// Taken from the avatar in Initialize and possibly null, in which case UpdateActorMaterial
        /// changes nothing.
        /// </summary>
        private ActorMaterialManager mActorMaterialMgr;

        ///角色特效相关
        public ParticleSystem SmokeEffect { get; set; }

        /// <summary>
        /// 阴影.
        /// </summary>
        public List<GameObject> ShadowEffect { get; set; }

        /// <summary>
        /// 光圈.
        /// </summary>
        public List<GameObject> HaloEffect { get; set; }

        public Action OnCollider { get; set; }

        /// <summary>
        /// Invoked through SafeExecute by Update when a fall is detected, before IsDied is set, so
        /// a handler still sees IsDied as false.
        /// </summary>
        public Action OnDied { get; set; }

        /// <summary>
        /// Each of the three lookup and load steps logs and returns on failure, leaving the actor
        /// without an avatar or controller. For example, a hero ID missing from the table returns
        /// before any asset load starts.
        /// </summary>
        public async Task Initialize(int nHeroID, ActorType rActorType)
        {
            RofHeroRow heroInfo = TSingleton<RofManager>.Instance.RofHeroTable.GetDataByID(nHeroID);
            if (heroInfo == null)
            {
                Debug.LogError(string.Format("Cannot find Hero: {0}.", nHeroID));
                return;
            }

            RofAvatarRow avatarInfo = TSingleton<RofManager>.Instance.RofAvatarTable.GetDataByID(heroInfo.AvatarID);
            if (avatarInfo == null)
            {
                Debug.LogError(string.Format("Cannot find Avatar: {0}.", heroInfo.AvatarID));
                return;
            }

            // The method yields here until the asset arrives, so a caller that does not await
            // Initialize sees an actor whose fields are still unset.
            AvatarLoaderRequest loadData = await TSingleton<AvatarAssetLoader>.Instance.Load(avatarInfo.ABPath, avatarInfo.AssetName);
            if (loadData == null || loadData.AvatarGo == null)
            {
                Debug.LogError(string.Format("Avatar load failed: {0}.", avatarInfo.ID));
                return;
            }

            // The fields are written only after all three steps succeed, so a failed Initialize
            // never leaves a half-filled actor.
            AvatarInfo = avatarInfo;
            HeroInfo = heroInfo;
            AvatarGo = loadData.AvatarGo;
            ActorType = rActorType;
            ForceMoveDirection = Vector3.zero;

            mActorMaterialMgr = AvatarGo.GetComponent<ActorMaterialManager>();

            IsDied = false;
            // Score and NewScore start at 1 because the scale and speed formulas use Score - 1, so
            // a fresh actor has scale 1 and the base speed.
            Score = 1;
            NewScore = 1;
            MoveSpeedFactor = 1.0f;

            //初始化一些数据.
            ShadowEffect = new List<GameObject>();
            HaloEffect = new List<GameObject>();

            //烟雾.
            GameObject smokeGo = TSingleton<EffectPool>.Instance.Alloc("Smoke");
            // The smoke is parented to the avatar and offset by -4 times its forward vector plus
            // 1.2 upward, so it trails behind the avatar.
            smokeGo.transform.parent = AvatarGo.transform;
            smokeGo.transform.localPosition = -4f * AvatarGo.transform.forward + Vector3.up * 1.2f;
            SmokeEffect = smokeGo.GetComponent<ParticleSystem>();
            // It is paused, stopped and deactivated, so it shows only when something activates it;
            // MoveForce stops and hides it again when a push ends.
            SmokeEffect.Pause();
            SmokeEffect.Stop();
            SmokeEffect.gameObject.SetActive(false);

            //角色类型.
            if (ActorType == ActorType.Player)
            {
                //玩家.
                mActorController = new PlayerController();
                // Only the player gets a buff manager, so StartBuff and StopBuff are meant for
                // player actors.
                mActorBuffMgr = new ActorBuffManager(this);
                AvatarGo.name = "Player_" + avatarInfo.ID;
                ReliveCount = Constant.GetGameOverReliveCountNum();

                //初始化角色数据.
                UpdateActorMaterial(TSingleton<Account>.Instance.GameActor.Value.ChosenSkinID);
                UpdateActorShadowEffect(TSingleton<Account>.Instance.GameActor.Value.ChosenShandowID);
                UpdateActorHaloEffect(TSingleton<Account>.Instance.GameActor.Value.ChosenHaloID);
            }
            else if (ActorType == ActorType.Enemy)
            {
                mActorController = new EnemyController();
                AvatarGo.name = "Enemy_" + avatarInfo.ID;
                Name = GetRandomName();

                //敌人初始化
                TSingleton<EventManager>.Instance.Distribute(GameEvent.kEventCreatePlayer, this);

                //随机敌人数据.
                UpdateAIActorMaterialAndEffect();
            }

            // This must come after AvatarGo is assigned, because the constructor reads the
            // Animator from it.
            mActorAnimController = new ActorAnimController(this);

            // The controller is initialized last because PlayerController reads the avatar's
            // forward vector here, and EnemyController builds its AI from the finished actor.
            mActorController.Initialize(this);
        }

        /// <summary>
        /// Makes three independent rolls against the current stage's rates, one each for skin,
        /// shadow and halo. Each item is applied only when its roll is below its rate; for example,
        /// with HasSkinRate 0.3, a roll of 0.25 picks a random entry from Skins. The integer Range
        /// call picks an index from 0 to Count - 1.
        /// </summary>
        private void UpdateAIActorMaterialAndEffect()
        {
            GameSceneManager rGameSceneManager = TSingleton<World>.Instance.GameMode.GameSceneManager;

            //1, Skin.
            float fValue = UnityEngine.Random.Range(0.0f, 1.0f);
            if (fValue < rGameSceneManager.CurStageInfo.HasSkinRate)
            {
                int nTempIdx = UnityEngine.Random.Range(0, rGameSceneManager.Skins.Count);
                UpdateActorMaterial(rGameSceneManager.Skins[nTempIdx]);
            }

            //2, 阴影.
            fValue = UnityEngine.Random.Range(0.0f, 1.0f);
            if (fValue < rGameSceneManager.CurStageInfo.HasShadowRate)
            {
                int nTempIdx = UnityEngine.Random.Range(0, rGameSceneManager.Shadows.Count);
                UpdateActorShadowEffect(rGameSceneManager.Shadows[nTempIdx]);
            }

            //3, 光圈.
            fValue = UnityEngine.Random.Range(0.0f, 1.0f);
            if (fValue < rGameSceneManager.CurStageInfo.HasHaloRate)
            {
                int nTempIdx = UnityEngine.Random.Range(0, rGameSceneManager.Halos.Count);
                UpdateActorHaloEffect(rGameSceneManager.Halos[nTempIdx]);
            }
        }

        /// <summary>
        /// 刷新Actor材质.
        /// </summary>
        public void UpdateActorMaterial(int nSkinItemID)
        {
            // The item's ResName is passed to the material manager, which matches it against its
            // material names.
            RofItemRow rItemData = TSingleton<RofManager>.Instance.RofItemTable.GetDataByID(nSkinItemID);
            // An unknown item ID falls back to "mat_white"; without a material manager nothing is
            // set.
            if (mActorMaterialMgr != null && rItemData != null)
            {
                mActorMaterialMgr.SetMaterial(rItemData.ResName);
            }
            else if (mActorMaterialMgr != null)
            {
                mActorMaterialMgr.SetMaterial("mat_white");
            }
        }

        /// <summary>
        /// 刷新Actor阴影.
        /// </summary>
        public void UpdateActorShadowEffect(int nShadowItemID)
        {
            // First returns every current shadow object to the pool, then rebuilds the list from
            // the item's EffectBind JSON, with one pooled effect per bind entry. An unknown item
            // ID therefore just removes all shadows.
            RofItemRow rShadowData = TSingleton<RofManager>.Instance.RofItemTable.GetDataByID(nShadowItemID);

            //销毁
            if (ShadowEffect != null)
            {
                for (int i = 0; i < ShadowEffect.Count; i++)
                {
                    // The object's name is used as the pool key; it was set to the item's ResName
                    // when the object was allocated.
                    TSingleton<EffectPool>.Instance.Free(ShadowEffect[i].name, ShadowEffect[i]);
                }
            }
            ShadowEffect = new List<GameObject>();

            if (rShadowData != null)
            {
                var jsonNode = Knight.Core.WindJson.JsonParser.Parse(rShadowData.EffectBind);
                var bindData = jsonNode.ToObject<EffectBindData>();
                for (int i = 0; i < bindData.Datas.Count; i++)
                {
                    var rData = bindData.Datas[i];
                    GameObject rEffect = TSingleton<EffectPool>.Instance.Alloc(rShadowData.ResName);
                    ShadowEffect.Add(rEffect);
                    rEffect.name = rShadowData.ResName;
                    TransformFollow rTransFollow = rEffect.ReceiveComponent<TransformFollow>();
                    rTransFollow.IsFollowPos = true;
                    // Each bind entry's Offset is read as three numbers: x, y and z.
                    rTransFollow.PositionOffset = new Vector3(rData.Offset[0], rData.Offset[1], rData.Offset[2]);
                    // A bind entry with NotRot set keeps the effect's rotation independent of its
                    // target.
                    rTransFollow.IsFollowRotate = !rData.NotRot;
                    rTransFollow.IsFollowScale = true;
                    // Scale is stored as a delta from 1; for example, a bind Scale of 0.5 gives a
                    // ScaleOffset of 1.5.
                    rTransFollow.ScaleOffset = 1.0f + rData.Scale;

                    // An empty bind name follows the avatar root. Otherwise the named transform is
                    // searched under the avatar; if it is not found, the error is logged and the
                    // effect stays allocated and listed, but with no Target.
                    if (string.IsNullOrEmpty(rData.Name))
                    {
                        rTransFollow.Target = AvatarGo.transform;
                    }
                    else
                    {
                        Transform target = UtilTool.FindTransform(AvatarGo.transform, rData.Name);
                        if (target == null)
                        {
                            Debug.LogError(rData.Name + " is Null.");
                        }
                        else
                        {
                            rTransFollow.Target = target;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 刷新Actor光圈.
        /// </summary>
        public void UpdateActorHaloEffect(int nHaloItemID)
        {
            // Uses the same free, rebuild and bind steps as UpdateActorShadowEffect, but for the
            // halo list and the halo item.
            RofItemRow rHaloData = TSingleton<RofManager>.Instance.RofItemTable.GetDataByID(nHaloItemID);

            //销毁
            if (HaloEffect != null)
            {
                for (int i = 0; i < HaloEffect.Count; i++)
                {
                    TSingleton<EffectPool>.Instance.Free(HaloEffect[i].name, HaloEffect[i]);
                }
            }
            HaloEffect = new List<GameObject>();

            if (rHaloData != null)
            {
                var jsonNode = Knight.Core.WindJson.JsonParser.Parse(rHaloData.EffectBind);
                var bindData = jsonNode.ToObject<EffectBindData>();
                for (int i = 0; i < bindData.Datas.Count; i++)
                {
                    var rData = bindData.Datas[i];
                    GameObject rEffect = TSingleton<EffectPool>.Instance.Alloc(rHaloData.ResName);
                    HaloEffect.Add(rEffect);
                    rEffect.name = rHaloData.ResName;
                    TransformFollow rTransFollow = rEffect.ReceiveComponent<TransformFollow>();
                    rTransFollow.IsFollowPos = true;
                    rTransFollow.PositionOffset = new Vector3(rData.Offset[0], rData.Offset[1], rData.Offset[2]);
                    rTransFollow.IsFollowRotate = !rData.NotRot;
                    rTransFollow.IsFollowScale = true;
                    rTransFollow.ScaleOffset = 1.0f + rData.Scale;

                    if (string.IsNullOrEmpty(rData.Name))
                    {
                        rTransFollow.Target = AvatarGo.transform;
                    }
                    else
                    {
                        Transform target = UtilTool.FindTransform(AvatarGo.transform, rData.Name);
                        if (target == null)
                        {
                            Debug.LogError(rData.Name + " is Null.");
                        }
                        else
                        {
                            rTransFollow.Target = target;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The smoke is a child of the avatar, so it is handed back to the pool before SafeDestroy
        /// removes the avatar hierarchy. The shadow and halo objects are freed using their names as
        /// pool keys.
        /// </summary>
        public void Destroy()
        {
            //烟雾特效.
            TSingleton<EffectPool>.Instance.Free("Smoke", SmokeEffect.gameObject);

            //销毁阴影.
            for (int i = 0; i < ShadowEffect.Count; i++)
            {
                TSingleton<EffectPool>.Instance.Free(ShadowEffect[i].name, ShadowEffect[i]);
            }

            for (int i = 0; i < HaloEffect.Count; i++)
            {
                TSingleton<EffectPool>.Instance.Free(HaloEffect[i].name, HaloEffect[i]);
            }

            UtilTool.SafeDestroy(AvatarGo);
        }

        /// <summary>
        /// The controller moves the actor before the buff manager updates. A boost that ends this
        /// frame therefore still applies its speed factor to this frame's movement.
        /// </summary>
        public void Update(float fDeltaTime)
        {
            if (mActorController != null)
            {
                mActorController.Update(fDeltaTime);
            }

            if (mActorBuffMgr != null)
            {
                mActorBuffMgr.Update(fDeltaTime);
            }

            //跌落.
            if (AvatarGo.transform.position.y < -5.0f)
            {
                Vector3 rTempPos = AvatarGo.transform.position;
                rTempPos.y = -5.0f;
                AvatarGo.transform.position = rTempPos;
                UtilTool.SafeExecute(OnDied);
                IsDied = true;
            }
        }

        /// <summary>
        /// 角色位移.
        /// </summary>
        /// <param name="rOffset"></param>
        public void Move(Vector3 rOffset)
        {
            // Adds to localPosition; MoveBase passes it an offset already scaled by speed and
            // frame time.
            AvatarGo.transform.localPosition += rOffset;
        }

        /// <summary>
        /// 播放角色奔跑动画.
        /// </summary>
        public void PlayRunAnim()
        {
            // The animation controller is null when Initialize returned early, so both animation
            // calls then do nothing.
            if (mActorAnimController == null)
            {
                return;
            }

            mActorAnimController.Run();
        }

        /// <summary>
        /// 播放角色受击动画.
        /// </summary>
        public void PlayHurtAnim()
        {
            if (mActorAnimController == null)
            {
                return;
            }

            mActorAnimController.Hurt();
        }

        /// <summary>
        /// 计算碰撞面积.
        /// </summary>
        public float GetColliderDistance()
        {
            // The radius grows linearly with Score, not Score - 1 as in the scale formula. For
            // example, with PlayerRadius 1, ScoreToScale 0.1 and Score 5, the radius is 1 × (1 +
            // 0.5) = 1.5.
            return Constant.PlayerRadius * (1 + Constant.ScoreToScale * Score);
        }

        /// <summary>
        /// 两个角色是否碰撞.
        /// </summary>
        /// <param name="rOtherActor"></param>
        public bool Collider(Actor rOtherActor)
        {
            // Uses the full 3D distance between the avatars, height included, and counts touching
            // at exactly the sum of both radii as a hit.
            float dis = Vector3.Magnitude(rOtherActor.AvatarGo.transform.position - AvatarGo.transform.position);
            return dis <= (GetColliderDistance() + rOtherActor.GetColliderDistance());
        }

        /// <summary>
        /// 计算缩放.
        /// </summary>
        public float CalcScale()
        {
            // Delegates to the controller, whose CalcScale also copies NewScore into Score once
            // NewScoreTime has passed.
            return mActorController.CalcScale();
        }

        /// <summary>
        /// 获得角色世界坐标头顶上方2个角色身位的高度.
        /// </summary>
        public Vector3 GetScreenPosition()
        {
            // Without an avatar, x and y of -10000 place the name label far off screen.
            if (AvatarGo == null)
            {
                mTempPos.x = -10000f;
                mTempPos.y = -10000f;
                return mTempPos;
            }

            // The avatar's world position is projected to screen space with the game camera, then
            // mapped into the local space of the name root rectangle using the UI camera.
            Vector3 rScreenPos = TSingleton<World>.Instance.GameMode.MainCamera.WorldToScreenPoint(AvatarGo.transform.position);
            Vector2 result = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(FrameManager.Instance.PlayerNamesRootTrans, rScreenPos, UnityEngine.UI.UIRoot.Instance.UICamera, out result);

            mTempPos.x = result.x;
            // The 80-unit rise in the name root's local space lifts the label above the avatar.
            mTempPos.y = result.y + 80;
            mTempPos.z = 0.0f;

            return mTempPos;
        }

        /// <summary>
        /// 获得随机名字.
        /// </summary>
        public string GetRandomName()
        {
            //名字为【城市名】加后缀.
            //后缀50%概率为普通玩家（Guest_+8位随机数字），否则从两个名字库中随机.
            float fRandomValue = UnityEngine.Random.Range(0.0f, 1.0f);
            // The city is picked uniformly from all rows of the city names table.
            int nRandCityIdx = UnityEngine.Random.Range(0, TSingleton<RofManager>.Instance.RofCityNamesTable.RowNum);
            string rCityName = TSingleton<RofManager>.Instance.RofCityNamesTable.GetDataByRow(nRandCityIdx).Name;

            string rLastName = string.Empty;
            float fPlayerRandValue = UnityEngine.Random.Range(0.0f, 1.0f);
            // The test is strictly greater than 0.5, so the Guest branch wins just under half the
            // time. An example result is 【city】Guest_04718263.
            if (fPlayerRandValue > 0.5f)
            {
                rLastName = "Guest_";
                for (int i = 0; i < 8; i++)
                {
                    // The integer Range excludes the upper bound, so each digit is 0 to 9.
                    rLastName += UnityEngine.Random.Range(0, 10);
                }
            }
            else
            {
                //再生成1个随机数.
                int nRandValue = UnityEngine.Random.Range(0, 2);
                if (nRandValue == 0)
                {
                    int nRandNameIdx = UnityEngine.Random.Range(0, TSingleton<RofManager>.Instance.RofNames1Table.RowNum);
                    rLastName = TSingleton<RofManager>.Instance.RofNames1Table.GetDataByRow(nRandNameIdx).Name;
                }
                else
                {
                    int nRandNameIdx = UnityEngine.Random.Range(0, TSingleton<RofManager>.Instance.RofNames2Table.RowNum);
                    rLastName = TSingleton<RofManager>.Instance.RofNames2Table.GetDataByRow(nRandNameIdx).Name;
                }
            }

            // The result is the city name in 【】 brackets followed directly by the suffix.
            return "【" + rCityName + "】" + rLastName;
        }

        /// <summary>
        /// Forwards to the buff manager, which only player actors have.
        /// </summary>
        public void StartBuff()
        {
            mActorBuffMgr.Start();
        }

        public void StopBuff()
        {
            mActorBuffMgr.Stop();
        }
    }
}
