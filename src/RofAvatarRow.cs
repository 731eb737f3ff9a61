/*
 * Avatar table row decoded from a binary buffer. The layout is a 4-byte big-endian ID, then three
 * strings (AvatarName, ABPath, AssetName), each stored as a 4-byte big-endian length followed by
 * that many UTF-8 bytes.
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
    //RofAvatarRow 角色形象表格 
    public class RofAvatarRow : IRofBase
    {
        public RofAvatarRow()
        {
        }

        public int ID
        {
            get;
            private set;
        }

        public string AvatarName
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

        public int ReadBody(byte[] rData, int nOffset)
        {
            // On little-endian hosts the four bytes are reversed in place, so this call changes
            // the shared buffer itself.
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

            // Length-prefix example: with the row at offset 0, length 5 is read at 4..7, the name
            // occupies 8..12, and the next field starts at 13.
            int nAvatarNameLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += 4;

            AvatarName = System.Text.Encoding.UTF8.GetString(rData, nOffset, nAvatarNameLen);
            nOffset += nAvatarNameLen;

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

            // Returns the offset just past AssetName (12 + the three string lengths beyond the
            // start), where the next row begins.
            return nOffset;
        }
    }
}
