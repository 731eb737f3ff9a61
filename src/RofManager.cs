/*
 * Loads binary data tables and exposes them through a singleton. RofTable parses one buffer. It
 * skips a 64-byte header, reads the row and column counts, skips the column descriptors, then lets
 * each row type decode itself, indexing rows by ID and by position. RofManager has a property for
 * each table, tagged with ROFPathAttribute. Initialize fills these properties by reflection,
 * either from a local directory named in GameConfig.txt on Windows player builds or from an asset
 * bundle. A table whose asset is not found stays unset, so lookups need Initialize to have
 * finished first.
 */
using UnityEngine;
using System;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Reflection;
using Knight.Core;
using Knight.Core.WindJson;
using Knight.Framework;
using Knight.Framework.AssetBundles;

namespace Game
{
    /// <summary>
    /// Names the asset a table property is built from: the asset's name inside the bundle, or the
    /// file name without extension in local mode.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ROFPathAttribute : Attribute
    {
        public string AssetName;
        public ROFPathAttribute(string rAssetName)
        {
            AssetName = rAssetName;
        }
    }

    /// <summary>
    /// 读表格数据
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RofTable<T> where T : IRofBase, new()
    {
        private int mColNum;
        private int mRowNum;

        /// <summary>
        /// Maps each row's ID to its decoded row.
        /// </summary>
        private Dict<int, T> mIDMap;
        /// <summary>
        /// Maps a 0-based row position in file order to that row's ID.
        /// </summary>
        private Dict<int, int> mRowMap;

        public RofTable(byte[] rTotalBuffer)
        {
            mIDMap = new Dict<int, T>();
            mRowMap = new Dict<int, int>();

            // The first 64 bytes are skipped unread; the row count and the column count follow as
            // big-endian 32-bit values.
            int nOffset = 64;

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(rTotalBuffer, nOffset, 4);
            }

            mRowNum = (int)BitConverter.ToUInt32(rTotalBuffer, nOffset);
            nOffset += 4;

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(rTotalBuffer, nOffset, 4);
            }

            mColNum = (int)BitConverter.ToUInt32(rTotalBuffer, nOffset);
            nOffset += 4;

            //读取col信息
            for (int i = 0; i < mColNum; i++)
            {
                // Each column descriptor is a 1-byte name length, the name bytes, and 2 more
                // bytes; it is skipped without being stored. For example, a length of 4 advances
                // the offset by 7.
                byte nKeyLen = rTotalBuffer[nOffset];
                nOffset += 1 + nKeyLen + 2;
            }

            //读取row信息
            for (int i = 0; i < mRowNum; i++)
            {
                //读取ID
                if (BitConverter.IsLittleEndian)
                {
                    // The ID is only peeked: nOffset is not advanced, and the bytes are flipped
                    // back afterwards so ReadBody finds them in their original order.
                    Array.Reverse(rTotalBuffer, nOffset, 4);
                }

                int nID = (int)BitConverter.ToUInt32(rTotalBuffer, nOffset);

                //读取row值
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(rTotalBuffer, nOffset, 4);
                }

                T rData = new T();
                // ReadBody returns the offset after its row, so rows are parsed strictly in order;
                // a row type that reads the wrong length misaligns every row after it.
                nOffset = rData.ReadBody(rTotalBuffer, nOffset);

