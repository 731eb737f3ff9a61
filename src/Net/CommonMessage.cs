/*
 * Wraps single primitive values as network messages, so one bool, integer or floating value can be
 * sent on its own. Each class holds a public Value and hands it to the matching
 * NetworkMessageEncode pair: Serialize writes it into rBuffer and Deserialize reads it back. Both
 * calls take nOffset by ref, so the caller's offset moves past the bytes used. Several messages
 * can therefore be packed into one buffer, as long as they are read back in the order they were
 * written.
 */
using Knight.Framework.Net;

namespace Game.Net
{
    public class CommonBool : INetMessage
    {
        public bool Value;

        /// <summary>
        /// An empty instance is created first, and Deserialize fills Value later.
        /// </summary>
        public CommonBool()
        {
        }

        /// <summary>
        /// Writes Value at nOffset and leaves nOffset just after it, ready for the next field.
        /// </summary>
        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeBOOL(this.Value, rBuffer, ref nOffset);
        }

        /// <summary>
        /// Reads from the same offset Serialize wrote to; if the sending side used a different
        /// encoder pair, the bytes would be misread.
        /// </summary>
        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            this.Value = NetworkMessageEncode.DeserializeBOOL(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// Holds a byte like CommonU8 but goes through the N8 encoder pair, so sender and receiver must
    /// use the same one of the two classes.
    /// </summary>
    public class CommonN8 : INetMessage
    {
        public byte Value;

        public CommonN8()
        {
        }

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeN8(this.Value, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            this.Value = NetworkMessageEncode.DeserializeN8(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// Signed 16-bit value; CommonU16 is its unsigned counterpart, and the two use different
    /// encoder pairs.
    /// </summary>
    public class CommonN16 : INetMessage
    {
        public short Value;

        public CommonN16()
        {
        }

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeN16(this.Value, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            this.Value = NetworkMessageEncode.DeserializeN16(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// Signed 32-bit value; its counterpart CommonU32 uses the U32 encoder pair instead.
    /// </summary>
    public class CommonN32 : INetMessage
    {
        public int Value;

        public CommonN32()
        {
        }

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeN32(this.Value, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            this.Value = NetworkMessageEncode.DeserializeN32(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// Signed 64-bit value, paired with CommonU64 in the same way.
    /// </summary>
    public class CommonN64 : INetMessage
    {
        public long Value;

        public CommonN64()
        {
        }

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeN64(this.Value, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            this.Value = NetworkMessageEncode.DeserializeN64(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// Same byte field as CommonN8, but encoded and decoded through the U8 pair.
    /// </summary>
    public class CommonU8 : INetMessage
    {
        public byte Value;

        public CommonU8()
        {
        }

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeU8(this.Value, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            this.Value = NetworkMessageEncode.DeserializeU8(rBuffer, ref nOffset);
        }
    }

    public class CommonU16 : INetMessage
    {
        public ushort Value;

        public CommonU16()
        {
        }

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeU16(this.Value, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            this.Value = NetworkMessageEncode.DeserializeU16(rBuffer, ref nOffset);
        }
    }

    public class CommonU32 : INetMessage
    {
        public uint Value;

        public CommonU32()
        {
        }

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeU32(this.Value, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            this.Value = NetworkMessageEncode.DeserializeU32(rBuffer, ref nOffset);
        }
    }

    public class CommonU64 : INetMessage
    {
        public ulong Value;

        public CommonU64()
        {
        }

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeU64(this.Value, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            this.Value = NetworkMessageEncode.DeserializeU64(rBuffer, ref nOffset);
        }
    }

    /// <summary>
    /// CommonF32 and CommonF64 use separate encoder pairs, so both ends must agree on which one
    /// carries the value.
    /// </summary>
    public class CommonF32 : INetMessage
    {
        public float Value;

        public CommonF32()
        {
        }

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeF32(this.Value, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            this.Value = NetworkMessageEncode.DeserializeF32(rBuffer, ref nOffset);
        }
    }

    public class CommonF64 : INetMessage
    {
        public double Value;

        public CommonF64()
        {
        }

        public void Serialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            NetworkMessageEncode.SerializeF64(this.Value, rBuffer, ref nOffset);
        }

        public void Deserialize(byte[] rBuffer, int nSize, ref int nOffset)
        {
            this.Value = NetworkMessageEncode.DeserializeF64(rBuffer, ref nOffset);
        }
    }
}
