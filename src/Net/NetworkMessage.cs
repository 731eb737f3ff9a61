/*
 * Defines the game's network message bodies. Each one turns a set of public fields into bytes
 * through NetworkMessageEncode and back again. Serialize writes the fields into rBuffer from
 * nOffset, and Deserialize reads them back in the same sequence. Both advance the shared nOffset
 * by reference, so a caller can pack or unpack several bodies one after another in a single
 * buffer. A body's byte layout is fixed only by the order of its encode calls, and both ends must
 * keep that order identical. AllOnlinePlayerInfo nests OnlinePlayerInfo bodies after a count, and
 * NetOpcode holds the integer codes that name each kind of message.
 */
using Knight.Framework.Net;
using System.Runtime.InteropServices;

namespace Game.Net
{
    /// <summary>
    /// Wraps a single string as a message of its own. An instance made with the empty constructor
    /// holds a null Value until it is assigned or deserialized.
    /// </summary>
    public class CommonStr : INetMessage
    {
        /// <summary>
        /// ByValTStr with SizeConst describes a fixed inline character buffer for interop
        /// marshaling. Serialize and Deserialize below hand the string straight to
        /// NetworkMessageEncode and do not read this attribute themselves.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string Value;

        /// <summary>
        /// The public parameterless constructor lets a receiver create an empty instance first and
        /// then fill it through Deserialize.
        /// </summary>
        public CommonStr() {}

        /// <summary>
        /// The nSize argument is not read here. Only nOffset moves, advanced by SerializeSTR past
        /// whatever it wrote.
        /// </summary>
        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeSTR(Value, rBuffer, ref nOffset);
        }

