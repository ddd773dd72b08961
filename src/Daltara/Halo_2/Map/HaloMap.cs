using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;

namespace Daltara.Halo_2.Map
{
    /// <summary>
    /// Holds the parsed header, index and tag list of one map. The file streams are opened only for
    /// the length of each operation and closed again before the method returns.
    /// </summary>
    public class HaloMap
    {
        public string FileName;
        public FileStream fs;
        public BinaryReader br;
        public BinaryWriter bw;
        public MapHeader mh;
        public IndexHeader ih;
        public IndexItems ii;
        public StringItems si;
        public Raw.Scenario_Structure_Bsp sbsp;
        public Raw.Lightmap ltmp;
        public List<Meta> metalist;
        public Meta selectedMeta;
        public bool LoadInMemory;
        public int primaryMagic;
        public int secondaryMagic;
        /// <summary>
        /// This enum is here to specify the format of the map
        /// </summary>
        public enum MapFormat
        {
            Halo_2_Xbox = 0x8,
            Halo_2_Vista = 0x9
        }

        public enum MapType
        {
            /// <summary>
            /// The specific map thats being edited
            /// </summary>
            Internal = 0x0,
            MainMenu = 0x1,
            /// <summary>
            /// The shared.map which is basically a placeholder for loading tags and stuffs
            /// </summary>
            Shared = 0x2,
            SpShared = 0x3
        }

        /// <summary>
        /// The top two bits of a raw-data offset tell which file holds the data. ParseRawDataOffset
        /// masks them off.
        /// </summary>
        public enum RawLocation : uint
        {
            Internal = 0x00000000,
            Shared = 0x80000000,
            SinglePlayerShared = 0xC0000000,
            Mainmenu = 0x40000000
        }

