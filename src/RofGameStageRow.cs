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
	//RofGameStageRow游戏场景表格 
	public class RofGameStageRow : IRofBase
	{
		public RofGameStageRow() 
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

		public string ABPath
		{
			get;
			private set;
		}

		public string AssetName
		{
			get;
			private set;
		}

		public string DeadAreaABPath
		{
			get;
			private set;
		}

		public string DeadAreaAssetName
		{
			get;
			private set;
		}

		public string Skins
		{
			get;
			private set;
		}

		public string Shadows
		{
			get;
			private set;
		}

		public string Halos
		{
			get;
			private set;
		}

		/// <summary>
		/// Layout: a big-endian ID followed by eight strings in this order: Name, ABPath,
		/// AssetName, DeadAreaABPath, DeadAreaAssetName, Skins, Shadows, Halos. Each is a
		/// big-endian 4-byte byte count plus UTF-8 bytes, so reordering the reads breaks every
		/// later field.
		/// </summary>
		public int ReadBody(byte[] rData, int nOffset)
		{
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(rData, nOffset, 4);
			}

			// Integers are swapped in place, so rData stays altered after the row is read.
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

			int nABPathLen = (int)BitConverter.ToUInt32(rData, nOffset);
			nOffset += 4;

			ABPath = System.Text.Encoding.UTF8.GetString(rData, nOffset, nABPathLen);
			nOffset += nABPathLen;
			
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(rData, nOffset, 4);
			}

			int nAssetNameLen = (int)BitConverter.ToUInt32(rData, nOffset);
			nOffset += 4;

			AssetName = System.Text.Encoding.UTF8.GetString(rData, nOffset, nAssetNameLen);
			nOffset += nAssetNameLen;

			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(rData, nOffset, 4);
			}

			int nDeadAreaABPathLen = (int)BitConverter.ToUInt32(rData, nOffset);
			nOffset += 4;

			// The DeadArea fields name a second scene that is loaded before the main one.
			DeadAreaABPath = System.Text.Encoding.UTF8.GetString(rData, nOffset, nDeadAreaABPathLen);
			nOffset += nDeadAreaABPathLen;
			
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(rData, nOffset, 4);
			}

			int nDeadAreaAssetNameLen = (int)BitConverter.ToUInt32(rData, nOffset);
			nOffset += 4;

			DeadAreaAssetName = System.Text.Encoding.UTF8.GetString(rData, nOffset, nDeadAreaAssetNameLen);
			nOffset += nDeadAreaAssetNameLen;

			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(rData, nOffset, 4);
			}

			// Skins, Shadows and Halos hold JSON integer arrays as text, parsed later into ID
			// lists.
			int nSkinLen = (int)BitConverter.ToUInt32(rData, nOffset);
			nOffset += 4;

			Skins = System.Text.Encoding.UTF8.GetString(rData, nOffset, nSkinLen);
			nOffset += nSkinLen;
			
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(rData, nOffset, 4);
			}

			int nShadowLen = (int)BitConverter.ToUInt32(rData, nOffset);
			nOffset += 4;

			Shadows = System.Text.Encoding.UTF8.GetString(rData, nOffset, nShadowLen);
			nOffset += nShadowLen;

			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(rData, nOffset, 4);
			}

			int nHaloLen = (int)BitConverter.ToUInt32(rData, nOffset);
			nOffset += 4;

			Halos = System.Text.Encoding.UTF8.GetString(rData, nOffset, nHaloLen);
			nOffset += nHaloLen;

			return nOffset;
		}
	}
}
