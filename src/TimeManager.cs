/*
 * Keeps a running estimate of server time. Each S2CTimeSync message stores the server value and
 * the local realtime at which it arrived. OnUpdate adds the seconds elapsed since then, and
 * TimeSync keeps requesting new values. ServerTime stays 0 until the first message arrives.
 */
using UnityEngine;
using Knight.Core;
using Knight.Framework.Game;
using Knight.Framework;
using System.Threading.Tasks;
using Knight.Framework.Net;
using Game.Net;

namespace Game
{
    public class TimeManager : KnightObject
    {
        long mNetServerTime;
        double mServerRealTime;
        float mStartCountTime;

        bool mIsStart;		

        TimeSync mTimeSync;
        public static TimeManager Instance
        {
            get
            {
                return Singleton<TimeManager>.GetInstance();
            }
        }
        public double ServerTime
        {
            get
            {
                return mServerRealTime;
            }
        }
        protected override async Task OnInitialize()
        {
            await base.OnInitialize();
            mTimeSync = new TimeSync();
            mTimeSync.Initialize();
        }

        protected override void OnUpdate()
        {
            if (mIsStart)
            {
                // Example: a message with value 1000 followed by 2.5 seconds of realtime gives
                // ServerTime 1002.5.
                float fTimeCountNow = Time.realtimeSinceStartup - mStartCountTime;
                mServerRealTime = mNetServerTime + (double)fTimeCountNow;
            }
            if (mTimeSync != null)
            {
                mTimeSync.Update();
            }
        }

        /// <summary>
        /// Registers this method for the S2CTimeSync message, with its payload typed by the given
        /// name.
        /// </summary>
        [MessageHandler((ushort)MessageProtoData.S2CTimeSync, "Game.Net.CommonN64")]
        void OnSyncServerTime(EventArg rEventArg)
        {
            CommonN64 rData = rEventArg.Get<CommonN64>(0);

            if (rData == null)
            {
                return;
            }
            // Set before the check, so counting runs from this message on.
            mIsStart = true;

            {
                // 校验时间
                double diff = mServerRealTime - rData.Value;
                // The local estimate is compared before it is overwritten; a gap beyond one unit
                // only logs, and the new value still replaces it. The first message always logs
                // unless the server value is within 1 of 0.
                if (diff > 1.0 || diff < - 1.0)
                {
                    Debug.Log("本地同步的服务器时间和服务器发的服务器时间误差超过1秒了。");
                }
                
            }

            // Resets the counting baseline, so later updates measure from this arrival.
            mStartCountTime = Time.realtimeSinceStartup;
            mNetServerTime = rData.Value;
            mServerRealTime = rData.Value;
        }		
    }
}
