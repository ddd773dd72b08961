/*
 * Build hard-coded layouts through HardCodedPlugin for the test map's decal, effect and particle
 * tags. They check the offsets, counts and targets reported, and that the ident and string flags
 * control those lists.
 */
using System.Linq;
using Daltara.Halo_2.Hard_Coded.Managers;
using Daltara.Halo_2.Map;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class LayoutTests
    {
        [Fact]
        public void ADecalHasTwoIdentsAndNothingElse()
        {
            using (TestMap t = new TestMap())
            {
                Meta deca = new HaloMap(t.MapPath, true).metalist[TestMap.Deca];
                HardCodedLayout layout = new HardCodedPlugin(deca, true, true).metaAttributes;

                Assert.Empty(layout.Reflexives);
                Assert.Empty(layout.StringIDs);
                // A decal's idents sit at +12 and +140 of its meta.
                Assert.Equal(new[] { deca.Offset + 12, deca.Offset + 140 }, layout.Idents.Select(i => i.Offset));
                // The first one holds -1, so it names no tag.
                Assert.Null(layout.Idents[0].TagClass);
                Assert.Null(layout.Idents[0].TagName);
                Assert.Equal("bitm", layout.Idents[1].TagClass);
                Assert.Equal(TestMap.Names[TestMap.Bitm], layout.Idents[1].TagName);
            }
        }

        [Fact]
        public void AnEffectHasItsStringIdsNestedReflexivesAndIdents()
        {
            using (TestMap t = new TestMap())
            {
                Meta effe = new HaloMap(t.MapPath, true).metalist[TestMap.Effe];
                HardCodedLayout layout = new HardCodedPlugin(effe, true, true).metaAttributes;

                // The effect's string id block holds 1 and 2, which index the string table
                // default, tint, hit.
                Assert.Equal(new[] { "tint", "hit" }, layout.StringIDs.Select(s => s.Text));
                HardCodedLayout.Reflexive parts = layout.Reflexives.Single(r => r.IndexInEntParsers == 2);
                // The parts block's count lies at +72 (the entry at +48 plus its field at +24),
                // and its chunks lie at +104.
                Assert.Equal(new[] { effe.Offset + 72, 1, effe.Offset + 104 }, new[] { parts.Offset, parts.ChunkCount, parts.Translation });
                HardCodedLayout.Reflexive particles = layout.Reflexives.Single(r => r.IndexInEntParsers == 11);
                // The particles block is the same entry's field at +48, so its count is at +96 and
                // its chunks at +160.
                Assert.Equal(new[] { effe.Offset + 96, 1, effe.Offset + 160 }, new[] { particles.Offset, particles.ChunkCount, particles.Translation });
                // Idents come out nested ones first: the part's at 104 + 16, then the particle's
                // at 160 + 4, then the top-level one at +32.
                Assert.Equal(new[] { effe.Offset + 120, effe.Offset + 164, effe.Offset + 32 }, layout.Idents.Select(i => i.Offset));
                Assert.Equal(new[] { TestMap.Prt3, TestMap.Prt3, TestMap.Snd }.Select(i => TestMap.Names[i]), layout.Idents.Select(i => i.TagName));
            }
        }

        [Fact]
        public void AParticleHasItsReflexivesIdentsAndShaderParameterString()
        {
            using (TestMap t = new TestMap())
            {
                Meta prt3 = new HaloMap(t.MapPath, true).metalist[TestMap.Prt3];
                HardCodedLayout layout = new HardCodedPlugin(prt3, true, true).metaAttributes;

                // There are ten reflexives, with IndexInEntParsers values 0 to 8 and 18.
                Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 18 }, layout.Reflexives.Select(r => r.IndexInEntParsers));
                HardCodedLayout.Reflexive nested = layout.Reflexives.Single(r => r.IndexInEntParsers == 8);
                // The empty nested block of the 56-byte entry at +188 is still listed, with count
                // 0 and its chunk size 184.
                Assert.Equal(new[] { prt3.Offset + 188 + 48, 0, 184 }, new[] { nested.Offset, nested.ChunkCount, nested.ChunkSize });
                Assert.Equal(new[] { 16, 148 + 12, 112, 120, 188 + 4 }.Select(o => prt3.Offset + o), layout.Idents.Select(i => i.Offset));
                Assert.Equal(new[] { TestMap.Bitm, TestMap.Bitm, TestMap.Effe, TestMap.Snd, TestMap.Effe }.Select(i => TestMap.Classes[i]), layout.Idents.Select(i => i.TagClass));
                Assert.Equal("tint", layout.StringIDs.Single().Text);
                // The string id is the shader parameter's first field, at +148. It holds 1, which
                // is tint.
                Assert.Equal(prt3.Offset + 148, layout.StringIDs.Single().Offset);
            }
        }

        [Fact]
        public void WithoutIdentsAndStringsThoseListsStayEmpty()
        {
            using (TestMap t = new TestMap())
            {
                HaloMap map = new HaloMap(t.MapPath, true);
                foreach (int tag in new[] { TestMap.Deca, TestMap.Effe, TestMap.Prt3 })
                {
                    // With both flags false, no tag reports idents or string ids.
                    HardCodedLayout layout = new HardCodedPlugin(map.metalist[tag], false, false).metaAttributes;
                    Assert.Empty(layout.Idents);
                    Assert.Empty(layout.StringIDs);
                }
            }
        }
    }
}
