/*
 * Raw chunk that also records its bitmap entry index and slot.
 */
using System.Windows.Forms;
using Daltara.Halo_2.Map;
using Daltara.Halo_2.Raw.ugh_;

namespace Daltara.Halo_2.Raw_Data
{
    public class BitmapRawChunk : RawChunk
    {
        public int chunkNumber;
        public int lodNumber;
    }
}
