/*
 * Check what HaloMap reads from the test map: index classes, names and idents, string ids, each
 * meta's bytes and raw chunks, and lightmap palettes. They also cover the tree it fills, lookup by
 * name or ident, and signing and rereading.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Daltara.Halo_2.Map;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class HaloMapTests
    {
        [Fact]
        public void OpeningAMapReadsItsIndexNamesStringsAndEveryTagWithItsRaw()
        {
            using (TestMap t = new TestMap())
            {
                // True also builds metalist, with each tag's raw.
                HaloMap map = new HaloMap(t.MapPath, true);

                Assert.Equal(TestMap.Classes, map.ii.Class);
                Assert.Equal(TestMap.Names, map.ii.Name);
                Assert.Equal(TestMap.Id(TestMap.Prt3), map.ii.Ident[TestMap.Prt3]);
                Assert.Equal(TestMap.Strings, map.si.Name);
                // The sbsp and ltmp entries hold 0 in the index and are patched from the scenario.
                Assert.Equal(t.Offset, map.ii.Offset);
                Assert.Equal(t.Size, map.ii.Size);
                byte[] file = t.Read(t.MapPath);
                Assert.Equal(TestMap.Names.Length, map.metalist.Count);
                for (int i = 0; i < TestMap.Names.Length; i++)
                    Assert.Equal(file.Skip(t.Offset[i]).Take(t.Size[i]), map.metalist[i].ms.ToArray());
                Assert.Equal(new[] { t.Lightmap }, map.metalist[TestMap.Ltmp].Raw.chunks.Select(c => c.ms.ToArray()));
                // The lightmap lies inside the bsp, 800 bytes in, so the bsp's raw holds its
                // geometry and then the lightmap's raw.
                Assert.Equal(new[] { t.Geometry, t.Lightmap }, map.metalist[TestMap.Sbsp].Raw.chunks.Select(c => c.ms.ToArray()));
            }
        }

        [Fact]
        public void ALightmapKeepsEachOfItsPalettes()
        {
            using (TestMap t = new TestMap())
            {
                // Two palettes of 256 colors, at 0x800 and 0xC00.
                t.Int(t.Offset[TestMap.Ltmp] + 136 + 8, 2);
                // The count goes at group +8 and the pointer at +12 with BspMagic added, which the
                // reader takes off. The test compares 2 × 256 × 4 = 2048 bytes, reading each color
                // as A, R, G, B.
                t.Int(t.Offset[TestMap.Ltmp] + 136 + 12, 0x800 + TestMap.BspMagic);
                t.Save();
                // The colors are read even with the metas not loaded.
                HaloMap map = new HaloMap(t.MapPath, false);

                Assert.Equal(t.Read(t.MapPath).Skip(0x800).Take(2 * 256 * 4), map.ltmp.color[0].SelectMany(c => new[] { c.A, c.R, c.G, c.B }));
            }
        }

        [Fact]
        public void PopulateTreeViewListsTheTagsUnderTheirClasses()
        {
            using (TestMap t = new TestMap())
            {
                // Both load modes must give the same nodes; only the Tag values differ.
                foreach (bool load in new[] { true, false })
                {
                    TreeView tree = new TreeView();
                    new HaloMap(t.MapPath, load).PopulateTreeView(tree);

                    Assert.Equal(TestMap.Classes.Distinct().OrderBy(c => c, StringComparer.Ordinal), tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                    foreach (TreeNode node in tree.Nodes)
                    {
                        int[] tags = Enumerable.Range(0, TestMap.Names.Length).Where(i => TestMap.Classes[i] == node.Text).ToArray();
                        Assert.Equal(tags.Select(i => TestMap.Names[i]), node.Nodes.Cast<TreeNode>().Select(n => n.Text));
                        // With the metas loaded, a tag node's Tag is its metalist index and a class
                        // node's is -1; without, no node carries one.
                        Assert.Equal(load ? (object)-1 : null, node.Tag);
                        Assert.Equal(tags.Select(i => load ? (object)i : null), node.Nodes.Cast<TreeNode>().Select(n => n.Tag));
                    }
                }
            }
        }

        [Fact]
        public void FindIndexNumberFindsATagByClassAndNameOrByIdent()
        {
            using (TestMap t = new TestMap())
            {
                HaloMap map = new HaloMap(t.MapPath, false);

                Assert.Equal(TestMap.Deca2, map.findIndexNumber("deca", TestMap.Names[TestMap.Deca2]));
                // A name under the wrong class is not found, and ident -1 matches no tag.
                Assert.Equal(-1, map.findIndexNumber("effe", TestMap.Names[TestMap.Prt3]));
                Assert.Equal(TestMap.Deca2, map.findIndexNumberByID(TestMap.Id(TestMap.Deca2)));
                Assert.Equal(-1, map.findIndexNumberByID(-1));
            }
        }

        [Fact]
        public void SignWritesTheXorOfTheWordsFrom0x800AndRefreshRereadsTheChangedMap()
        {
            using (TestMap t = new TestMap())
            {
                HaloMap map = new HaloMap(t.MapPath, true);
                map.Sign();

                byte[] file = t.Read(t.MapPath);
                int checksum = 0;
                // The loop stops at the last whole word, so the three trailing bytes stay out of
                // the XOR.
                for (int at = 0x800; at + 4 <= file.Length; at += 4)
                    checksum ^= BitConverter.ToInt32(file, at);
                // The checksum is non-zero, so the header value cannot just be the zero the
                // unsigned file already held.
                Assert.NotEqual(0, checksum);
                // Sign writes the XOR at header offset 0x2D0 and keeps it in mh.mapSignature.
                Assert.Equal(checksum, BitConverter.ToInt32(file, 0x2D0));
                Assert.Equal(checksum, map.mh.mapSignature);

                // The first tag name starts at 0x900, so globals\\globals becomes
                // GLOBALS\\globals. Save rewrites the file from the unsigned buffer.
                t.Text(0x900, "GLOBALS");
                t.Save();
                map.Refresh();
                Assert.Equal("GLOBALS\\globals", map.ii.Name[TestMap.Matg]);
                Assert.Equal("GLOBALS\\globals", map.metalist[TestMap.Matg].Name);
                // The rewritten file carries no signature, so Refresh reads 0 back.
                Assert.Equal(0, map.mh.mapSignature);
            }
        }
    }
}
