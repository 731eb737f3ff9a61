/*
 * Holds row types for binary configuration tables, each filled by a ReadBody that parses its
 * fields from a byte array in a fixed order. Integers and floats are stored big-endian in four
 * bytes. Strings are stored as a four-byte big-endian length followed by that many UTF-8 bytes.
 * ReadBody takes the row's start offset and returns the offset just past it, so a caller can read
 * consecutive rows from one buffer by feeding each result into the next call. On little-endian
 * hosts the parsing reverses bytes inside the caller's array, so the buffer is changed as it is
 * read.
 */
using System;
using System.Text;
using Knight.Core;
using Knight.Framework;

namespace Game
{
    /// <summary>
    /// 游戏关卡配置表。
    /// </summary>
    public class RofGameStageRow : IRofBase
    {
        /// <summary>
        /// 关卡编号。
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// 关卡序号。
        /// </summary>
        public int StageIndex { get; private set; }

        /// <summary>
        /// 关卡名称。
        /// </summary>
        public string StageName { get; private set; }

        /// <summary>
        /// Prefab 资源 AB 包。
        /// </summary>
        public string ABPath { get; private set; }

        /// <summary>
        /// Prefab 资源名称。
        /// </summary>
        public string AssetName { get; private set; }

        /// <summary>
        /// 是否播放水下流动特效。
        /// </summary>
        public int HasWaterEffect { get; private set; }

        /// <summary>
        /// 死亡区域 Prefab 资源 AB 包。
        /// </summary>
        public string DeadAreaABPath { get; private set; }

        /// <summary>
        /// 死亡区域 Prefab 资源名称。
        /// </summary>
        public string DeadAreaAssetName { get; private set; }

        /// <summary>
        /// 通关玩家可获得的游戏币。
        /// </summary>
        public int StageWinCoin { get; private set; }

        /// <summary>
        /// 失败玩家可获得的游戏币。
        /// </summary>
        public int StageLoseCoin { get; private set; }

        /// <summary>
        /// 贴图变异概率。
        /// </summary>
        public float HasSkinRate { get; private set; }

        /// <summary>
        /// 贴图随机掉落池。
        /// </summary>
        public string Skins { get; private set; }

        /// <summary>
        /// 阴影变异概率。
        /// </summary>
        public float HasShadowRate { get; private set; }

        /// <summary>
        /// 阴影变型池。
        /// </summary>
        public string Shadows { get; private set; }

        /// <summary>
        /// 光环变异概率。
        /// </summary>
        public float HasHaloRate { get; private set; }

        /// <summary>
        /// 光环变型池。
        /// </summary>
        public string Halos { get; private set; }

