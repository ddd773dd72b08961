/*
 * Builds the script string table: for each of scriptReferenceCount entries it reads a four-byte
 * offset from scriptIndexOffset and then the NUL-terminated string that offset points to.
 */
using System.IO;
namespace Daltara.Halo_2.Map
{
    public class StringItems
    {
        public int StringTableSize;
        public string[] Name;
        public int[] Offset;

        public StringItems(ref BinaryReader br, HaloMap map)
        {
            StringTableSize = map.mh.scriptReferenceSize;
            Name = new string[map.mh.scriptReferenceCount];
            Offset = new int[map.mh.scriptReferenceCount];

            // Each string is found through its offset from secondStringNamesOffset and read until
            // a NUL character.
            for (int i = 0; i < Name.Length; i++)
            {
                br.BaseStream.Position = map.mh.scriptIndexOffset + i * 4;
                Offset[i] = br.ReadInt32();
                br.BaseStream.Position = map.mh.secondStringNamesOffset + Offset[i];
                char ch;
                // A string made only of the NUL character leaves Name[i] null, since the += never
                // runs.
                while ((ch = br.ReadChar()) != 0x00)
                    Name[i] += ch;
            }
        }
    }
}
