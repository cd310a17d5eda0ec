using System.Collections.Generic;
using org.pdfclown.util;

namespace MKB2.src.pdf
{
    /// <summary>
    /// BBiDict's need a setted cidsMap to work correctly !!!
    /// </summary>
    class BBiDictionary<TKey, TValue> : BiDictionary<TKey, TValue>
    {
        /// <summary>
        /// Maps a CID code to its two-byte big-endian key and is shared with the owning font, so
        /// reverse lookups reflect later changes to it.
        /// </summary>
        private Dictionary<object, object> cmap2;

        public BBiDictionary(Dictionary<object, object> cmap2)
        {
            this.cmap2 = cmap2;
        }

        /// <summary>
        /// Reverse lookup goes through cmap2 instead of the base class's own map; a value missing
        /// from cmap2 throws KeyNotFoundException.
        /// </summary>
        public override TKey GetKey(TValue value)
        {
            return (TKey)cmap2[value];
        }
    }
}
