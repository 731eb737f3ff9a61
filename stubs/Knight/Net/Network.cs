// Replacement for the Knight framework: network message encoding (big-endian) and handler dispatch on the frame thread.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using Knight.Core;
using Knight.Framework.Game;
using Knight.Framework.TypeResolve;
using UnityEngine;

namespace Knight.Framework.Net
{
    /// <summary>
    /// A message that writes itself into and reads itself from a byte buffer at a moving offset.
    /// </summary>
    public interface INetMessage
    {
        void Serialize(byte[] rBuffer, int nSize, ref int nOffset);

        void Deserialize(byte[] rBuffer, int nSize, ref int nOffset);
    }

    /// <summary>
    /// Big-endian writers and readers for the message field kinds; STR is an N32 byte length plus UTF-8.
    /// </summary>
    public static class NetworkMessageEncode
    {
        private static Span<byte> At(byte[] rBuffer, ref int nOffset, int nSize)
        {
            Span<byte> rSpan = new Span<byte>(rBuffer, nOffset, nSize);
            nOffset += nSize;
            return rSpan;
        }

        public static void SerializeBOOL(bool bValue, byte[] rBuffer, ref int nOffset) { At(rBuffer, ref nOffset, 1)[0] = (byte)(bValue ? 1 : 0); }
        public static void SerializeN8(byte nValue, byte[] rBuffer, ref int nOffset) { At(rBuffer, ref nOffset, 1)[0] = nValue; }
        public static void SerializeU8(byte nValue, byte[] rBuffer, ref int nOffset) { At(rBuffer, ref nOffset, 1)[0] = nValue; }
        public static void SerializeN16(short nValue, byte[] rBuffer, ref int nOffset) { BinaryPrimitives.WriteInt16BigEndian(At(rBuffer, ref nOffset, 2), nValue); }
        public static void SerializeU16(ushort nValue, byte[] rBuffer, ref int nOffset) { BinaryPrimitives.WriteUInt16BigEndian(At(rBuffer, ref nOffset, 2), nValue); }
        public static void SerializeN32(int nValue, byte[] rBuffer, ref int nOffset) { BinaryPrimitives.WriteInt32BigEndian(At(rBuffer, ref nOffset, 4), nValue); }
        public static void SerializeU32(uint nValue, byte[] rBuffer, ref int nOffset) { BinaryPrimitives.WriteUInt32BigEndian(At(rBuffer, ref nOffset, 4), nValue); }
        public static void SerializeN64(long nValue, byte[] rBuffer, ref int nOffset) { BinaryPrimitives.WriteInt64BigEndian(At(rBuffer, ref nOffset, 8), nValue); }
        public static void SerializeU64(ulong nValue, byte[] rBuffer, ref int nOffset) { BinaryPrimitives.WriteUInt64BigEndian(At(rBuffer, ref nOffset, 8), nValue); }
        public static void SerializeF32(float fValue, byte[] rBuffer, ref int nOffset) { BinaryPrimitives.WriteSingleBigEndian(At(rBuffer, ref nOffset, 4), fValue); }
        public static void SerializeF64(double fValue, byte[] rBuffer, ref int nOffset) { BinaryPrimitives.WriteDoubleBigEndian(At(rBuffer, ref nOffset, 8), fValue); }

        /// <summary>
        /// A null string is written as an empty one.
        /// </summary>
        public static void SerializeSTR(string sValue, byte[] rBuffer, ref int nOffset)
        {
            byte[] rBytes = Encoding.UTF8.GetBytes(sValue ?? string.Empty);
            SerializeN32(rBytes.Length, rBuffer, ref nOffset);
            rBytes.CopyTo(At(rBuffer, ref nOffset, rBytes.Length));
        }

        public static bool DeserializeBOOL(byte[] rBuffer, ref int nOffset) { return At(rBuffer, ref nOffset, 1)[0] != 0; }
        public static byte DeserializeN8(byte[] rBuffer, ref int nOffset) { return At(rBuffer, ref nOffset, 1)[0]; }
        public static byte DeserializeU8(byte[] rBuffer, ref int nOffset) { return At(rBuffer, ref nOffset, 1)[0]; }
        public static short DeserializeN16(byte[] rBuffer, ref int nOffset) { return BinaryPrimitives.ReadInt16BigEndian(At(rBuffer, ref nOffset, 2)); }
        public static ushort DeserializeU16(byte[] rBuffer, ref int nOffset) { return BinaryPrimitives.ReadUInt16BigEndian(At(rBuffer, ref nOffset, 2)); }
        public static int DeserializeN32(byte[] rBuffer, ref int nOffset) { return BinaryPrimitives.ReadInt32BigEndian(At(rBuffer, ref nOffset, 4)); }
        public static uint DeserializeU32(byte[] rBuffer, ref int nOffset) { return BinaryPrimitives.ReadUInt32BigEndian(At(rBuffer, ref nOffset, 4)); }
        public static long DeserializeN64(byte[] rBuffer, ref int nOffset) { return BinaryPrimitives.ReadInt64BigEndian(At(rBuffer, ref nOffset, 8)); }
        public static ulong DeserializeU64(byte[] rBuffer, ref int nOffset) { return BinaryPrimitives.ReadUInt64BigEndian(At(rBuffer, ref nOffset, 8)); }
        public static float DeserializeF32(byte[] rBuffer, ref int nOffset) { return BinaryPrimitives.ReadSingleBigEndian(At(rBuffer, ref nOffset, 4)); }
        public static double DeserializeF64(byte[] rBuffer, ref int nOffset) { return BinaryPrimitives.ReadDoubleBigEndian(At(rBuffer, ref nOffset, 8)); }

