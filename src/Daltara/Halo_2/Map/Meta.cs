/*
 * Represents one tag of a Halo 2 map: the constructor copies the tag's class, name, offset, size,
 * ident and magic from the map's index arrays, and ReadMetaIntoMemory then reads Size bytes from
 * Offset into a MemoryStream. While the map file is still open, CheckForRaw picks a raw-data
 * container by class and reads it. Open and Close manage a separate file stream with a reader and
 * writer sharing it.
 */
using System;
using System.IO;

namespace Daltara.Halo_2.Map
{
    public class Meta
    {
        /// <summary>
        ///  Class describing a meta in the same terms than ingame T_T;
        /// </summary>
        #region variable
        public HaloMap map;
        public FileStream fs;
        public BinaryReader br;
        public BinaryWriter bw;
        public StreamReader sr;
        public StreamWriter sw;
        public MemoryStream ms;
        public Reflexives refl;
        public Raw_Data.Container Raw;
        public int TagNumber;
        public string Class, Name;
        public int Offset, Size, Ident;
        public bool hasRawData;
        public int magic;
        public bool isBSPorLtmp;
        #endregion
        #region Functions
        /// <summary>
        /// With mta of -1 no index fields are copied, so Class stays null, neither comparison
        /// matches and isBSPorLtmp ends false.
        /// </summary>
        public Meta(int mta, HaloMap mp)
        {
            map = mp;
            TagNumber = mta;
            if (TagNumber != -1)
            {
                Class = map.ii.Class[TagNumber];
                Name = map.ii.Name[TagNumber];
                Offset = map.ii.Offset[TagNumber];
                Size = map.ii.Size[TagNumber];
                Ident = map.ii.Ident[TagNumber];
                magic = map.ii.magic[TagNumber];
            }
            isBSPorLtmp = false;
            if (Class == "sbsp")
                isBSPorLtmp = true;
            if (Class == "ltmp")
                isBSPorLtmp = true;
        }
        /// <summary>
        /// Type 2 truncates or creates the file; any value other than 1 or 2 leaves fs, br and bw
        /// as they were. Reader and writer share one stream, so a read moves the write position
        /// too.
        /// </summary>
        public void Open(string loc, int Type)   // 1: FileMode.Open, 2: FileMode.Create
        {
            switch (Type)
            {
                case 1:
                    fs = new FileStream(loc, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    br = new BinaryReader(fs);
                    bw = new BinaryWriter(fs);
                    break;
                case 2:
                    fs = new FileStream(loc, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    br = new BinaryReader(fs);
                    bw = new BinaryWriter(fs);
                    break;
            }
        }
        /// <summary>
        /// Any exception is discarded, so calling Close before Open (null bw) ends quietly without
        /// closing anything.
        /// </summary>
        public void Close()
        {
            try
            {
                bw.Close();
                br.Close();
                fs.Close();
            }
            catch { }
        }
        /// <summary>
        /// The map is opened before the seek and closed only after CheckForRaw, because each
        /// container's Read receives the map and runs while it is open. For example, Offset 4096
        /// and Size 512 load bytes 4096 through 4607; ReadBytes returns fewer if the file ends
        /// first.
        /// </summary>
        public void ReadMetaIntoMemory()
        {
            map.Open(HaloMap.MapType.Internal);
            map.br.BaseStream.Position = Offset;
            ms = new MemoryStream(map.br.ReadBytes(Size));
            CheckForRaw(this, true);
            map.selectedMeta = this;
            map.Close();
        }
        /// <summary>
        /// The container is stored in this instance's Raw even though the class is read from m.
        /// With loadRaw false only hasRawData is set, so a caller can learn whether raw data exists
        /// without reading it. An unlisted class leaves hasRawData unchanged rather than resetting
        /// it.
        /// </summary>
        public void CheckForRaw(Meta m, bool loadRaw)
        {
            switch (m.Class)
            {
                case "bitm":
                    if (loadRaw) { Raw = new Raw_Data.BitmapContainer(); Raw.Read(m, map); }
                    hasRawData = true;
                    break;
                case "DECR":
                    if (loadRaw) { Raw = new Raw_Data.DECRContainer(); Raw.Read(m, map); }
                    hasRawData = true;
                    break;
                case "jmad":
                    if (loadRaw) { Raw = new Raw_Data.AnimationContainer(); Raw.Read(m, map); }
                    hasRawData = true;
                    break;
                case "mode":
                    if (loadRaw) { Raw = new Raw_Data.ModelContainer(); Raw.Read(m, map); }
                    hasRawData = true;
                    break;
                case "ltmp":
                    if (loadRaw) { Raw = new Raw_Data.LightMapContainer(); Raw.Read(m, map); }
                    hasRawData = true;
                    break;
                case "sbsp":
                    if (loadRaw) { Raw = new Raw_Data.BspContainer(); Raw.Read(m, map); }
                    hasRawData = true;
                    break;
                case "snd!":
                    // Unlike the other containers, the sound container receives the map at
                    // construction as well as in Read.
                    if (loadRaw) { Raw = new Raw_Data.SoundContainer(map); Raw.Read(m, map); }
                    hasRawData = true;
                    break;
                case "PRTM":
                    if (loadRaw) { Raw = new Raw_Data.PRTMContainer(); Raw.Read(m, map); }
                    hasRawData = true;
                    break;
                case "weat":
                    if (loadRaw) { Raw = new Raw_Data.WeatherContainer(); Raw.Read(m, map); }
                    hasRawData = true;
                    break;
            }
        }
        #endregion
        /// <summary>
        /// The empty constructor leaves every array null.
        /// </summary>
        public class Reflexives
        {
            public string[] TagClass, TagPath;
            public int[] OffsetInMap, OffsetInTag, ChunkCount, Translation;
            public Reflexives()
            {

            }
        }
    }
}
