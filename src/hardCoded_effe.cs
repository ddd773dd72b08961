/*
 * Builds a HardCodedLayout for one tag by reading the tag's data directly from the map file. The
 * constructor creates an empty layout and calls LoadTagData. LoadTagData first walks the nested
 * reflexive headers and adds one Reflexive entry for each header instance it meets. Then, if
 * asked, it runs passes over that finished list that add Ident and StringID entries at fixed
 * offsets inside selected reflexives' chunks. The passes find their reflexives only through
 * IndexInEntParsers, so they depend on the walk having completed and on the index each Reflexive
 * was created with.
 */
using System.IO;
using System.Windows.Forms;

public class hardCoded_effe
{
    /// <summary>
    /// The tag being read. Its Offset is the file position of the tag's data, and its map supplies
    /// the file name and secondaryMagic.
    /// </summary>
    public Daltara.Halo_2.Map.Meta meta;
    /// <summary>
    /// Every part of the parse happens inside the constructor, so this layout is complete as soon
    /// as the object exists, and HardCodedPlugin reads it at that point.
    /// </summary>
    public HardCodedLayout layout;

    public hardCoded_effe(Daltara.Halo_2.Map.Meta m, bool Idents, bool Strings)
    {
        meta = m;
        // The layout must exist before LoadTagData runs, because every read below appends to one
        // of its lists.
        layout = new HardCodedLayout();

        // Idents and Strings decide only whether the dependency passes run; the reflexive walk
        // always runs.
        LoadTagData(Idents, Strings);
    }

