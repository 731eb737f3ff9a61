// Replacement for the Knight framework: asset bundles read from folders under Application.streamingAssetsPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Knight.Core;
using Knight.Core.WindJson;
using Knight.Framework.TypeResolve;
using UnityEngine;

namespace Knight.Framework.AssetBundles
{
    /// <summary>
    /// Platform settings of the asset system; simulate mode (assets straight from the project) is editor-only.
    /// </summary>
    public class ABPlatform : TSingleton<ABPlatform>
    {
        private ABPlatform()
        {
        }

        public Task Initialize()
        {
            return Task.CompletedTask;
        }

        public bool IsSumilateMode_GUI()
        {
            return Application.platform == RuntimePlatform.WindowsEditor;
        }

        public bool IsSumilateMode_Config()
        {
            return Application.platform == RuntimePlatform.WindowsEditor;
        }
    }

    /// <summary>
    /// Hot update of the bundles: a plain stand-in, as its update server cannot be had.
    /// </summary>
    public class ABUpdater : TSingleton<ABUpdater>
    {
        private ABUpdater()
        {
        }

        public Task Initialize()
        {
            Console.WriteLine("[ABUpdater] no update server, bundles are used as shipped");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The result of a bundle load: one asset or all of them (null when missing).
    /// </summary>
    public class ABLoaderRequest
    {
        public UnityEngine.Object Asset;
        public UnityEngine.Object[] AllAssets;
    }

    /// <summary>
    /// Loads bundle X from folder &lt;streamingAssetsPath&gt;/X/: each file is one asset named by its file name
    /// without extension; *.prefab files become GameObject assets, others TextAssets. Cached until UnloadAsset.
    /// </summary>
    public class ABLoader : TSingleton<ABLoader>
    {
        private readonly Dictionary<string, Dictionary<string, UnityEngine.Object>> mBundles = new Dictionary<string, Dictionary<string, UnityEngine.Object>>();

        private ABLoader()
        {
        }

        /// <summary>
        /// bIsSimulate is ignored here and in LoadAllAssets, so every mode reads the same folder
        /// under streamingAssetsPath. The Knight loader instead takes assets straight from the
        /// project when in simulate mode.
        /// </summary>
        public async Task<ABLoaderRequest> LoadAsset(string rABPath, string rAssetName, bool bIsSimulate)
        {
            await Engine.NextFrame();
            ABLoaderRequest rRequest = new ABLoaderRequest();
            string sFolder = BundleFolder(rABPath);
            if (sFolder == null)
            {
                return rRequest;
            }
            foreach (string sFile in AssetFiles(sFolder))
            {
                if (Path.GetFileNameWithoutExtension(sFile) == rAssetName)
                {
                    rRequest.Asset = Load(rABPath, sFile);
                    return rRequest;
                }
            }
            Debug.LogError("Cannot find asset " + rAssetName + " in bundle " + rABPath);
            return rRequest;
        }

        public async Task<ABLoaderRequest> LoadAllAssets(string rABPath, bool bIsSimulate)
        {
            await Engine.NextFrame();
            ABLoaderRequest rRequest = new ABLoaderRequest();
            string sFolder = BundleFolder(rABPath);
            if (sFolder == null)
            {
                return rRequest;
            }
            List<UnityEngine.Object> rAssets = new List<UnityEngine.Object>();
            foreach (string sFile in AssetFiles(sFolder))
            {
                rAssets.Add(Load(rABPath, sFile));
            }
            rRequest.AllAssets = rAssets.ToArray();
            return rRequest;
        }

        /// <summary>
        /// Forgets the bundle's cached assets (assets already handed out stay alive).
        /// </summary>
        public void UnloadAsset(string rABPath)
        {
            mBundles.Remove(rABPath);
        }

        private static string BundleFolder(string rABPath)
        {
            string sFolder = Path.Combine(Application.streamingAssetsPath, rABPath);
            if (!Directory.Exists(sFolder))
            {
                Debug.LogError("Cannot find asset bundle " + rABPath + " (" + sFolder + ")");
                return null;
            }
            return sFolder;
        }

        private static List<string> AssetFiles(string sFolder)
        {
            List<string> rFiles = new List<string>();
            foreach (string sFile in Directory.GetFiles(sFolder))
            {
                if (!Path.GetFileName(sFile).StartsWith("."))
                {
                    rFiles.Add(sFile);
                }
            }
            rFiles.Sort(StringComparer.Ordinal);
            return rFiles;
        }

        private UnityEngine.Object Load(string rABPath, string sFile)
        {
            Dictionary<string, UnityEngine.Object> rCache;
            if (!mBundles.TryGetValue(rABPath, out rCache))
            {
                rCache = new Dictionary<string, UnityEngine.Object>();
                mBundles.Add(rABPath, rCache);
            }
            string sName = Path.GetFileNameWithoutExtension(sFile);
            UnityEngine.Object rAsset;
            if (rCache.TryGetValue(sName, out rAsset) && rAsset != null)
            {
                return rAsset;
            }
            Engine.BeginAsset();
            try
            {
                if (sFile.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase))
                {
                    rAsset = PrefabBuilder.Build(File.ReadAllText(sFile), sName);
                }
                else
                {
                    rAsset = new TextAsset(File.ReadAllBytes(sFile));
                    rAsset.name = sName;
                }
            }
            catch (Exception rException)
            {
                Debug.LogError("Cannot load asset " + sFile + ": " + rException.Message);
                rAsset = null;
            }
            finally
            {
                Engine.EndAsset();
            }
            rCache[sName] = rAsset;
            return rAsset;
        }
    }

