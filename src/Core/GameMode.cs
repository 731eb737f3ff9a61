using System;
using System.Collections.Generic;

namespace Game.Core
{
    /// <summary>
    /// A way of playing: builds its stage tasks, and is updated and destroyed by its owner.
    /// GetCurrentMode points at the mode whose stages GameStageManager builds.
    /// </summary>
    public class GameMode
    {
        public static Func<GameMode> GetCurrentMode;

        /// <summary>
        /// The stage tasks in the order they were added.
        /// </summary>
        internal List<StageTask> Stages = new List<StageTask>();

        public void Destroy()
        {
            OnDestroy();
        }

        public void Update(float fDeltaTime)
        {
            OnUpdate(fDeltaTime);
        }

        internal void BuildStages()
        {
            Stages.Clear();
            OnBuildStages();
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnUpdate(float fDeltaTime)
        {
        }

        protected virtual void OnBuildStages()
        {
        }

        protected void AddGameStage(GameStageState eState, StageTask rTask)
        {
            rTask.State = eState;
            Stages.Add(rTask);
        }
    }
}