    /// <summary>
    /// Walks reflexives at fixed byte offsets, nesting loops wherever a reflexive's chunks hold
    /// further reflexives. It then optionally reads idents and string IDs out of the chunks it
    /// found. Entries are appended in traversal order: depth first, parent before children.
    /// </summary>
    private void LoadTagData(bool Idents, bool Strings)
    {
        // FileShare.ReadWrite lets this open succeed while other handles on the same map file are
        // open for reading or writing. This method only reads.
        FileStream r = new FileStream(meta.map.FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
        BinaryReader buff = new BinaryReader(r);
        // The reader and the file are closed in the finally block, also when a read throws.
        try
        {

        /*
        ============================================
        |> Reflexive #1 Start
        ============================================
        */
        buff.BaseStream.Position = (meta.Offset + 12);
        // A reflexive header is 8 bytes: an int32 chunk count, then an int32 pointer. Subtracting
        // secondaryMagic turns the pointer into the stream position used for the chunks. This
        // top-level reflexive is never walked here; only the string pass reads its chunks.
        int reflexiveCount1 = buff.ReadInt32();
        int reflexiveTranslation1 = (buff.ReadInt32() - meta.map.secondaryMagic);
        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Location/Direction?", meta.Offset + 12, reflexiveCount1, reflexiveTranslation1, 4, 0));

        /*
        ============================================
        |> Reflexive #2 Start
        ============================================
        */
        buff.BaseStream.Position = (meta.Offset + 20);
        int reflexiveCount2 = buff.ReadInt32();
        int reflexiveTranslation2 = (buff.ReadInt32() - meta.map.secondaryMagic);
        // The 56 passed here is the chunk stride used in the loop below. Each of this reflexive's
        // chunks holds four more reflexive headers, at 24, 32, 40 and 48.
        layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown9", meta.Offset + 20, reflexiveCount2, reflexiveTranslation2, 56, 1));


        // The loop count comes straight from the file. A count of zero or less adds no nested
        // entries.
        for (int i = 0; i < reflexiveCount2; i++)
        {
            /*
            ============================================
            |> Reflexive #3 Start
            ============================================
            */
            buff.BaseStream.Position = (reflexiveTranslation2 + (i * 56) + 24);
            // Chunk i starts at reflexiveTranslation2 + i * 56, and this header sits 24 bytes into
            // it. For i = 1 that is reflexiveTranslation2 + 80.
            int reflexiveCount3 = buff.ReadInt32();
            int reflexiveTranslation3 = (buff.ReadInt32() - meta.map.secondaryMagic);
            // After the two reads the stream is 8 bytes past the header, so Position - 8 gives
            // back the header's own position. One entry is added per parent chunk, so several
            // entries can carry index 2, and the ident pass reads all of them.
            layout.Reflexives.Add(new HardCodedLayout.Reflexive("Attachments? (lights and sounds)", (int)buff.BaseStream.Position - 8, reflexiveCount3, reflexiveTranslation3, 56, 2));

            /*
            ============================================
            |> Reflexive #4 Start
            ============================================
            */
            buff.BaseStream.Position = (reflexiveTranslation2 + (i * 56) + 32);
            int reflexiveCount4 = buff.ReadInt32();
            int reflexiveTranslation4 = (buff.ReadInt32() - meta.map.secondaryMagic);
            // This reflexive's chunks are 60 bytes, and the loop below reads six headers inside
            // each one, at 12, 20, 28, 36, 44 and 52.
            layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown32", (int)buff.BaseStream.Position - 8, reflexiveCount4, reflexiveTranslation4, 60, 3));

            // Chunk x of this parent's reflexive 4 starts at reflexiveTranslation4 + x * 60, so
            // these headers belong to one parent chunk of reflexive 2 at a time.
            for (int x = 0; x < reflexiveCount4; x++)
            {
                /*
                ============================================
                |> Reflexive #5 Start
                ============================================
                */
                buff.BaseStream.Position = (reflexiveTranslation4 + (x * 60) + 12);
                int reflexiveCount5 = buff.ReadInt32();
                int reflexiveTranslation5 = (buff.ReadInt32() - meta.map.secondaryMagic);
                // The six nested reflexives in this loop are recorded with chunk size 1 and
                // indexes 4 to 9. None of them is walked further, and no dependency pass selects
                // them.
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown36", (int)buff.BaseStream.Position - 8, reflexiveCount5, reflexiveTranslation5, 1, 4));

                /*
                ============================================
                |> Reflexive #6 Start
                ============================================
                */
                buff.BaseStream.Position = (reflexiveTranslation4 + (x * 60) + 20);
                int reflexiveCount6 = buff.ReadInt32();
                int reflexiveTranslation6 = (buff.ReadInt32() - meta.map.secondaryMagic);
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown39", (int)buff.BaseStream.Position - 8, reflexiveCount6, reflexiveTranslation6, 1, 5));

                /*
                ============================================
                |> Reflexive #7 Start
                ============================================
                */
                buff.BaseStream.Position = (reflexiveTranslation4 + (x * 60) + 28);
                int reflexiveCount7 = buff.ReadInt32();
                int reflexiveTranslation7 = (buff.ReadInt32() - meta.map.secondaryMagic);
                // The header at 28 follows the ones at 12 and 20, keeping the 8-byte spacing of
                // consecutive headers.
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown42", (int)buff.BaseStream.Position - 8, reflexiveCount7, reflexiveTranslation7, 1, 6));

                /*
                ============================================
                |> Reflexive #8 Start
                ============================================
                */
                buff.BaseStream.Position = (reflexiveTranslation4 + (x * 60) + 36);
                int reflexiveCount8 = buff.ReadInt32();
                int reflexiveTranslation8 = (buff.ReadInt32() - meta.map.secondaryMagic);
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown45", (int)buff.BaseStream.Position - 8, reflexiveCount8, reflexiveTranslation8, 1, 7));

                /*
                ============================================
                |> Reflexive #9 Start
                ============================================
                */
                buff.BaseStream.Position = (reflexiveTranslation4 + (x * 60) + 44);
                int reflexiveCount9 = buff.ReadInt32();
                int reflexiveTranslation9 = (buff.ReadInt32() - meta.map.secondaryMagic);
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown48", (int)buff.BaseStream.Position - 8, reflexiveCount9, reflexiveTranslation9, 1, 8));

                /*
                ============================================
                |> Reflexive #10 Start
                ============================================
                */
                buff.BaseStream.Position = (reflexiveTranslation4 + (x * 60) + 52);
                int reflexiveCount10 = buff.ReadInt32();
                int reflexiveTranslation10 = (buff.ReadInt32() - meta.map.secondaryMagic);
                // The header at 52 is the last one read from each 60-byte chunk.
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown51", (int)buff.BaseStream.Position - 8, reflexiveCount10, reflexiveTranslation10, 1, 9));
            }

            /*
            ============================================
            |> Reflexive #11 Start
            ============================================
            */
            buff.BaseStream.Position = (reflexiveTranslation2 + (i * 56) + 40);
            int reflexiveCount11 = buff.ReadInt32();
            int reflexiveTranslation11 = (buff.ReadInt32() - meta.map.secondaryMagic);
            // Recorded with chunk size 20 and index 10. Nothing below reads inside these chunks.
            layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown55", (int)buff.BaseStream.Position - 8, reflexiveCount11, reflexiveTranslation11, 20, 10));

            /*
            ============================================
            |> Reflexive #12 Start
            ============================================
            */
            buff.BaseStream.Position = (reflexiveTranslation2 + (i * 56) + 48);
            int reflexiveCount12 = buff.ReadInt32();
            int reflexiveTranslation12 = (buff.ReadInt32() - meta.map.secondaryMagic);
            // This header sits 48 bytes into the current 56-byte chunk of reflexive 2. Its own
            // chunks are also 56 bytes, and the ident pass reads offset 4 of each.
            layout.Reflexives.Add(new HardCodedLayout.Reflexive("Particles (Prt3)", (int)buff.BaseStream.Position - 8, reflexiveCount12, reflexiveTranslation12, 56, 11));

            // Chunk y of this reflexive starts at reflexiveTranslation12 + y * 56.
            for (int y = 0; y < reflexiveCount12; y++)
            {
                /*
                ============================================
                |> Reflexive #13 Start
                ============================================
                */
                buff.BaseStream.Position = (reflexiveTranslation12 + (y * 56) + 48);
                // For y = 2 this header is at reflexiveTranslation12 + 112 + 48 =
                // reflexiveTranslation12 + 160.
                int reflexiveCount13 = buff.ReadInt32();
                int reflexiveTranslation13 = (buff.ReadInt32() - meta.map.secondaryMagic);
                // Entries with index 12 use a chunk size of 184, which is the stride of the
                // innermost loop and of the ident pass for this index.
                layout.Reflexives.Add(new HardCodedLayout.Reflexive("Particle Physics (pmov)", (int)buff.BaseStream.Position - 8, reflexiveCount13, reflexiveTranslation13, 184, 12));

                for (int z = 0; z < reflexiveCount13; z++)
                {
                    /*
                    ============================================
                    |> Reflexive #14 Start
                    ============================================
                    */
                    buff.BaseStream.Position = (reflexiveTranslation13 + (z * 184) + 16);
                    // Inside each 184-byte chunk, nine headers are read, at 16, 32, 48, 64, 80,
                    // 96, 112, 132 and 148.
                    int reflexiveCount14 = buff.ReadInt32();
                    int reflexiveTranslation14 = (buff.ReadInt32() - meta.map.secondaryMagic);
                    layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown80", (int)buff.BaseStream.Position - 8, reflexiveCount14, reflexiveTranslation14, 1, 13));

                    /*
                    ============================================
                    |> Reflexive #15 Start
                    ============================================
                    */
                    buff.BaseStream.Position = (reflexiveTranslation13 + (z * 184) + 32);
                    int reflexiveCount15 = buff.ReadInt32();
                    int reflexiveTranslation15 = (buff.ReadInt32() - meta.map.secondaryMagic);
                    // Like the other eight innermost reflexives, this one is recorded with chunk
                    // size 1 and is not walked further.
                    layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown85", (int)buff.BaseStream.Position - 8, reflexiveCount15, reflexiveTranslation15, 1, 14));

                    /*
                    ============================================
                    |> Reflexive #16 Start
                    ============================================
                    */
                    buff.BaseStream.Position = (reflexiveTranslation13 + (z * 184) + 48);
                    int reflexiveCount16 = buff.ReadInt32();
                    int reflexiveTranslation16 = (buff.ReadInt32() - meta.map.secondaryMagic);
                    layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown90", (int)buff.BaseStream.Position - 8, reflexiveCount16, reflexiveTranslation16, 1, 15));

                    /*
                    ============================================
                    |> Reflexive #17 Start
                    ============================================
                    */
                    buff.BaseStream.Position = (reflexiveTranslation13 + (z * 184) + 64);
                    int reflexiveCount17 = buff.ReadInt32();
                    int reflexiveTranslation17 = (buff.ReadInt32() - meta.map.secondaryMagic);
                    layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown95", (int)buff.BaseStream.Position - 8, reflexiveCount17, reflexiveTranslation17, 1, 16));

                    /*
                    ============================================
                    |> Reflexive #18 Start
                    ============================================
                    */
                    buff.BaseStream.Position = (reflexiveTranslation13 + (z * 184) + 80);
                    int reflexiveCount18 = buff.ReadInt32();
                    int reflexiveTranslation18 = (buff.ReadInt32() - meta.map.secondaryMagic);
                    layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown100", (int)buff.BaseStream.Position - 8, reflexiveCount18, reflexiveTranslation18, 1, 17));

                    /*
                    ============================================
                    |> Reflexive #19 Start
                    ============================================
                    */
                    buff.BaseStream.Position = (reflexiveTranslation13 + (z * 184) + 96);
                    int reflexiveCount19 = buff.ReadInt32();
                    int reflexiveTranslation19 = (buff.ReadInt32() - meta.map.secondaryMagic);
                    layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown105", (int)buff.BaseStream.Position - 8, reflexiveCount19, reflexiveTranslation19, 1, 18));

                    /*
                    ============================================
                    |> Reflexive #20 Start
                    ============================================
                    */
                    buff.BaseStream.Position = (reflexiveTranslation13 + (z * 184) + 112);
                    int reflexiveCount20 = buff.ReadInt32();
                    int reflexiveTranslation20 = (buff.ReadInt32() - meta.map.secondaryMagic);
                    layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown110", (int)buff.BaseStream.Position - 8, reflexiveCount20, reflexiveTranslation20, 1, 19));

                    /*
                    ============================================
                    |> Reflexive #21 Start
                    ============================================
                    */
                    buff.BaseStream.Position = (reflexiveTranslation13 + (z * 184) + 132);
                    int reflexiveCount21 = buff.ReadInt32();
                    int reflexiveTranslation21 = (buff.ReadInt32() - meta.map.secondaryMagic);
                    // The header at 132 is 20 bytes after the previous one at 112. Every other
                    // step in this list is 16 bytes.
                    layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown116", (int)buff.BaseStream.Position - 8, reflexiveCount21, reflexiveTranslation21, 1, 20));

                    /*
                    ============================================
                    |> Reflexive #22 Start
                    ============================================
                    */
                    buff.BaseStream.Position = (reflexiveTranslation13 + (z * 184) + 148);
                    int reflexiveCount22 = buff.ReadInt32();
                    int reflexiveTranslation22 = (buff.ReadInt32() - meta.map.secondaryMagic);
                    // The header at 148 is the last one read from each 184-byte chunk. It gets
                    // index 21, the highest index used.
                    layout.Reflexives.Add(new HardCodedLayout.Reflexive("Unknown121", (int)buff.BaseStream.Position - 8, reflexiveCount22, reflexiveTranslation22, 1, 21));
                }
            }
        }



        /*
        ========================================
        |HARD CODED DEPENDENCIES (IDENT WITHIN REFLEXIVES)
        ========================================
        */

        int d = 0;
        // Scans the completed Reflexives list. Each group below visits every entry with one index,
        // whichever parent chunk produced it.
        if (Idents)
        {
            // Idents

            /*
                    ############################
                    # REFLEXIVE #3 - TAG IDENTS
                    ############################
            */
            d = 0;
            // d restarts at 0 for each group, so labels restart too, but they keep counting across
            // several entries with the same index. For example, two index-2 entries with 2 and 3
            // chunks give Unknown [0] to Unknown [4].
            for (int l = 0; l < layout.Reflexives.Count; l++)
            {
                if (layout.Reflexives[l].IndexInEntParsers == 2)
                {
                    for (int k = 0; k < layout.Reflexives[l].ChunkCount; k++)
                    {
                        // Chunk k of the entry starts at Translation + k * ChunkSize. For an
                        // index-2 entry with ChunkSize 56, chunk 2's ident is read at Translation
                        // + 112 + 16.
                        buff.BaseStream.Position = ((layout.Reflexives[l].Translation + (k * layout.Reflexives[l].ChunkSize)) + 16);
                        // C# evaluates arguments left to right, so the position is captured before
                        // ReadInt32 moves the stream. The Ident therefore records where its value
                        // is stored, not where the read ended.
                        layout.Idents.Add(new HardCodedLayout.Ident("Unknown [" + d.ToString() + "]", (int)buff.BaseStream.Position, buff.ReadInt32(), meta.map));
                        d++;
                    }
                }
            }
            /*
                    ############################
                    # REFLEXIVE #4 - TAG IDENTS
                    ############################
            */
            d = 0;
            for (int l = 0; l < layout.Reflexives.Count; l++)
            {
                if (layout.Reflexives[l].IndexInEntParsers == 3)
                {
                    for (int k = 0; k < layout.Reflexives[l].ChunkCount; k++)
                    {
                        // In reflexive 4's 60-byte chunks, the ident is at offset 4, so chunk 1
                        // reads Translation + 64.
                        buff.BaseStream.Position = ((layout.Reflexives[l].Translation + (k * layout.Reflexives[l].ChunkSize)) + 4);
                        layout.Idents.Add(new HardCodedLayout.Ident("Unknown [" + d.ToString() + "]", (int)buff.BaseStream.Position, buff.ReadInt32(), meta.map));
                        d++;
                    }
                }
            }
            /*
                    ############################
                    # REFLEXIVE #12 - TAG IDENTS
                    ############################
            */
            d = 0;
            for (int l = 0; l < layout.Reflexives.Count; l++)
            {
                if (layout.Reflexives[l].IndexInEntParsers == 11)
                {
                    for (int k = 0; k < layout.Reflexives[l].ChunkCount; k++)
                    {
                        // For index 11 the ident is also at offset 4, within 56-byte chunks.
                        buff.BaseStream.Position = ((layout.Reflexives[l].Translation + (k * layout.Reflexives[l].ChunkSize)) + 4);
                        layout.Idents.Add(new HardCodedLayout.Ident("Unknown [" + d.ToString() + "]", (int)buff.BaseStream.Position, buff.ReadInt32(), meta.map));
                        d++;
                    }
                }
            }
            /*
                    ############################
                    # REFLEXIVE #13 - TAG IDENTS
                    ############################
            */
            d = 0;
            for (int l = 0; l < layout.Reflexives.Count; l++)
            {
                if (layout.Reflexives[l].IndexInEntParsers == 12)
                {
                    for (int k = 0; k < layout.Reflexives[l].ChunkCount; k++)
                    {
                        // For index 12 the ident is at offset 4 of each 184-byte chunk. Because
                        // the walk added one index-12 entry per particle chunk, this covers every
                        // particle chunk in the tag.
                        buff.BaseStream.Position = ((layout.Reflexives[l].Translation + (k * layout.Reflexives[l].ChunkSize)) + 4);
                        layout.Idents.Add(new HardCodedLayout.Ident("Unknown [" + d.ToString() + "]", (int)buff.BaseStream.Position, buff.ReadInt32(), meta.map));
                        d++;
                    }
                }
            }

            /*
                ##################
                # NOT IN REFLEXIVE
                ##################
            */
            buff.BaseStream.Position = (meta.Offset + 32);
            // This value lies in the tag's own data at meta.Offset + 32, outside any reflexive. It
            // is added once, after all reflexive idents.
            layout.Idents.Add(new HardCodedLayout.Ident("Unknown", (int)buff.BaseStream.Position, buff.ReadInt32(), meta.map));
        }


        /*
        ==============================
        |HARD CODED DEPENDENCIES (STRINGIDS)
        ==============================
        */

        d = 0;
        // Only entries with index 0 are scanned. That is the single top-level reflexive at
        // meta.Offset + 12, recorded with ChunkSize 4.
        if (Strings)
        {
            // Strings

            /*
                    ############################
                    # REFLEXIVE #1 - STRING IDS
                    ############################
            */
            d = 0;
            for (int l = 0; l < layout.Reflexives.Count; l++)
            {
                if (layout.Reflexives[l].IndexInEntParsers == 0)
                {
                    for (int k = 0; k < layout.Reflexives[l].ChunkCount; k++)
                    {
						// There is no extra offset: the value starts each chunk, so chunk 3 is
						// read at Translation + 12.
						buff.BaseStream.Position = (layout.Reflexives[l].Translation + (k * layout.Reflexives[l].ChunkSize));
                        // Each value is read as an int16 from the first two bytes of its chunk.
                        // The position is taken before the read, as in the ident pass.
                        layout.StringIDs.Add(new HardCodedLayout.StringID("Unknown [" + d.ToString() + "]", (int)buff.BaseStream.Position, buff.ReadInt16(), meta.map));
                        d++;
                    }
                }
            }
        }

        }
        finally
        {
            // The reader is closed first and the file stream after it.
            buff.Close();
            r.Close();
        }
    }
}
