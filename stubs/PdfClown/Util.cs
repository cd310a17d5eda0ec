// Stands in for PDF Clown: its utilities (org.pdfclown.util, org.pdfclown.util.io).
using System.Collections.Generic;
using System.Linq;

namespace org.pdfclown.util
{
    public class BiDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        /// <summary>The key that maps to value.</summary>
        public virtual TKey GetKey(TValue value)
        {
            return this.First(entry => EqualityComparer<TValue>.Default.Equals(entry.Value, value)).Key;
        }
    }

    /// <summary>Bytes compared by content, so that they can serve as a dictionary key.</summary>
    public class ByteArray
    {
        internal readonly byte[] Data;

        public ByteArray(byte[] data)
        {
            Data = data;
        }

        public override bool Equals(object obj)
        {
            return obj is ByteArray && ((ByteArray)obj).Data.SequenceEqual(Data);
        }

        public override int GetHashCode()
        {
            return Data.Aggregate(17, (hash, b) => hash * 31 + b);
        }
    }

    public static class ConvertUtils
    {
        public static byte[] NumberToByteArray(int number, int length, io.ByteOrderEnum byteOrder)
        {
            byte[] result = new byte[length];
            for (int i = length - 1; i >= 0; i--, number >>= 8)
                result[i] = (byte)number;
            return result;
        }
    }
}

namespace org.pdfclown.util.io
{
    public enum ByteOrderEnum
    {
        BigEndian
    }
}
