/*
 * City-name row: a 4-byte big-endian ID, then a 4-byte length and that many UTF-8 bytes for Name.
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
    //RofCityNamesRow 城市名表格 
    public class RofCityNamesRow : IRofBase
    {
        public RofCityNamesRow() 
        {
        }

        public int ID
        {
            get;
            private set;
        }

        public string Name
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

			int nNameLen = (int)BitConverter.ToUInt32 (rData, nOffset);
			nOffset += 4;

			// A zero length gives an empty Name; the returned offset is the start plus 8 plus the
			// name length.
			Name = System.Text.Encoding.UTF8.GetString (rData, nOffset, nNameLen);
			nOffset += nNameLen;

            return nOffset;
        }
    }
}
