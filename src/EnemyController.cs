/*
 * Runs the enemy actor. It builds an AIProperty from the finished actor. Each update it does
 * nothing if the actor has died or the stage is outside GameStarting and GameEnd. Otherwise it
 * runs the AI, then height correction, push, forward move, scale and auto-rotation, in that order.
 */
using UnityEngine;

using Knight.Core;


namespace Game
{
    public class EnemyController : ActorController
    {
        private AIProperty mAIProperty;

        protected override void OnInitialize()
        {
            mAIProperty = new AIProperty();
            mAIProperty.Initialize(mActor);
        }

        protected override void OnUpdate(float fDeltaTime)
        {
            if (mActor.IsDied == true)
            {
                return;
            }

            if (GameStageIsInStartingOrEnd() == false)
            {
                return;
            }

            mAIProperty.Update(fDeltaTime);

            CalcActorHeight(fDeltaTime);

            MoveForce(fDeltaTime);

            MoveBase(fDeltaTime);

            mActor.AvatarGo.transform.localScale = Vector3.one * CalcScale();

            //敌人改变方向.
            AIAutoRatation();
        }

        /// <summary>
        /// Enemies keep moving during GameEnd as well, while PlayerController moves only in
        /// GameStarting.
        /// </summary>
        protected bool GameStageIsInStartingOrEnd()
        {
            return TSingleton<World>.Instance.GameMode.StageState == GameStageState.GameStarting || TSingleton<World>.Instance.GameMode.StageState == GameStageState.GameEnd;
        }
    }
}
