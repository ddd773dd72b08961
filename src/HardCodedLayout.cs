using System.Collections.Generic;
using Daltara.Halo_2.Map;

/// <summary>
/// The layout of one tag as the hardCoded_ readers find it: its reflexives, the tag references
/// (idents) and the string ids, each with the file offset of its field.
/// </summary>
public class HardCodedLayout
{
    public List<Reflexive> Reflexives = new List<Reflexive>();
    public List<Ident> Idents = new List<Ident>();
    public List<StringID> StringIDs = new List<StringID>();

    public class Reflexive
    {
        public string Name;
        public int Offset, ChunkCount, Translation, ChunkSize, IndexInEntParsers;

        /// <summary>
        /// Offset is the file offset of the count field and Translation the file offset of the
        /// chunks.
        /// </summary>
        public Reflexive(string name, int offset, int chunkCount, int translation, int chunkSize, int indexInEntParsers)
        {
            Name = name;
            Offset = offset;
            ChunkCount = chunkCount;
            Translation = translation;
            ChunkSize = chunkSize;
            IndexInEntParsers = indexInEntParsers;
        }
    }

    public class Ident
    {
        public string Name, TagClass, TagName;
        public int Offset;

        /// <summary>
        /// An ident of -1, or one that no tag has, leaves TagClass and TagName null.
        /// </summary>
        public Ident(string name, int offset, int ident, HaloMap map)
        {
            Name = name;
            Offset = offset;
            int tag = map.findIndexNumberByID(ident);
            if (ident != -1 && tag != -1)
            {
                TagClass = map.ii.Class[tag];
                TagName = map.ii.Name[tag];
            }
        }
    }

    public class StringID
    {
        public string Name, Text;
        public int Offset;

        /// <summary>
        /// The id is the index of the string in the map's string table.
        /// </summary>
        public StringID(string name, int offset, short id, HaloMap map)
        {
            Name = name;
            Offset = offset;
            Text = map.si.Name[id];
        }
    }
}
