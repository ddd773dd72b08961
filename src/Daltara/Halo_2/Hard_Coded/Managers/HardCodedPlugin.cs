/*
 * Chooses a layout loader from the tag's meta.Class and keeps the layout it produces. The tag and
 * the Idents and Strings flags go unchanged to the matching hardCoded_ class, and that object's
 * layout is stored in metaAttributes.
 */
using Daltara.Halo_2.Map;

namespace Daltara.Halo_2.Hard_Coded.Managers
{
    public class HardCodedPlugin
    {
        public Meta meta;
        public HardCodedLayout metaAttributes;

        public HardCodedPlugin(Meta m, bool Idents, bool Strings)
        {
            meta = m;

            switch (meta.Class)
            {
                case "deca":
                hardCoded_deca decal = new hardCoded_deca(meta, Idents, Strings);
                metaAttributes = decal.layout;
                break;

                case "effe":
                hardCoded_effe effect = new hardCoded_effe(meta, Idents, Strings);
                metaAttributes = effect.layout;
                break;

                case "prt3":
                hardCoded_prt3 particle = new hardCoded_prt3(meta, Idents, Strings);
                metaAttributes = particle.layout;
                break;
            }

            // Any class other than deca, effe or prt3 leaves metaAttributes null, so the user sees
            // this message and the object keeps a null layout.
            if (metaAttributes == null)
                System.Windows.Forms.MessageBox.Show("Error. No Layout could be found for this tagclass.");
        }
    }
}