        public static string DeserializeSTR(byte[] rBuffer, ref int nOffset)
        {
            int nLength = DeserializeN32(rBuffer, ref nOffset);
            if (nLength <= 0)
            {
                return string.Empty;
            }
            string sValue = Encoding.UTF8.GetString(rBuffer, nOffset, nLength);
            nOffset += nLength;
            return sValue;
        }
    }

    /// <summary>
    /// Marks a KnightObject method as the handler of an opcode whose body decodes into the named message type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class MessageHandlerAttribute : Attribute
    {
        public ushort Opcode;
        public string TypeName;

        public MessageHandlerAttribute(ushort nOpcode, string rTypeName)
        {
            Opcode = nOpcode;
            TypeName = rTypeName;
        }
    }

    /// <summary>
    /// Hands received message bodies to the [MessageHandler] methods of registered KnightObjects, on the frame thread.
    /// </summary>
    public class NetworkEventMananger : TSingleton<NetworkEventMananger>
    {
        private class Handler
        {
            public string TypeName;
            public Action<EventArg> Callback;
        }

        private SynchronizationContext mFrameContext;
        private readonly Dictionary<ushort, List<Handler>> mHandlers = new Dictionary<ushort, List<Handler>>();
        private readonly HashSet<KnightObject> mRegistered = new HashSet<KnightObject>();

        private NetworkEventMananger()
        {
        }

        /// <summary>
        /// Captures the calling (frame) thread's SynchronizationContext; starts with no handlers.
        /// </summary>
        public void Initialize()
        {
            mFrameContext = SynchronizationContext.Current;
            mHandlers.Clear();
            mRegistered.Clear();
        }

        public void Register(KnightObject rObject)
        {
            if (!mRegistered.Add(rObject))
            {
                return;
            }
            BindingFlags rFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type rType = rObject.GetType(); rType != null; rType = rType.BaseType)
            {
                foreach (MethodInfo rMethod in rType.GetMethods(rFlags))
                {
                    foreach (MessageHandlerAttribute rAttr in rMethod.GetCustomAttributes<MessageHandlerAttribute>())
                    {
                        List<Handler> rList;
                        if (!mHandlers.TryGetValue(rAttr.Opcode, out rList))
                        {
                            rList = new List<Handler>();
                            mHandlers.Add(rAttr.Opcode, rList);
                        }
                        Action<EventArg> rCallback = (Action<EventArg>)rMethod.CreateDelegate(typeof(Action<EventArg>), rObject);
                        rList.Add(new Handler { TypeName = rAttr.TypeName, Callback = rCallback });
                    }
                }
            }
        }

        /// <summary>
        /// Callable from any thread: the body is decoded and handled on the frame thread.
        /// </summary>
        public void Receive(ushort nOpcode, byte[] rBody)
        {
            if (mFrameContext != null)
            {
                mFrameContext.Post(rState => Dispatch(nOpcode, rBody), null);
            }
            else
            {
                Dispatch(nOpcode, rBody);
            }
        }

        private void Dispatch(ushort nOpcode, byte[] rBody)
        {
            List<Handler> rList;
            if (!mHandlers.TryGetValue(nOpcode, out rList) || rList.Count == 0)
            {
                Debug.LogWarning("[Net] no handler for opcode " + nOpcode + ", message dropped");
                return;
            }
            foreach (Handler rHandler in rList.ToArray())
            {
                Type rType = TSingleton<TypeResolveManager>.Instance.GetType(rHandler.TypeName);
                INetMessage rMessage = rType != null ? Activator.CreateInstance(rType) as INetMessage : null;
                if (rMessage == null)
                {
                    Debug.LogError("[Net] cannot decode opcode " + nOpcode + " into " + rHandler.TypeName);
                    continue;
                }
                int nOffset = 0;
                rMessage.Deserialize(rBody, rBody.Length, ref nOffset);
                rHandler.Callback(new EventArg(rMessage));
            }
        }
    }
}
