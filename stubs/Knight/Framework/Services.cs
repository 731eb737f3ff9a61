// Replacement for the Knight framework: localization, loading screen, saved tables, object pool and curve holder.
using System;
using System.Collections.Generic;
using System.IO;
using Knight.Core;
using Knight.Core.WindJson;
using UnityEngine;

namespace Knight.Framework
{
    /// <summary>
    /// The game's source of localized texts.
    /// </summary>
    public interface ILocalization
    {
        string GetMultiLanguage(int nID);
    }

    /// <summary>
    /// Localized text by id; before Initialize the id's digits stand in for the text.
    /// </summary>
    public class LocalizationManager : TSingleton<LocalizationManager>
    {
        private ILocalization mLocalization;

        private LocalizationManager()
        {
        }

        public void Initialize(ILocalization rLocalization)
        {
            mLocalization = rLocalization;
        }

        public string GetMultiLanguage(int nID)
        {
            return mLocalization != null ? mLocalization.GetMultiLanguage(nID) : nID.ToString();
        }
    }

    /// <summary>
    /// The loading screen: shows its progress text and hides, one line each.
    /// </summary>
    public class GameLoading : TSingleton<GameLoading>
    {
        public LoadingView_Knight LoadingView { get; set; }

        private GameLoading()
        {
        }

        public void StartLoading(float fProgress, string rText)
        {
            Console.WriteLine("[Loading] " + rText);
        }

        public void Hide()
        {
            Console.WriteLine("[Loading] hide");
        }
    }

    /// <summary>
    /// The loading view GameLoading draws on.
    /// </summary>
    public class LoadingView_Knight : TSingleton<LoadingView_Knight>
    {
        private LoadingView_Knight()
        {
        }
    }

    /// <summary>
    /// Keeps the named save tables and loads them together.
    /// </summary>
    public class DataStorageManager : TSingleton<DataStorageManager>
    {
        private readonly List<DataStorageTable> mTables = new List<DataStorageTable>();

        private DataStorageManager()
        {
        }

        public void Initialize()
        {
            mTables.Clear();
        }

        public void AddTable(string rName, DataStorageTable rTable)
        {
            rTable.Name = rName;
            mTables.Add(rTable);
        }

        public void LoadAll()
        {
            foreach (DataStorageTable rTable in mTables)
            {
                rTable.Load();
            }
        }
    }

    /// <summary>
    /// A save table stored as one JSON file &lt;Application.persistentDataPath&gt;/&lt;Name&gt;.json.
    /// </summary>
    public abstract class DataStorageTable
    {
        public string Name { get; internal set; }

        protected string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, Name + ".json"); }
        }

        public abstract void Load();

        public abstract void Save();
    }

    /// <summary>
    /// A save table holding one value of T (a new T when nothing was saved).
    /// </summary>
    public class TDataStorageTable<T> : DataStorageTable where T : new()
    {
        public T Value { get; set; } = new T();

        public override void Load()
        {
            Value = new T();
            if (!File.Exists(FilePath))
            {
                return;
            }
            try
            {
                object rValue = JsonParser.Parse(File.ReadAllText(FilePath)).ToObject(typeof(T));
                if (rValue != null)
                {
                    Value = (T)rValue;
                }
            }
            catch (Exception rException)
            {
                Debug.LogError("Cannot read save " + FilePath + ": " + rException.Message);
            }
        }

        public override void Save()
        {
            if (Name == null)
            {
                Debug.LogError("Save table of " + typeof(T).Name + " was never added to DataStorageManager.");
                return;
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonParser.ToJson(Value));
        }
    }

    /// <summary>
    /// Reuses instances of one prefab: freed objects are deactivated and parked under the parent.
    /// </summary>
    public class GameObjectPool
    {
        private readonly GameObject mParent;
        private readonly GameObject mPrefab;
        private readonly List<GameObject> mFree = new List<GameObject>();
        private readonly List<GameObject> mAll = new List<GameObject>();

        public GameObjectPool(GameObject rParent, GameObject rPrefab, int nInitCount)
        {
            mParent = rParent;
            mPrefab = rPrefab;
            for (int i = 0; i < nInitCount; i++)
            {
                Free(Create());
            }
        }

        private GameObject Create()
        {
            GameObject rGo = UnityEngine.Object.Instantiate(mPrefab);
            mAll.Add(rGo);
            return rGo;
        }

        public GameObject Alloc()
        {
            GameObject rGo = null;
            while (rGo == null && mFree.Count > 0)
            {
                rGo = mFree[mFree.Count - 1];
                mFree.RemoveAt(mFree.Count - 1);
            }
            if (rGo == null)
            {
                rGo = Create();
            }
            rGo.SetActive(true);
            return rGo;
        }

        public void Free(GameObject rGo)
        {
            if (rGo == null || mFree.Contains(rGo))
            {
                return;
            }
            rGo.SetActive(false);
            rGo.transform.SetParent(mParent != null ? mParent.transform : null, false);
            mFree.Add(rGo);
        }

        public void Dispose()
        {
            foreach (GameObject rGo in mAll)
            {
                UtilTool.SafeDestroy(rGo);
            }
            mAll.Clear();
            mFree.Clear();
        }
    }

    /// <summary>
    /// Holds an AnimationCurve on an object so views can bind it.
    /// </summary>
    public class AnimCurve : MonoBehaviour
    {
        public AnimationCurve Curve;
    }
}
