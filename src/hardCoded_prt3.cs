/*
 * Builds a HardCodedLayout for one tag's meta by reading reflexive headers (an element count
 * followed by a pointer) at fixed offsets from meta.Offset, then following some of them into
 * nested blocks. Each pointer becomes a file position by subtracting the map's secondaryMagic.
 * Each header is recorded with its own position, count, translated position, element size and a
 * numeric id. Once all reflexives are collected, optional passes use those ids to select blocks
 * and record ident and string-id fields at fixed offsets inside each element. All of this runs
 * once, from the constructor, on a private stream that is closed before it returns.
 */
using System.Windows.Forms;
using Daltara.Halo_2.Map;

public class hardCoded_prt3
{
    /// <summary>
    /// The tag being read. Its Offset and its map (file name and secondaryMagic) drive every read.
    /// </summary>
    public Meta meta;
    /// <summary>
    /// Filled only by LoadTagData. Entries are appended in the order they are read: top-level
    /// headers first, and each nested header follows right after its parent element's loop
    /// iteration.
    /// </summary>
    public HardCodedLayout layout;
    /// <summary>
    /// Idents and Strings decide whether the ident and string-id passes run. Reflexives are always
    /// collected.
    /// </summary>
    public hardCoded_prt3(Meta m, bool Idents, bool Strings)
    {
        meta = m;
        layout = new HardCodedLayout();
        LoadTagData(Idents, Strings);
    }
    /// <summary>
    /// Appends to layout without clearing it, so it is only meant to run once per instance.
    /// </summary>
    private void LoadTagData(bool Idents, bool Strings)
    {
        // Opens a separate stream on the map file, read-write with shared read-write access, so
        // the reads here do not depend on HaloMap's own streams being open.
        var fs = new System.IO.FileStream(meta.map.FileName, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
        var br = new System.IO.BinaryReader(fs);
        // The reader and the file are closed in the finally block, also when a read throws.
        try
        {
        // Each reflexive header takes eight bytes: an Int32 count, then an Int32 pointer.
        br.BaseStream.Position = meta.Offset + 20;
        int reflexiveCount = br.ReadInt32();
        // Worked example: with secondaryMagic 0x4000, a stored pointer of 0x6A10 becomes file
        // position 0x2A10.
        int reflexiveTranslation = br.ReadInt32() - meta.map.secondaryMagic;
        // The arguments are name, header position, count, translated position, element size and
        // id. The element sizes match the strides the loops below step by (56, 184, 132, 20), and
        // the id is the value the later passes compare with IndexInEntParsers.
        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown8", meta.Offset + 20, reflexiveCount, reflexiveTranslation, 40, 0));
        br.BaseStream.Position = meta.Offset + 36;
        reflexiveCount = br.ReadInt32();
        reflexiveTranslation = br.ReadInt32() - meta.map.secondaryMagic;
        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown21", meta.Offset + 36, reflexiveCount, reflexiveTranslation, 1, 1));
        br.BaseStream.Position = meta.Offset + 52;
        reflexiveCount = br.ReadInt32();
        reflexiveTranslation = br.ReadInt32() - meta.map.secondaryMagic;
        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown26", meta.Offset + 52, reflexiveCount, reflexiveTranslation, 1, 2));
        br.BaseStream.Position = meta.Offset + 68;
        reflexiveCount = br.ReadInt32();
        reflexiveTranslation = br.ReadInt32() - meta.map.secondaryMagic;
        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown31", meta.Offset + 68, reflexiveCount, reflexiveTranslation, 1, 3));
        br.BaseStream.Position = meta.Offset + 84;
        reflexiveCount = br.ReadInt32();
        reflexiveTranslation = br.ReadInt32() - meta.map.secondaryMagic;
        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown36", meta.Offset + 84, reflexiveCount, reflexiveTranslation, 1, 4));
        br.BaseStream.Position = meta.Offset + 100;
        reflexiveCount = br.ReadInt32();
        reflexiveTranslation = br.ReadInt32() - meta.map.secondaryMagic;
        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown41", meta.Offset + 100, reflexiveCount, reflexiveTranslation, 1, 5));
        // The top-level offsets +112 and +120, skipped between this header and the one at +100,
        // hold the two idents read in the ident pass.
        br.BaseStream.Position = meta.Offset + 124;
        reflexiveCount = br.ReadInt32();
        reflexiveTranslation = br.ReadInt32() - meta.map.secondaryMagic;
        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown42", meta.Offset + 124, reflexiveCount, reflexiveTranslation, 4, 6));
        br.BaseStream.Position = meta.Offset + 132;
        reflexiveCount = br.ReadInt32();
        reflexiveTranslation = br.ReadInt32() - meta.map.secondaryMagic;
        // reflexiveCount and reflexiveTranslation keep this header's values, so the loop below
        // walks its 56-byte elements. They are overwritten only at +140, after the loop ends.
        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown50", meta.Offset + 132, reflexiveCount, reflexiveTranslation, 56, 7));
        {
            int i;
            // When the count is zero or negative, the loop body never runs.
            for (i = 0; i < reflexiveCount; i++)
            {
                // In element i the nested header is 48 bytes in. For example, element 2 of a block
                // at 0x2A10 gives 0x2A10 + 112 + 48 = 0x2AB0.
                br.BaseStream.Position = reflexiveTranslation + i * 56 + 48;
                int reflexiveCount2a = br.ReadInt32();
                int reflexiveTranslation2a = br.ReadInt32() - meta.map.secondaryMagic;
                // After two Int32 reads the stream is 8 bytes past the header, so Position - 8
                // gives the header's own position. One Unknown61 entry is added per element, so
                // several reflexives can share id 8.
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown61", (int)br.BaseStream.Position - 8, reflexiveCount2a, reflexiveTranslation2a, 184, 8));
                {
                    int j;
                    for (j = 0; j < reflexiveCount2a; j++)
                    {
                        // Each 184-byte element holds nine headers, at +16, +32, and so on up to
                        // +112, then at +132 and +148. Every read starts with an absolute seek, so
                        // the order of the reads does not matter.
                        br.BaseStream.Position = reflexiveTranslation2a + j * 184 + 16;
                        int reflexiveCount2b = br.ReadInt32();
                        int reflexiveTranslation2b = br.ReadInt32() - meta.map.secondaryMagic;
                        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown66", (int)br.BaseStream.Position - 8, reflexiveCount2b, reflexiveTranslation2b, 1, 9));
                        br.BaseStream.Position = reflexiveTranslation2a + j * 184 + 32;
                        int reflexiveCount3a = br.ReadInt32();
                        int reflexiveTranslation3a = br.ReadInt32() - meta.map.secondaryMagic;
                        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown71", (int)br.BaseStream.Position - 8, reflexiveCount3a, reflexiveTranslation3a, 1, 10));
                        br.BaseStream.Position = reflexiveTranslation2a + j * 184 + 48;
                        int reflexiveCount4a = br.ReadInt32();
                        int reflexiveTranslation4a = br.ReadInt32() - meta.map.secondaryMagic;
                        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown76", (int)br.BaseStream.Position - 8, reflexiveCount4a, reflexiveTranslation4a, 1, 11));
                        br.BaseStream.Position = reflexiveTranslation2a + j * 184 + 64;
                        int reflexiveCount5a = br.ReadInt32();
                        int reflexiveTranslation5a = br.ReadInt32() - meta.map.secondaryMagic;
                        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown81", (int)br.BaseStream.Position - 8, reflexiveCount5a, reflexiveTranslation5a, 1, 12));
                        br.BaseStream.Position = reflexiveTranslation2a + j * 184 + 80;
                        int reflexiveCount6a = br.ReadInt32();
                        int reflexiveTranslation6a = br.ReadInt32() - meta.map.secondaryMagic;
                        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown86", (int)br.BaseStream.Position - 8, reflexiveCount6a, reflexiveTranslation6a, 1, 13));
                        br.BaseStream.Position = reflexiveTranslation2a + j * 184 + 96;
                        int reflexiveCount7a = br.ReadInt32();
                        int reflexiveTranslation7a = br.ReadInt32() - meta.map.secondaryMagic;
                        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown91", (int)br.BaseStream.Position - 8, reflexiveCount7a, reflexiveTranslation7a, 1, 14));
                        br.BaseStream.Position = reflexiveTranslation2a + j * 184 + 112;
                        int reflexiveCount8a = br.ReadInt32();
                        int reflexiveTranslation8a = br.ReadInt32() - meta.map.secondaryMagic;
                        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown96", (int)br.BaseStream.Position - 8, reflexiveCount8a, reflexiveTranslation8a, 1, 15));
                        br.BaseStream.Position = reflexiveTranslation2a + j * 184 + 132;
                        int reflexiveCount9a = br.ReadInt32();
                        int reflexiveTranslation9a = br.ReadInt32() - meta.map.secondaryMagic;
                        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown102", (int)br.BaseStream.Position - 8, reflexiveCount9a, reflexiveTranslation9a, 1, 16));
                        br.BaseStream.Position = reflexiveTranslation2a + j * 184 + 148;
                        int reflexiveCount10a = br.ReadInt32();
                        int reflexiveTranslation10a = br.ReadInt32() - meta.map.secondaryMagic;
                        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown107", (int)br.BaseStream.Position - 8, reflexiveCount10a, reflexiveTranslation10a, 1, 17));
                    }
                }
            }
        }
        // Reads the last top-level header. The loops above moved the stream, so this absolute seek
        // is required.
        br.BaseStream.Position = meta.Offset + 140;
        reflexiveCount = br.ReadInt32();
        reflexiveTranslation = br.ReadInt32() - meta.map.secondaryMagic;
        // Each of its 132-byte elements holds fourteen headers, one every 8 bytes from +4 to +108.
        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown116", meta.Offset + 140, reflexiveCount, reflexiveTranslation, 132, 18));
        {
            int k;
            for (k = 0; k < reflexiveCount; k++)
            {
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 4;
                int reflexiveCount2c = br.ReadInt32();
                int reflexiveTranslation2c = br.ReadInt32() - meta.map.secondaryMagic;
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown118", (int)br.BaseStream.Position - 8, reflexiveCount2c, reflexiveTranslation2c, 12, 19));
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 12;
                int reflexiveCount3b = br.ReadInt32();
                int reflexiveTranslation3b = br.ReadInt32() - meta.map.secondaryMagic;
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown123", (int)br.BaseStream.Position - 8, reflexiveCount3b, reflexiveTranslation3b, 4, 20));
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 20;
                int reflexiveCount4b = br.ReadInt32();
                int reflexiveTranslation4b = br.ReadInt32() - meta.map.secondaryMagic;
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown126", (int)br.BaseStream.Position - 8, reflexiveCount4b, reflexiveTranslation4b, 16, 21));
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 28;
                int reflexiveCount5b = br.ReadInt32();
                int reflexiveTranslation5b = br.ReadInt32() - meta.map.secondaryMagic;
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown132", (int)br.BaseStream.Position - 8, reflexiveCount5b, reflexiveTranslation5b, 8, 22));
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 36;
                int reflexiveCount6b = br.ReadInt32();
                int reflexiveTranslation6b = br.ReadInt32() - meta.map.secondaryMagic;
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown136", (int)br.BaseStream.Position - 8, reflexiveCount6b, reflexiveTranslation6b, 2, 23));
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 44;
                int reflexiveCount7b = br.ReadInt32();
                int reflexiveTranslation7b = br.ReadInt32() - meta.map.secondaryMagic;
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown139", (int)br.BaseStream.Position - 8, reflexiveCount7b, reflexiveTranslation7b, 4, 24));
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 52;
                int reflexiveCount8b = br.ReadInt32();
                int reflexiveTranslation8b = br.ReadInt32() - meta.map.secondaryMagic;
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown142", (int)br.BaseStream.Position - 8, reflexiveCount8b, reflexiveTranslation8b, 12, 25));
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 60;
                int reflexiveCount9b = br.ReadInt32();
                int reflexiveTranslation9b = br.ReadInt32() - meta.map.secondaryMagic;
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown146", (int)br.BaseStream.Position - 8, reflexiveCount9b, reflexiveTranslation9b, 20, 26));
                {
                    int l;
                    for (l = 0; l < reflexiveCount9b; l++)
                    {
                        // Each 20-byte element of the Unknown146 block has one nested header at
                        // +12.
                        br.BaseStream.Position = reflexiveTranslation9b + l * 20 + 12;
                        int reflexiveCount14b = br.ReadInt32();
                        int reflexiveTranslation14b = br.ReadInt32() - meta.map.secondaryMagic;
                        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown146.0", (int)br.BaseStream.Position - 8, reflexiveCount14b, reflexiveTranslation14b, 14, 27));
                    }
                }
                // The loop above left the stream inside the Unknown146 block, so this seek back
                // into element k is needed.
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 68;
                int reflexiveCount10b = br.ReadInt32();
                int reflexiveTranslation10b = br.ReadInt32() - meta.map.secondaryMagic;
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown1392", (int)br.BaseStream.Position - 8, reflexiveCount10b, reflexiveTranslation10b, 4, 28));
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 76;
                int reflexiveCount11b = br.ReadInt32();
                int reflexiveTranslation11b = br.ReadInt32() - meta.map.secondaryMagic;
                // Names repeat here (Unknown136 and Unknown1392 each appear twice), so only the id
                // tells these entries apart.
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown136", (int)br.BaseStream.Position - 8, reflexiveCount11b, reflexiveTranslation11b, 2, 29));
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 84;
                int reflexiveCount12b = br.ReadInt32();
                int reflexiveTranslation12b = br.ReadInt32() - meta.map.secondaryMagic;
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown1392", (int)br.BaseStream.Position - 8, reflexiveCount12b, reflexiveTranslation12b, 4, 30));
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 92;
                int reflexiveCount13b = br.ReadInt32();
                int reflexiveTranslation13b = br.ReadInt32() - meta.map.secondaryMagic;
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown158", (int)br.BaseStream.Position - 8, reflexiveCount13b, reflexiveTranslation13b, 4, 31));
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 100;
                int reflexiveCount14a = br.ReadInt32();
                int reflexiveTranslation14a = br.ReadInt32() - meta.map.secondaryMagic;
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown1583", (int)br.BaseStream.Position - 8, reflexiveCount14a, reflexiveTranslation14a, 4, 32));
                br.BaseStream.Position = reflexiveTranslation + k * 132 + 108;
                int reflexiveCount14b2 = br.ReadInt32();
                int reflexiveTranslation14b2 = br.ReadInt32() - meta.map.secondaryMagic;
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown1584", (int)br.BaseStream.Position - 8, reflexiveCount14b2, reflexiveTranslation14b2, 4, 33));
            }
        }
        // cnt numbers the labels within one pass. It is reset before each pass, so labels restart
        // at [0] for each id but continue across several reflexives that share an id.
        int cnt = 0;
        if (Idents)
        {
            br.BaseStream.Position = meta.Offset + 16;
            // The first ident comes from the tag's own data at +16, not from any reflexive.
            layout.Idents.Add(new HardCodedLayout.Ident("Unknown", (int)br.BaseStream.Position, br.ReadInt32(), meta.map));
            cnt = 0;
            for (int i = 0; i <= layout.Reflexives.Count - 1; i++)
            {
                // Selects the Unknown8 block (id 0) and reads the Int32 at +12 of each 40-byte
                // element.
                if (layout.Reflexives[i].IndexInEntParsers == 0)
                {
                    // A loop written with <= ChunkCount - 1 runs zero times when the count is zero
                    // or negative, so an empty block adds no idents.
                    for (int ii = 0; ii <= layout.Reflexives[i].ChunkCount - 1; ii++)
                    {
                        br.BaseStream.Position = layout.Reflexives[i].Translation + ii * layout.Reflexives[i].ChunkSize + 12;
                        layout.Idents.Add(new HardCodedLayout.Ident("Unknown [" + cnt.ToString() + "]", (int)br.BaseStream.Position, br.ReadInt32(), meta.map));
                        cnt += 1;
                    }
                }
            }
            // These two top-level fields, at +112 and +120, lie between the headers at +100 and
            // +124.
            br.BaseStream.Position = meta.Offset + 112;
            layout.Idents.Add(new HardCodedLayout.Ident("Unknown", (int)br.BaseStream.Position, br.ReadInt32(), meta.map));
            br.BaseStream.Position = meta.Offset + 120;
            layout.Idents.Add(new HardCodedLayout.Ident("Unknown", (int)br.BaseStream.Position, br.ReadInt32(), meta.map));
            cnt = 0;
            for (int i = 0; i <= layout.Reflexives.Count - 1; i++)
            {
                // Id 7 is the Unknown50 block. The ident is the Int32 at +4 of each 56-byte
                // element.
                if (layout.Reflexives[i].IndexInEntParsers == 7)
                {
                    for (int ii = 0; ii <= layout.Reflexives[i].ChunkCount - 1; ii++)
                    {
                        br.BaseStream.Position = layout.Reflexives[i].Translation + ii * layout.Reflexives[i].ChunkSize + 4;
                        layout.Idents.Add(new HardCodedLayout.Ident("Unknown [" + cnt.ToString() + "]", (int)br.BaseStream.Position, br.ReadInt32(), meta.map));
                        cnt += 1;
                    }
                }
            }
            cnt = 0;
            for (int i = 0; i <= layout.Reflexives.Count - 1; i++)
            {
                // Id 8 matches every Unknown61 reflexive. For example, two of them with counts 2
                // and 3 give labels [0] to [4], because cnt is reset only before this pass.
                if (layout.Reflexives[i].IndexInEntParsers == 8)
                {
                    for (int ii = 0; ii <= layout.Reflexives[i].ChunkCount - 1; ii++)
                    {
                        // Reads the Int32 at +4 of each 184-byte element.
                        br.BaseStream.Position = layout.Reflexives[i].Translation + ii * layout.Reflexives[i].ChunkSize + 4;
                        layout.Idents.Add(new HardCodedLayout.Ident("Unknown [" + cnt.ToString() + "]", (int)br.BaseStream.Position, br.ReadInt32(), meta.map));
                        cnt += 1;
                    }
                }
            }
            cnt = 0;
            for (int i = 0; i <= layout.Reflexives.Count - 1; i++)
            {
                // Id 18 is the Unknown116 block. The ident is the first Int32 of each 132-byte
                // element.
                if (layout.Reflexives[i].IndexInEntParsers == 18)
                {
                    for (int ii = 0; ii <= layout.Reflexives[i].ChunkCount - 1; ii++)
                    {
                        br.BaseStream.Position = layout.Reflexives[i].Translation + ii * layout.Reflexives[i].ChunkSize;
                        layout.Idents.Add(new HardCodedLayout.Ident("Unknown [" + cnt.ToString() + "]", (int)br.BaseStream.Position, br.ReadInt32(), meta.map));
                        cnt += 1;
                    }
                }
            }
            cnt = 0;
            for (int i = 0; i <= layout.Reflexives.Count - 1; i++)
            {
                // Id 19 matches the Unknown118 reflexives, one per Unknown116 element. The ident
                // is the first Int32 of each 12-byte element.
                if (layout.Reflexives[i].IndexInEntParsers == 19)
                {
                    for (int ii = 0; ii <= layout.Reflexives[i].ChunkCount - 1; ii++)
                    {
                        br.BaseStream.Position = layout.Reflexives[i].Translation + ii * layout.Reflexives[i].ChunkSize;
                        layout.Idents.Add(new HardCodedLayout.Ident("Unknown [" + cnt.ToString() + "]", (int)br.BaseStream.Position, br.ReadInt32(), meta.map));
                        cnt += 1;
                    }
                }
            }
        }
        // The string pass reads an Int16, not an Int32, at the start of each Unknown8 element. The
        // ident pass uses the same block but reads at +12.
        cnt = 0;
        if (Strings)
        {
            cnt = 0;
            for (int i = 0; i <= layout.Reflexives.Count - 1; i++)
            {
                if (layout.Reflexives[i].IndexInEntParsers == 0)
                {
                    for (int ii = 0; ii <= layout.Reflexives[i].ChunkCount - 1; ii++)
                    {
                        br.BaseStream.Position = layout.Reflexives[i].Translation + ii * layout.Reflexives[i].ChunkSize;
                        // Each StringID stores the field's position and its 16-bit value, along
                        // with the map.
                        layout.StringIDs.Add(new HardCodedLayout.StringID("Unknown [" + cnt.ToString() + "]", (int)br.BaseStream.Position, br.ReadInt16(), meta.map));
                        cnt += 1;
                    }
                }
            }
        }
        }
        finally
        {
            // Closes the reader before the stream. Because this is the finally block, it also runs
            // when a read fails partway.
            br.Close();
            fs.Close();
        }
    }
}
