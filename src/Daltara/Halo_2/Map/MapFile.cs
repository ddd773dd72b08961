/*
 * Reads the fixed-position fields at the start of a map file, then the index header they point to,
 * through the BinaryReader that HaloMap owns. MapHeader must be built first, because IndexHeader
 * seeks to map.mh.indexOffset. IndexHeader also stores primaryMagic and secondaryMagic on the map,
 * and later readers subtract these from stored pointers to get file positions.
 */
using System.IO;
using System.Text;

namespace Daltara.Halo_2.Map
{
    public class MapHeader
    {
        public string headString;
        public int gameType;
        public int decompiledSize;
        public int indexOffset;
        public int metaStart;
        public int metaSize;
        public int combinedSize;
        public string buildDate;
        public int mapType;
        public int crazyOffset;
        public int crazySize;
        public int firstStringNamesOffset;
        public int scriptReferenceCount;
        public int scriptReferenceSize;
        public int scriptIndexOffset;
        public int secondStringNamesOffset;
        public string mapName;
        public string mapScenario;
        public int fileCount;
        public int fileNamesOffset;
        public int fileNamesSize;
        public int fileIndexOffset;
        public int mapSignature;

        /// <summary>
        /// Each group of fields is read after an absolute seek, so the reader's starting position
        /// does not matter and the bytes between groups are skipped.
        /// </summary>
        public MapHeader(ref BinaryReader br)
        {
            br.BaseStream.Position = 0x0;
            this.headString = Encoding.ASCII.GetString(br.ReadBytes(4));
            this.gameType = br.ReadInt32();
            this.decompiledSize = br.ReadInt32();
            br.BaseStream.Position += 4;
            this.indexOffset = br.ReadInt32();
            this.metaStart = br.ReadInt32();
            this.metaSize = br.ReadInt32();
            this.combinedSize = br.ReadInt32();

            br.BaseStream.Position = 0x120;
            this.buildDate = Encoding.ASCII.GetString(br.ReadBytes(32));
            this.mapType = br.ReadInt32();

            br.BaseStream.Position = 0x158;
            this.crazyOffset = br.ReadInt32();
            this.crazySize = br.ReadInt32();
            this.firstStringNamesOffset = br.ReadInt32();
            this.scriptReferenceCount = br.ReadInt32();
            this.scriptReferenceSize = br.ReadInt32();
            this.scriptIndexOffset = br.ReadInt32();
            this.secondStringNamesOffset = br.ReadInt32();

            br.BaseStream.Position = 0x198;
            char ch;
            // Reads characters until a zero. The field starts as null, so an empty name leaves
            // mapName null, not empty. ReadChar uses the reader's encoding, which is UTF-8 for the
            // reader HaloMap creates.
            while ((ch = br.ReadChar()) != 0x00)
                this.mapName += ch;

            br.BaseStream.Position = 0x1BC;
            char ch2;
            while ((ch2 = br.ReadChar()) != 0x00)
                this.mapScenario += ch2;

            br.BaseStream.Position = 0x2C0;
            this.fileCount = br.ReadInt32();
            this.fileNamesOffset = br.ReadInt32();
            this.fileNamesSize = br.ReadInt32();
            this.fileIndexOffset = br.ReadInt32();
            // The signature sits at 0x2D0 (0x2C0 plus four ints), the same position where Sign in
            // HaloMap writes the XOR checksum.
            this.mapSignature = br.ReadInt32();
        }
    }

    public class IndexHeader
    {
        public int indexMagic;
        public int classCount;
        public int tagsOffset;
        public int scnrIdent;
        public int metaCount;
        public string tagsString;

        /// <summary>
        /// Needs map.mh to be set already, and writes map.primaryMagic and map.secondaryMagic as
        /// side effects.
        /// </summary>
        public IndexHeader(ref BinaryReader br, Daltara.Halo_2.Map.HaloMap map)
        {
            br.BaseStream.Position = map.mh.indexOffset;
            this.indexMagic = br.ReadInt32();

            // Example: indexOffset 0x1000 and indexMagic 0x5020 give 0x5020 - 0x1020 = 0x4000. A
            // stored tags pointer of 0x5030 then becomes file offset 0x1030 on the next lines.
            map.primaryMagic = indexMagic - (map.mh.indexOffset + 32);

            this.classCount = br.ReadInt32();
            this.tagsOffset = br.ReadInt32() - map.primaryMagic;
            this.scnrIdent = br.ReadInt32();

            br.BaseStream.Position = this.tagsOffset + 0x8;
            // The value eight bytes into the tag table, minus indexOffset plus metaStart, becomes
            // the offset that is later subtracted from reflexive pointers.
            map.secondaryMagic = br.ReadInt32() - (map.mh.indexOffset + map.mh.metaStart);

            // The metaCount field is six ints into the index header, past the four already read.
            br.BaseStream.Position = map.mh.indexOffset + 0x18;
            this.metaCount = br.ReadInt32();
            this.tagsString = Encoding.ASCII.GetString(br.ReadBytes(4));
        }
    }
}
