/*
 * Drive the main window through its constructor, tree selection and Tag menu against a freshly
 * written test map. They check the tree, the title and the layout text.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class Form1Tests
    {
        [Fact]
        public void TheWindowOpensTheMapGivenAtStartIntoItsTree()
        {
            using (TestMap t = new TestMap())
            using (Form1 form = new Form1(t.MapPath))
            {
                TreeView tree = form.Controls.OfType<TreeView>().Single();

                // The root nodes are the distinct classes in ordinal order, so the two deca tags
                // share one node.
                Assert.Equal(TestMap.Classes.Distinct().OrderBy(c => c, StringComparer.Ordinal), tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(TestMap.Names[TestMap.Prt3], tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "prt3").Nodes[0].Text);
            }
        }

        [Fact]
        public void AMapWhoseSharedMapIsMissingIsNotOpenedAndTheWindowStays()
        {
            using (TestMap t = new TestMap())
            {
                // The map then cannot be read. ClosingMessageBoxes closes the message box the
                // window shows.
                Properties.Settings.Default.SharedLocation = "";
                Form1 form = null;
                TestMap.ClosingMessageBoxes(() => form = new Form1(t.MapPath));

                Assert.Empty(form.Controls.OfType<TreeView>().Single().Nodes);
                // The title is changed only after a successful open.
                Assert.Equal("WindowsFormsApplication1", form.Text);
                form.Dispose();
            }
        }

        [Fact]
        public void ShowLayoutOfTheSelectedDecalListsItsIdents()
        {
            using (TestMap t = new TestMap())
            using (Form1 form = new Form1(t.MapPath))
            {
                // Showing the form creates the tree's handle, so setting SelectedNode raises
                // AfterSelect.
                form.Show();
                TreeView tree = form.Controls.OfType<TreeView>().Single();
                ToolStripMenuItem tag = (ToolStripMenuItem)form.MainMenuStrip.Items[1];
                TreeNode decals = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "deca");

                // Items[1] is the Tag menu: entry 0 extracts raw and entry 1 shows the layout. The
                // bitmap has raw, the class node selects no tag, and the decal has no raw.
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "bitm").Nodes[0];
                Assert.True(tag.DropDownItems[0].Enabled);
                tree.SelectedNode = decals;
                Assert.False(tag.DropDownItems[0].Enabled);
                tree.SelectedNode = decals.Nodes.Cast<TreeNode>().Single(n => n.Text == TestMap.Names[TestMap.Deca]);
                Assert.False(tag.DropDownItems[0].Enabled);
                tag.DropDownItems[1].PerformClick();

                string text = form.Controls.OfType<TextBox>().Single().Text;
                // The next-decal ident holds -1, so only its offset is checked.
                Assert.Contains("Ident Next Decal In Chain: offset " + (t.Offset[TestMap.Deca] + 12), text);
                Assert.Contains("offset " + (t.Offset[TestMap.Deca] + 140) + ", bitm " + TestMap.Names[TestMap.Bitm], text);
            }
        }
    }
}
