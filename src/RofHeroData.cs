/*
 * Defines three table row types that decode themselves from big-endian binary buffers. The hero
 * row reads ID, a length-prefixed UTF-8 Name, AvatarID and a 4-byte float Scale. The two name rows
 * share a plain layout of ID plus a length-prefixed Name. Each ReadBody flips 4-byte fields in
 * place on little-endian hosts before converting them, and returns the offset after the row.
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
    //RofHeroRow 英雄表格 
    public class RofHeroRow : IRofBase
    {
        public RofHeroRow()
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

        public int AvatarID
        {
            get;
            private set;
        }

        public float Scale
        {
			get;
			private set;
        }

        public int ReadBody(byte[] rData, int nOffset)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(rData, nOffset, 4);
            }

            ID = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += 4;

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(rData, nOffset, 4);
            }

            int nNameLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += 4;

            Name = System.Text.Encoding.UTF8.GetString(rData, nOffset, nNameLen);
            nOffset += nNameLen;

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(rData, nOffset, 4);
            }

            // AvatarID directly follows the name bytes, with no padding.
            AvatarID = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += 4;

			// The float is flipped the same way as the integers, so Scale is stored as a
			// big-endian single-precision value.
			if (BitConverter.IsLittleEndian) 
			{
				Array.Reverse (rData, nOffset, 4);
			}

			Scale = BitConverter.ToSingle (rData, nOffset);
			nOffset += 4;

            // A hero row takes 16 bytes plus the name length; for example, a 3-byte name gives 19
            // bytes.
            return nOffset;
        }
    }

	//RofNames1Row 姓名表格1 
    public class RofNames1Row : IRofBase
    {
        public RofNames1Row() 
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

        /// <summary>
        /// Same layout as the city-name row: ID, then length and UTF-8 bytes; returns the start
        /// plus 8 plus the name length.
        /// </summary>
        public int ReadBody(byte[] rData, int nOffset)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(rData, nOffset, 4);
            }

            ID = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += 4;

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(rData, nOffset, 4);
            }

            int nNameLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += 4;

            Name = System.Text.Encoding.UTF8.GetString(rData, nOffset, nNameLen);
            nOffset += nNameLen;

            return nOffset;
        }
    }

	//RofNames2Row 姓名表格2 
	public class RofNames2Row : IRofBase
	{
		public RofNames2Row() 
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

		/// <summary>
		/// Layout is identical to RofNames1Row; only the table it belongs to differs.
		/// </summary>
		public int ReadBody(byte[] rData, int nOffset)
		{
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(rData, nOffset, 4);
			}

			ID = (int)BitConverter.ToUInt32(rData, nOffset);
			nOffset += 4;

			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(rData, nOffset, 4);
			}

			int nNameLen = (int)BitConverter.ToUInt32(rData, nOffset);
			nOffset += 4;

			Name = System.Text.Encoding.UTF8.GetString(rData, nOffset, nNameLen);
			nOffset += nNameLen;

			return nOffset;
		}
	}
}
