/*
 * Formats counts in Chinese number units and parses a three-number JSON array into a Vector3.
 */
using Knight.Core.WindJson;
using UnityEngine;

namespace Game
{
    public static class LogicUtilTool
    {
        public static string ToCountString(int nCount)
        {
            // Examples: 150000000 gives "1.50亿", 123456 gives "12.35万", and 9999 stays "9999";
            // negative counts fall through to plain ToString.
            if (nCount >= 100000000)
            {
                return $"{nCount / 100000000f:f2}亿";
            }
            else if (nCount >= 10000)
            {
                return $"{nCount / 10000f:f2}万";

            }
            else
            {
                return nCount.ToString();
            }
        }
        
        // 输入格式 [1.2,2.0,3.3]
        public static Vector3 GetV3ByString(string rVec3Str)
        {
            // The text must parse to an array with at least three numeric elements.
            var rJsonData = JsonParser.Parse(rVec3Str);
            return new Vector3(rJsonData[0].AsFloat, rJsonData[1].AsFloat, rJsonData[2].AsFloat);
        }
    }
}
