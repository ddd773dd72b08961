/*
 * Loads the raw data that a tag's metadata points to into memory and can write it back out as one
 * file. Each subclass's Read seeks into the internal map at fixed offsets from m.Offset, reads a
 * block count and pointer, and subtracts a magic value to get a file offset. For each element it
 * reads a raw pointer and size, resolves the target file with RawFunctions, switches map.br to
 * that file, copies the bytes into a MemoryStream, and switches back to Internal. ExtractToFile
 * then writes the buffered chunks in list order, so Read must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daltara.Halo_2.Map;
using Daltara.Halo_2.Raw.ugh_;
using System.IO;
using System.Windows.Forms;

namespace Daltara.Halo_2.Raw_Data
{
    /// <summary>
    /// Base class for every raw container. Its Read does nothing, so a plain Container exports only
    /// the enclosing raw element with no chunks.
    /// </summary>
    public class Container
    {
        /// <summary>
        /// Each subclass constructor sets this. Read uses it to split every raw pointer into a file
        /// and an offset.
        /// </summary>
        public RawFunctions functions;
        public ContainerType containerType;

        /// <summary>
        /// Read appends to this list and never clears it, so calling Read twice on one container
        /// lists every chunk twice.
        /// </summary>
        public List<RawChunk> chunks = new List<RawChunk>();

        public virtual void Read(Meta m, HaloMap map)
        {

        }

        /// <summary>
        /// Writes two files, overwriting them if they exist. The ".raw" file holds the concatenated
        /// chunk bytes. The ".raw.xml" file holds ASCII text with one chunk element per list entry.
        /// Each element's location is the running total of bytes already written, which is the
        /// chunk's start in the ".raw" file. For example, chunks of size 100, no data, and 50 get
        /// locations 0, 100 and 100.
        /// </summary>
        public void ExtractToFile(string outputFilePath, Meta m)
        {
            FileStream fs = new FileStream(outputFilePath + ".raw", FileMode.Create);
            BinaryWriter bw = new BinaryWriter(fs);

            FileStream fs2 = new FileStream(outputFilePath + ".raw.xml", FileMode.Create);
            BinaryWriter bw2 = new BinaryWriter(fs2);
            RichTextBox report = new RichTextBox();

            try
            {
                // The XML text is built up in the control's Text property and written as raw ASCII
                // bytes, with no length prefix, once the loop ends.
                report.Text = "<raw class=\"" + containerType + "\" name=\"" + m.Name + "\">";
                int loc = 0;
                for (int i = 0; i < chunks.Count; i++)
                {
                    report.Text += Environment.NewLine + "<chunk type=\"" + chunks[i].type + "\" pointerOffset=\"" + chunks[i].offsetOfPointer + "\" offset=\"" + chunks[i].offset + "\" size=\"" + chunks[i].size + "\" location=\"" + loc + "\"/>";

                    // A chunk that was recorded without reading its data is listed but adds no
                    // bytes.
                    if (chunks[i].ms == null) continue;
                    // This writes exactly size bytes. Each Read fills the stream with exactly size
                    // bytes.
                    bw.BaseStream.Write(chunks[i].ms.ToArray(), 0, chunks[i].size);

                    loc += chunks[i].size;
                }
                report.Text += Environment.NewLine + "</raw>";
                bw2.Write(Encoding.ASCII.GetBytes(report.Text));
            }
            finally
            {
                // The finally block runs on failure too, so both streams and the text control are
                // released. A file left half-written by an exception stays on disk.
                fs.Close();
                bw.Close();
                fs2.Close();
                bw2.Close();
                report.Dispose();
            }
        }
    }

    /// <summary>
    /// Reads the raw chunks of an animation tag. Each chunk is typed jmad.
    /// </summary>
    public class AnimationContainer : Container
    {
        public AnimationContainer()
        {
            functions = new RawFunctions();
            containerType = ContainerType.Animation;
        }

        /// <summary>
        /// The block's count and pointer sit at m.Offset + 172. Elements are 20 bytes long, with
        /// the raw pointer at +8 followed by its size, so element 2's pointer is at offset + 48. A
        /// size of -1 means the element has no data. Such a chunk is still added with a null
        /// stream, and ExtractToFile lists it without bytes.
        /// </summary>
        public override void Read(Meta m, HaloMap map)
        {
            map.br.BaseStream.Position = m.Offset + 172;
            int count = map.br.ReadInt32();
            // Subtracting secondaryMagic turns the stored pointer into a file offset in the
            // internal map.
            int offset = map.br.ReadInt32() - map.secondaryMagic;
            for (int i = 0; i < count; i++)
            {
                RawChunk chunk = new RawChunk();
                chunk.offsetOfPointer = offset + i * 20 + 8;
                chunk.type = RawType.jmad;
                map.br.BaseStream.Position = chunk.offsetOfPointer;
                chunk.offset = map.br.ReadInt32();
                chunk.size = map.br.ReadInt32();
                functions.GetRawLocation(ref chunk.offset, ref chunk.location);
                if (chunk.size != -1)
                {
                    // Open switches the shared reader map.br to another file. Internal must be
                    // reopened before the next element pointer is read, because those pointers
                    // live in the internal map.
                    map.Open(chunk.location);
                    map.br.BaseStream.Position = chunk.offset;
                    // The size is compared with the bytes left after Position, so a huge or
                    // negative size is rejected before any buffer is allocated.
                    if (chunk.size < 0 || chunk.size > map.br.BaseStream.Length - map.br.BaseStream.Position)
                        throw new InvalidDataException("Raw chunk lies outside the map file.");
                    chunk.ms = new MemoryStream(chunk.size);
                    chunk.ms.Write(map.br.ReadBytes(chunk.size), 0, chunk.size);
                    map.Open(HaloMap.MapType.Internal);
                }
                chunks.Add(chunk);
            }
        }
    }

    /// <summary>
    /// Reads bitmap raw data. Each stored chunk records which block element and which of the six
    /// slots it came from.
    /// </summary>
    public class BitmapContainer : Container
    {
        public BitmapContainer()
        {
            functions = new RawFunctions();
            containerType = ContainerType.Bitmap;
        }

        public override void Read(Meta m, HaloMap map)
        {
            ReadHalo2(m, map);
        }

        /// <summary>
        /// The block is at m.Offset + 68, with 116-byte elements. Each element holds six slot
        /// offsets starting at +28, and each slot's size sits 24 bytes after its offset. For
        /// example, element 1, slot 2 has its offset at offset + 152 and its size at offset + 176.
        /// </summary>
        public void ReadHalo2(Meta m, HaloMap map)
        {
            map.br.BaseStream.Position = m.Offset + 68;

            int count = m.map.br.ReadInt32();
            int offset = m.map.br.ReadInt32() - map.secondaryMagic;

            for (int i = 0; i < count; i++)
            {
                for (int i2 = 0; i2 < 6; i2++)
                {
                    BitmapRawChunk chunk = new BitmapRawChunk();
                    chunk.chunkNumber = i;
                    chunk.lodNumber = i2;
                    chunk.offsetOfPointer = offset + i * 116 + 28 + i2 * 4;
                    map.br.BaseStream.Position = chunk.offsetOfPointer;
                    chunk.offset = m.map.br.ReadInt32();
                    chunk.type = RawType.bitm;
                    // A -1 offset breaks out of the slot loop only. Later slots of that element
                    // are not read, and the -1 slot itself is not added. The next element still
                    // starts at slot 0.
                    if (chunk.offset == -1) break;

                    map.br.BaseStream.Position = chunk.offsetOfPointer + 24;
                    chunk.size = m.map.br.ReadInt32();
                    functions.GetRawLocation(ref chunk.offset, ref chunk.location);
                    map.Open(chunk.location);
                    map.br.BaseStream.Position = chunk.offset;
                    if (chunk.size < 0 || chunk.size > map.br.BaseStream.Length - map.br.BaseStream.Position)
                        throw new InvalidDataException("Raw chunk lies outside the map file.");
                    chunk.ms = new MemoryStream(chunk.size);
                    chunk.ms.Write(m.map.br.ReadBytes(chunk.size), 0, chunk.size);
                    map.Open(HaloMap.MapType.Internal);

                    chunks.Add(chunk);
                }
            }
        }
    }

    /// <summary>
    /// Reads the raw data of a structure bsp tag, in a fixed order: bsp1, bsp2, ltmp, bsp3, then
    /// bsp4. An element whose offset is -1 is added without data, so it still appears in the export
    /// listing.
    /// </summary>
    public class BspContainer : Container
    {
        public BspContainer()
        {
            functions = new RawFunctions();
            containerType = ContainerType.BSP;
        }

        public override void Read(Meta m, HaloMap map)
        {
            // This index selects the bsp's own entry in sbsp.Magic. Every pointer in this tag is
            // translated with that entry rather than with secondaryMagic.
            int sbspNumber = map.sbsp.Find_Sbsp_Number_By_Ident(m.Ident);
            //tag block 1
            map.br.BaseStream.Position = m.Offset + 172;
            int count = map.br.ReadInt32();
            int offset = map.br.ReadInt32() - map.sbsp.Magic[sbspNumber];
            for (int i = 0; i < count; i++)
            {
                RawChunk chunk = new RawChunk();
                chunk.type = RawType.bsp1;
                // Elements in the first block are 176 bytes long, with the raw pointer at +40. For
                // example, element 1's pointer is at offset + 216.
                chunk.offsetOfPointer = offset + i * 176 + 40;
                map.br.BaseStream.Position = chunk.offsetOfPointer;
                chunk.offset = map.br.ReadInt32();
                chunk.size = map.br.ReadInt32();
                if (chunk.offset == -1) { chunks.Add(chunk); continue; }
                functions.GetRawLocation(ref chunk.offset, ref chunk.location);
                map.Open(chunk.location);
                map.br.BaseStream.Position = chunk.offset;
                if (chunk.size < 0 || chunk.size > map.br.BaseStream.Length - map.br.BaseStream.Position)
                    throw new InvalidDataException("Raw chunk lies outside the map file.");
                chunk.ms = new MemoryStream(chunk.size);
                chunk.ms.Write(map.br.ReadBytes(chunk.size), 0, chunk.size);
                map.Open(HaloMap.MapType.Internal);

                chunks.Add(chunk);
            }

            //tag block 2
            map.br.BaseStream.Position = m.Offset + 328;
            count = map.br.ReadInt32();
            offset = map.br.ReadInt32() - map.sbsp.Magic[sbspNumber];
            for (int i = 0; i < count; i++)
            {
                RawChunk chunk = new RawChunk();
                chunk.type = RawType.bsp2;
                // Elements in the second block are 200 bytes long, again with the pointer at +40.
                chunk.offsetOfPointer = offset + i * 200 + 40;
                map.br.BaseStream.Position = chunk.offsetOfPointer;
                chunk.offset = map.br.ReadInt32();
                chunk.size = map.br.ReadInt32();
                if (chunk.offset == -1) { chunks.Add(chunk); continue; }
                functions.GetRawLocation(ref chunk.offset, ref chunk.location);
                map.Open(chunk.location);
                map.br.BaseStream.Position = chunk.offset;
                if (chunk.size < 0 || chunk.size > map.br.BaseStream.Length - map.br.BaseStream.Position)
                    throw new InvalidDataException("Raw chunk lies outside the map file.");
                chunk.ms = new MemoryStream(chunk.size);
                chunk.ms.Write(map.br.ReadBytes(chunk.size), 0, chunk.size);
                map.Open(HaloMap.MapType.Internal);

                chunks.Add(chunk);
            }

            //ltmp
            if (map.ltmp != null && map.ltmp.Ident[sbspNumber] != -1)
            {
                map.br.BaseStream.Position = m.Offset + 8;
                offset = map.br.ReadInt32();
                if (offset != 0)
                {
                    offset -= map.sbsp.Magic[sbspNumber];

                    map.br.BaseStream.Position = offset + 128;
                    count = map.br.ReadInt32();
                    offset = map.br.ReadInt32() - map.sbsp.Magic[sbspNumber];

                    map.br.BaseStream.Position = offset + 64;
                    count = map.br.ReadInt32();
                    offset = map.br.ReadInt32() - map.sbsp.Magic[sbspNumber];

                    for (int i = 0; i < count; i++)
                    {
                        RawChunk chunk = new RawChunk();
                        chunk.type = RawType.ltmp;
                        // Lightmap elements are 56 bytes long, with the raw pointer at +12.
                        chunk.offsetOfPointer = offset + i * 56 + 12;
                        map.br.BaseStream.Position = chunk.offsetOfPointer;
                        chunk.offset = map.br.ReadInt32();
                        chunk.size = map.br.ReadInt32();
                        if (chunk.offset == -1) { chunks.Add(chunk); continue; }
                        functions.GetRawLocation(ref chunk.offset, ref chunk.location);
                        map.Open(chunk.location);
                        map.br.BaseStream.Position = chunk.offset;
                        if (chunk.size < 0 || chunk.size > map.br.BaseStream.Length - map.br.BaseStream.Position)
                            throw new InvalidDataException("Raw chunk lies outside the map file.");
                        chunk.ms = new MemoryStream(chunk.size);
                        chunk.ms.Write(map.br.ReadBytes(chunk.size), 0, chunk.size);
                        map.Open(HaloMap.MapType.Internal);

                        chunks.Add(chunk);
                    }
                }
            }

            //tag block 3
            map.br.BaseStream.Position = m.Offset + 580;
            count = map.br.ReadInt32();
            offset = map.br.ReadInt32() - map.sbsp.Magic[sbspNumber];

            // The first count here is overwritten; only the nested block at offset 16 of the first
            // element is walked, and none when the block is empty.
            if (count > 0)
            {
                map.br.BaseStream.Position = offset + 16;
                count = map.br.ReadInt32();
                offset = map.br.ReadInt32() - map.sbsp.Magic[sbspNumber];
            }

            for (int i = 0; i < count; i++)
            {
                RawChunk chunk = new RawChunk();
                chunk.type = RawType.bsp3;
                // Elements of this nested block are 44 bytes long, with the raw pointer at the
                // element's start. For example, element 3 is at offset + 132.
                chunk.offsetOfPointer = offset + i * 44;
                map.br.BaseStream.Position = chunk.offsetOfPointer;
                chunk.offset = map.br.ReadInt32();
                chunk.size = map.br.ReadInt32();
                if (chunk.offset == -1) { chunks.Add(chunk); continue; }
                functions.GetRawLocation(ref chunk.offset, ref chunk.location);
                map.Open(chunk.location);
                map.br.BaseStream.Position = chunk.offset;
                if (chunk.size < 0 || chunk.size > map.br.BaseStream.Length - map.br.BaseStream.Position)
                    throw new InvalidDataException("Raw chunk lies outside the map file.");
                chunk.ms = new MemoryStream(chunk.size);
                chunk.ms.Write(map.br.ReadBytes(chunk.size), 0, chunk.size);
                map.Open(HaloMap.MapType.Internal);

                chunks.Add(chunk);
            }

            //tag block 4
            map.br.BaseStream.Position = m.Offset + 548;
            count = map.br.ReadInt32();
            offset = map.br.ReadInt32() - map.sbsp.Magic[sbspNumber];
            for (int i = 0; i < count; i++)
            {
                RawChunk chunk = new RawChunk();
                chunk.type = RawType.bsp4;
                // Elements of the fourth block are 172 bytes long, with the raw pointer at +16.
                chunk.offsetOfPointer = offset + i * 172 + 16;
                map.br.BaseStream.Position = chunk.offsetOfPointer;
                chunk.offset = map.br.ReadInt32();
                chunk.size = map.br.ReadInt32();
                if (chunk.offset == -1) { chunks.Add(chunk); continue; }
                functions.GetRawLocation(ref chunk.offset, ref chunk.location);
                map.Open(chunk.location);
                map.br.BaseStream.Position = chunk.offset;
                if (chunk.size < 0 || chunk.size > map.br.BaseStream.Length - map.br.BaseStream.Position)
                    throw new InvalidDataException("Raw chunk lies outside the map file.");
                chunk.ms = new MemoryStream(chunk.size);
                chunk.ms.Write(map.br.ReadBytes(chunk.size), 0, chunk.size);
                map.Open(HaloMap.MapType.Internal);

                chunks.Add(chunk);
            }
        }
    }

    /// <summary>
    /// Reads the single raw chunk of a DECR tag.
    /// </summary>
    public class DECRContainer : Container
    {
        public DECRContainer()
        {
            functions = new RawFunctions();
            containerType = ContainerType.DECR;
        }

        public override void Read(Meta m, HaloMap map)
        {
            ReadHalo2(m, map);
        }

        /// <summary>
        /// The pointer and size are at m.Offset + 56. offsetOfPointer is stored as 56, relative to
        /// the tag, whereas the block readers store absolute file offsets.
        /// </summary>
        public void ReadHalo2(Meta m, HaloMap Map)
        {
            RawChunk chunk = new RawChunk();
            chunk.type = RawType.DECR;
            chunk.offsetOfPointer = 56;
            Map.br.BaseStream.Position = m.Offset + 56;
            chunk.offset = Map.br.ReadInt32();
            chunk.size = Map.br.ReadInt32();
            functions.GetRawLocation(ref chunk.offset, ref chunk.location);
            Map.Open(chunk.location);
            Map.br.BaseStream.Position = chunk.offset;
            if (chunk.size < 0 || chunk.size > Map.br.BaseStream.Length - Map.br.BaseStream.Position)
                throw new InvalidDataException("Raw chunk lies outside the map file.");
            chunk.ms = new MemoryStream(chunk.size);
            chunk.ms.Write(Map.br.ReadBytes(chunk.size), 0, chunk.size);
            Map.Open(HaloMap.MapType.Internal);

            chunks.Add(chunk);
        }
    }

    /// <summary>
    /// Reads model raw data from two blocks. Chunks from the first block are typed mode1 and those
    /// from the second mode2, and every element of both blocks is read.
    /// </summary>
    public class ModelContainer : Container
    {
        public ModelContainer()
        {
            functions = new RawFunctions();
            containerType = ContainerType.Model;
        }

        public override void Read(Meta m, HaloMap map)
        {
            map.br.BaseStream.Position = m.Offset + 36;

            int count = map.br.ReadInt32();
            int offset = map.br.ReadInt32() - map.secondaryMagic;
            for (int i = 0; i < count; i++)
            {
                RawChunk chunk = new RawChunk();
                // First-block elements are 92 bytes long, with the raw pointer at +56. For
                // example, element 2 is at offset + 240.
                chunk.offsetOfPointer = offset + i * 92 + 56;
                chunk.type = RawType.mode1;
                map.br.BaseStream.Position = chunk.offsetOfPointer;
                chunk.offset = map.br.ReadInt32();
                chunk.size = map.br.ReadInt32();
                functions.GetRawLocation(ref chunk.offset, ref chunk.location);
                map.Open(chunk.location);
                map.br.BaseStream.Position = chunk.offset;
                if (chunk.size < 0 || chunk.size > map.br.BaseStream.Length - map.br.BaseStream.Position)
                    throw new InvalidDataException("Raw chunk lies outside the map file.");
                chunk.ms = new MemoryStream(chunk.size);
                chunk.ms.Write(map.br.ReadBytes(chunk.size), 0, chunk.size);
                map.Open(HaloMap.MapType.Internal);

                chunks.Add(chunk);
            }

            map.br.BaseStream.Position = m.Offset + 116;

            int count2 = map.br.ReadInt32();
            int offset2 = map.br.ReadInt32() - map.secondaryMagic;
            for (int i = 0; i < count2; i++)
            {
                RawChunk chunk = new RawChunk();
                // Second-block elements are 88 bytes long, with the raw pointer at +52. For
                // example, element 1 is at offset2 + 140.
                chunk.offsetOfPointer = offset2 + i * 88 + 52;
                chunk.type = RawType.mode2;
                map.br.BaseStream.Position = chunk.offsetOfPointer;
                chunk.offset = map.br.ReadInt32();
                chunk.size = map.br.ReadInt32();
                functions.GetRawLocation(ref chunk.offset, ref chunk.location);
                map.Open(chunk.location);
                map.br.BaseStream.Position = chunk.offset;
                if (chunk.size < 0 || chunk.size > map.br.BaseStream.Length - map.br.BaseStream.Position)
                    throw new InvalidDataException("Raw chunk lies outside the map file.");
                chunk.ms = new MemoryStream(chunk.size);
                chunk.ms.Write(map.br.ReadBytes(chunk.size), 0, chunk.size);
                map.Open(HaloMap.MapType.Internal);

                chunks.Add(chunk);
            }
        }
    }

    /// <summary>
    /// Reads lightmap raw data by way of the matching structure bsp entry. It walks the same nested
    /// blocks as the ltmp part of the bsp reader.
    /// </summary>
    public class LightMapContainer : Container
    {
        public LightMapContainer()
        {
            functions = new RawFunctions();
            containerType = ContainerType.LightMap;
        }

        public override void Read(Meta m, HaloMap map)
        {
            // The lightmap number is also used as the index into sbsp.Offset and sbsp.Magic, so
            // lightmap n is read through bsp n. When its ident is -1, nothing is added.
            int ltmpNumber = map.ltmp.Find_Lightmap_Number_By_Ident(m.Ident);
            if (map.ltmp.Ident[ltmpNumber] != -1)
            {
                map.br.BaseStream.Position = map.sbsp.Offset[ltmpNumber] + 8;
                int offset = map.br.ReadInt32();
                // A zero pointer means no lightmap block, as in the geometry reader.
                if (offset == 0) return;
                offset -= map.sbsp.Magic[ltmpNumber];

                map.br.BaseStream.Position = offset + 128;
                int count = map.br.ReadInt32();
                offset = map.br.ReadInt32() - map.sbsp.Magic[ltmpNumber];

                map.br.BaseStream.Position = offset + 64;
                count = map.br.ReadInt32();
                offset = map.br.ReadInt32() - map.sbsp.Magic[ltmpNumber];
                for (int i = 0; i < count; i++)
                {
                    RawChunk chunk = new RawChunk();
                    chunk.type = RawType.ltmp;
                    chunk.offsetOfPointer = offset + i * 56 + 12;
                    map.br.BaseStream.Position = chunk.offsetOfPointer;
                    chunk.offset = map.br.ReadInt32();
                    chunk.size = map.br.ReadInt32();
                    if (chunk.offset == -1) { chunks.Add(chunk); continue; }
                    functions.GetRawLocation(ref chunk.offset, ref chunk.location);
                    map.Open(chunk.location);
                    map.br.BaseStream.Position = chunk.offset;
                    if (chunk.size < 0 || chunk.size > map.br.BaseStream.Length - map.br.BaseStream.Position)
                        throw new InvalidDataException("Raw chunk lies outside the map file.");
                    chunk.ms = new MemoryStream(chunk.size);
                    chunk.ms.Write(map.br.ReadBytes(chunk.size), 0, chunk.size);
                    map.Open(HaloMap.MapType.Internal);

                    chunks.Add(chunk);
                }
            }
        }
    }

    /// <summary>
    /// Reads the single raw chunk of a PRTM tag. Its pointer and size are at m.Offset + 160, and
    /// offsetOfPointer is stored relative to the tag.
    /// </summary>
    public class PRTMContainer : Container
    {
        public PRTMContainer()
        {
            functions = new RawFunctions();
            containerType = ContainerType.PRTM;
        }
        public override void Read(Meta m, HaloMap map)
        {
            ReadHalo2(m, map);
        }

        public void ReadHalo2(Meta m, HaloMap map)
        {
            RawChunk chunk = new RawChunk();
            chunk.type = RawType.PRTM;
            chunk.offsetOfPointer = 160;
            map.br.BaseStream.Position = m.Offset + 160;
            chunk.offset = map.br.ReadInt32();
            chunk.size = map.br.ReadInt32();
            functions.GetRawLocation(ref chunk.offset, ref chunk.location);
            map.Open(chunk.location);
            map.br.BaseStream.Position = chunk.offset;
            if (chunk.size < 0 || chunk.size > map.br.BaseStream.Length - map.br.BaseStream.Position)
                throw new InvalidDataException("Raw chunk lies outside the map file.");
            chunk.ms = new MemoryStream(chunk.size);
            chunk.ms.Write(m.map.br.ReadBytes(chunk.size), 0, chunk.size);
            map.Open(HaloMap.MapType.Internal);

            chunks.Add(chunk);
        }
    }

    /// <summary>
    /// Reads sound raw data through the ugh_ tables built from the map passed to the constructor,
    /// so the container is tied to that map.
    /// </summary>
    public class SoundContainer : Container
    {
        /// <summary>
        /// index is the starting entry read from the tag, and count is the number of entries walked
        /// from it. Read sets count to 1.
        /// </summary>
        public int index;
        public int count;
        public ugh_ ugh;

        public SoundContainer(HaloMap map)
        {
            functions = new RawFunctions();
            containerType = ContainerType.Sound;
            ugh = new ugh_(map);
        }

        /// <summary>
        /// Walks three index levels. The tag's Int16 at +8 picks a SoundPermutations entry. Its
        /// Index and ChunkCount give a run of SoundChoices entries, and each choice's Index2 and
        /// ChunkCount give a run of SoundRawData entries. For example, an entry with Index 10 and
        /// ChunkCount 2 leads to choices 10 and 11. Internal is opened first because the tag is
        /// read from the internal map.
        /// </summary>
        public override void Read(Meta m, HaloMap map)
        {
            map.Open(HaloMap.MapType.Internal);
            map.br.BaseStream.Position = m.Offset + 8;
            index = map.br.ReadInt16();
            count = 1;
            for (int a = 0; a < count; a++)
            {
                int tempIndex = index + a;
                for (int chunk = 0; chunk < ugh.SoundPermutations[tempIndex].ChunkCount; chunk++)
                {
                    int index2 = ugh.SoundPermutations[tempIndex].Index + chunk;
                    for (int chunk2 = 0; chunk2 < ugh.SoundChoices[index2].ChunkCount; chunk2++)
                    {
                        int index3 = ugh.SoundChoices[index2].Index2 + chunk2;
 
                        RawChunk c = new RawChunk();
                        c.type = RawType.snd1;
                        // The offset and location come straight from the raw-data entry, without
                        // RawFunctions, and offsetOfPointer stays 0.
                        c.offset = ugh.SoundRawData[index3].RawOffset;
                        // Only the low 30 bits are kept as the size. For example, 0x80000400 gives
                        // 0x400.
                        c.size = ugh.SoundRawData[index3].Size & 0x3FFFFFFF;
                        c.location = ugh.SoundRawData[index3].RawLocation;
                        map.Open(c.location);
                        map.br.BaseStream.Position = c.offset;
                        if (c.size < 0 || c.size > map.br.BaseStream.Length - map.br.BaseStream.Position)
                            throw new InvalidDataException("Raw chunk lies outside the map file.");
                        c.ms = new MemoryStream(c.size);
                        c.ms.Write(m.map.br.ReadBytes(c.size), 0, c.size);
                        map.Open(HaloMap.MapType.Internal);
                        chunks.Add(c);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads weather raw data. The block's count and pointer sit at the very start of the tag.
    /// </summary>
    public class WeatherContainer : Container
    {
        public WeatherContainer()
        {
            functions = new RawFunctions();
            containerType = ContainerType.Weather;
        }

        public override void Read(Meta m, HaloMap map)
        {
            map.br.BaseStream.Position = m.Offset;
            int count = map.br.ReadInt32();
            int offset = map.br.ReadInt32() - map.secondaryMagic;
            for (int i = 0; i < count; i++)
            {
                RawChunk chunk = new RawChunk();
                // Elements are 140 bytes long, with the raw pointer at +64. For example, element
                // 1's pointer is at offset + 204.
                chunk.offsetOfPointer = offset + i * 140 + 64;
                map.br.BaseStream.Position = chunk.offsetOfPointer;
                chunk.type = RawType.weat;
                chunk.offset = map.br.ReadInt32();
                chunk.size = map.br.ReadInt32();
                functions.GetRawLocation(ref chunk.offset, ref chunk.location);
                map.Open(chunk.location);
                map.br.BaseStream.Position = chunk.offset;
                if (chunk.size < 0 || chunk.size > map.br.BaseStream.Length - map.br.BaseStream.Position)
                    throw new InvalidDataException("Raw chunk lies outside the map file.");
                chunk.ms = new MemoryStream(chunk.size);
                chunk.ms.Write(map.br.ReadBytes(chunk.size), 0, chunk.size);
                map.Open(HaloMap.MapType.Internal);

                chunks.Add(chunk);
            }
        }
    }
}
