using System;
using System.Text;

namespace Game
{
    /// <summary>
    /// Example table row. Layout: a big-endian 4-byte ID, then Name as a big-endian 4-byte length
    /// and that many UTF-8 bytes. The integers are byte-swapped in place in rData.
    /// </summary>
    public class RofExampleRow : IRofBase
    {
        public RofExampleRow()
        {
        }

        public int ID { get; private set; }

        public string Name { get; private set; }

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

            Name = Encoding.UTF8.GetString(rData, nOffset, nNameLen);
            nOffset += nNameLen;
            return nOffset;
        }
    }
}
