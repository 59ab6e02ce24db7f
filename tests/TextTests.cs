/*
 * Exercises the rich text editor (MyTern) inside the section, screen-description and details
 * controls, plus the properties grid. Text reads the whole document by selecting all, reading and
 * then deselecting. TypeAfter places the caret after a substring and feeds characters through
 * OnKeyPress, and EditorOf finds the first editor nested in a control. Edits reach the models only
 * when the control's UpdateModelData is called.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IRPresentation.UserControls;
using IxteTor.Change;
using Xunit;
using ZalbeDor;
using ZalbeDor.Widget;

namespace Tests
{
    public class TextTests
    {
        /// <summary>
        /// The whole document, one character per position, hidden text included.
        /// </summary>
        private static string Text(MyTern tern)
        {
            // Any earlier selection is replaced and then cleared, so callers cannot rely on it
            // afterwards.
            tern.SelectAll();
            string text = tern.TerGetTextSel();
            tern.DeselectTerText(false);
            return text;
        }

        /// <summary>
        /// Puts the caret just after the text, as a click there does, and types the keys.
        /// </summary>
        private static void TypeAfter(MyTern tern, string after, string keys)
        {
            // With an empty string, IndexOf returns 0 and the caret goes to the start of the
            // document. If the text is missing, IndexOf gives -1, so the position becomes
            // after.Length - 1.
            int position = Text(tern).IndexOf(after) + after.Length;
            tern.Focus();
            tern.SetTerCursorPos(position, -1, false);
            foreach (char key in keys)
            {
                ScreenTests.Raise(tern, "OnKeyPress", new KeyPressEventArgs(key));
            }
        }

        /// <summary>
        /// Searches depth-first and returns the control itself or its first nested MyTern, or null
        /// if there is none.
        /// </summary>
        private static MyTern EditorOf(Control control)
        {
            if (control is MyTern)
            {
                return (MyTern)control;
            }
            foreach (Control child in control.Controls)
            {
                MyTern tern = EditorOf(child);
                if (tern != null)
                {
                    return tern;
                }
            }
            return null;
        }

        [Fact]
        public void TextTypedInASectionIsKeptInItsModelAndShownAgain()
        {
            ProjectModel project = Ui.Project();
            SimpleTextModel overview = (SimpleTextModel)project[0];
            ApplicationSettings settings = new ApplicationSettings();
            SimpleTextControl control = new SimpleTextControl(overview, settings);
            Form form = Ui.Show(control);
            MyTern tern = EditorOf(control);
            Assert.Contains("Overview", Text(tern));

            // "Goals" is typed just after the "<Body1>" marker; UpdateModelData then writes the
            // editor contents into overview.RichText.
            TypeAfter(tern, "<Body1>", "Goals");
            control.UpdateModelData();
            Assert.Contains("Goals", overview.RichText);

            // A second control on the same model must show the stored text, proving it was saved
            // and not just displayed.
            SimpleTextControl reopened = new SimpleTextControl(overview, settings);
            Form reopenedForm = Ui.Show(reopened);
            Assert.Contains("Goals", Text(EditorOf(reopened)));

            string exported = Path.Combine(Path.GetTempPath(), "Overview.rtf");
            // The export writes to a fixed name in the temp folder, and the file must start like
            // RTF and contain the typed word.
            reopened.ExportTo(exported);
            string rtf = File.ReadAllText(exported);
            Assert.StartsWith(@"{\rtf", rtf);
            Assert.Contains("Goals", rtf);
            reopenedForm.Dispose();
            form.Dispose();
        }

        [Fact]
        public void TextTypedAfterAClickBelowASectionsTextIsRefused()
        {
            SimpleTextModel overview = (SimpleTextModel)Ui.Project()[0];
            SimpleTextControl control = new SimpleTextControl(overview, new ApplicationSettings());
            Form form = Ui.Show(control);
            MyTern tern = EditorOf(control);
            string text = Text(tern);

            // The click lands near the bottom-right of the editor, below the section's text, so
            // the keys typed afterwards must leave the document unchanged.
            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, tern.ClientSize.Width - 30,
                tern.ClientSize.Height - 10, 0);
            ScreenTests.Raise(tern, "OnMouseDown", click);
            ScreenTests.Raise(tern, "OnMouseUp", click);
            foreach (char key in "Alpha")
            {
                ScreenTests.Raise(tern, "OnKeyPress", new KeyPressEventArgs(key));
            }

            Assert.Equal(text, Text(tern));
            form.Dispose();
        }

        [Fact]
        public void TheDescribeDocumentListsWidgetDescriptionsAndWritesEditsBack()
        {
            ProjectModel project = Ui.Project();
            ScreenModel screen = (ScreenModel)((GroupModel)project[1])[0];
            ButtonWidgetModel button = ModelTests.Button(20, 20, 60, 25);
            button.FieldModels["Description"].Value = "Saves";
            screen.WidgetModels.Add(button);
            ScreenTextControl control = new ScreenTextControl(screen, new ApplicationSettings());
            Form form = Ui.Show(control);
            MyTern tern = EditorOf(control);
            Assert.Contains("Saves", Text(tern));

            // One edit goes after the widget description and one after the screen-description
            // marker. UpdateModelData must then split them back into the widget's field and the
            // screen's RTF.
            TypeAfter(tern, "Saves", " the form");
            TypeAfter(tern, "<ScreenDescriptionRTF1>", "Order entry. ");
            control.UpdateModelData();

            Assert.Contains("Saves the form", (string)button.FieldModels["Description"].Value);
            Assert.Contains("Order entry.", screen.ScreenDescriptionRTF);
            form.Dispose();
        }

        [Fact]
        public void TheDetailsPanelWritesTheSelectedWidgetsDescription()
        {
            ProjectModel project = Ui.Project();
            ScreenModel screen = (ScreenModel)project.CurrentModel;
            LabelWidgetModel label = new LabelWidgetModel();
            screen.WidgetModels.Add(label);
            screen.CurrentWidgetModels.Add(label);
            FieldControl control = new FieldControl(new ApplicationSettings());
            Form form = Ui.Show(control);
            control.ProjectModel = project;
            MyTern tern = EditorOf(control);
            Assert.True(tern.Enabled);

            // An empty search string puts the caret at position 0, the start of the empty
            // description.
            TypeAfter(tern, "", "Shows the total");
            control.UpdateModelData();

            Assert.Contains("Shows the total", (string)label.FieldModels["Description"].Value);
            // Setting a description is expected to mark the label as having a footnote.
            Assert.True(label.HasFootnote);
            form.Dispose();
        }

        [Fact]
        public void APropertyEditedInThePropertiesPanelChangesTheWidgetAndCanBeUndone()
        {
            ProjectModel project = Ui.Project();
            ScreenModel screen = (ScreenModel)project.CurrentModel;
            ButtonWidgetModel button = ModelTests.Button(20, 20, 60, 25);
            screen.WidgetModels.Add(button);
            screen.CurrentWidgetModels.Add(button);
            PropertiesControl control = new PropertiesControl(new ApplicationSettings());
            Form form = Ui.Show(control);
            control.ProjectModel = project;
            PropertyGrid grid = control.Controls.OfType<PropertyGrid>().Single();
            Assert.True(grid.Enabled);
            ChangeHistory.Instance.Clear();

            // Walks up from the selected item to the grid's root.
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            // Properties sit two levels below the root, under categories; Single requires exactly
            // one property labelled "Text".
            GridItem text = root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>())
                .Single(item => item.Label == "Text");
            // Setting the value through the descriptor takes the same path as an edit in the grid,
            // so it records a change that Undo reverses, restoring the previous "Button".
            text.PropertyDescriptor.SetValue(grid.SelectedObject, "Sign up");

            Assert.Equal("Sign up", button.Text);
            ChangeHistory.Instance.Undo();
            Assert.Equal("Button", button.Text);
            form.Dispose();
        }
    }
}
