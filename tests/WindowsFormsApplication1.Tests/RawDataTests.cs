/*
 * Cover reading raw data: the copied map locations, bitmap LODs split between the map and the
 * shared map, and a bsp with empty parts. They also cover direct pointer reads, sound chunks
 * reached through the gestalt tag, and failures for a missing shared map or an oversized chunk.
 */
using System.IO;
using System.Linq;
using System.Xml;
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
            // LoadMapLocations copies the values, so the later changes show only after the second
            // call.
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
                // LOD 1's pointer has its top bit set, so its chunk is marked Shared.
                Assert.Equal(new[] { HaloMap.MapType.Internal, HaloMap.MapType.Shared }, bitm.Raw.chunks.Select(c => c.location).ToArray());

                string output = Path.Combine(t.Dir, "blood");
                // The output path has no extension; .raw and .raw.xml are appended to it.
                bitm.Raw.ExtractToFile(output, bitm);

                // The chunks are joined in order: 16 bytes of LOD 0, then 12 of LOD 1.
                Assert.Equal(t.Lod0.Concat(t.Lod1), File.ReadAllBytes(output + ".raw"));
                XmlDocument xml = new XmlDocument();
                xml.Load(output + ".raw.xml");
                Assert.Equal(new[] { "Bitmap", TestMap.Names[TestMap.Bitm] }, new[] { xml.DocumentElement.GetAttribute("class"), xml.DocumentElement.GetAttribute("name") });
                // Each child's location is where it starts in the .raw file: 0, then 16.
                Assert.Equal(new[] { "0", "" + t.Lod0.Length }, Locations(xml));
                XmlElement shared = (XmlElement)xml.DocumentElement.ChildNodes[1];
                // pointerOffset is the file offset of LOD 1's pointer field, 4 past LOD 0's.
                // offset is 0x10 with the top bit removed, and size is 12.
                Assert.Equal(new[] { "" + (t.Lod0At + 4), "" + TestMap.SharedLod, "" + t.Lod1.Length }, new[] { shared.GetAttribute("pointerOffset"), shared.GetAttribute("offset"), shared.GetAttribute("size") });
            }
        }

        [Fact]
        public void ABspWithAnEmptyPointerAndAnEmptyBlockLoadsAndExtractsTheRawItHas()
        {
            using (TestMap t = new TestMap())
            {
                int b = t.Offset[TestMap.Sbsp];
                t.Int(b + 640, -1);
                t.Int(b + 580, 0);
                // The geometry pointer becomes -1, and the block at +580 gets count 0 and pointer
                // 0.
                t.Int(b + 584, 0);
                t.Save();
                Meta sbsp = new HaloMap(t.MapPath, true).metalist[TestMap.Sbsp];
                // The empty pointer leaves the first chunk with no stream.
                Assert.Null(sbsp.Raw.chunks[0].ms);

                string output = Path.Combine(t.Dir, "bsp");
                sbsp.Raw.ExtractToFile(output, sbsp);

                Assert.Equal(t.Lightmap, File.ReadAllBytes(output + ".raw"));
                XmlDocument xml = new XmlDocument();
                xml.Load(output + ".raw.xml");
                // With no geometry bytes, the lightmap starts the file, so both locations are 0.
                Assert.Equal(new[] { "0", "0" }, Locations(xml));
            }
        }

        static string[] Locations(XmlDocument xml)
        {
            return xml.DocumentElement.ChildNodes.Cast<XmlElement>().Select(c => c.GetAttribute("location")).ToArray();
        }

        [Fact]
        public void GetRawDataReadsInternalAndSharedPointersAtTheMaskedOffset()
        {
            using (TestMap t = new TestMap())
            {
                HaloMap map = new HaloMap(t.MapPath, false);
                // The internal LOD 0 pointer is the plain file offset that Raw wrote.
                int internalPointer = System.BitConverter.ToInt32(t.Read(t.MapPath), t.Lod0At);

                Assert.Equal(t.Lod0, map.GetRawData(internalPointer, t.Lod0.Length));
                // Setting the top bit sends the same read to the shared map, at 0x10.
                Assert.Equal(t.Lod1, map.GetRawData(unchecked((int)0x80000000) | TestMap.SharedLod, t.Lod1.Length));
            }
        }

        [Fact]
        public void ASoundGetsItsPermutationChunksThroughTheLastTag()
        {
            using (TestMap t = new TestMap())
            {
                SoundContainer raw = (SoundContainer)new HaloMap(t.MapPath, true).metalist[TestMap.Snd].Raw;

                // The gestalt's name block holds string index 2, which is hit.
                Assert.Equal("hit", raw.ugh.SoundNames.Single().Name);
                // Sound 0's size field also has 0x40000000 set, yet its chunk size is 6, the
                // masked value.
                Assert.Equal(new[] { t.Sound0.Length, t.Sound1.Length }, raw.chunks.Select(c => c.size));
                Assert.Equal(new[] { t.Sound0, t.Sound1 }, raw.chunks.Select(c => c.ms.ToArray()));
                Assert.Equal(new[] { HaloMap.MapType.Internal, HaloMap.MapType.Shared }, raw.chunks.Select(c => c.location).ToArray());
            }
        }

        [Fact]
        public void AMissingSharedMapIsShownAndThrownInsteadOfReadFromTheMapItself()
        {
            using (TestMap t = new TestMap())
            {
                // The shared location points at a file that is not there. The message box is
                // closed, and the exception still reaches the caller.
                Properties.Settings.Default.SharedLocation = Path.Combine(t.Dir, "missing.map");

                Assert.Throws<FileNotFoundException>(() => TestMap.ClosingMessageBoxes(() => new HaloMap(t.MapPath, true)));
            }
        }

        [Fact]
        public void ARawChunkThatRunsPastTheEndOfItsFileThrows()
        {
            using (TestMap t = new TestMap())
            {
                // A 4096-byte LOD 1 cannot fit in the 128-byte shared map when it starts at 0x10.
                t.Int(t.SharedLodSizeAt, 0x1000);
                t.Save();

                Assert.Throws<InvalidDataException>(() => new HaloMap(t.MapPath, true));
            }
        }
    }
}
