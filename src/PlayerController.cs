/*
 * Steers the player with a single touch drag. Each update corrects height first. While the actor
 * is alive, it reads touch 0 and turns the avatar toward the drag direction, mapping screen x to
 * world x and screen y to world z. Movement runs only while alive and in GameStarting, but scale
 * is recalculated every frame, even after death.
 */
using System;
using UnityEngine;

using Knight.Core;
using Knight.Framework.Input;

namespace Game
{
    public class PlayerController : ActorController
    {
        private TouchObject mTouchObj;

        /// <summary>
        /// Kept between frames and seeded from the avatar's forward vector, so the heading persists
        /// between drags.
        /// </summary>
        private Vector3 mActorDir;

        private Vector2 mStartTouchPos;

        private Vector2 mCurTouchPos;

        protected override void OnInitialize()
        {
            mActorDir = mActor.AvatarGo.transform.forward;
        }

        protected override void OnUpdate(float fDeltaTime)
        {
            //高度校正.
            CalcActorHeight(fDeltaTime);

            //计算方向
            if (mActor.IsDied == false)
            {
                CalcTouchDirection();
            }

            if (mActor.IsDied == false &&
                TSingleton<World>.Instance.GameMode.StageState == GameStageState.GameStarting)
            {
                //移动.
                MoveForce(fDeltaTime);
                MoveBase(fDeltaTime);
            }

            //计算缩放
            mActor.AvatarGo.transform.localScale = Vector3.one * CalcScale();
        }

        protected void CalcTouchDirection()
        {
            mTouchObj = TouchInput.Instance.GetTouch(0);
            if (mTouchObj == null)
            {
                return;
            }

            if (mTouchObj.phase == TouchPhase.Began)
            {
                mStartTouchPos = mTouchObj.position;
                mCurTouchPos = mTouchObj.position;
            }
            else if (mTouchObj.phase == TouchPhase.Moved)
            {
                mCurTouchPos = mTouchObj.position;
            }

            // The drag is measured from the touch start, not from the last frame, so a finger held
            // off-center keeps its heading. For example, a start of (100, 100) and a current
            // position of (100, 160) give (0, 60), which faces world +z once it exceeds
            // ControlMin.
            Vector2 rDir = mCurTouchPos - mStartTouchPos;
            if (rDir.magnitude < Constant.ControlMin)
            {
                return;
            }

            // A drag that lies exactly on one axis turns the actor along that axis too.
            if (rDir.x != 0 || rDir.y != 0)
            {
                mActorDir.x = rDir.x;
                mActorDir.z = rDir.y;
                mActorDir.Normalize();
            }

            mActor.AvatarGo.transform.forward = mActorDir;
        }
    }
}