                mIDMap.Add(nID, rData);
                mRowMap.Add(i, nID);
            }
        }

        /// <summary>
        /// 行数量
        /// </summary>
        public int RowNum
        {
            get
            {
                return mRowNum;
            }
        }

        /// <summary>
        /// 列数量
        /// </summary>
        public int ColNum
        {
            get
            {
                return mColNum;
            }
        }

        /// <summary>
        /// 根据ID获取数据
        /// </summary>
        public T GetDataByID(int nID)
        {
            // A missing ID returns default(T), which is null for these row classes.
            if (!mIDMap.ContainsKey(nID))
            {
                return default(T);
            }

            return mIDMap[nID];
        }

        /// <summary>
        /// 跟据行数获取数据
        /// </summary>
        public T GetDataByRow(int nIndex)
        {
            // nIndex is the 0-based position in file order; any position outside 0..RowNum-1
            // returns default(T).
            if (!mRowMap.ContainsKey(nIndex))
            {
                return default(T);
            }

            int nID = mRowMap[nIndex];
            return mIDMap[nID];
        }
    }

    /// <summary>
    /// rof管理器, ROF_是RPG Offline Ready Only File
    /// </summary>
    public class RofManager : TSingleton<RofManager>
    {
        /// <summary>
        /// Private, so the class cannot be created with new from outside itself.
        /// </summary>
        private RofManager()
        {
        }

        /// <summary>
        /// Each tagged property is found by reflection during initialization and assigned through
        /// its private setter.
        /// </summary>
        [ROFPath("RofLanguage")]
        public RofTable<RofLanguageRow> RofLanguageTable
        {
            get;
            private set;
        }

		[ROFPath("RofExample")]
		public RofTable<RofExampleRow> RofExampleTable
		{
			get;
			private set;
		}

        [ROFPath("RofAvatar")]
        public RofTable<RofAvatarRow> RofAvatarTable
        {
            get;
            private set;
        }

		[ROFPath("RofHero")]
		public RofTable<RofHeroRow> RofHeroTable
		{
			get;
			private set;
		}

		[ROFPath("RofGameStage")]
		public RofTable<RofGameStageRow> RofGameStageTable
		{
			get;
			private set;
		}

		[ROFPath("RofCityNames")]
		public RofTable<RofCityNamesRow> RofCityNamesTable
		{
			get;
			private set;
		}

		[ROFPath("RofNames1")]
		public RofTable<RofNames1Row> RofNames1Table
		{
			get;
			private set;
		}

		[ROFPath("RofNames2")]
		public RofTable<RofNames2Row> RofNames2Table
		{
			get;
			private set;
		}

		[ROFPath("RofItem")]
		public RofTable<RofItemRow> RofItemTable
		{
			get;
			private set;
		}

		[ROFPath("RofSignIn")]
		public RofTable<RofSignInRow> RofSignInTable
		{
			get;
			private set;
		}

		[ROFPath("RofTurntable")]
		public RofTable<RofTurntableRow> RofTurntable
		{
			get;
			private set;
		}

        [ROFPath("RofParameter")]
        public RofTable<RofParameterRow> RofParameterTable
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the English text for the ID; when no row exists, it returns the ID itself as
        /// text, for example "1001".
        /// </summary>
        public string GetMultiLanguage(int nID)
        {
            var rData = TSingleton<RofManager>.Instance.RofLanguageTable.GetDataByID(nID);
            if (rData == null)
            {
                return nID.ToString();
            }

            return rData.English;
        }

        /// <summary>
        /// A valid local config directory takes priority; it is read synchronously and the asset
        /// bundle is then never loaded.
        /// </summary>
        public async Task Initialize(string rConfigABPath)
        {
            //检查是否带着自定义的路径, 如果有的话则强制从本地读取工程ROF. 工程目录需要与exe在同级目录下!
            string rGameConfigDir= string.Empty;

            if (HasLocalCustomGameConfig(out rGameConfigDir))
            {
                this.InitializeByCustomLocal(rGameConfigDir);
                return;
            }

            await this.InitializeByAssetbundle(rConfigABPath);
        }

        public async Task InitializeByAssetbundle(string rConfigABPath)
        {
            // All assets of the config bundle are loaded at once; the second argument passes the
            // platform's simulate-mode setting for config.
            var rLoadReq = await ABLoader.Instance.LoadAllAssets(rConfigABPath, TSingleton<ABPlatform>.Instance.IsSumilateMode_Config());

            if (rLoadReq.AllAssets != null)
            {
                var rType = this.GetType();
                // Includes non-public properties, but only those carrying ROFPathAttribute are
                // processed.
                BindingFlags rFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.SetProperty;
                PropertyInfo[] rInfoArr = rType.GetProperties(rFlags);
                for (int i = 0; i < rInfoArr.Length; i++)
                {
                    object[] rOb = rInfoArr[i].GetCustomAttributes(typeof(ROFPathAttribute), false);
                    if (rOb == null || rOb.Length == 0)
                    {
                        continue;
                    }
                    var rROFAttribute = rOb[0] as ROFPathAttribute;
                    if (rROFAttribute == null)
                    {
                        continue;
                    }
                    string rAssetName = rROFAttribute.AssetName;
                    TextAsset rTextAssetData = null;
                    // Linear search for the first bundle asset whose name matches the attribute
                    // exactly; null entries are skipped.
                    for (int j = 0; j < rLoadReq.AllAssets.Length; j++)
                    {
                        var rAsset = rLoadReq.AllAssets[j];
                        if (rAsset == null)
                        {
                            continue;
                        }

                        if (rAssetName.Equals(rAsset.name))
                        {
                            rTextAssetData = rAsset as TextAsset;
                            break;
                        }
                    }

                    if (rTextAssetData != null)
                    {
                        // Builds the property's table type from the asset bytes; a null result
                        // leaves the property as it was.
                        var rNewVal = ReflectionAssist.Construct(rInfoArr[i].PropertyType, rTextAssetData.bytes);
                        if (rNewVal != null)
                        {
                            rInfoArr[i].SetValue(this, rNewVal);
                        }
                    }
                    else
                    {
                        // A missing asset is only logged, and the property keeps its previous
                        // value.
                        UnityEngine.Debug.LogErrorFormat("Cannot find rof asset {0}.", rAssetName);
                    }
                }

                //释放assetbundle资源
                ABLoader.Instance.UnloadAsset(rConfigABPath);
            }
        }

        public void InitializeByCustomLocal(string rConfigDir)
        {
            // Reads only the files directly in the directory, keyed by name without extension, so
            // a file named RofHero with any extension matches the attribute RofHero.
            DirectoryInfo rInfo = new DirectoryInfo(rConfigDir);
            var rFileInfos = rInfo.GetFiles();

            //预读取本地文件
            Dict<string, byte[]> rLocalBuffDict = new Dict<string, byte[]>();
            for(int i = 0; i < rFileInfos.Length; i++)
            {
                var rBuff = File.ReadAllBytes(rFileInfos[i].FullName);
                rLocalBuffDict.Add(Path.GetFileNameWithoutExtension(rFileInfos[i].FullName), rBuff);
            }

            //解析文件
            var rType = this.GetType();
            BindingFlags rFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.SetProperty;
            PropertyInfo[] rInfoArr = rType.GetProperties(rFlags);
            for (int i = 0; i < rInfoArr.Length; i++)
            {
                object[] rOb = rInfoArr[i].GetCustomAttributes(typeof(ROFPathAttribute), false);
                if (rOb == null || rOb.Length == 0)
                {
                    continue;
                }
                var rROFAttribute = rOb[0] as ROFPathAttribute;
                if (rROFAttribute == null)
                {
                    continue;
                }
                string rAssetName = rROFAttribute.AssetName;
                byte[] rBuff = null;
                // A table with no matching file is logged and left unset.
                if (rLocalBuffDict.TryGetValue(rAssetName, out rBuff))
                {
                    var rNewVal = ReflectionAssist.Construct(rInfoArr[i].PropertyType, rBuff);
                    if (rNewVal != null)
                    {
                        rInfoArr[i].SetValue(this, rNewVal);
                    }
                }
                else
                {
                    UnityEngine.Debug.LogErrorFormat("Cannot find rof asset {0}.", rAssetName);
                }
            }
        }

        private bool HasLocalCustomGameConfig(out string rGameConfigDir)
        {
            // GameConfig.txt is looked for in the parent of the data folder and is used only on
            // Windows player builds.
            string rJsonPath = Application.dataPath + "/../GameConfig.txt";
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                FileInfo rInfo = new FileInfo(rJsonPath);
                if (rInfo.Exists)
                {
                    Debug.LogError(rJsonPath);
                    string rJsonContent = File.ReadAllText(rJsonPath);
                    Debug.LogError(rJsonContent);
                    if (!string.IsNullOrEmpty(rJsonContent))
                    {
                        var rParseNode = JsonParser.Parse(rJsonContent);
                        // Expects a JSON object whose GameConfig key holds a directory path. It
                        // returns true only if that directory exists, but the out path is set
                        // either way.
                        if (rParseNode["GameConfig"] != null)
                        {
                            rGameConfigDir = rParseNode["GameConfig"].AsString;
                            Debug.LogError(rGameConfigDir);

                            DirectoryInfo rDirInfo = new DirectoryInfo(rGameConfigDir);
                            return rDirInfo.Exists;
                        }
                    }
                }
            }

            rGameConfigDir = string.Empty;
            return false;
        }
    }
}
