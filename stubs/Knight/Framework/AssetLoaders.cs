// Replacement for the Knight framework: scene, avatar, effect, sound and atlas loaders on top of ABLoader.
using System.Collections.Generic;
using System.Threading.Tasks;
using Knight.Core;
using Knight.Framework.AssetBundles;
using UnityEngine;

namespace Knight.Framework
{
    /// <summary>
    /// A loaded scene: an instantiated copy of the scene prefab, or null.
    /// </summary>
    public class SceneLoaderRequest
    {
        public GameObject SceneGo;
    }

    /// <summary>
    /// Loads scene prefabs and instantiates them.
    /// </summary>
    public class SceneAssetLoader : TSingleton<SceneAssetLoader>
    {
        private SceneAssetLoader()
        {
        }

        public async Task<SceneLoaderRequest> Load(string rABPath, string rAssetName)
        {
            return new SceneLoaderRequest { SceneGo = await LoadCopy(rABPath, rAssetName) };
        }

        /// <summary>
        /// An instantiated copy of a prefab asset, or null when the asset is missing or no prefab.
        /// </summary>
        internal static async Task<GameObject> LoadCopy(string rABPath, string rAssetName)
        {
            ABLoaderRequest rRequest = await ABLoader.Instance.LoadAsset(rABPath, rAssetName, ABPlatform.Instance.IsSumilateMode_GUI());
            GameObject rPrefab = rRequest.Asset as GameObject;
            return rPrefab != null ? UnityEngine.Object.Instantiate(rPrefab) : null;
        }
    }

    /// <summary>
    /// A loaded avatar: an instantiated copy of the avatar prefab, or null.
    /// </summary>
    public class AvatarLoaderRequest
    {
        public GameObject AvatarGo;
    }

    /// <summary>
    /// Loads avatar prefabs and instantiates them.
    /// </summary>
    public class AvatarAssetLoader : TSingleton<AvatarAssetLoader>
    {
        private AvatarAssetLoader()
        {
        }

        public async Task<AvatarLoaderRequest> Load(string rABPath, string rAssetName)
        {
            return new AvatarLoaderRequest { AvatarGo = await SceneAssetLoader.LoadCopy(rABPath, rAssetName) };
        }
    }

    /// <summary>
    /// Loads every effect prefab of a bundle and hands them out by name.
    /// </summary>
    public class EffectAssetLoader : TSingleton<EffectAssetLoader>
    {
        private readonly Dictionary<string, GameObject> mEffects = new Dictionary<string, GameObject>();

        private EffectAssetLoader()
        {
        }

        public async Task Load(string rABPath)
        {
            ABLoaderRequest rRequest = await ABLoader.Instance.LoadAllAssets(rABPath, ABPlatform.Instance.IsSumilateMode_GUI());
            for (int i = 0; rRequest.AllAssets != null && i < rRequest.AllAssets.Length; i++)
            {
                GameObject rPrefab = rRequest.AllAssets[i] as GameObject;
                if (rPrefab != null)
                {
                    mEffects[rPrefab.name] = rPrefab;
                }
            }
        }

        /// <summary>
        /// The effect prefab (an asset, to be instantiated), or null with an error when not loaded.
        /// </summary>
        public GameObject GetEffect(string rName)
        {
            GameObject rPrefab;
            if (!mEffects.TryGetValue(rName, out rPrefab))
            {
                Debug.LogError("Cannot find effect " + rName);
            }
            return rPrefab;
        }
    }

    /// <summary>
    /// Loads the sound bundle and keeps its clips by name (the sounds themselves are played by SoundManager).
    /// </summary>
    public class SoundAssetLoader : TSingleton<SoundAssetLoader>
    {
        private readonly Dictionary<string, UnityEngine.Object> mClips = new Dictionary<string, UnityEngine.Object>();

        private SoundAssetLoader()
        {
        }

        public async Task Load(string rABPath)
        {
            ABLoaderRequest rRequest = await ABLoader.Instance.LoadAllAssets(rABPath, ABPlatform.Instance.IsSumilateMode_GUI());
            for (int i = 0; rRequest.AllAssets != null && i < rRequest.AllAssets.Length; i++)
            {
                if (rRequest.AllAssets[i] != null)
                {
                    mClips[rRequest.AllAssets[i].name] = rRequest.AllAssets[i];
                }
            }
        }

        /// <summary>
        /// The loaded clip of that name, or null.
        /// </summary>
        internal UnityEngine.Object GetClip(string rName)
        {
            UnityEngine.Object rClip;
            mClips.TryGetValue(rName, out rClip);
            return rClip;
        }
    }

    /// <summary>
    /// Loads the UI atlas configuration bundle.
    /// </summary>
    public class UIAtlasManager : TSingleton<UIAtlasManager>
    {
        private UIAtlasManager()
        {
        }

        public async Task Load_Async(string rABPath)
        {
            await ABLoader.Instance.LoadAllAssets(rABPath, ABPlatform.Instance.IsSumilateMode_GUI());
        }
    }
}
