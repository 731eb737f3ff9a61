/*
 * Keeps one TCP connection to the first listed server, sends game messages over it and hands each
 * received frame to the network event manager. Send opens the link on demand through Connect,
 * which also starts a background thread that runs ReadLoop on that connection's stream. Both
 * directions use a 6-byte header, holding the opcode and the body length, followed by the body. A
 * failed connect or send goes through Close, which clears the client and stream so that the next
 * Send connects again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Knight.Core;
using Knight.Framework.Net;
using UnityEngine;

namespace Game.Net
{
    /// <summary>
    /// Opcodes of the messages the game sends and handles.
    /// </summary>
    public enum MessageProtoData
    {
        C2STimeSync = NetOpcode.C2S_GET_SERVER_TIME,
        S2CTimeSync = NetOpcode.S2C_SYNC_SERVER_TIME,
    }

    /// <summary>
    /// TCP link to the first server of ServerList, made on the first Send. A frame is an N16
    /// opcode, an N32 body length and the body, big-endian; received frames go to
    /// NetworkEventMananger from a background reader.
    /// </summary>
    public class GameNetwork : TSingleton<GameNetwork>
    {
        /// <summary>
        /// Two bytes of opcode plus four bytes of body length.
        /// </summary>
        private const int HeadSize = 6;
        private const int MaxBodySize = 64 * 1024;

        private TcpClient mClient;
        private NetworkStream mStream;

        private GameNetwork() { }

        public void Send(ushort nOpcode, INetMessage rMessage)
        {
            // With no stream yet, Send connects first. If that fails, the message is dropped after
            // Connect has logged the reason.
            if (mStream == null && !Connect())
            {
                return;
            }
            // The body is serialized first, after the space kept for the header, because its
            // length is known only afterwards. The header is then written at the start of the same
            // buffer.
            byte[] rBuffer = new byte[HeadSize + MaxBodySize];
            int nOffset = HeadSize;
            if (rMessage != null)
            {
                rMessage.Serialize(rBuffer, rBuffer.Length, ref nOffset);
            }
            int nHeadOffset = 0;
            NetworkMessageEncode.SerializeU16(nOpcode, rBuffer, ref nHeadOffset);
            // The body length is the number of bytes written past the header. A 10-byte body
            // leaves nOffset at 16, so 10 goes into the header and 16 bytes are sent.
            NetworkMessageEncode.SerializeN32(nOffset - HeadSize, rBuffer, ref nHeadOffset);
            try
            {
                mStream.Write(rBuffer, 0, nOffset);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // Clearing the stream makes the next Send reconnect.
                Close();
            }
        }

        private bool Connect()
        {
            List<ServerData> rServers = TSingleton<ServerList>.Instance.Servers;
            if (rServers == null || rServers.Count == 0)
            {
                Debug.LogError("GameNetwork: the server list is empty.");
                return false;
            }
            try
            {
                mClient = new TcpClient();
                mClient.Connect(rServers[0].IP, rServers[0].Port);
                mStream = mClient.GetStream();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Close();
                return false;
            }
            // Taken here on the frame thread; Receive itself may be called from any thread.
            NetworkEventMananger rEventManager = TSingleton<NetworkEventMananger>.Instance;
            // The reader thread keeps its own reference to the stream, so Close setting mStream to
            // null does not reach it. Closing the client instead makes the blocked read throw an
            // IOException or ObjectDisposedException, which ReadLoop catches to end the thread.
            NetworkStream rStream = mStream;
            Thread rReader = new Thread(() => ReadLoop(rStream, rEventManager));
            rReader.IsBackground = true;
            rReader.Name = "GameNetwork.Read";
            rReader.Start();
            return true;
        }

        private void Close()
        {
            if (mClient != null)
            {
                mClient.Close();
            }
            mClient = null;
            mStream = null;
        }

        private static void ReadLoop(NetworkStream rStream, NetworkEventMananger rEventManager)
        {
            byte[] rHead = new byte[HeadSize];
            try
            {
                // The loop ends when the peer closes the connection partway through a header or a
                // body.
                while (ReadFully(rStream, rHead, HeadSize))
                {
                    int nOffset = 0;
                    ushort nOpcode = NetworkMessageEncode.DeserializeU16(rHead, ref nOffset);
                    int nLength = NetworkMessageEncode.DeserializeN32(rHead, ref nOffset);
                    byte[] rBody = new byte[nLength];
                    if (!ReadFully(rStream, rBody, nLength))
                    {
                        break;
                    }
                    // Runs on the reader thread, not the frame thread.
                    rEventManager.Receive(nOpcode, rBody);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private static bool ReadFully(NetworkStream rStream, byte[] rBuffer, int nCount)
        {
            int nRead = 0;
            while (nRead < nCount)
            {
                // Read may return fewer bytes than asked for, so the loop repeats until nCount
                // bytes have arrived. A result of 0 means the peer closed the connection.
                int nGot = rStream.Read(rBuffer, nRead, nCount - nRead);
                if (nGot <= 0)
                {
                    return false;
                }
                nRead += nGot;
            }
            return true;
        }
    }
}
