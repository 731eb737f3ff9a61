/*
 * Runs a timed speed boost for one actor. Start sets MoveSpeedFactor to 10, plays the accelerate
 * sound and attaches a pooled rush effect 2 units behind the avatar. Update counts the elapsed
 * time while the boost runs and calls Stop once mItemSpeedDuration is reached. Stop restores the
 * factor to 1 and returns the effect to the pool.
 */
using UnityEngine;
using Knight.Core;
using Knight.Framework.Sound;

namespace Game
{
    public class ActorBuffManager
    {
        private Actor mActor;

        private bool mIsRunning;

        private float mCurSpeedTime;

        private float mItemSpeedDuration;

        private GameObject mRushEffectGo;

        public ActorBuffManager(Actor rActor)
        {
            mActor = rActor;
            mCurSpeedTime = 0.0f;
            // The boost lasts 0.1 in the same time units as the deltas passed to Update.
            mItemSpeedDuration = 0.1f;
            mIsRunning = false;
        }

        public void Start()
        {
            mCurSpeedTime = 0.0f;
            mIsRunning = true;
            mActor.MoveSpeedFactor = 10;
            SoundManager.Instance.PlayMulti("accelerate");
            // Calling Start during a boost frees the old effect first and restarts the timer, so
            // at most one rush effect exists.
            if (mRushEffectGo != null)
            {
                TSingleton<EffectPool>.Instance.Free("ChongCi_01", mRushEffectGo);
            }
            mRushEffectGo = TSingleton<EffectPool>.Instance.Alloc("ChongCi_01");
            mRushEffectGo.transform.SetParent(mActor.AvatarGo.transform);
            mRushEffectGo.transform.localPosition = new Vector3(0,0, -2);
            mRushEffectGo.transform.localRotation = Quaternion.identity;
            mRushEffectGo.transform.localScale = Vector3.one;
        }

        public void Stop()
        {
            mIsRunning = false;
            mCurSpeedTime = 0.0f;
            mActor.MoveSpeedFactor = 1.0f;
            if (mRushEffectGo != null)
            {
                TSingleton<EffectPool>.Instance.Free("ChongCi_01", mRushEffectGo);
                mRushEffectGo = null;
            }
        }

        public void Update(float fDeltaTime)
        {
            if (mIsRunning == false)
            {
                return;
            }

            // The check runs before the delta is added, so Stop runs one Update after the time is
            // reached. For example, with 0.04 frames the times are 0.04, 0.08 and 0.12, and the
            // boost stops on the fourth running Update.
            if (mCurSpeedTime >= mItemSpeedDuration)
            {
                Stop();
            }

            mCurSpeedTime += fDeltaTime;
        }
    }
}
