/*
 * Requests server time with C2STimeSync immediately on Initialize, then again about every 5
 * seconds of realtime as long as Update keeps being called.
 */
using Game.Core;
using Game.Net;
using Knight.Core;
using UnityEngine;

namespace Game
{
	public class TimeSync
	{
		bool mIsStart = false;
        float mCurTime;
        float mStartTime;
        float mIntervalTime = 5f;

		public void Initialize()
		{
            mIntervalTime = 5f;
			mCurTime = Time.realtimeSinceStartup;
			mStartTime = Time.realtimeSinceStartup;	
            mIsStart = true;
            SendSyncMessage();
		}
		public void Update()
		{
			if(!mIsStart)
                return;
			// The check uses mCurTime from the previous Update, so the send comes one frame late.
			// Example: with start 0, the frame at 5.1 stores 5.1, and the next frame sends.
			if(mCurTime > (mStartTime + mIntervalTime))
			{
                SendSyncMessage();
				// The interval restarts from the send, not from when it fell due.
				mStartTime = Time.realtimeSinceStartup;
            }
            mCurTime = Time.realtimeSinceStartup;        
		}
		
        public void SendSyncMessage()
        {
            // The request carries an empty payload.
            TSingleton<GameNetwork>.Instance.Send((ushort)MessageProtoData.C2STimeSync, new CommonN8() { });
        }

    }
}