        /// <summary>
        /// Reads sixteen fields in declaration order and returns the position after the last one.
        /// The setters are private, so within this class this is the only place the values are
        /// assigned.
        /// </summary>
        public int ReadBody(byte[] rData, int nOffset)
        {
            // BitConverter reads in host byte order, so on little-endian hosts the four big-endian
            // bytes are flipped first. For example, 00 00 00 05 becomes 05 00 00 00, which
            // ToUInt32 reads as 5. The flip happens in rData itself, so the same region must not
            // be parsed twice.
            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            // The value is read unsigned and then cast to int, so stored values from 0x80000000
            // upward come out negative.
            ID = (int)BitConverter.ToUInt32(rData, nOffset);
            // Every field advances nOffset by exactly what it consumed. Skipping one advance would
            // make all later fields read from shifted bytes.
            nOffset += sizeof(int);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            StageIndex = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            // This length prefix is read and flipped the same way as an int field. A length of 0
            // gives an empty string and consumes only the four prefix bytes.
            int nStageNameLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);
            // GetString decodes exactly nStageNameLen bytes, so the length counts bytes, not
            // characters: two three-byte UTF-8 characters have length 6. A length that runs past
            // the end of rData makes GetString throw.
            StageName = Encoding.UTF8.GetString(rData, nOffset, nStageNameLen);
            // Moves past the text bytes so the next big-endian field starts right after the
            // string, with no padding or terminator.
            nOffset += nStageNameLen;

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            int nABPathLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);
            ABPath = Encoding.UTF8.GetString(rData, nOffset, nABPathLen);
            nOffset += nABPathLen;

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            int nAssetNameLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);
            AssetName = Encoding.UTF8.GetString(rData, nOffset, nAssetNameLen);
            nOffset += nAssetNameLen;

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            HasWaterEffect = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            int nDeadAreaABPathLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);
            DeadAreaABPath = Encoding.UTF8.GetString(rData, nOffset, nDeadAreaABPathLen);
            nOffset += nDeadAreaABPathLen;

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            int nDeadAreaAssetNameLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);
            DeadAreaAssetName = Encoding.UTF8.GetString(rData, nOffset, nDeadAreaAssetNameLen);
            nOffset += nDeadAreaAssetNameLen;

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            StageWinCoin = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            StageLoseCoin = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);

            // Floats are flipped the same way and decoded as IEEE 754 single precision. For
            // example, stored bytes 3F 80 00 00 give 1.0.
            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(float));
            HasSkinRate = BitConverter.ToSingle(rData, nOffset);
            nOffset += sizeof(float);

            // The skin, shadow and halo groups each follow the same rate-then-pool order. The data
            // must keep that order for every later offset to line up.
            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            int nSkinsLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);
            Skins = Encoding.UTF8.GetString(rData, nOffset, nSkinsLen);
            nOffset += nSkinsLen;

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(float));
            HasShadowRate = BitConverter.ToSingle(rData, nOffset);
            nOffset += sizeof(float);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            int nShadowsLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);
            Shadows = Encoding.UTF8.GetString(rData, nOffset, nShadowsLen);
            nOffset += nShadowsLen;

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(float));
            HasHaloRate = BitConverter.ToSingle(rData, nOffset);
            nOffset += sizeof(float);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            int nHalosLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);
            Halos = Encoding.UTF8.GetString(rData, nOffset, nHalosLen);
            nOffset += nHalosLen;

            // The returned offset is the start of whatever follows this row in rData.
            return nOffset;
        }
    }

    /// <summary>
    /// 道具配置表。
    /// </summary>
    public class RofItemRow : IRofBase
    {
        /// <summary>
        /// 道具的 ID。
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// 道具的多语言 ID。
        /// </summary>
        public int NameLanID { get; private set; }
        /// <summary>
        /// 道具的 Name
        /// </summary>
        public string Name => TSingleton<RofManager>.Instance.GetMultiLanguage(NameLanID);

        /// <summary>
        /// 道具资源名称。
        /// </summary>
        public string ResName { get; private set; }

        /// <summary>
        /// 实例化时附加特效的绑点名称。
        /// </summary>
        public string EffectBind { get; private set; }

        /// <summary>
        /// 道具类型。
        /// </summary>
        public int Type { get; private set; }

        /// <summary>
        /// 道具获取方式。
        /// </summary>
        public uint ObtainType { get; private set; }

        /// <summary>
        /// 道具价格。
        /// </summary>
        public int Price { get; private set; }

        /// <summary>
        /// 道具图标名称。
        /// </summary>
        public string Icon { get; private set; }

        /// <summary>
        /// Reads eight stored fields. Name is not among them, because it is computed from
        /// NameLanID.
        /// </summary>
        public int ReadBody(byte[] rData, int nOffset)
        {
            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            ID = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            // Only the language ID is stored. The Name property looks it up through the RofManager
            // singleton on every access, so the text is not captured when the row is read.
            NameLanID = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            int nResNameLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);
            ResName = Encoding.UTF8.GetString(rData, nOffset, nResNameLen);
            nOffset += nResNameLen;

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            int nEffectBindLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);
            EffectBind = Encoding.UTF8.GetString(rData, nOffset, nEffectBindLen);
            nOffset += nEffectBindLen;

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            Type = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            // ObtainType keeps the unsigned value without a cast. A stored 0xFFFFFFFF stays
            // 4294967295 instead of turning into -1 as the int fields would.
            ObtainType = BitConverter.ToUInt32(rData, nOffset);
            // Advancing by sizeof(int) matches the four bytes of the uint just read.
            nOffset += sizeof(int);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            Price = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            int nIconLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);
            Icon = Encoding.UTF8.GetString(rData, nOffset, nIconLen);
            nOffset += nIconLen;

            // The caller continues reading from this offset, so it must point just past the Icon
            // bytes.
            return nOffset;
        }
    }

    /// <summary>
    /// Row of two stored fields: an int ID followed by one length-prefixed UTF-8 string.
    /// </summary>
    public class RofSignInRow : IRofBase
    {
        /// <summary>
        /// 签到奖励的 ID。
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// 奖励配置。
        /// </summary>
        public string AwardConfigItem { get; private set; }

        /// <summary>
        /// Reads four bytes of ID, then the string's length prefix and body. The returned offset is
        /// the start plus 8 plus the string's byte length.
        /// </summary>
        public int ReadBody(byte[] rData, int nOffset)
        {
            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            ID = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            // A stored length of 0x80000000 or more turns negative after the cast, and GetString
            // then throws on the negative count.
            int nAwardConfigItemLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);
            AwardConfigItem = Encoding.UTF8.GetString(rData, nOffset, nAwardConfigItemLen);
            nOffset += nAwardConfigItemLen;

            return nOffset;
        }
        
    }
    
    /// <summary>
    /// Same layout as RofSignInRow with a Probality int between ID and AwardConfigItem, so the
    /// string's length prefix starts four bytes later.
    /// </summary>
    public class RofTurntableRow : IRofBase
    {
        /// <summary>
        /// 奖品的 ID。
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// 随机的概率。
        /// </summary>
        public int Probality { get; private set; }

        /// <summary>
        /// 奖励配置。
        /// </summary>
        public string AwardConfigItem { get; private set; }

        public int ReadBody(byte[] rData, int nOffset)
        {
            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            ID = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            // Probality is read as a plain int. Nothing here checks its range or relates it to
            // other rows.
            Probality = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);

            if (BitConverter.IsLittleEndian) Array.Reverse(rData, nOffset, sizeof(int));
            int nAwardConfigItemLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += sizeof(int);
            AwardConfigItem = Encoding.UTF8.GetString(rData, nOffset, nAwardConfigItemLen);
            nOffset += nAwardConfigItemLen;

            // Returns the starting offset plus 12 plus the string's byte length. For a ten-byte
            // string that is 22 bytes past the start.
            return nOffset;
        }
    }
}
