/*
 * Steers one computer-controlled actor by switching between wander, chase and return-to-bounds
 * states and turning their choices into a target yaw. Under free control, Update does nothing
 * without path nodes and requests Danger when the actor stands outside every node sphere.
 * Otherwise it rerolls Walk or Target on a timer and ticks the current state; without free control
 * the actor turns against ForceMoveDirection. The states call back into TakeAWalk, MoveToTarget
 * and RandMoveToDirection. RandMoveToDirection sets mNextTime, the earliest time of the next
 * steering decision.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Knight.Core;

namespace Game
{
    public class AIProperty
    {
        private Actor mActor;
        private AIStateBase mCurState;
        private Dict<AIState, AIStateBase> mStates;
        private float mNextStateTime;

        /// <summary>
        /// Both steering methods return early until this time, and Update compares it with the
        /// out-of-bounds limits.
        /// </summary>
        private float mNextTime;
        private Actor mLastColliderPlayer;
        private float mLastColliderTimer;
        private PathLink mTakeAWalk_TargetPath;

        public void Initialize(Actor rActor)
        {
            mActor = rActor;
            mStates = new Dict<AIState, AIStateBase>();
            mStates.Add(AIState.Walk, new AIStateWalk(this));
            mStates.Add(AIState.Target, new AIStateTarget(this));
            mStates.Add(AIState.Danger, new AIStateDanger(this));

            DoNextState(AIState.Rand);
        }

        public void Update(float fDeltaTime)
        {
            // The collision timer restarts only when the partner changes, not on repeat hits by
            // the same actor.
            if (mLastColliderPlayer != mActor.LastColliderPlayer)
            {
                mLastColliderPlayer = mActor.LastColliderPlayer;
                mLastColliderTimer = Time.time;
            }

            if (Constant.FreeControl)
            {
                // 如果啥都搜不到，就先别动了.
                PathLink rMinPath = SearchMinDistancePoint();
                if (rMinPath == null) { return; }

                if (!IsInside())
                {
                    // 超出场景范围.
                    if (mNextTime - Time.time > Constant.AICondationSceneBoardSpaceTimeMax || mNextTime <= Time.time)
                    {
                        // Danger sets mNextTime within the board range and rerolls the state
                        // itself, so it fires again only once that wait expires.
                        DoNextState(AIState.Danger);
                    }
                }
                else
                {
                    if (Time.time > mNextStateTime)
                    {
                        DoNextState(AIState.Rand);
                    }

                    if (mCurState != null)
                    {
                        mCurState.Update(fDeltaTime);
                    }
                }
            }
            else
            {
                RandMoveToDirection(mActor.AvatarGo.transform.localPosition - mActor.ForceMoveDirection * 2.0f, false);
            }
        }

        public void DoNextState(AIState rNextState)
        {
            mNextStateTime = Time.time + UnityEngine.Random.Range(Constant.AIStateTimeMin, Constant.AIStateTimeMax);

            AIStateBase rNextStatus = null;
            if (rNextState == AIState.Rand)
            {
                // A factor of 0.3 picks Walk about 30% of the time and Target otherwise.
                float fRate = UnityEngine.Random.Range(0.0f, 1.0f);
                if (fRate < Constant.AIWalkRandomFactor)
                {
                    rNextStatus = mStates[AIState.Walk];
                }
                else
                {
                    rNextStatus = mStates[AIState.Target];
                }
            }
            else
            {
                rNextStatus = mStates[rNextState];
            }
            // Danger's Start calls DoNextState again, so after such a call the current state is
            // Walk or Target. The target node is reset only after that nested call returns.
            if (mCurState != null) { mCurState.End(); }
            mCurState = rNextStatus;
            mCurState.Start();

            mTakeAWalk_TargetPath = null;
        }


        public void MoveToTarget()
        {
            if (mNextTime > Time.time) { return; }

            // The last collider is skipped only if it ties or outscores this actor and hit it
            // under 3 seconds ago; a lower scorer is chased at once.
            Actor rExcludedActor = mActor.LastColliderPlayer;
            if (rExcludedActor != null && rExcludedActor.Score < mActor.Score)
            {
                rExcludedActor = null;
            }
            else
            {
                rExcludedActor = Time.time - mLastColliderTimer > 3.0f ? null : mActor.LastColliderPlayer;
            }

            Actor rMinPlayer = SearchMinDistancePlayer(rExcludedActor);
            if (rMinPlayer != null)
            {
                RandMoveToDirection(rMinPlayer.AvatarGo.transform.position, false, 0, 0, true);
            }
        }


        public void TakeAWalk()
        {
            Actor rMinPlayer = SearchMinDistancePlayer();
            // Walk yields to Target when the nearest other player is the main player and has a
            // lower score.
            if (rMinPlayer != null && rMinPlayer == World.Instance.GameMode.MainPlayer && rMinPlayer.Score < mActor.Score)
            {
                DoNextState(AIState.Target);
                return;
            }

            if (mNextTime > Time.time) { return; }

            // A new random node, possibly the same one, is drawn when none is set or the actor is
            // within CalcScale() of it.
            if (mTakeAWalk_TargetPath == null ||
                Vector3.Distance(mTakeAWalk_TargetPath.Position * World.Instance.GameMode.StageScale, mActor.AvatarGo.transform.position) <= mActor.CalcScale())
            {
                List<PathLink> rLinks = World.Instance.GameMode.AIPath.Links;
                mTakeAWalk_TargetPath = rLinks[UnityEngine.Random.Range(0, rLinks.Count)];
            }

            if (mTakeAWalk_TargetPath != null)
            {
                RandMoveToDirection(mTakeAWalk_TargetPath.Position * World.Instance.GameMode.StageScale, true);
            }
        }

        public bool IsInside()
        {
            List<PathLink> rLinks = World.Instance.GameMode.AIPath.Links;
            float fSceneScale = World.Instance.GameMode.StageScale;
            foreach (PathLink rLink in rLinks)
            {
                if (Vector3.Distance(mActor.AvatarGo.transform.position, rLink.Position * fSceneScale) < rLink.Radius * fSceneScale)
                {
                    return true;
                }
            }

            return false;
        }

        private Vector3 FixVec3(Vector3 v)
        {
            return Vector3.Normalize(new Vector3(-v.x, 0, v.z));
        }

        public void RandMoveToDirection(Vector3 rTargetPosition, bool bAllowRand, float fNextTimeMin = 0, float fNextTimeMax = 0, bool bAllowPath = false)
        {
            if (bAllowPath)
            {
                // A non-empty result has at least two points, so index 1 is the waypoint after the
                // start; the target's height is kept.
                List<Vector3> rPaths = World.Instance.GameMode.AIPath.SearchPath(mActor.AvatarGo.transform.position, rTargetPosition);
                if (rPaths.Count > 0)
                {
                    rTargetPosition = new Vector3(rPaths[1].x, rTargetPosition.y, rPaths[1].z);
                }
            }

            Vector3 rTargetOffset = rTargetPosition - mActor.AvatarGo.transform.position;
            Quaternion q = Quaternion.LookRotation(rTargetOffset.normalized, Vector3.up);

            if (bAllowRand)
            {
                // The int overload gives whole degrees from -90 to 89.
                float fAngle = UnityEngine.Random.Range(-90, 90);
                Quaternion q2 = Quaternion.AngleAxis(fAngle, Vector3.up);
                q = q * q2;
            }

            Vector3 rEuler = q.eulerAngles;
            mActor.TargetYaw = rEuler.y % 360;
            mActor.NeedAutoRotate = true;
            // A zero bound falls back to its constant; bounds 1 and 3 with a roll of 0.25 give a
            // wait of 1.5s.
            mNextTime = Time.time + Mathf.Lerp(fNextTimeMin == 0 ? Constant.AICondationSpaceTimeMin : fNextTimeMin, fNextTimeMax == 0 ? Constant.AICondationSpaceTimeMax : fNextTimeMax, UnityEngine.Random.Range(0.0f, 1.0f));
        }

        /// <summary>
        /// The first candidate seeds the search, and a later one must be strictly closer to replace
        /// it. A lone null argument excludes nothing, and null is returned when no other player
        /// remains.
        /// </summary>
        private Actor SearchMinDistancePlayer(params Actor[] exclusive)
        {
            Actor rPlayer = null;
            List<Actor> rSearchList = World.Instance.GameMode.Players;
            List<Actor> rExclusiveList = new List<Actor>(exclusive);

            foreach (Actor rTmp in rSearchList)
            {
                if (rTmp == mActor ||
                    rExclusiveList.IndexOf(rTmp) >= 0) { continue; }
                if (rPlayer == null)
                {
                    rPlayer = rTmp;
                    continue;
                }

                if (Vector3.Distance(mActor.AvatarGo.transform.position, rTmp.AvatarGo.transform.position) <
                    Vector3.Distance(mActor.AvatarGo.transform.position, rPlayer.AvatarGo.transform.position))
                {
                    rPlayer = rTmp;
                }
            }

            return rPlayer;
        }

        /// <summary>
        /// Compares StageScale-scaled node positions with no distance cap; returns null only when
        /// there are no nodes.
        /// </summary>
        public PathLink SearchMinDistancePoint()
        {
            List<PathLink> rPoints = World.Instance.GameMode.AIPath.Links;
            float fSceneScale = World.Instance.GameMode.StageScale;
            PathLink rPath = null;
            foreach (PathLink rTmp in rPoints)
            {
                if (rPath == null)
                {
                    rPath = rTmp;
                    continue;
                }

                if (Vector3.Distance(mActor.AvatarGo.transform.position, rTmp.Position * fSceneScale) <
                    Vector3.Distance(mActor.AvatarGo.transform.position, rPath.Position * fSceneScale))
                {
                    rPath = rTmp;
                }
            }

            return rPath;
        }
    }
}
