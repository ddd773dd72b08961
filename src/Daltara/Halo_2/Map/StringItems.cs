namespace Daltara.Halo_2.Map
{
    public class StringItems
    {
        public int StringTableSize;
        public string[] Name;
        public int[] Offset;

        
    }
}
