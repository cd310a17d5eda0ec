/*
 * Orders integers ascending, returning -1, 0 or 1; it sorts the width keys before the W array is
 * built.
 */
using System.Collections.Generic;

namespace MKB2.src.pdf
{
    class CidsComparator : IComparer<int>
    {
        public int Compare(int o1, int o2)
        {
            if (o1 == o2)
            {
                return 0;
            }
            if (o1 < o2)
            {
                return -1;
            }
            return 1;
        }
    }
}
