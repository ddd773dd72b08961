using System.IO;
using System.Linq;
using Daltara.Halo_2.Map;
using Daltara.Halo_2.Raw_Data;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class RawDataTests
    {
        [Fact]
        public void LoadMapLocationsPicksUpLocationsChangedInTheSettings()
        {
            Properties.Settings.Default.SharedLocation = "old.map";
            Daltara.Halo_2.Settings.Settings.LoadMapLocations();
            Properties.Settings.Default.MainMenuLocation = "mainmenu.map";
            Properties.Settings.Default.SharedLocation = "shared.map";
            Properties.Settings.Default.SPSharedLocation = "single_player_shared.map";
            Daltara.Halo_2.Settings.Settings.LoadMapLocations();

            Assert.Equal("mainmenu.map", Daltara.Halo_2.Settings.Settings.MainMenuLocation);
            Assert.Equal("shared.map", Daltara.Halo_2.Settings.Settings.SharedLocation);
            Assert.Equal("single_player_shared.map", Daltara.Halo_2.Settings.Settings.SPSharedLocation);
        }

        [Fact]
        public void ABitmapGetsItsSharedLodAndExtractsBothLodsToRawAndXml()
        {
            using (TestMap t = new TestMap())
            {
                Meta bitm = new HaloMap(t.MapPath, true).metalist[TestMap.Bitm];
                Assert.Equal(new[] { HaloMap.MapType.Internal, HaloMap.MapType.Shared }, bitm.Raw.chunks.Select(c => c.location).ToArray());

                string output = Path.Combine(t.Dir, "blood");
                bitm.Raw.ExtractToFile(output, bitm);

                Assert.Equal(t.Lod0.Concat(t.Lod1), File.ReadAllBytes(output + ".raw"));
                string[] xml = File.ReadAllLines(output + ".raw.xml");
                Assert.Equal(4, xml.Length);
                Assert.StartsWith("<raw class=\"Bitmap\" name=\"" + TestMap.Names[TestMap.Bitm], xml[0]);
                Assert.Contains("offset=" + TestMap.SharedLod + "\" size=" + t.Lod1.Length + "\" location=" + t.Lod0.Length + "\"", xml[2]);
            }
        }

        [Fact]
        public void GetRawDataReadsInternalAndSharedPointersAtTheMaskedOffset()
        {
            using (TestMap t = new TestMap())
            {
                HaloMap map = new HaloMap(t.MapPath, false);
                int internalPointer = System.BitConverter.ToInt32(t.Read(t.MapPath), t.Lod0At);

                Assert.Equal(t.Lod0, map.GetRawData(internalPointer, t.Lod0.Length));
                Assert.Equal(t.Lod1, map.GetRawData(unchecked((int)0x80000000) | TestMap.SharedLod, t.Lod1.Length));
            }
        }

        [Fact]
        public void ASoundGetsItsPermutationChunksThroughTheLastTag()
        {
            using (TestMap t = new TestMap())
            {
                SoundContainer raw = (SoundContainer)new HaloMap(t.MapPath, true).metalist[TestMap.Snd].Raw;

                Assert.Equal("hit", raw.ugh.SoundNames.Single().Name);
                Assert.Equal(new[] { t.Sound0.Length, t.Sound1.Length }, raw.chunks.Select(c => c.size));
                Assert.Equal(new[] { t.Sound0, t.Sound1 }, raw.chunks.Select(c => c.ms.ToArray()));
                Assert.Equal(new[] { HaloMap.MapType.Internal, HaloMap.MapType.Shared }, raw.chunks.Select(c => c.location).ToArray());
            }
        }

        [Fact]
        public void ARawChunkThatRunsPastTheEndOfItsFileThrows()
        {
            using (TestMap t = new TestMap())
            {
                t.Int(t.SharedLodSizeAt, 0x1000);
                t.Save();

                Assert.Throws<InvalidDataException>(() => new HaloMap(t.MapPath, true));
            }
        }
    }
}
