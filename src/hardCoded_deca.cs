using System.IO;
using Daltara.Halo_2.Map;

/// <summary>
/// Builds the layout of a deca tag. A deca tag is 172 bytes with no reflexives and no string ids;
/// its two tag references are 8 bytes each, the class and then the ident.
/// </summary>
public class hardCoded_deca
{
    public Meta meta;
    public HardCodedLayout layout;

    public hardCoded_deca(Meta m, bool Idents, bool Strings)
    {
        meta = m;
        layout = new HardCodedLayout();
        LoadTagData(Idents, Strings);
    }

    private void LoadTagData(bool Idents, bool Strings)
    {
        FileStream fs = new FileStream(meta.map.FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
        BinaryReader br = new BinaryReader(fs);
        try
        {
            if (Idents)
            {
                // The next decal in the chain is referenced at +8 and the bitmap at +136, so their
                // idents sit at +12 and +140.
                br.BaseStream.Position = meta.Offset + 12;
                layout.Idents.Add(new HardCodedLayout.Ident("Next Decal In Chain", (int)br.BaseStream.Position, br.ReadInt32(), meta.map));
                br.BaseStream.Position = meta.Offset + 140;
                layout.Idents.Add(new HardCodedLayout.Ident("Bitmap", (int)br.BaseStream.Position, br.ReadInt32(), meta.map));
            }
        }
        finally
        {
            br.Close();
            fs.Close();
        }
    }
}
