/*
 * Game-side logic entry. Initialize sets up views, sound and the effect pool, then StartAsync
 * loads the font, config tables, atlases, effects and sounds in sequence. After that it registers
 * localization, creates ads, initializes the account and level managers, and finally builds the
 * world. Update drives the views, world, ads and debug keys each frame.
 */
using Game.Core;
using Knight.Core;
using Knight.Framework;
using Knight.Framework.AssetBundles;
using Knight.Framework.Game;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using Knight.Framework.Net;
using Knight.Framework.TypeResolve;
using Game.Net;
using Knight.Core.WindJson;
namespace Game
{
    public class GameLogicManager : IGameLogicManager
    {
        DebugSence DebugSenceMgr;

        public async Task Initialize()
        {
            TSingleton<ViewManager>.Instance.Initialize();
            Knight.Framework.Sound.SoundManager.Instance.Initialize();
            TSingleton<EffectPool>.Instance.Initialize();

            // Created before the first await, so the field is already set when initialization
            // yields.
            DebugSenceMgr = new DebugSence();

            await StartAsync();
            Debug.Log("End hotfix init...");
        }

        // 热更新完成后进入该方法.
        async Task StartAsync()
        {
            await LoadFont();

            await TSingleton<RofManager>.Instance.Initialize("game/rofconfig.ab");

            await TSingleton<UIAtlasManager>.Instance.Load_Async("game/ui/atlas_config.ab");

            await TSingleton<EffectAssetLoader>.Instance.Load("game/effect.ab");

            await TSingleton<SoundAssetLoader>.Instance.Load("game/sound.ab");

            // Registered only after RofManager has loaded, because GameLocalization reads its
            // strings from it.
            LocalizationManager.Instance.Initialize(new GameLocalization());

            // An ads failure is logged rather than rethrown, so the rest of startup still runs.
            try
            {                
                TSingleton<AdsManager>.Instance.CreateAds();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            TSingleton<Account>.Instance.Initialize();
            TSingleton<GameLevelManager>.Instance.Initialize();

            // The account and level managers are initialized above before the world is built here.
            GameLoading.Instance.StartLoading(1, LocalizationManager.Instance.GetMultiLanguage(60));
            await TSingleton<World>.Instance.Initialize();
        }

        public void Update()
        {
            TSingleton<ViewManager>.Instance.Update();
            TSingleton<World>.Instance.Update(Time.deltaTime);
            TSingleton<AdsManager>.Instance.Update();
            DebugSenceMgr.PreOrNextGameScence();
        }

        async Task LoadFont()
        {
            // 默认字体。
            var rABLoader = await ABLoader.Instance.LoadAsset("game/ui/font/syht.ab", "syht", ABPlatform.Instance.IsSumilateMode_GUI());
            // The font is applied only if the bundle returned an asset and that asset is a Font;
            // otherwise texts keep their current font.
            if (rABLoader.Asset != null)
            {
                var rFont = rABLoader.Asset as Font;
                if (rFont != null)
                {
                    // Passing true also collects Text components on inactive objects.
                    Text[] rTexts = UIRoot.Instance.GlobalsRoot.GetComponentsInChildren<Text>(true);
                    for (int i = 0; i < rTexts.Length; ++i)
                    {
                        rTexts[i].font = rFont;
                    }
                }
            }
        }
    }
}
