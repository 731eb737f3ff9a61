/*
 * System-parameter row: a 4-byte big-endian ID, a 4-byte big-endian integer Param1, and a
 * length-prefixed UTF-8 string Param2. The bytes are reversed in place on little-endian hosts.
 */
using UnityEngine;
using System;
using System.Text;
using System.Linq;
using Knight.Core;
using Knight.Core.WindJson;
using Knight.Framework;
using Knight.Framework.AssetBundles;

namespace Game
{
    //RofParameterRow系统参数补充表
    public class RofParameterRow : IRofBase
    {
        public RofParameterRow() 
        {
        }

        public int ID
        {
            get;
            private set;
        }

        public int Param1
        {
            get;
            private set;
        }

        public string Param2
        {
            get;
            private set;
        }

        public int ReadBody(byte[] rData, int nOffset)
        {
			if (BitConverter.IsLittleEndian) {
				Array.Reverse (rData, nOffset, 4);
			}

			ID = (int)BitConverter.ToUInt32 (rData, nOffset);
			nOffset += 4;

			if (BitConverter.IsLittleEndian) 
			{
				Array.Reverse (rData, nOffset, 4);
			}

			// Param1 is read as unsigned and cast to int, so stored values above int.MaxValue come
			// out negative.
			Param1 = (int)BitConverter.ToUInt32 (rData, nOffset);
			nOffset += 4;

			if (BitConverter.IsLittleEndian) 
			{
				Array.Reverse (rData, nOffset, 4);
			}

			// Param2's length directly follows Param1; the returned offset is the start plus 12
			// plus that length.
			int nParam2Len = (int)BitConverter.ToUInt32 (rData, nOffset);
			nOffset += 4;

			Param2 = System.Text.Encoding.UTF8.GetString (rData, nOffset, nParam2Len);
			nOffset += nParam2Len;

            return nOffset;
        }
    }
}
