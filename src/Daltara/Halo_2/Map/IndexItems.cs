using System;
using System.IO;
using System.Text;
namespace Daltara.Halo_2.Map
{
    public class IndexItems
    {
        public int indexItemSize;

        public string[] Class;
        public string[] Name;
        public int[] Ident;
        public int[] Offset;
        public int[] Size;
        //String Table
        public int[] NameOffset;
        public int[] magic;

        /// <summary>
        /// Index entries are 16 bytes each: the reversed class, then the ident, the meta pointer
        /// and the size, each an Int32. Names come from a separate table of 4-byte offsets.
        /// </summary>
        public IndexItems(ref BinaryReader br, HaloMap map)
        {
            indexItemSize = 16;
            int count = map.ih.metaCount;
            Class = new string[count];
            Name = new string[count];
            Ident = new int[count];
            Offset = new int[count];
            Size = new int[count];
            NameOffset = new int[count];
            magic = new int[count];

            for (int i = 0; i < count; i++)
            {
                // The class is stored reversed, so the bytes "mtib" are the class "bitm". The
                // meta pointer becomes a file offset once secondaryMagic is taken away.
                br.BaseStream.Position = map.ih.tagsOffset + i * indexItemSize;
                char[] c = Encoding.ASCII.GetChars(br.ReadBytes(4));
                Array.Reverse(c);
                Class[i] = new string(c);
                Ident[i] = br.ReadInt32();
                Offset[i] = br.ReadInt32() - map.secondaryMagic;
                Size[i] = br.ReadInt32();
                // The magic is kept per entry so that later readers can replace it, together with
                // Offset and Size, for tags whose data lies elsewhere.
                magic[i] = map.secondaryMagic;

                // Each name is found through its offset from fileNamesOffset and read until a NUL
                // character.
                br.BaseStream.Position = map.mh.fileIndexOffset + i * 4;
                NameOffset[i] = br.ReadInt32();
                br.BaseStream.Position = map.mh.fileNamesOffset + NameOffset[i];
                char ch;
                // Name[i] starts as null, so a name that begins with a NUL stays null rather than
                // empty.
                while ((ch = br.ReadChar()) != 0x00)
                    Name[i] += ch;
            }
        }
    }
}
