using System.Threading.Tasks;
using Knight.Core;
using Knight.Framework.TypeResolve;
using UnityEngine;

namespace Game.Core
{
    /// <summary>
    /// Starts the game logic after the hot update: creates "Game.GameLogicManager" through the
    /// type resolver, drives its Update every frame, then awaits its Initialize.
    /// </summary>
    public class GameMainLogic : TSingleton<GameMainLogic>
    {
        private IGameLogicManager mLogicManager;

        private GameMainLogic() { }

        public async Task Initialize()
        {
            mLogicManager = TSingleton<TypeResolveManager>.Instance.Instantiate("Game.GameLogicManager") as IGameLogicManager;
            if (mLogicManager == null)
            {
                Debug.LogError("Cannot create Game.GameLogicManager.");
                return;
            }
            // The driver exists before Initialize starts, so Update already runs during the load.
            GameObject rDriverGo = new GameObject("__game_main_logic");
            rDriverGo.AddComponent<GameMainLogicDriver>().LogicManager = mLogicManager;
            await mLogicManager.Initialize();
        }
    }

    /// <summary>
    /// Calls the logic manager's Update once a frame.
    /// </summary>
    internal class GameMainLogicDriver : MonoBehaviour
    {
        public IGameLogicManager LogicManager;

        private void Update()
        {
            if (LogicManager != null)
            {
                LogicManager.Update();
            }
        }
    }
}