        /// <summary>
        /// Constructor for opening and loading a Halo 2 Map
        /// </summary>
        /// <param name="loc"> The absolute path of the map you want to load</param>
        public HaloMap(string loc, bool LoadIntoMemory)
        {
            LoadInMemory = LoadIntoMemory;

            FileName = loc;
            // The header has to be read before the index, and the index before the item and string
            // tables, because IndexHeader sets primaryMagic and secondaryMagic from values in the
            // header, and the later readers use those magics.
            Open(MapType.Internal);
            // The map is closed even when a reader throws on a corrupt map.
            try
            {
                mh = new MapHeader(ref br);
                ih = new IndexHeader(ref br, this);
                ii = new IndexItems(ref br, this);
                si = new StringItems(ref br, this);

                sbsp = new Raw.Scenario_Structure_Bsp(ref br, this);
                try
                {
                    // A lightmap that fails to load is ignored so that maps without one can still be
                    // opened.
                    ltmp = new Raw.Lightmap(ref br, this);
                }
                catch
                {
                    // Map doesnt have lightmap loaded yet
                }

                if (LoadInMemory)
                {
                    metalist = new List<Meta>();

                    for (int i = 0; i < ih.metaCount; i++)
                    {
                        // Meta is built from the index that findIndexNumber finds for the i-th class
                        // and name, so when two entries share a class and name, both resolve to the
                        // first one.
                        Meta m = new Meta(findIndexNumber(ii.Class[i], ii.Name[i]), this);
                        m.ReadMetaIntoMemory();
                        metalist.Add(m);
                    }
                }
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Opens a map depending on what type yuo want.
        /// </summary>
        /// <param name="type">The type of map you want to load</param>
        public void Open(MapType type)
        {
            // A failure to open a file shows a message box and is then thrown on to the caller.
            try
            {
                // Locations are reloaded on every open so that changes in the settings apply
                // without a restart.
                Settings.Settings.LoadMapLocations();
                // The streams of the previous open are closed before they are replaced.
                if (fs != null)
                    Close();
                switch (type)
                {

                    case MapType.Internal:
                        {
                            fs = new FileStream(FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                            br = new BinaryReader(fs);
                            bw = new BinaryWriter(fs);

                            break;
                        }
                    case MapType.MainMenu:
                        {
                            fs = new FileStream(Settings.Settings.MainMenuLocation, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                            br = new BinaryReader(fs);
                            bw = new BinaryWriter(fs);

                            break;
                        }
                    case MapType.Shared:
                        {
                            fs = new FileStream(Settings.Settings.SharedLocation, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                            br = new BinaryReader(fs);
                            bw = new BinaryWriter(fs);

                            break;
                        }
                    case MapType.SpShared:
                        {
                            fs = new FileStream(Settings.Settings.SPSharedLocation, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                            br = new BinaryReader(fs);
                            bw = new BinaryWriter(fs);

                            break;
                        }
                }
            }
            catch
            {
                MessageBox.Show(type.ToString() + " map not found");
                throw;
            }
        }

        /// <summary>
        /// Closes the FIleStream, BinaryReader and BinaryWriter that have been
        /// Opened during the halomap class.
        /// </summary>
        public void Close()
        {
            bw.Close();
            br.Close();
            fs.Close();
        }

        /// <summary>
        /// Reloads most of the maps internal parts incase the map has been fiddled
        /// with or if the map has been resigned.
        /// </summary>
        public void Refresh()
        {
            // This reads everything again in the same order as the constructor, since a rewritten
            // map can change the magics and offsets.
            Open(MapType.Internal);

            mh = new MapHeader(ref br);
            ih = new IndexHeader(ref br, this);
            ii = new IndexItems(ref br, this);
            si = new StringItems(ref br, this);

            sbsp = new Raw.Scenario_Structure_Bsp(ref br, this);
            try
            {
                ltmp = new Raw.Lightmap(ref br, this);
            }
            catch
            {
                // Map doesnt have lightmap loaded yet, or no longer has one
                ltmp = null;
            }

            if (LoadInMemory)
            {
                // This assumes metalist was created by the constructor, which happens only when
                // LoadInMemory was true.
                metalist.Clear();
                for (int i = 0; i < ih.metaCount; i++)
                {
                    Meta m = new Meta(findIndexNumber(ii.Class[i], ii.Name[i]), this);
                    m.ReadMetaIntoMemory();
                    metalist.Add(m);
                    m.Close();
                }
            }

            Close();
        }

        /// <summary>
        /// Recomputes the map's checksum and writes it into the header
        /// </summary>
        public void Sign()
        {
            Open(MapType.Internal);

            // The checksum is the XOR of every 32-bit word from 0x800 to the end of the file. Any
            // trailing bytes that do not fill a whole word are left out.
            int Checksum = 0x0;

            br.BaseStream.Position = 0x800;
            // For example, a file of 0x1000 bytes gives (0x1000-0x800)/4 = 512 words.
            int TotalDWORDS = (int)((fs.Length - 0x800) / 0x4);

            for (int i = 0; i < TotalDWORDS; i++)
            {
                Checksum ^= br.ReadInt32();
            }

            // The result is written to 0x2D0, the same field MapHeader reads as mapSignature, and
            // the in-memory copy is kept in step with it.
            bw.BaseStream.Seek(0x2D0, SeekOrigin.Begin);
            bw.Write(Checksum);
            mh.mapSignature = Checksum;

            Close();
        }

        /// <summary>
        /// returns an index number of a tag that has the same metatype and tagname
        /// </summary>
        /// <param name="Class"> the metatype or class of the tag</param>
        /// <param name="Name"> the name of the tag</param>
        public int findIndexNumber(string Class, string Name)
        {
            // This returns the first match or -1. The comparison is case-sensitive.
            for (int i = 0; i < ih.metaCount; i++)
            {
                if (Class == ii.Class[i] && Name == ii.Name[i])
                    return i;
            }
            return -1;
        }

        public int findIndexNumberByID(int Idt)
        {
            for (int i = 0; i < ih.metaCount; i++)
            {
                if (Idt == ii.Ident[i])
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Populates a treeview with the maps meta
        /// </summary>
        /// <param name="tv">The treeview you want to populate</param>
        public void PopulateTreeView(System.Windows.Forms.TreeView tv)
        {
            if (LoadInMemory)
            {
                tv.Nodes.Clear();
                ArrayList cList = new ArrayList();

                // Each class is added once. Node Tag holds the index into metalist, and class
                // nodes carry -1 so they can be told apart from tags.
                for (int i = 0; i < metalist.Count; i++)
                {
                    Meta m = metalist[i];
                    if (!cList.Contains(m.Class))
                    {
                        cList.Add(m.Class);
                        TreeNode tn = new TreeNode(m.Class);
                        tn.Tag = -1;
                        for (int j = 0; j < metalist.Count; j++)
                        {
                            Meta n = metalist[j];
                            if (n.Class == m.Class)
                            {
                                TreeNode tn2 = new TreeNode(n.Name);
                                tn2.Tag = j;

                                tn.Nodes.Add(tn2);
                            }
                        }
                        tv.Nodes.Add(tn);
                    }
                }
            }
            else
            {
                // Without loaded metas, the tree is built from the index tables, and its nodes
                // carry no Tag.
                tv.Nodes.Clear();
                ArrayList cList = new ArrayList();

                for (int i = 0; i < ih.metaCount; i++)
                {
                    if (!cList.Contains(ii.Class[i]))
                    {
                        cList.Add(ii.Class[i]);
                        TreeNode tn = new TreeNode(ii.Class[i]);
                        for (int j = 0; j < ih.metaCount; j++)
                        {
                            if (ii.Class[j] == ii.Class[i])
                            {
                                TreeNode tn2 = new TreeNode(ii.Name[j]);
                                tn.Nodes.Add(tn2);
                            }
                        }
                        tv.Nodes.Add(tn);
                    }
                }
            }
            tv.Sort();
        }

        /// <summary>
        /// Grabs raw data starting at 'offset'(offset must be parsed) with a size of 'size
        /// </summary>
        /// <returns>A byte array holding the data you wanted</returns>
        public Byte[] GetRawData(int offset, int size)
        {
            // Open is called here and called again in the internal branch below, which closes the
            // streams from the first call.
            Open(MapType.Internal);
            Settings.Settings.LoadMapLocations();

            int parsedoffset;
            // The offset has its location bits removed before it is used as a file position.
            RawLocation Loc = ParseRawDataOffset(offset, out parsedoffset);

            FileStream fs = null;

            BinaryReader temp;

            if (Loc != RawLocation.Internal)
            {
                string Location = "";

                switch (Loc)
                {
                    case RawLocation.Mainmenu:
                        {
                            Location = Settings.Settings.MainMenuLocation;

                            break;
                        }
                    case RawLocation.Shared:
                        {
                            Location = Settings.Settings.SharedLocation;
                            break;
                        }
                    case RawLocation.SinglePlayerShared:
                        {
                            Location = Settings.Settings.SPSharedLocation;
                            break;
                        }
                }

                // Shared raw data is read from that file at the same masked offset. The file is
                // opened read-only.
                fs = new FileStream(Location, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                temp = new BinaryReader(fs);
            }
            else
            {
                Open(MapType.Internal);
                temp = br;
            }

            temp.BaseStream.Position = parsedoffset;
            byte[] outp = temp.ReadBytes(size);

            // Closing temp also closes the stream under it. In the internal case that is the map's
            // own stream, which Close then closes again.
            temp.Close();

            Close();
            return outp;
        }

        public RawLocation ParseRawDataOffset(int offset, out int parsedOffset)
        {
            // The low 30 bits are the file offset. For example, 0x80001234 gives offset 0x1234 and
            // location Shared.
            parsedOffset = offset & 0x3FFFFFFF;

            // The cast through uint keeps bit 31 from being sign-extended when the value is
            // compared with the uint enum values.
            return (RawLocation)(uint)(offset & 0xC0000000);
        }
    }
}
