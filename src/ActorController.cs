/*
 * Holds the movement and scaling steps shared by the player and enemy controllers. Initialize
 * stores the actor and then calls OnInitialize. Update skips work while the actor or avatar is
 * missing, then calls OnUpdate, where each subclass composes the protected steps in its own order.
 * Those steps are: height correction against the Road layer or gravity, a decaying collision push,
 * a forward move scaled by score, and turning toward a target yaw. The public CalcScale also
 * commits the actor's pending score.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Knight.Core;
using Knight.Framework;
using Knight.Framework.Input;

namespace Game
{
    public class ActorController
    {
        protected Actor mActor;

        /// <summary>
        /// A single hit buffer is reused by every raycast in CalcActorHeight.
        /// </summary>
        protected RaycastHit mRayCastHit;

        public void Initialize(Actor rActor)
        {
            mActor = rActor;
            OnInitialize();
        }

        public void Update(float fDeltaTime)
        {
            if (mActor == null || mActor.AvatarGo == null)
            {
                return;
            }

            OnUpdate(fDeltaTime);
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnUpdate(float fDeltaTime)
        {
        }

        /// <summary>
        /// 计算角色碰撞高度.
        /// </summary>
        /// <param name="fDeltaTime"></param>
        protected void CalcActorHeight(float fDeltaTime)
        {
            Vector3 rPos = mActor.AvatarGo.transform.position;

            int nRoadLayerMask = 1 << LayerMask.NameToLayer("Road");
            // The ray starts 3 units above the avatar and reaches 100 units down. A hit snaps the
            // avatar 0.1 below the road surface; a miss applies gravity, which eventually triggers
            // the fall check in Actor.Update.
            if (Physics.Raycast(rPos + Vector3.up * 3, Vector3.down, out mRayCastHit, 100, nRoadLayerMask))
            {
                mActor.AvatarGo.transform.position = mRayCastHit.point - Vector3.up * 0.1f;
            }
            else
            {
                //重力.
                mActor.AvatarGo.transform.position += Vector3.down * Constant.BaseGravity * fDeltaTime * 10f;
            }
        }

        /// <summary>
        /// 移动.
        /// </summary>
        /// <param name="fDeltaTime"></param>
        protected void MoveForce(float fDeltaTime)
        {
            //检测碰撞后散开.
            mActor.AvatarGo.transform.localPosition += mActor.ForceMoveDirection * mActor.ForceMoveSpeed * fDeltaTime * 10f;
            // The push moves the avatar before its speed decays, so the last frame of a push still
            // moves it.
            mActor.ForceMoveSpeed -= Constant.HitSpeedDecay * fDeltaTime * 10f;

            //额外减速.
            if (mActor.IsHitArses && Vector3.Angle(mActor.AvatarGo.transform.forward, mActor.ForceMoveDirection) >= 180 - Constant.HitArsesForwardCondationAngle / 2)
            {
                mActor.ForceMoveSpeed -= Constant.HitArsesForwardDecay * fDeltaTime * 10f;
            }

            //强制运动衰减到一定值后停止,恢复正常状态.
            if (mActor.ForceMoveSpeed <= 0)
            {
                mActor.ForceMoveDirection = Vector3.zero;
                mActor.ForceMoveSpeed = 0;
                mActor.SmokeEffect.Stop();
                mActor.SmokeEffect.gameObject.SetActive(false);

                //角色碰撞后,恢复跑步动画.
                mActor.PlayRunAnim();

                mActor.IsHitArses = false;
            }
        }

        /// <summary>
        /// 基础移动.
        /// </summary>
        /// <param name="fDeltaTime"></param>
        protected void MoveBase(float fDeltaTime)
        {
            // For example, with factor 1, BaseMoveSpeed 2, ScoreToMoveSpeed 0.5 and Score 3, the
            // speed is 1 × (2 + 2 × 0.5) = 3, applied as 3 × deltaTime × 10 along the avatar's
            // forward vector.
            float fBaseMoveSpeed = mActor.MoveSpeedFactor * (Constant.BaseMoveSpeed + (mActor.Score - 1) * Constant.ScoreToMoveSpeed);

            //默认向前行走.
            Vector3 rBaseMoveDirection = mActor.AvatarGo.transform.forward;

            //位移.
            mActor.Move(fBaseMoveSpeed * rBaseMoveDirection * fDeltaTime * 10f);
        }

        /// <summary>
        /// 计算角色对象缩放.
        /// </summary>
        public float CalcScale()
        {
            //受击缩放.
            float fHitZoom = 0;
            // HitScaleTime is an absolute Time.time deadline, and the hit zoom grows from 0 to 0.2
            // as the deadline nears. For example, with Constant.HitScaleTime 0.5 and 0.3 left, t
            // is (0.5 - 0.3) / 0.5 = 0.4, giving a zoom of 0.08.
            if (mActor.HitScaleTime > Time.time)
            {
                fHitZoom = Mathf.Lerp(0, 0.2f, (Constant.HitScaleTime - (mActor.HitScaleTime - Time.time)) / Constant.HitScaleTime);
            }
            
            //加分缩放
            float fScoreZoom = 0;
            if (mActor.NewScoreTime > Time.time)
            {
                // This is the fraction of the score-growth window already elapsed; OverShoot eases
                // the scale offset from the old score's value to the new score's value.
                float fScaleTimeFraction = (Constant.ScoreToScaleTime - (mActor.NewScoreTime - Time.time)) / Constant.ScoreToScaleTime;
                fScoreZoom = UtilTool.OverShoot(fScaleTimeFraction, (mActor.Score - 1) * Constant.ScoreToScale, (mActor.NewScore - 1) * Constant.ScoreToScale);
            }
            else
            {
                // Once the deadline passes, Score takes NewScore here, so CalcScale must keep
                // being called for a pending score to take effect.
                mActor.Score = mActor.NewScore;
                fScoreZoom = (mActor.Score - 1) * Constant.ScoreToScale;
            }

            return 1 + fScoreZoom + fHitZoom;
        }

        /// <summary>
        /// Turns the yaw toward TargetYaw by a fixed step each frame, and snaps to the target when
        /// within one step.
        /// </summary>
        protected void AIAutoRatation()
        {
            if (mActor.NeedAutoRotate == false)
            {
                return;
            }

            float fTargetValue = mActor.TargetYaw;
            float fRotationYValue = mActor.AvatarGo.transform.localEulerAngles.y;

            // This handles wrap-around. For example, with the yaw at 350 and the target at 10, the
            // difference of 340 exceeds 180, so the target becomes 370 and the avatar turns
            // forward through 360 instead of back through 180.
            if (Math.Abs(fRotationYValue - mActor.TargetYaw) > 180)
            {
                //角度边界问题.
                if (fRotationYValue < fTargetValue)
                {
                    fRotationYValue += 360;
                }
                else
                {
                    fTargetValue += 360;
                }
            }

            // The same constant serves as both the snap threshold and the step size.
            if (Mathf.Abs(fTargetValue - fRotationYValue) < Constant.AILookRotationTime)
            {
                Vector3 rTempLocalEuler = mActor.AvatarGo.transform.localEulerAngles;
                rTempLocalEuler.y = mActor.TargetYaw;
                mActor.AvatarGo.transform.localEulerAngles = rTempLocalEuler;
                mActor.TargetYaw = 0.0f;
                mActor.NeedAutoRotate = false;
            }
            else
            {
                //选择方向插值.
                Vector3 rTempLocalEuler = mActor.AvatarGo.transform.localEulerAngles;
                if (fTargetValue > fRotationYValue)
                {
                    rTempLocalEuler.y += Constant.AILookRotationTime * Time.deltaTime * 10f;
                }
                else
                {
                    rTempLocalEuler.y -= Constant.AILookRotationTime * Time.deltaTime * 10f;
                }
                mActor.AvatarGo.transform.localEulerAngles = rTempLocalEuler;
            }
        }
    }
}
