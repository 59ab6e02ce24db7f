/*
 * Drives the screen designer and the simulator through real WinForms controls on a shown form, and
 * checks that drops, clicks, key presses, tab switches and commands reach the screen's widget
 * models. Each test builds a project with Ui.Project and picks a screen with ScreenOf, which also
 * makes it the project's current model. It then shows a view with Ui.Show and fires protected
 * Control event methods through Raise, so the chart reacts as if a user had acted. Raise pumps the
 * message queue after every event, so queued work finishes before the next assertion. Every test
 * disposes its form at the end.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IRPresentation.UserControls;
using IRPresentation.Widget;
using IxteTor.Change;
using Xunit;
using ZalbeDor;
using ZalbeDor.Widget;

namespace Tests
{
    public class ScreenTests
    {
        /// <summary>
        /// Created on first read of Factory and then reused by every DesignView and by the tests
        /// that pass Factory directly.
        /// </summary>
        private static WidgetFactory widgetFactory;

        /// <summary>
        /// The first read builds the factory and later reads return that same instance, so all
        /// views in a test run share one WidgetFactory.
        /// </summary>
        internal static WidgetFactory Factory
        {
            get
            {
                if (widgetFactory == null)
                {
                    widgetFactory = new WidgetFactory();
                }
                return widgetFactory;
            }
        }

        /// <summary>
        /// Exposes DesignFlowControl's protected flowChart as Chart, so the tests can convert
        /// coordinates, hit-test and raise events on the chart itself.
        /// </summary>
        private class DesignView : DesignFlowControl
        {
            public DesignView(ScreenModel screen, ApplicationSettings settings)
                : base(screen, settings, Factory, Ui.GuiBuilder)
            {
            }

            public MyFlowChart Chart
            {
                get { return flowChart; }
            }
        }

        /// <summary>
        /// Looks up a non-public instance method declared on Control, such as "OnMouseDown", and
        /// invokes it with the given args; because the method is virtual, the control's own
        /// override runs. DoEvents then processes messages the handler posted before the caller
        /// asserts. A name that does not match leaves GetMethod returning null, and the Invoke call
        /// then throws.
        /// </summary>
        internal static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
            Application.DoEvents();
        }

        /// <summary>
        /// Expects the project's second top-level item to be a GroupModel whose first child is a
        /// ScreenModel; the casts throw if the layout differs. The screen is made current before
        /// any view is built on it.
        /// </summary>
        private static ScreenModel ScreenOf(ProjectModel project)
        {
            ScreenModel screen = (ScreenModel)((GroupModel)project[1])[0];
            project.CurrentModel = screen;
            return screen;
        }

        [Fact]
        public void AWidgetDroppedOnTheDesignViewIsAddedAtTheDropPointAndSizedInMillimetres()
        {
            ScreenModel screen = ScreenOf(Ui.Project());
            DesignView view = new DesignView(screen, new ApplicationSettings());
            Form form = Ui.Show(view);
            // The drag payload is a WidgetModelCollection stored in a tree Node's Tag, and the
            // Node is wrapped in a DataObject for the drop.
            WidgetModelCollection dragged = new WidgetModelCollection();
            dragged.Add(new ButtonWidgetModel());
            Crownwood.DotNetMagic.Controls.Node node = new Crownwood.DotNetMagic.Controls.Node("Button");
            node.Tag = dragged;
            // DragEventArgs carry screen coordinates, so the client point (41, 53) is converted
            // with PointToScreen, and the chart converts it back on drop.
            Point dropPoint = view.Chart.PointToScreen(new Point(41, 53));

            Raise(view.Chart, "OnDragDrop", new DragEventArgs(new DataObject(node), 0, dropPoint.X, dropPoint.Y,
                DragDropEffects.Copy, DragDropEffects.Copy));

            // Single fails unless the drop added exactly one widget to the screen.
            WidgetModel dropped = screen.WidgetModels.Cast<WidgetModel>().Single();
            // The screen receives a copy, not the instance that was dragged.
            Assert.NotSame(dragged[0], dropped);
            // The client point is converted to document units and snapped to the grid; Location
            // holds integers, so the expected point is rounded before comparing.
            PointF expected = view.Chart.AlignPointToGrid(view.Chart.ClientToDoc(new Point(41, 53)));
            Assert.Equal(Point.Round(expected), dropped.Location);
            Assert.Same(dropped, screen.CurrentWidgetModels[0]);
            // The widget's host control is found by its client location, which must equal the
            // expected document point mapped back to client pixels.
            Control host = view.Chart.Controls.OfType<Control>().Single(c => c.Bounds.Location == view.Chart.DocToClient(expected));
            float pixelsPerMm;
            // Pixels per millimetre come from the horizontal DPI: at 96 DPI that is 96 / 25.4 ≈
            // 3.78, so a widget 40 mm wide should be about 151 px. The same factor is used for the
            // height.
            using (Graphics g = view.Chart.CreateGraphics()) pixelsPerMm = g.DpiX / 25.4f;
            // A tolerance of one pixel either way absorbs rounding in the conversion.
            Assert.InRange(host.Width, dropped.Size.Width * pixelsPerMm - 1, dropped.Size.Width * pixelsPerMm + 1);
            Assert.InRange(host.Height, dropped.Size.Height * pixelsPerMm - 1, dropped.Size.Height * pixelsPerMm + 1);

            // The selection is cleared before clicking 5 px inside the host's bottom-right corner,
            // so the widget can only become selected again through hit-testing within its bounds.
            screen.CurrentWidgetModels.Clear();
            Click(view.Chart, new Point(host.Right - 5, host.Bottom - 5), 1);
            Assert.Same(dropped, screen.CurrentWidgetModels.Cast<WidgetModel>().Single());
            form.Dispose();
        }

        [Fact]
        public void FormatCommandsWorkOnTheSelectedWidgetsAndCanBeUndone()
        {
            ScreenModel screen = ScreenOf(Ui.Project());
            ButtonWidgetModel first = ModelTests.Button(20, 20, 40, 20);
            ButtonWidgetModel second = ModelTests.Button(100, 80, 40, 20);
            screen.WidgetModels.Add(first);
            screen.WidgetModels.Add(second);
            ApplicationSettings settings = new ApplicationSettings();
            DesignView view = new DesignView(screen, settings);
            Form form = Ui.Show(view);
            // The chart is focused and the queue pumped before the history is cleared, so the
            // single Undo below reverts only the alignment.
            view.Chart.Focus();
            Application.DoEvents();
            ChangeHistory.Instance.Clear();
            screen.CurrentWidgetModels.Add(first);
            screen.CurrentWidgetModels.Add(second);
            Application.DoEvents();

            // AlignLefts moves the second widget's X from 100 to the first widget's 20, and one
            // Undo puts it back to 100.
            Ui.Run("AlignLefts");
            Assert.Equal(first.Location.X, second.Location.X);
            Assert.Equal(20, second.Location.X);
            ChangeHistory.Instance.Undo();
            Assert.Equal(100, second.Location.X);

            // AddCustomWidget stores the selection in settings as a collection named "Custom 1",
            // holding two widgets that are copies, not the screen's own instances.
            Ui.Run("AddCustomWidget");
            WidgetModelCollection custom = (WidgetModelCollection)settings.CustomWidgets[0];
            Assert.Equal("Custom 1", custom.Name);
            Assert.Equal(2, custom.Count);
            Assert.NotSame(first, custom[0]);
            form.Dispose();
        }

        [Fact]
        public void TheDeleteKeyRemovesTheSelectedWidget()
        {
            ScreenModel screen = ScreenOf(Ui.Project());
            LabelWidgetModel label = new LabelWidgetModel();
            label.Location = new Point(30, 30);
            ButtonWidgetModel button = ModelTests.Button(100, 80, 40, 20);
            screen.WidgetModels.Add(label);
            screen.WidgetModels.Add(button);
            DesignView view = new DesignView(screen, new ApplicationSettings());
            Form form = Ui.Show(view);
            view.Chart.Focus();
            screen.CurrentWidgetModels.Add(label);
            Application.DoEvents();

            // With the label selected and the chart focused, Delete must remove only the label and
            // leave the button.
            Raise(view.Chart, "OnKeyDown", new KeyEventArgs(Keys.Delete));

            Assert.Same(button, screen.WidgetModels.Cast<WidgetModel>().Single());
            form.Dispose();
        }

        /// <summary>
        /// Raises a left-button press and release at a client point. When clicks is 2, it also
        /// raises OnDoubleClick and OnMouseDoubleClick between them, the order WinForms uses for
        /// the second click of a pair. Any other value only sets the Clicks count in the args.
        /// </summary>
        private static void Click(Control chart, Point p, int clicks)
        {
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, clicks, p.X, p.Y, 0);
            Raise(chart, "OnMouseDown", e);
            if (clicks == 2)
            {
                Raise(chart, "OnDoubleClick", e);
                Raise(chart, "OnMouseDoubleClick", e);
            }
            Raise(chart, "OnMouseUp", e);
        }

        [Fact]
        public void ADoubleClickedLabelOrTextboxTakesTheTextTypedIntoIt()
        {
            ScreenModel screen = ScreenOf(Ui.Project());
            LabelWidgetModel label = new LabelWidgetModel();
            label.Location = new Point(30, 30);
            TextBoxWidgetModel textbox = new TextBoxWidgetModel();
            textbox.Location = new Point(100, 80);
            screen.WidgetModels.Add(label);
            screen.WidgetModels.Add(textbox);
            DesignView view = new DesignView(screen, new ApplicationSettings());
            Form form = Ui.Show(view);

            foreach (TextBaseWidgetModel widget in new TextBaseWidgetModel[] { label, textbox })
            {
                // This point lies 5 document units inside the widget's top-left corner, mapped to
                // client pixels.
                Point p = view.Chart.DocToClient(new PointF(widget.Location.X + 5, widget.Location.Y + 5));
                // The first click selects the widget, and the double click opens an in-place
                // TextBox, which must be the only focused TextBox on the chart.
                Click(view.Chart, p, 1);
                Click(view.Chart, p, 2);
                view.Chart.Controls.OfType<TextBox>().Single(c => c.Focused).Text = "Typed";
                // A click elsewhere on the chart ends the edit, and the typed text must then be in
                // the widget model.
                Click(view.Chart, new Point(300, 200), 1);

                Assert.Equal("Typed", widget.Text);
            }
            form.Dispose();
        }

        [Fact]
        public void LeavingTheDesignTabStoresTheScreensPicture()
        {
            ScreenModel screen = ScreenOf(Ui.Project());
            ButtonWidgetModel button = ModelTests.Button(100, 100, 60, 30);
            button.BackColor = Color.Red;
            screen.WidgetModels.Add(button);
            ScreenControl control = new ScreenControl(screen, new ApplicationSettings(), Factory, Ui.GuiBuilder);
            Form form = Ui.Show(control);
            Crownwood.DotNetMagic.Controls.TabControl tabs = control.Controls.OfType<Crownwood.DotNetMagic.Controls.TabControl>().Single();

            // Switching to the "Describe" tab is what should set the screen's Interaction to
            // Specify and render its picture.
            tabs.SelectedTab = tabs.TabPages.Cast<Crownwood.DotNetMagic.Controls.TabPage>().Single(p => p.Title == "Describe");
            Application.DoEvents();

            Assert.Equal(InteractionEnum.Specify, screen.Interaction);
            Bitmap picture = (Bitmap)screen.ScreenImage;
            // Document x 105 is scaled by picture width over screen width; for example, an 800 px
            // picture of a 400-unit screen gives 210. The same value is used for y, so the sampled
            // point corresponds to (105, 105), just inside the red button.
            int inside = (int)(105f * picture.Width / screen.ScreenProperties.ScreenSize.Width);
            Color pixel = picture.GetPixel(inside, inside);
            // The test accepts any strongly red pixel (R above 200, G below 80), and the failure
            // message prints the colour.
            Assert.True(pixel.R > 200 && pixel.G < 80, pixel.ToString());
            form.Dispose();
        }

        [Fact]
        public void ClickingAButtonInTheSimulationJumpsToItsScreen()
        {
            ProjectModel project = Ui.Project();
            ScreenModel screen = ScreenOf(project);
            // The second screen of the same group is the jump target for both the button and the
            // first tab.
            ScreenModel target = (ScreenModel)((GroupModel)project[1])[1];
            ButtonWidgetModel button = ModelTests.Button(20, 20, 60, 25);
            button.Text = "Next";
            button.JumpTo = target.Name;
            screen.WidgetModels.Add(button);
            TabWidgetModel tab = new TabWidgetModel();
            tab.Location = new Point(20, 60);
            tab.Size = new Size(250, 40);
            tab.TabItems[0].JumpTo = target.Name;
            tab.FocusedTabIndex = 2; // scrolled to before the box was widened
            screen.WidgetModels.Add(tab);
            SimulateFlowControl view = new SimulateFlowControl(screen, new ApplicationSettings(), Factory, Ui.GuiBuilder);
            Form form = Ui.Show(view);

            // The simulator's first child holds live WinForms Buttons; the one captioned "Next" is
            // clicked.
            Button live = view.Controls[0].Controls.OfType<Button>().Single(b => b.Text == "Next");
            live.PerformClick();
            Assert.Same(target, project.CurrentModel);

            // All tabs fit, so the first drawn tab is the first one.
            project.CurrentModel = screen;
            MyFlowChart chart = (MyFlowChart)view.Controls[0];
            // Refresh paints the chart synchronously, so the press is tested against freshly drawn
            // tabs.
            chart.Refresh();
            // Document point (21, 61) is one unit inside the tab widget's corner at (20, 60), over
            // the first tab, whose JumpTo is the target.
            Point press = chart.DocToClient(new PointF(21, 61));
            Raise(chart, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, press.X, press.Y, 0));
            Raise(chart, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, press.X, press.Y, 0));
            Assert.Same(target, project.CurrentModel);
            form.Dispose();
        }
    }
}
