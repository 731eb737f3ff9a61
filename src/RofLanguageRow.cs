/*
 * Language row holding one text entry in two languages. It reads a 4-byte big-endian ID, then
 * Chinese and English, each a big-endian 4-byte length followed by UTF-8 bytes. The bytes are
 * reversed in place on little-endian hosts before each conversion.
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
    //RofLanguageRow语言表格 
    public class RofLanguageRow : IRofBase
    {
        public RofLanguageRow() 
        {
        }

        public int ID
        {
            get;
            private set;
        }

        public string Chinese
        {
            get;
            private set;
        }

        public string English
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

            // The Chinese text comes before the English text, so the English length prefix sits
            // right after the Chinese bytes.
            int nChineseLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += 4;

            Chinese = System.Text.Encoding.UTF8.GetString(rData, nOffset, nChineseLen);
            nOffset += nChineseLen;

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(rData, nOffset, 4);
            }

            int nEnglishLen = (int)BitConverter.ToUInt32(rData, nOffset);
            nOffset += 4;

            English = System.Text.Encoding.UTF8.GetString(rData, nOffset, nEnglishLen);
            nOffset += nEnglishLen;

            // The returned offset is the start plus 12 plus both string lengths; for example, 6
            // and 5 bytes give start + 23.
            return nOffset;
        }
    }
}
