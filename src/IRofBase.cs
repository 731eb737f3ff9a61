/*
 * Row contract: ReadBody decodes one row at nOffset and returns the offset after it.
 */
using UnityEngine;
using Knight.Core;
using Knight.Core.WindJson;
using Knight.Framework;
using Knight.Framework.AssetBundles;

namespace Game
{
    //每行数据
    public interface IRofBase
    {
        int ReadBody(byte[] rData, int nOffset);
    }
}
