// Stand-in for the game server: answers time-sync requests on loopback with the current Unix time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Knight.Framework.Net;

namespace GameServer
{
    /// <summary>
    /// A TCP server on 127.0.0.1; frames are U16 opcode + N32 body length + body (big-endian).
    /// Opcode 12 (time-sync request) is answered with opcode 13 carrying N64 Unix seconds.
    /// </summary>
    public class TimeServer
    {
        private const ushort C2S_GET_SERVER_TIME = 12;
        private const ushort S2C_SYNC_SERVER_TIME = 13;

        private TcpListener mListener;
        private readonly List<TcpClient> mClients = new List<TcpClient>();
        private volatile bool mRunning;

        public TimeServer()
        {
        }

        /// <summary>
        /// Starts listening (port 0 = any free port) and returns the port.
        /// </summary>
        public int Start(int nPort = 0)
        {
            mListener = new TcpListener(IPAddress.Loopback, nPort);
            mListener.Start();
            mRunning = true;
            new Thread(AcceptLoop) { IsBackground = true, Name = "TimeServer" }.Start();
            return ((IPEndPoint)mListener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            mRunning = false;
            if (mListener != null)
            {
                mListener.Stop();
            }
            lock (mClients)
            {
                foreach (TcpClient rClient in mClients)
                {
                    rClient.Close();
                }
                mClients.Clear();
            }
        }

        private void AcceptLoop()
        {
            while (mRunning)
            {
                TcpClient rClient;
                try
                {
                    rClient = mListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (mClients)
                {
                    mClients.Add(rClient);
                }
                new Thread(() => ClientLoop(rClient)) { IsBackground = true, Name = "TimeServerClient" }.Start();
            }
        }

        private void ClientLoop(TcpClient rClient)
        {
            try
            {
                NetworkStream rStream = rClient.GetStream();
                byte[] rHeader = new byte[6];
                while (mRunning)
                {
                    rStream.ReadExactly(rHeader, 0, rHeader.Length);
                    int nOffset = 0;
                    ushort nOpcode = NetworkMessageEncode.DeserializeU16(rHeader, ref nOffset);
                    int nLength = NetworkMessageEncode.DeserializeN32(rHeader, ref nOffset);
                    byte[] rBody = new byte[Math.Max(0, nLength)];
                    rStream.ReadExactly(rBody, 0, rBody.Length);
                    if (nOpcode == C2S_GET_SERVER_TIME)
                    {
                        byte[] rReply = new byte[6 + 8];
                        nOffset = 0;
                        NetworkMessageEncode.SerializeU16(S2C_SYNC_SERVER_TIME, rReply, ref nOffset);
                        NetworkMessageEncode.SerializeN32(8, rReply, ref nOffset);
                        NetworkMessageEncode.SerializeN64(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), rReply, ref nOffset);
                        rStream.Write(rReply, 0, rReply.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The peer closed or Stop() closed the connection.
            }
            finally
            {
                rClient.Close();
                lock (mClients)
                {
                    mClients.Remove(rClient);
                }
            }
        }
    }
}
