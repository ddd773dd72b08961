/*
 * Splits a raw pointer in place. Its top two bits pick the map file and its low 30 bits are kept
 * as the offset.
 */
using System.Windows.Forms;
using Daltara.Halo_2.Map;
using Daltara.Halo_2.Raw.ugh_;

namespace Daltara.Halo_2.Raw_Data
{
    public class RawFunctions
    {
        public void GetRawLocation(ref int pointerOffset, ref HaloMap.MapType type)
        {
            // For example, 0x80001000 gives 0x80000000, which means Shared, and the offset becomes
            // 0x1000.
            long location = pointerOffset & 0xC0000000;
            pointerOffset &= 0x3FFFFFFF;

            switch (location)
            {
                case 0x00000000: type = HaloMap.MapType.Internal; break;
                case 0x40000000: type = HaloMap.MapType.MainMenu; break;
                case 0x80000000: type = HaloMap.MapType.Shared; break;
                case 0xC0000000: type = HaloMap.MapType.SpShared; break;
            }
        }
    }
}