        /// <summary>
        /// Reads one string starting at nOffset and leaves nOffset just past it. It must therefore
        /// start at the same position where the sender's Serialize began.
        /// </summary>
        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            Value = NetworkMessageEncode.DeserializeSTR(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// Carries the UID string. On the wire it is the same single-string layout as CommonStr and
    /// ChangeName, so only the opcode tells them apart.
    /// </summary>
    public class Login : INetMessage
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string UID;
        
        public Login() {}

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeSTR(UID, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            UID = NetworkMessageEncode.DeserializeSTR(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// Field declaration order and the call order in Serialize agree, but only the call order
    /// decides the bytes. Moving a declaration alone changes nothing on the wire.
    /// </summary>
    public class LoginResp : INetMessage
    {
        public byte    ResCode;
        public ulong   PlayerID;
        public bool    Renamed;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string PlayerName;
        public int     Level;
        public ulong   Exp;
        public int     QiYun;
        public ulong   Age;
        public int     SelectFaction;
        public int     HierarchyLv;
        
        public LoginResp() {}

        /// <summary>
        /// Each writer matches the field's C# type: U8 for byte, U64 for ulong, BOOL for bool, STR
        /// for string, N32 for int. Choosing a different width would shift every later field for
        /// the reader.
        /// </summary>
        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeU8(ResCode, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeU64(PlayerID, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeBOOL(Renamed, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeSTR(PlayerName, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeN32(Level, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeU64(Exp, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeN32(QiYun, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeU64(Age, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeN32(SelectFaction, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeN32(HierarchyLv, rBuffer, ref nOffset);
        }

        /// <summary>
        /// Must read exactly the sequence Serialize wrote. If a single call is swapped, for example
        /// N32 in place of U64 for Exp, every field after it is read from the wrong bytes.
        /// </summary>
        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            ResCode = NetworkMessageEncode.DeserializeU8(rBuffer, ref nOffset);
            PlayerID = NetworkMessageEncode.DeserializeU64(rBuffer, ref nOffset);
            Renamed = NetworkMessageEncode.DeserializeBOOL(rBuffer, ref nOffset);
            PlayerName = NetworkMessageEncode.DeserializeSTR(rBuffer, ref nOffset);
            Level = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
            Exp = NetworkMessageEncode.DeserializeU64(rBuffer, ref nOffset);
            QiYun = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
            Age = NetworkMessageEncode.DeserializeU64(rBuffer, ref nOffset);
            SelectFaction = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
            HierarchyLv = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// Holds only the requested PlayerName, written as one string with nothing before or after it.
    /// </summary>
    public class ChangeName : INetMessage
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string PlayerName;

        public ChangeName() {}

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeSTR(PlayerName, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            PlayerName = NetworkMessageEncode.DeserializeSTR(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// Sends Level, Exp and QiYun with the same widths LoginResp uses for its fields of those
    /// names: N32, U64 and N32.
    /// </summary>
    public class SyncLevel : INetMessage
    {
        public int   Level;
        public ulong Exp;
        public int   QiYun;
        
        public SyncLevel() {}

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeN32(Level, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeU64(Exp, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeN32(QiYun, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            Level = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
            Exp = NetworkMessageEncode.DeserializeU64(rBuffer, ref nOffset);
            QiYun = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// GetTime and EndTime are signed long and go through N64, unlike the unsigned U64 used for Exp
    /// and Age. A change of signedness has to be made in both Serialize and Deserialize.
    /// </summary>
    public class SyncXiuLianInfo : INetMessage
    {
        public int  TotalLingQi;
        public int  ItemID;
        public long GetTime;
        public long EndTime;
        
        public SyncXiuLianInfo() {}

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeN32(TotalLingQi, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeN32(ItemID, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeN64(GetTime, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeN64(EndTime, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            TotalLingQi = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
            ItemID = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
            GetTime = NetworkMessageEncode.DeserializeN64(rBuffer, ref nOffset);
            EndTime = NetworkMessageEncode.DeserializeN64(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// A single N32 body. Its layout is identical to SelectFaction, so the two are told apart only
    /// by opcode.
    /// </summary>
    public class HierarchyUp : INetMessage
    {
        public int HierarchyID;

        public HierarchyUp() {}

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeN32(HierarchyID, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            HierarchyID = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
        }
    }

    public class SelectFaction : INetMessage
    {
        public int FactionID;

        public SelectFaction() {}

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeN32(FactionID, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            FactionID = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// Both IDs are written before both names rather than each ID beside its name, and Win comes
    /// last. A reader must follow that grouping.
    /// </summary>
    public class FightInfo : INetMessage
    {
        public ulong RedPlayerID;
        public ulong BluePlayerID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string RedPlayerName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string BluePlayerName;
        public int Win;

        public FightInfo() {}

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeU64(RedPlayerID, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeU64(BluePlayerID, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeSTR(RedPlayerName, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeSTR(BluePlayerName, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeN32(Win, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            RedPlayerID = NetworkMessageEncode.DeserializeU64(rBuffer, ref nOffset);
            BluePlayerID = NetworkMessageEncode.DeserializeU64(rBuffer, ref nOffset);
            RedPlayerName = NetworkMessageEncode.DeserializeSTR(rBuffer, ref nOffset);
            BluePlayerName = NetworkMessageEncode.DeserializeSTR(rBuffer, ref nOffset);
            Win = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// Pairs an ID with a name. It is both a message of its own and the element type that
    /// AllOnlinePlayerInfo repeats.
    /// </summary>
    public class OnlinePlayerInfo : INetMessage
    {
        public ulong PlayerID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string PlayerName;

        public OnlinePlayerInfo() {}

        /// <summary>
        /// nSize is ignored, so the remaining-space value that AllOnlinePlayerInfo passes in has no
        /// effect here.
        /// </summary>
        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeU64(PlayerID, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeSTR(PlayerName, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            PlayerID = NetworkMessageEncode.DeserializeU64(rBuffer, ref nOffset);
            PlayerName = NetworkMessageEncode.DeserializeSTR(rBuffer, ref nOffset);
        }
    }
    
    /// <summary>
    /// Sends a 32-bit count followed by each element's own fields. With two players the body is the
    /// N32 value 2, then a U64 and a string for the first player, then a U64 and a string for the
    /// second.
    /// </summary>
    public class AllOnlinePlayerInfo : INetMessage
    {
        /// <summary>
        /// The list is created at construction, so Serialize on a fresh instance writes a count of
        /// zero rather than touching a null list.
        /// </summary>
        public System.Collections.Generic.List<OnlinePlayerInfo> AllPlayer = new System.Collections.Generic.List<OnlinePlayerInfo>();

        public AllOnlinePlayerInfo() {}

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            // The count is taken once and written before the elements, because the reader uses it
            // to know how many follow. It must equal the number of elements actually written.
            int nCount = AllPlayer.Count;
            NetworkMessageEncode.SerializeN32(nCount, rBuffer, ref nOffset);
            for (int i = 0; i < nCount; i++)
            {
                // Passes the space left after the current offset as the size argument. Each
                // element advances the same nOffset, so the elements sit back to back with no
                // separator.
                AllPlayer[i].Serialize(rBuffer, nSize - nOffset, ref nOffset);
            }
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            // A count of zero or a negative count makes the loop run no times, leaving the list as
            // it was.
            int nCount = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
            for (int i = 0; i < nCount; i++)
            {
                // A new object for each element keeps entries independent. Reusing one instance
                // would make every list slot hold the last-read values.
                OnlinePlayerInfo rPlayerInfo = new OnlinePlayerInfo();
                rPlayerInfo.Deserialize(rBuffer, nSize - nOffset, ref nOffset);
                // Appends to AllPlayer without clearing it first. Deserializing into an instance
                // that already holds entries keeps the old ones ahead of the new ones.
                AllPlayer.Add(rPlayerInfo);
            }
        }
    }

    /// <summary>
    /// Carries an int, a float written with F32, and a string marked with a 16-character SizeConst,
    /// half the size used on the other strings here.
    /// </summary>
    public class T1 : INetMessage
    {
        public int   Value1;
        public float Value2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string Value3;

        public T1() {}

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeN32(Value1, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeF32(Value2, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeSTR(Value3, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            Value1 = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
            Value2 = NetworkMessageEncode.DeserializeF32(rBuffer, ref nOffset);
            Value3 = NetworkMessageEncode.DeserializeSTR(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// Starts with the same three field kinds as T1 in the same order, then adds a trailing N32
    /// after the string. The string here carries a 32-character SizeConst.
    /// </summary>
    public class T2 : INetMessage
    {
        public int   Value1;
        public float Value2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string Value3;
        public int Value4;

        public T2() {}

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeN32(Value1, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeF32(Value2, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeSTR(Value3, rBuffer, ref nOffset);
            NetworkMessageEncode.SerializeN32(Value4, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            Value1 = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
            Value2 = NetworkMessageEncode.DeserializeF32(rBuffer, ref nOffset);
            Value3 = NetworkMessageEncode.DeserializeSTR(rBuffer, ref nOffset);
            Value4 = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// Opcode values run from 1 to 23, each used once. A new code needs a value not already taken.
    /// </summary>
    public class NetOpcode
    {
        /// <summary>
        /// These are const fields, so any code in another assembly that uses them compiles the
        /// number in. Renumbering one means rebuilding that code, and both ends of the connection
        /// must agree on the new value.
        /// </summary>
        public const int C2S_LOGIN = 1;
        public const int S2C_LOGIN_RESP = 2;
        public const int C2S_CHANGE_NAME = 3;
        public const int S2C_CHANGE_NAME_RESP = 4;
        public const int C2S_XIULIAN_INFO = 5;
        public const int C2S_START_XIULIAN = 6; // 开始修炼
        public const int S2C_SYNC_XIULIAN_INFO = 7;
        public const int C2S_GET_XIULIAN_EXP = 8;
        public const int C2S_LEVEL_UP = 9;
        public const int S2C_SYNC_LEVEL = 10;
        public const int S2C_SYNC_AGE = 11;
        public const int C2S_GET_SERVER_TIME = 12;
        public const int S2C_SYNC_SERVER_TIME = 13;
        public const int C2S_HIERARCHY_UP = 14; // 突破
        public const int S2C_HIERARCHY_UP_RESP = 15;
        public const int C2S_SELECTFACTION = 16; // 选择势力
        public const int S2C_SELECTFACTION_RESP = 17;
        public const int C2S_ATK_PLAYER = 18;
        public const int S2C_ATK_PLAYER_RESP = 19;
        public const int C2S_GET_ALL_ONLINE_PLAYER = 20;
        public const int S2C_GET_ALL_ONLINE_PLAYER_RESP = 21;
        public const int C2S_TEST = 22;
        public const int S2C_TEST_RESP = 23;
    }
}
