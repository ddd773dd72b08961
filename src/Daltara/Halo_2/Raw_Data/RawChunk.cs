using System.IO;
using System.Windows.Forms;
using Daltara.Halo_2.Map;
using Daltara.Halo_2.Raw.ugh_;

namespace Daltara.Halo_2.Raw_Data
{
    public class RawChunk
    {
        public MemoryStream ms;
        public RawType type;
        public HaloMap.MapType location;
        /// <summary>
        /// Offset inside the internal map where this chunk's own offset and size fields sit; the
        /// other fields describe the data they point to.
        /// </summary>
        public int offsetOfPointer; //these point to where the pointers themselves are
        public int offset;
        public int size;
    }
}
