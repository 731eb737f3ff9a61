/*
 * A Unity MonoBehaviour that boots the client. Start caps the frame rate, initializes event,
 * network-event and type-resolution managers, the UI root and the loading view, and the coroutine
 * manager. Start_Async then initializes the asset-bundle platform and the hot-update framework
 * before handing off to GameMainLogic.
 */
using UnityEngine;
using System;
using System.Threading.Tasks;
using Knight.Framework;
using Knight.Framework.Net;
using UnityEngine.UI;
using Knight.Framework.AssetBundles;
using Knight.Core.WindJson;
using Knight.Framework.TypeResolve;
using Game.Core;
using Knight.Core;
using Knight.Framework.Game;

namespace Game
{
    class Init : MonoBehaviour
    {
        async void Start()
        {
            Application.targetFrameRate = 30;
            // 初始化网络事件管理器，在下载版本信息之前就要初始化。
            TSingleton<EventManager>.Instance.Initialize();
            TSingleton<NetworkEventMananger>.Instance.Initialize();
            TSingleton<TypeResolveManager>.Instance.Initialize();
            // Registers the Game assembly so its types can be resolved by name.
            TSingleton<TypeResolveManager>.Instance.AddAssembly("Game");
            UIRoot.Instance.Initialize();
            // The loading view is assigned before the StartLoading call that uses it.
            GameLoading.Instance.LoadingView = LoadingView_Knight.Instance;
            GameLoading.Instance.StartLoading(0.5f, LocalizationManager.Instance.GetMultiLanguage(61));


            TSingleton<CoroutineManager>.Instance.Initialize();

            await Start_Async();
        }

        async Task Start_Async()
        {
            await TSingleton<ABPlatform>.Instance.Initialize();

            // 热更新框架初始化
            await TSingleton<ABUpdater>.Instance.Initialize();

            // Hides the first loading phase and starts a new one for game initialization.
            GameLoading.Instance.Hide();
            GameLoading.Instance.StartLoading(1, LocalizationManager.Instance.GetMultiLanguage(61));

            await GameMainLogic.Instance.Initialize();
            Debug.Log("End init..");
        }
    }
}
