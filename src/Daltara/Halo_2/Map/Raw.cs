/*
 * Reads the BSP and lightmap blocks listed in the scenario tag and writes their file offsets,
 * sizes and pointer magic back into map.ii, so later readers of those tags see the patched values.
 * Scenario_Structure_Bsp must be built after the index items and before Lightmap, which reads its
 * Count, Translation, Offset, Size and Magic through map.sbsp.
 */
using System.IO;
namespace Daltara.Halo_2.Map
{
    public class Raw
    {
        public Raw()
        {
        }
        public class Scenario_Structure_Bsp : Raw
        {
            public int[] Offset;
            public int[] Size;
            public int[] Ident;
            public int[] TagNumber;
            public int[] Magic;
            public int Count;
            public int[] Translation;
            public int ScenarioTranslation;

            public Scenario_Structure_Bsp(ref BinaryReader br, HaloMap map)
            {
                // Index item 3 is read as the scenario tag; 528 bytes into it sit the BSP block
                // count and a pointer to the block array.
                br.BaseStream.Position = map.ii.Offset[3] + 528;
                Count = br.ReadInt32();
                ScenarioTranslation = br.ReadInt32() - map.secondaryMagic;
                Offset = new int[Count];
                Size = new int[Count];
                Ident = new int[Count];
                Magic = new int[Count];
                TagNumber = new int[Count];
                Translation = new int[Count];
                for (int i = 0; i < Count; i++)
                {
                    // Block position relative to the scenario tag's file offset, at 68 bytes per
                    // block; Lightmap adds ii.Offset[3] back to reach the file position.
                    Translation[i] = ScenarioTranslation + (i * 68) - map.ii.Offset[3];
                    br.BaseStream.Position = ScenarioTranslation + (i * 68);
                    Offset[i] = br.ReadInt32();
                    Size[i] = br.ReadInt32();
                    // The third field is the block's pointer base, so a pointer minus Magic is a
                    // file offset: Offset 0x1000 and base 0x5000 give Magic 0x4000, and pointer
                    // 0x5040 maps to 0x1040.
                    Magic[i] = br.ReadInt32() - Offset[i];
                    br.BaseStream.Position = map.ii.Offset[3] + Translation[i] + 20;
                    Ident[i] = br.ReadInt32();
                    TagNumber[i] = map.findIndexNumberByID(Ident[i]);
                    // The index item for this BSP tag is overwritten so its offset and size point
                    // at the block found here.
                    map.ii.Offset[TagNumber[i]] = Offset[i];
                    map.ii.Size[TagNumber[i]] = Size[i];
                    map.ii.magic[TagNumber[i]] = Magic[i];
                }
            }

            public int Find_Sbsp_Number_By_Ident(int id)
            {
                for (int i = 0; i < Count; i++)
                {
                    if (Ident[i] == id)
                        return i;
                }
                return -1;
            }
        }
        public class Lightmap : Raw
        {
            public int[] Offset;
            public int[] Size;
            public int[] Ident;
            public int[] TagNumber;
            public int[] PalletteOffset;
            public int ScenarioTranslation;
            public ColorPallette[][] color;

            public Lightmap(ref BinaryReader br, HaloMap map)
            {
                Offset = new int[map.sbsp.Count];
                Size = new int[map.sbsp.Count];
                Ident = new int[map.sbsp.Count];
                TagNumber = new int[map.sbsp.Count];
                PalletteOffset = new int[map.sbsp.Count];
                color = new ColorPallette[map.sbsp.Count][];
                for (int i = 0; i < map.sbsp.Count; i++)
                {
                    // The lightmap ident sits 28 bytes into the same 68-byte scenario block that
                    // held the BSP ident at 20.
                    br.BaseStream.Position = map.sbsp.Translation[i] + map.ii.Offset[3] + 28;
                    Ident[i] = br.ReadInt32();
                    TagNumber[i] = map.findIndexNumberByID(Ident[i]);
                    br.BaseStream.Position = map.sbsp.Offset[i] + 8;
                    Offset[i] = br.ReadInt32() - map.sbsp.Magic[i];
                    // The lightmap runs from its own start to the end of its BSP block: a BSP at
                    // 1000 with size 500 and a lightmap at 1200 give 300.
                    Size[i] = map.sbsp.Size[i] + map.sbsp.Offset[i] - Offset[i];
                    map.ii.Offset[TagNumber[i]] = Offset[i];
                    map.ii.Size[TagNumber[i]] = Size[i];
                    map.ii.Ident[TagNumber[i]] = Ident[i];
                    map.ii.magic[TagNumber[i]] = map.sbsp.Magic[i] - Offset[i];
                    br.BaseStream.Position = Offset[i] + 0x80;
                    br.ReadInt32();
                    // The first int at 0x80 is skipped; the second is a pointer into the BSP
                    // block, converted with that block's Magic.
                    int NSO = br.ReadInt32() - map.sbsp.Magic[i];
                    br.BaseStream.Position = NSO + 8;
                    int Count = br.ReadInt32();
                    int PalletteData = br.ReadInt32() - map.sbsp.Magic[i];
                    PalletteOffset[i] = PalletteData;
                    // The palettes of a lightmap follow one another, 256 colors each.
                    color[i] = new ColorPallette[Count * 256];
                    for (int c = 0; c < Count; c++)
                    {
                        // Each palette takes 1024 bytes, 256 entries of four bytes read as A, R,
                        // G, B; palette 2 starts at PalletteData + 2048 and fills entries 512 to
                        // 767.
                        br.BaseStream.Position = PalletteData + c * 256 * 4;
                        for (int cc = c * 256; cc < (c + 1) * 256; cc++)
                        {
                            color[i][cc] = new ColorPallette();
                            color[i][cc].A = br.ReadByte();
                            color[i][cc].R = br.ReadByte();
                            color[i][cc].G = br.ReadByte();
                            color[i][cc].B = br.ReadByte();
                        }
                    }
                }
            }

            public int Find_Lightmap_Number_By_Ident(int id)
            {
                // Ident has one entry per BSP block, so a match is also a BSP block number; -1
                // means none matched.
                for (int i = 0; i < Ident.Length; i++)
                {
                    if (Ident[i] == id)
                        return i;
                }
                return -1;
            }

            public class ColorPallette
            {
                public byte A;
                public byte R;
                public byte G;
                public byte B;
            }
        }
    }
}
