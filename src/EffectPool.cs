/*
 * Pools effect GameObjects by effect name. The pool for a name is created on its first Alloc from
 * the prefab that EffectAssetLoader returns. Pooled objects sit under one root object. Initialize
 * must run before Alloc or Free (GameLogicManager calls it at startup), and Destroy disposes every
 * pool and the root.
 */
using UnityEngine;
using Knight.Core;
using Knight.Framework;

namespace Game
{
    public class EffectPool : TSingleton<EffectPool>
    {
        GameObject mPoolRootGo;
        Dict<string, GameObjectPool> mEffectPools;

        private EffectPool()
        {
        }

        public void Initialize()
        {
            mEffectPools = new Dict<string, GameObjectPool>();
            mPoolRootGo = UtilTool.CreateGameObject("__effect_pool_root");
            // Parks the root far below the scene so idle pooled effects stay out of view.
            mPoolRootGo.transform.position = new Vector3(0f, -1000f, 0f);
        }

        public GameObject Alloc(string rEffectName)
        {
            GameObjectPool rPool = null;
            if (!mEffectPools.TryGetValue(rEffectName, out rPool))
            {
                GameObject rPrefab = TSingleton<EffectAssetLoader>.Instance.GetEffect(rEffectName);
                rPool = new GameObjectPool(mPoolRootGo, rPrefab, 0);
                mEffectPools.Add(rEffectName, rPool);
            }
            GameObject rEffectGo = rPool.Alloc();
            // Detaches the object from the pool root so it is placed in world space.
            rEffectGo.transform.parent = null;
            return rEffectGo;
        }

        public void Free(string rEffectName, GameObject rEffectGo)
        {
            GameObjectPool rPool = null;
            if (mEffectPools.TryGetValue(rEffectName, out rPool))
            {
                rPool.Free(rEffectGo);
            }
            else
            {
                // Freeing under a name that was never allocated only logs, and the object is left
                // as it is.
                Debug.LogError(string.Format("Cannot find EffectPool: {0}..", rEffectName));
            }
        }

        public void Destroy()
        {
            foreach (var rPair in mEffectPools)
            {
                rPair.Value.Dispose();
            }
            mEffectPools.Clear();
            UtilTool.SafeDestroy(mPoolRootGo);
        }
    }
}
