/*
 * Opens a map given at start or picked from the File menu, lists its tags under their classes in
 * the tree, and writes results into the read-only text box. Selecting a node turns its int Tag
 * into selectedMeta, which the Tag menu's raw extraction and layout listing then act on. Refresh
 * rereads the open map and rebuilds the tree, and the map locations are edited directly on the
 * application settings.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Daltara.Halo_2.Map;
using Daltara.Halo_2.Hard_Coded.Managers;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// The main window: the open map's tags in a tree, the results in a text box, and a menu for
    /// what can be done with the map and the selected tag.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Null until a map opens, and the Sign and Refresh handlers return early while it is. A
        /// failed open leaves the previous map in place.
        /// </summary>
        private HaloMap map;
        /// <summary>
        /// Null when nothing or a class node is selected, and cleared whenever the tree is rebuilt.
        /// </summary>
        private Meta selectedMeta;
        private TreeView treeView1 = new TreeView();
        private TextBox textBox1 = new TextBox();
        private MenuStrip menuStrip1 = new MenuStrip();
        private ToolStripItem extractRawToolStripMenuItem;

        public Form1(string mapFile)
        {
            Text = "WindowsFormsApplication1";
            Size = new System.Drawing.Size(800, 600);
            treeView1.Dock = DockStyle.Left;
            treeView1.Width = 300;
            treeView1.AfterSelect += treeView1_AfterSelect;
            textBox1.Dock = DockStyle.Fill;
            textBox1.Multiline = true;
            textBox1.ReadOnly = true;
            textBox1.ScrollBars = ScrollBars.Both;

            ToolStripMenuItem fileToolStripMenuItem = new ToolStripMenuItem("&File");
            fileToolStripMenuItem.DropDownItems.Add("&Open...", null, openToolStripMenuItem_Click);
            fileToolStripMenuItem.DropDownItems.Add("&Sign", null, signToolStripMenuItem_Click);
            fileToolStripMenuItem.DropDownItems.Add("&Refresh", null, refreshToolStripMenuItem_Click);
            fileToolStripMenuItem.DropDownItems.Add("Map &locations...", null, mapLocationsToolStripMenuItem_Click);
            ToolStripMenuItem tagToolStripMenuItem = new ToolStripMenuItem("&Tag");
            extractRawToolStripMenuItem = tagToolStripMenuItem.DropDownItems.Add("&Extract raw...", null, extractRawToolStripMenuItem_Click);
            // Enabled only while a tag with raw data is selected, which is what lets its click
            // handler use selectedMeta without a null check.
            extractRawToolStripMenuItem.Enabled = false;
            tagToolStripMenuItem.DropDownItems.Add("Show &layout", null, showLayoutToolStripMenuItem_Click);
            menuStrip1.Items.Add(fileToolStripMenuItem);
            menuStrip1.Items.Add(tagToolStripMenuItem);

            // Docked controls are laid out from the last added back to the first, so the menu
            // takes the top, the tree the left edge and the text box the rest.
            Controls.Add(textBox1);
            Controls.Add(treeView1);
            Controls.Add(menuStrip1);
            MainMenuStrip = menuStrip1;

            if (mapFile != null)
                OpenMap(mapFile);
        }

        private void OpenMap(string mapFile)
        {
            // A map that cannot be read, as when a shared map that it needs is missing, is not
            // opened, and the window keeps what it had.
            try
            {
                // True loads the metas, which makes every tree node carry the int Tag that
                // treeView1_AfterSelect casts.
                map = new HaloMap(mapFile, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            // Reached only when the map was read, so otherwise the title and tree keep showing the
            // old map.
            Text = "WindowsFormsApplication1 - " + mapFile;
            FillTree();
        }

        private void FillTree()
        {
            map.PopulateTreeView(treeView1);
            // Any earlier selection indexes the old metalist, so it is dropped together with the
            // menu item.
            selectedMeta = null;
            extractRawToolStripMenuItem.Enabled = false;
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Class nodes carry -1 and select no tag.
            int tag = (int)e.Node.Tag;
            // A tag node's Tag is its metalist index. Selecting a bitm tag with raw enables
            // extraction, and selecting a deca tag does not.
            selectedMeta = tag == -1 ? null : map.metalist[tag];
            extractRawToolStripMenuItem.Enabled = selectedMeta != null && selectedMeta.hasRawData;
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Map files (*.map)|*.map";
            if (ofd.ShowDialog(this) == DialogResult.OK)
                OpenMap(ofd.FileName);
        }

        private void signToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (map == null)
                return;
            map.Sign();
            // X8 prints the signature that Sign stored in the header as eight upper-case hex
            // digits.
            textBox1.Text = "Signature: " + map.mh.mapSignature.ToString("X8");
        }

        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (map == null)
                return;
            map.Refresh();
            // The reread map may carry other names, so the tree is rebuilt and the selection
            // dropped.
            FillTree();
        }

        private void mapLocationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Form locations = new Form();
            locations.Text = "Map locations";
            PropertyGrid grid = new PropertyGrid();
            grid.Dock = DockStyle.Fill;
            // The grid edits the settings object itself, so every change lands there as it is
            // made.
            grid.SelectedObject = Properties.Settings.Default;
            locations.Controls.Add(grid);
            locations.ShowDialog(this);
            // Saved however the dialog was closed, because it offers no cancel.
            Properties.Settings.Default.Save();
        }

        private void extractRawToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Raw data (*.raw)|*.raw";
            // ExtractToFile appends .raw and .raw.xml itself, so the chosen extension is stripped
            // first: blood.raw becomes blood, which writes blood.raw and blood.raw.xml.
            if (sfd.ShowDialog(this) == DialogResult.OK)
                selectedMeta.Raw.ExtractToFile(Path.ChangeExtension(sfd.FileName, null), selectedMeta);
        }

        private void showLayoutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (selectedMeta == null)
                return;
            // Both flags true ask for idents and string ids as well as reflexives. With them
            // false, those two lists stay empty.
            HardCodedPlugin plugin = new HardCodedPlugin(selectedMeta, true, true);
            // Without a layout, the text box keeps its previous text.
            if (plugin.metaAttributes == null)
                return;
            StringBuilder sb = new StringBuilder();
            // One line per entry: reflexives first, then idents, then string ids. An ident whose
            // tag was not found prints an empty class and name.
            foreach (HardCodedLayout.Reflexive r in plugin.metaAttributes.Reflexives)
                sb.AppendLine("Reflexive " + r.Name + ": count " + r.ChunkCount + ", offset " + r.Offset + ", chunk size " + r.ChunkSize);
            foreach (HardCodedLayout.Ident i in plugin.metaAttributes.Idents)
                sb.AppendLine("Ident " + i.Name + ": offset " + i.Offset + ", " + i.TagClass + " " + i.TagName);
            foreach (HardCodedLayout.StringID s in plugin.metaAttributes.StringIDs)
                sb.AppendLine("String id " + s.Name + ": offset " + s.Offset + ", " + s.Text);
            textBox1.Text = sb.ToString();
        }
    }
}
