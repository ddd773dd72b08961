/*
 * Reads the map's last meta entry into memory and parses four record blocks from it into lists of
 * names, permutations, choices and raw-data entries. Each block's count and pointer are read at a
 * fixed header position (16, 32, 40 or 64). The pointer is turned into a position in the in-memory
 * meta stream by subtracting the map's secondary magic and the meta's own offset. Every nested
 * chunk constructor seeks the one shared BinaryReader to its own position before reading a
 * fixed-size record, so no caller relies on where the reader was left. The Chunks and RawChunks
 * lists on permutations and choices are created empty and are not filled here.
 */
using System.Collections.Generic;

namespace Daltara.Halo_2.Raw.ugh_
{
    public class ugh_
    {
        public List<SoundNamesChunk> SoundNames;

        public List<SoundPermutationsChunk> SoundPermutations;

        public List<SoundChoicesChunk> SoundChoices;

        public List<SoundRawType1DataChunk> SoundRawData;

        public ugh_(Map.HaloMap map)
        {
            SoundNames = new List<SoundNamesChunk>();
            SoundPermutations = new List<SoundPermutationsChunk>();
            SoundChoices = new List<SoundChoicesChunk>();
            SoundRawData = new List<SoundRawType1DataChunk>();
            // Get the meta
            var meta = new Map.Meta(map.ih.metaCount - 1, map);
            // The meta must be read into memory before use, because every read below goes through
            // meta.ms.
            meta.ReadMetaIntoMemory();
            // Get the binary reader
            var metaBR = new System.IO.BinaryReader(meta.ms);
            #region SoundNames
            metaBR.BaseStream.Position = 16;
            int SoundNamesCount = metaBR.ReadInt32();
            // The pointer is converted to a stream position. For example, with a pointer of 5000,
            // a secondaryMagic of 3000 and a meta.Offset of 1900, reading starts at position 100.
            // With a count of zero the loop does not run.
            int SoundNamesOffset = metaBR.ReadInt32() - map.secondaryMagic - meta.Offset;
            for (int i = 0; i < SoundNamesCount; i++)
            {
                // Name records are 4 bytes apart, but only the first 2 bytes are read.
                var newSN = new SoundNamesChunk(SoundNamesOffset + i * 4, ref meta, ref metaBR);
                SoundNames.Add(newSN);
            }
            #endregion
            #region SoundPermutations
            metaBR.BaseStream.Position = 32;
            int SoundPermutationsCount = metaBR.ReadInt32();
            int SoundPermutationsOffset = metaBR.ReadInt32() - map.secondaryMagic - meta.Offset;
            for (int i = 0; i < SoundPermutationsCount; i++)
            {
                // The stride of 12 matches the bytes the constructor reads: 2+2+1+1+2+2+2.
                var newSP = new SoundPermutationsChunk(SoundPermutationsOffset + i * 12, ref meta, ref metaBR);
                SoundPermutations.Add(newSP);
            }
            #endregion
            #region SoundChoices
            metaBR.BaseStream.Position = 40;
            int SoundChoicesCount = metaBR.ReadInt32();
            int SoundChoicesOffset = metaBR.ReadInt32() - map.secondaryMagic - meta.Offset;
            for (int i = 0; i < SoundChoicesCount; i++)
            {
                // The stride of 16 matches the constructor's reads: 4+4+4+2+2.
                var newSC = new SoundChoicesChunk(SoundChoicesOffset + i * 16, ref meta, ref metaBR);
                SoundChoices.Add(newSC);
            }
            #endregion
            #region SoundRawData
            metaBR.BaseStream.Position = 64;
            int SoundRawDataCount = metaBR.ReadInt32();
            int SoundRawDataOffset = metaBR.ReadInt32() - map.secondaryMagic - meta.Offset;
            for (int i = 0; i < SoundRawDataCount; i++)
            {
                // Records are 12 bytes apart, but only 8 are read (an offset and a size), so the
                // last 4 bytes of each record are skipped.
                var newSRD = new SoundRawType1DataChunk(SoundRawDataOffset + i * 12, ref meta, ref metaBR);
                SoundRawData.Add(newSRD);
            }
            #endregion
        }

        public class SoundNamesChunk
        {
            #region Variables
            public string Name;
            #endregion

            public SoundNamesChunk(int chunkoffset, ref Map.Meta meta, ref System.IO.BinaryReader metaBR)
            {
                metaBR.BaseStream.Position = chunkoffset;
                #region Name
                // The signed 16-bit value is used directly as an index into the map's string name
                // table.
                Name = meta.map.si.Name[metaBR.ReadInt16()];
                #endregion
            }
        }

        public class SoundPermutationsChunk
        {
            #region Variables
            public short Unknown;
            public short Unknown2;
            public byte Unknown3;
            public byte Chunk;
            public short Unknown4;
            public short Index;
            public short ChunkCount;
            public List<SoundChoicesChunk> Chunks = new List<SoundChoicesChunk>();
            #endregion

            /// <summary>
            /// Leaves every field at its default value and Chunks empty.
            /// </summary>
            public SoundPermutationsChunk()
            {
            }

            public SoundPermutationsChunk(int chunkoffset, ref Map.Meta meta, ref System.IO.BinaryReader metaBR)
            {
                metaBR.BaseStream.Position = chunkoffset;

                Unknown = metaBR.ReadInt16();
                Unknown2 = metaBR.ReadInt16();
                Unknown3 = metaBR.ReadByte();
                Chunk = metaBR.ReadByte();
                Unknown4 = metaBR.ReadInt16();
                Index = metaBR.ReadInt16();
                ChunkCount = metaBR.ReadInt16();
            }
        }

        public class SoundChoicesChunk
        {
            #region Variables
            public uint Index;
            public int Unknown;
            public int Unknown2;
            public short Index2;
            public short ChunkCount;
            public List<SoundRawType1DataChunk> RawChunks = new List<SoundRawType1DataChunk>();
            #endregion

            public SoundChoicesChunk(int chunkoffset, ref Map.Meta meta, ref System.IO.BinaryReader metaBR)
            {
                metaBR.BaseStream.Position = chunkoffset;

                Index = metaBR.ReadUInt32();
                Unknown = metaBR.ReadInt32();
                Unknown2 = metaBR.ReadInt32();
                Index2 = metaBR.ReadInt16();
                ChunkCount = metaBR.ReadInt16();
            }
        }

        public class SoundRawType1DataChunk
        {
            #region
            public Map.HaloMap.MapType RawLocation;
            public int RawOffset;
            public int Size;
            #endregion

            public SoundRawType1DataChunk(int chunkoffset, ref Map.Meta meta, ref System.IO.BinaryReader metaBR)
            {
                metaBR.BaseStream.Position = chunkoffset;

                #region RawData + RawLocation

                RawOffset = metaBR.ReadInt32();
                Raw_Data.RawFunctions RF = new Raw_Data.RawFunctions();
                // Both arguments are passed by ref, so this call sets RawLocation and may also
                // rewrite RawOffset. The reader is not passed in, so the following Size read
                // continues from the byte after the offset.
                RF.GetRawLocation(ref RawOffset, ref RawLocation);
                Size = metaBR.ReadInt32();

                #endregion
            }
        }
    }
}