    /// <summary>
    /// Builds a GameObject tree from the prefab JSON description (see the contract's "Prefab JSON").
    /// </summary>
    internal static class PrefabBuilder
    {
        internal static GameObject Build(string sText, string sName)
        {
            List<KeyValuePair<Component, JsonNode>> rComponents = new List<KeyValuePair<Component, JsonNode>>();
            GameObject rRoot = BuildNode(JsonParser.Parse(sText), null, sName, rComponents);
            rRoot.name = sName;
            Func<string, Type, object> rResolver = (sPath, rType) => Resolve(rRoot, sPath, rType);
            foreach (KeyValuePair<Component, JsonNode> rPair in rComponents)
            {
                JsonMapper.Fill(rPair.Key, rPair.Value, rResolver);
                FillNullLists(rPair.Key);
            }
            return rRoot;
        }

        private static GameObject BuildNode(JsonNode rNode, GameObject rParent, string sDefaultName, List<KeyValuePair<Component, JsonNode>> rComponents)
        {
            GameObject rGo = new GameObject(rNode["name"] != null ? rNode["name"].AsString : sDefaultName);
            if (rParent != null)
            {
                rGo.transform.SetParent(rParent.transform, false);
            }
            if (rNode["tag"] != null)
            {
                rGo.tag = rNode["tag"].AsString;
            }
            if (rNode["layer"] != null)
            {
                rGo.layer = rNode["layer"].AsInt;
            }
            if (rNode["position"] != null)
            {
                rGo.transform.localPosition = ToVector3(rNode["position"]);
            }
            if (rNode["euler"] != null)
            {
                rGo.transform.localEulerAngles = ToVector3(rNode["euler"]);
            }
            if (rNode["scale"] != null)
            {
                rGo.transform.localScale = ToVector3(rNode["scale"]);
            }
            JsonNode rList = rNode["components"];
            for (int i = 0; rList != null && i < rList.Count; i++)
            {
                string sType = rList[i]["type"] != null ? rList[i]["type"].AsString : null;
                Type rType = TSingleton<TypeResolveManager>.Instance.GetType(sType);
                if (rType == null || !typeof(Component).IsAssignableFrom(rType))
                {
                    Debug.LogError("Prefab " + sDefaultName + ": unknown component type " + sType);
                    continue;
                }
                Component rComp = typeof(Transform).IsAssignableFrom(rType) ? rGo.GetComponent(rType) : null;
                if (rComp == null)
                {
                    rComp = rGo.AddComponent(rType);
                }
                rComponents.Add(new KeyValuePair<Component, JsonNode>(rComp, rList[i]["fields"]));
            }
            rList = rNode["children"];
            for (int i = 0; rList != null && i < rList.Count; i++)
            {
                BuildNode(rList[i], rGo, "GameObject", rComponents);
            }
            if (rNode["active"] != null && !rNode["active"].AsBool)
            {
                rGo.SetActive(false);
            }
            return rGo;
        }

        private static Vector3 ToVector3(JsonNode rNode)
        {
            return new Vector3(rNode[0] != null ? rNode[0].AsFloat : 0f, rNode[1] != null ? rNode[1].AsFloat : 0f, rNode[2] != null ? rNode[2].AsFloat : 0f);
        }

        /// <summary>
        /// The object at a path relative to the root ("" = the root), or its component of the wanted type.
        /// </summary>
        private static object Resolve(GameObject rRoot, string sPath, Type rType)
        {
            Transform rTrans = string.IsNullOrEmpty(sPath) ? rRoot.transform : rRoot.transform.Find(sPath);
            object rResult = null;
            if (rTrans != null)
            {
                rResult = rType == typeof(GameObject) ? (object)rTrans.gameObject : (typeof(Component).IsAssignableFrom(rType) ? rTrans.gameObject.GetComponent(rType) : null);
            }
            if (rResult == null || (rResult is UnityEngine.Object rObj && rObj == null))
            {
                Debug.LogError("Prefab " + rRoot.name + ": no " + rType.Name + " at '" + sPath + "'");
                return null;
            }
            return rResult;
        }

        /// <summary>
        /// As in Unity, a List field of a loaded component is never null.
        /// </summary>
        private static void FillNullLists(Component rComp)
        {
            foreach (FieldInfo rField in rComp.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (rField.GetValue(rComp) == null && !rField.IsInitOnly && JsonMapper.ListElement(rField.FieldType) != null && !rField.FieldType.IsAbstract)
                {
                    rField.SetValue(rComp, Activator.CreateInstance(rField.FieldType));
                }
            }
        }
    }
}
