using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

// The map locations are static, and Windows Forms wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsFormsApplication1.Tests
{
    /// <summary>
    /// Writes a small map, and a shared map beside it, byte by byte in the layout that the readers
    /// in src/ expect, and points the shared-map setting at it (never saved). Offset and Size hold
    /// where each tag's meta lies, sbsp and ltmp included, though the index holds 0 for those two.
    /// </summary>
    public class TestMap : IDisposable
    {
        public const int Matg = 0, Bitm = 1, Deca = 2, Scnr = 3, Sbsp = 4, Ltmp = 5, Effe = 6, Prt3 = 7, Snd = 8, Deca2 = 9, Ugh = 10;
        public static readonly string[] Classes = { "matg", "bitm", "deca", "scnr", "sbsp", "ltmp", "effe", "prt3", "snd!", "deca", "ugh!" };
        public static readonly string[] Names = { "globals\\globals", "decals\\blood", "decals\\blood_decal", "scenarios\\test", "scenarios\\test_bsp", "scenarios\\test_bsp_lightmap", "effects\\hit", "effects\\sparks", "sound\\hit", "decals\\spray", "sound\\gestalt" };
        public static readonly string[] Strings = { "default", "tint", "hit" };
        public const int IndexOffset = 0x1000, SecondaryMagic = 0x20000000, BspMagic = 0x30000000, SharedLod = 0x10;

        public string Dir, MapPath, SharedPath;
        public int[] Offset = new int[Names.Length], Size = new int[Names.Length];
        public int Lod0At, SharedLodSizeAt;
        public byte[] Lod0 = Bytes(16, 1), Lod1 = Bytes(12, 50), Geometry = Bytes(8, 100), Lightmap = Bytes(8, 120), Sound0 = Bytes(6, 140), Sound1 = Bytes(10, 160);
        byte[] map = new byte[0x4000], shared = new byte[0x80];
        int end = IndexOffset + 0x100;

        public TestMap()
        {
            Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            MapPath = Path.Combine(Dir, "test.map");
            SharedPath = Path.Combine(Dir, "shared.map");

            // Header: the metas start at IndexOffset + 0x100; string ids and tag names follow it.
            Text(0, "head");
            Int(16, IndexOffset);
            Int(20, 0x100);
            Int(0x164, Strings.Length);
            Int(0x16C, 0x800);
            Int(0x170, 0x840);
            Int(0x2C0, Names.Length);
            Int(0x2C4, 0x900);
            Int(0x2CC, 0x8C0);
            for (int i = 0, at = 0; i < Strings.Length; at += Strings[i++].Length + 1)
            {
                Int(0x800 + i * 4, at);
                Text(0x840 + at, Strings[i]);
            }
            for (int i = 0, at = 0; i < Names.Length; at += Names[i++].Length + 1)
            {
                Int(0x8C0 + i * 4, at);
                Text(0x900 + at, Names[i]);
            }
            // Index header: with the index magic equal to the tags pointer, the tags follow the
            // header's 32 bytes.
            Int(IndexOffset, 0x40000000);
            Int(IndexOffset + 8, 0x40000000);
            Int(IndexOffset + 0x18, Names.Length);

            Tag(Matg, 16);
            // bitm: one 116-byte bitmap entry, LOD 0 here and LOD 1 in the shared map.
            int bitm = Tag(Bitm, 80 + 116);
            Block(bitm + 68, 1, bitm + 80, SecondaryMagic);
            Int(Lod0At = bitm + 80 + 28, Raw(Lod0));
            Int(bitm + 80 + 32, unchecked((int)0x80000000) | SharedLod);
            Int(bitm + 80 + 36, -1);
            Int(bitm + 80 + 52, Lod0.Length);
            Int(SharedLodSizeAt = bitm + 80 + 56, Lod1.Length);
            Lod1.CopyTo(shared, SharedLod);
            // deca: no next decal at +12, the bitmap at +140.
            int deca = Tag(Deca, 172);
            Int(deca + 12, -1);
            Int(deca + 140, Id(Bitm));
            // scnr: its structure BSP block at +528, one 68-byte element.
            int scnr = Tag(Scnr, 600 + 68);
            int b = Offset[Sbsp] = Alloc(Size[Sbsp] = 1064);
            int l = Offset[Ltmp] = b + 800;
            Size[Ltmp] = b + Size[Sbsp] - l;
            Block(scnr + 528, 1, scnr + 600, SecondaryMagic);
            Int(scnr + 600, b);
            Int(scnr + 604, Size[Sbsp]);
            Int(scnr + 608, b + BspMagic);
            Int(scnr + 620, Id(Sbsp));
            Int(scnr + 628, Id(Ltmp));
            // sbsp: the lightmap's address at +8, one geometry element (raw at +40), and the block
            // at +580 whose first element's nested block at +16 is empty.
            Int(b + 8, l + BspMagic);
            Block(b + 172, 1, b + 600, BspMagic);
            Int(b + 640, Raw(Geometry));
            Int(b + 644, Geometry.Length);
            Block(b + 580, 1, b + 776, BspMagic);
            // ltmp: +128 points at a group whose +8 (palettes) is empty and whose +64 holds one
            // 56-byte element with its raw at +12.
            Block(l + 128, 1, l + 136, BspMagic);
            Block(l + 136 + 64, 1, l + 208, BspMagic);
            Int(l + 208 + 12, Raw(Lightmap));
            Int(l + 208 + 16, Lightmap.Length);
            // effe: two string ids, one entry with one part (ident at +16) and one particle (+4).
            int effe = Tag(Effe, 216);
            Block(effe + 12, 2, effe + 40, SecondaryMagic);
            Int(effe + 40, 1);
            Int(effe + 44, 2);
            Block(effe + 20, 1, effe + 48, SecondaryMagic);
            Block(effe + 48 + 24, 1, effe + 104, SecondaryMagic);
            Int(effe + 104 + 16, Id(Prt3));
            Block(effe + 48 + 48, 1, effe + 160, SecondaryMagic);
            Int(effe + 160 + 4, Id(Prt3));
            Int(effe + 32, Id(Snd));
            // prt3: idents at +16, +112 and +120; one shader parameter (string id, bitmap at +12);
            // one 56-byte entry (ident at +4) whose nested block at +48 is empty.
            int prt3 = Tag(Prt3, 244);
            Int(prt3 + 16, Id(Bitm));
            Int(prt3 + 112, Id(Effe));
            Int(prt3 + 120, Id(Snd));
            Block(prt3 + 20, 1, prt3 + 148, SecondaryMagic);
            Int(prt3 + 148, 1);
            Int(prt3 + 148 + 12, Id(Bitm));
            Block(prt3 + 132, 1, prt3 + 188, SecondaryMagic);
            Int(prt3 + 188 + 4, Id(Effe));
            // snd!: permutation 0 (+8) of the gestalt, the map's last tag.
            Tag(Snd, 16);
            Tag(Deca2, 172);
            // ugh!: one name, one permutation with one choice, which has two raw entries: one here
            // with the top bits of its size set, one in the shared map.
            int ugh = Tag(Ugh, 128);
            Block(ugh + 16, 1, ugh + 72, SecondaryMagic);
            Int(ugh + 72, 2);
            Block(ugh + 32, 1, ugh + 76, SecondaryMagic);
            Int(ugh + 76 + 8, 1 << 16);
            Block(ugh + 40, 1, ugh + 88, SecondaryMagic);
            Int(ugh + 88 + 12, 2 << 16);
            Block(ugh + 64, 2, ugh + 104, SecondaryMagic);
            Int(ugh + 104, Raw(Sound0));
            Int(ugh + 108, 0x40000000 | Sound0.Length);
            Int(ugh + 116, unchecked((int)0x80000000) | 0x40);
            Int(ugh + 120, Sound1.Length);
            Sound1.CopyTo(shared, 0x40);

            // Tag entries: reversed class, ident, meta pointer and size.
            for (int i = 0; i < Names.Length; i++)
            {
                int at = IndexOffset + 32 + i * 16;
                char[] c = Classes[i].ToCharArray();
                Array.Reverse(c);
                Text(at, new string(c));
                Int(at + 4, Id(i));
                if (i != Sbsp && i != Ltmp)
                {
                    Int(at + 8, Offset[i] + SecondaryMagic);
                    Int(at + 12, Size[i]);
                }
            }
            // Three trailing bytes that fill no whole word.
            Array.Resize(ref map, end + 3);
            Text(end, "end");
            Save();
            File.WriteAllBytes(SharedPath, shared);
            Properties.Settings.Default.SharedLocation = SharedPath;
        }

        public static int Id(int tag)
        {
            return unchecked((int)0xE1740000) + tag * 0x10001;
        }

        // Runs the action while a timer closes each message box it shows, as a user clicking OK.
        public static void ClosingMessageBoxes(Action action)
        {
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                timer.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close(); };
                timer.Start();
                action();
            }
        }

        public static byte[] Bytes(int count, int first)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
                bytes[i] = (byte)(first + i);
            return bytes;
        }

        public void Int(int at, int value)
        {
            BitConverter.GetBytes(value).CopyTo(map, at);
        }

        public void Text(int at, string text)
        {
            Encoding.ASCII.GetBytes(text).CopyTo(map, at);
        }

        // A count and a pointer, which is the block's file offset plus the magic.
        void Block(int at, int count, int target, int magic)
        {
            Int(at, count);
            Int(at + 4, target + magic);
        }

        int Alloc(int size)
        {
            int at = end;
            end += (size + 15) & ~15;
            return at;
        }

        int Tag(int tag, int size)
        {
            Size[tag] = size;
            return Offset[tag] = Alloc(size);
        }

        int Raw(byte[] data)
        {
            int at = Alloc(data.Length);
            data.CopyTo(map, at);
            return at;
        }

        // The program leaves map streams open, so the file is shared for reading and writing.
        public void Save()
        {
            using (FileStream fs = new FileStream(MapPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                fs.Write(map, 0, map.Length);
        }

        public byte[] Read(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
                return bytes;
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
