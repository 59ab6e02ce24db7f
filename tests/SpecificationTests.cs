/*
 * Checks three areas: the command plumbing shared by the menu and toolbar, serial number
 * validation, and the specification tree. In the command test, CommandConnectors supply run and
 * update delegates, and UpdateCommands pushes the Enabled and Checked states those delegates set
 * onto the menu items and toolbar buttons. The tree test walks a RequirementsControl through
 * adding, renaming, deleting, copying, cutting and pasting models. It fires commands with Ui.Run
 * and answers the confirmation dialogs in advance with Ui.Answer. MenuItem and NodeFor search
 * depth-first and return the first match or null.
 */
using System;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using CommandManagement;
using Crownwood.DotNetMagic.Controls;
using IRPresentation;
using IRPresentation.CommandManagement;
using IRPresentation.Dialog;
using IRPresentation.UserControls;
using IxteTor.Change;
using Xunit;
using ZalbeDor;

namespace Tests
{
    public class SpecificationTests
    {
        /// <summary>
        /// Searches depth-first through nested drop-downs and skips entries that are not menu
        /// items, such as separators. Text is compared exactly, so callers must include the "&amp;"
        /// mnemonic marker. Returns null when nothing matches.
        /// </summary>
        private static ToolStripMenuItem MenuItem(ToolStripItemCollection items, string text)
        {
            foreach (ToolStripItem item in items)
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem == null)
                {
                    continue;
                }
                if (menuItem.Text == text)
                {
                    return menuItem;
                }
                ToolStripMenuItem found = MenuItem(menuItem.DropDownItems, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Single throws unless exactly one toolbar button has this tooltip.
        /// </summary>
        private static ToolStripButton ToolButton(string tooltip)
        {
            return Ui.ToolBar.Items.OfType<ToolStripButton>().Single(b => b.ToolTipText == tooltip);
        }

        [Fact]
        public void MenuItemAndToolbarButtonRunTheConnectedHandlerAndShowItsState()
        {
            // The result is discarded; the call only forces Ui.GuiBuilder to be evaluated before
            // any commands are connected.
            Ui.GuiBuilder.ToString();
            int runs = 0;
            bool enabled = true;
            // Both run delegates add to the same counter. Bold's update delegate reads enabled on
            // every UpdateCommands, so changing enabled later flips both Enabled and Checked.
            CommandConnector[] connectors = {
                new CommandConnector("Bold", delegate { runs++; },
                    delegate(Command cmd) { cmd.Enabled = enabled; cmd.Checked = enabled; }),
                new CommandConnector("ViewToolbar", delegate { runs++; },
                    delegate(Command cmd) { cmd.Checked = true; }) };
            CommandConnector.StartHandlingAllCommands(connectors);
            // Command state reaches the menu and toolbar only when UpdateCommands runs, so it is
            // called again after every change of state below.
            CommandManager.Instance.UpdateCommands();

            ToolStripMenuItem boldItem = MenuItem(Ui.Menu.Items, "&Bold");
            ToolStripButton boldButton = ToolButton("Makes the selected text bold");
            Assert.True(boldButton.Checked);
            Assert.True(MenuItem(Ui.Menu.Items, "&Toolbar").Checked);
            boldItem.PerformClick();
            boldButton.PerformClick();
            // One click on the menu item and one on the toolbar button run the same Bold handler,
            // which gives 2.
            Assert.Equal(2, runs);

            enabled = false;
            CommandManager.Instance.UpdateCommands();
            Assert.False(boldItem.Enabled);
            Assert.False(boldButton.Enabled);
            Assert.False(boldButton.Checked);

            // After the connectors are removed, nothing updates ViewToolbar, so the next update
            // leaves its menu item disabled.
            CommandConnector.StopHandlingAllCommands(connectors);
            CommandManager.Instance.UpdateCommands();
            Assert.False(MenuItem(Ui.Menu.Items, "&Toolbar").Enabled);
        }

        [Fact]
        public void InvalidSerialNumbersAreRefused()
        {
            // Null, a short string and two 16-character strings must all fail IsValid. The
            // constructor, for its part, throws a SecurityException on bad input instead of
            // returning an object.
            Assert.False(SerialNumber.IsValid(null));
            Assert.False(SerialNumber.IsValid("0123"));
            Assert.False(SerialNumber.IsValid("0123456789ABCDEF"));
            Assert.False(SerialNumber.IsValid("XYZ3456789ABCDEF"));
            Assert.Throws<SecurityException>(() => new SerialNumber("FFFFFFFFFFFFFFFFFF"));
        }

        private static TreeControl TreeOf(RequirementsControl control)
        {
            return control.Controls.OfType<TreeControl>().Single();
        }

        /// <summary>
        /// Searches depth-first through all levels and matches a node's Tag to the model by
        /// reference; returns null if no node holds it.
        /// </summary>
        private static Node NodeFor(NodeCollection nodes, BaseModel model)
        {
            foreach (Node node in nodes)
            {
                if (node.Tag == model)
                {
                    return node;
                }
                Node found = NodeFor(node.Nodes, model);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        [Fact]
        public void SpecificationTreeAddsRenamesDeletesCopiesAndMovesModels()
        {
            ProjectModel project = Ui.Project();
            RequirementsControl control = new RequirementsControl(new ApplicationSettings(), Ui.GuiBuilder);
            Form form = Ui.Show(control);
            TreeControl tree = TreeOf(control);
            tree.Focus();
            Application.DoEvents();

            // With no project loaded the tree's commands are off.
            CommandManager.Instance.UpdateCommands();
            // With no project assigned yet, the tree's Copy command is disabled.
            Assert.False(CommandManager.Instance.Commands["Copy"].Enabled);
            // Assigning the project fills the tree from its models.
            control.ProjectModel = project;
            SimpleTextModel overview = (SimpleTextModel)project[0];
            GroupModel screens = (GroupModel)project[1];
            ScreenModel screen1 = (ScreenModel)screens[0];

            // Selecting a node makes its model the current one.
            tree.SelectedNode = NodeFor(tree.Nodes, overview);
            Assert.Same(overview, project.CurrentModel);

            // A screen child and a section sibling appear in the tree.
            ScreenModel child = new ScreenModel("Screen 1");
            // A third argument of true adds the new model as a child of overview, and false adds
            // it as a sibling placed after it. That is why the glossary lands at project[1] and
            // pushes later top-level items down by one.
            project.AddModel(overview, child, true);
            SimpleTextModel sibling = new SimpleTextModel("Glossary");
            project.AddModel(overview, sibling, false);
            // The new child's node shows "Screen 1 1", not the "Screen 1" it was given, which is
            // the same unique form the pasted copy gets below.
            Assert.Equal("Screen 1 1", NodeFor(tree.Nodes, child).Text);
            Assert.Same(sibling, project[1]);
            Assert.NotNull(NodeFor(tree.Nodes, sibling));

            // Rename through the label editor.
            tree.SelectedNode = NodeFor(tree.Nodes, sibling);
            Ui.Run("Rename");
            TreeView view = tree.Controls.OfType<TreeView>().Single();
            // The padded entry checks that surrounding spaces are trimmed, so the model and the
            // node both end up named "Terms".
            view.Controls.OfType<TextBox>().Single().Text = "  Terms  ";
            // EndEdit(false) commits the label edit instead of cancelling it.
            view.SelectedNode.EndEdit(false);
            Application.DoEvents();
            Assert.Equal("Terms", sibling.Name);
            Assert.Equal("Terms", NodeFor(tree.Nodes, sibling).Text);

            // Delete asks first.
            tree.SelectedNode = NodeFor(tree.Nodes, child);
            // The answer is queued before the command runs, so the confirmation dialog Delete
            // opens is accepted at once.
            Ui.Answer(DialogResult.Yes);
            Ui.Run("Delete");
            // The deleted screen was overview's only child, so overview is left empty.
            Assert.Empty(overview);
            Assert.Null(NodeFor(tree.Nodes, child));

            // Copy and paste a screen beside itself: the copy gets a unique name.
            tree.SelectedNode = NodeFor(tree.Nodes, screen1);
            Ui.Run("Copy");
            Ui.Run("Paste");
            // The copy is pasted beside the original, which grows the group from 2 to 3 screens
            // with the copy at index 1.
            Assert.Equal(3, screens.Count);
            Assert.Equal("Screen 1 1", screens[1].Name);
            Assert.NotSame(screen1, screens[1]);

            // Cut a section and paste it, with its text, as a child of another.
            SimpleTextModel appendix = (SimpleTextModel)project[3];
            sibling.RichText = @"{\rtf1 Terms text}";
            tree.SelectedNode = NodeFor(tree.Nodes, sibling);
            Ui.Answer(DialogResult.Yes);
            Ui.Run("Cut");
            // Cut takes the section out of the project at once, before any paste.
            Assert.Equal(-1, project.IndexOf(sibling));
            tree.SelectedNode = NodeFor(tree.Nodes, appendix);
            // Pasting opens a PasteOptionsDialog, and this answer accepts it with its default
            // choice.
            Ui.Answer(delegate(Form dialog) { ((PasteOptionsDialog)dialog).AcceptButton.PerformClick(); });
            Ui.Run("Paste");
            // The pasted section keeps its name and its RTF text and becomes the appendix's first
            // child.
            Assert.Equal("Terms", appendix[0].Name);
            Assert.Equal(@"{\rtf1 Terms text}", ((SimpleTextModel)appendix[0]).RichText);
            Assert.NotNull(NodeFor(tree.Nodes, appendix[0]));

            // Once disposed, the tree no longer follows the project.
            form.Dispose();
            // After the form is disposed, models added to the project no longer appear in the
            // tree.
            SimpleTextModel late = new SimpleTextModel("Late");
            project.AddModel(appendix, late, true);
            Assert.Null(NodeFor(tree.Nodes, late));
        }
    }
}
