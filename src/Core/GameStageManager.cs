using System.Collections.Generic;
using System.Threading.Tasks;
using Knight.Core;
using UnityEngine;

namespace Game.Core
{
    /// <summary>
    /// Builds the current game mode's stages, initializes them and runs them one after another.
    /// </summary>
    public class GameStageManager : TSingleton<GameStageManager>
    {
        private List<StageTask> mStages = new List<StageTask>();

        private GameStageManager() { }

        public void InitGame()
        {
            // A new list, so a run of an earlier game keeps its own stages.
            mStages = new List<StageTask>();
            GameMode rMode = GameMode.GetCurrentMode != null ? GameMode.GetCurrentMode() : null;
            if (rMode == null)
            {
                Debug.LogError("GameStageManager: there is no current game mode.");
                return;
            }
            rMode.BuildStages();
            mStages.AddRange(rMode.Stages);
        }

        public void StageIntialize()
        {
            for (int i = 0; i < mStages.Count; i++)
            {
                if (!mStages[i].Init())
                {
                    Debug.LogErrorFormat("GameStageManager: stage {0} failed to initialize and is skipped.", mStages[i].State);
                }
            }
        }

        /// <summary>
        /// A stage that throws ends the run; the returned task carries the failure.
        /// </summary>
        public async Task StageRunning()
        {
            List<StageTask> rStages = mStages;
            for (int i = 0; i < rStages.Count; i++)
            {
                if (rStages[i].IsInitialized)
                {
                    await rStages[i].Run();
                }
            }
        }
    }
}
