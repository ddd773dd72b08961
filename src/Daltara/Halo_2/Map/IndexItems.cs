using System;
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

    }
}
