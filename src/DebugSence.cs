/*
 * Provides debug hotkeys that GameLogicManager polls every frame. D moves to the next level and A
 * to the previous one. Each then destroys and rebuilds the world, broadcasts the restart event and
 * shows a toast.
 */
using UnityEngine;
using Game.Core;
using Knight.Framework.AssetBundles;
using Knight.Framework.TypeResolve;
using Knight.Framework;
using UnityEngine.UI;
using Knight.Core;
using Knight.Core.WindJson;

namespace Game
{
	public class DebugSence
	{
        public void PreOrNextGameScence()
        {
            // GetKeyDown is true only on the frame the key goes down, so each press moves one
            // level; if both keys go down together, D wins because of the else-if.
            if(Input.GetKeyDown(KeyCode.D))
            {
                TSingleton<GameLevelManager>.Instance.JumpToNextLevel();
                // The level changes first, then the world is destroyed before it is initialized,
                // so the rebuild uses the new level.
                TSingleton<World>.Instance.Destroy();
                TSingleton<World>.Instance.Initialize();
                // The restart event goes out after the rebuild, so listeners see the new world.
                TSingleton<EventManager>.Instance.Distribute(GameEvent.KEventGameRestart);
                Toast.Instance.Show("进入下一关", 1f);
            }
            else if(Input.GetKeyDown(KeyCode.A))
            {
                TSingleton<GameLevelManager>.Instance.JumpToPreLevel();
                TSingleton<World>.Instance.Destroy();
                TSingleton<World>.Instance.Initialize();
                TSingleton<EventManager>.Instance.Distribute(GameEvent.KEventGameRestart);
                Toast.Instance.Show("进入上一关", 1f);
            }
        }
	}
}
