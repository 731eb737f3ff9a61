/*
 * Defines the states AIProperty switches between. The base holds the owning AIProperty and
 * provides empty Start, End and Update hooks. Walk and Target each forward every Update to one
 * AIProperty method, while Danger acts once in Start.
 */
using UnityEngine;
using Knight.Core;

namespace Game
{
    public class AIStateBase
    {
        protected AIProperty mAIProperty;

        public AIStateBase(AIProperty rAIProperty)
        {
            mAIProperty = rAIProperty;
        }

        public virtual void Start() { }
        public virtual void End() { }
        public virtual void Update(float fDeltaTime) { }
    }

    public class AIStateWalk : AIStateBase
    {
        public AIStateWalk(AIProperty rAIProperty)
            : base(rAIProperty)
        {
        }

        public override void Update(float fDeltaTime)
        {
            mAIProperty.TakeAWalk();
        }
    }

    public class AIStateTarget : AIStateBase
    {
        public AIStateTarget(AIProperty rAIProperty)
            : base(rAIProperty)
        {
        }

        public override void Update(float fDeltaTime)
        {
            mAIProperty.MoveToTarget();
        }
    }

    public class AIStateDanger : AIStateBase
    {
        public AIStateDanger(AIProperty rAIProperty)
            : base(rAIProperty)
        {

        }

        /// <summary>
        /// Turns toward the nearest node using the longer board delay, then hands over to a random
        /// Walk or Target state, so Danger does not stay current once a node exists.
        /// </summary>
        public override void Start()
        {
            PathLink rMinPath = mAIProperty.SearchMinDistancePoint();
            if (rMinPath == null) { return; }

            float fSceneScale = World.Instance.GameMode.StageScale;
            mAIProperty.RandMoveToDirection(rMinPath.Position * fSceneScale, false,
                Constant.AICondationSceneBoardSpaceTimeMin, Constant.AICondationSceneBoardSpaceTimeMax);

            mAIProperty.DoNextState(AIState.Rand);
        }
    }
}
