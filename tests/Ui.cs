using System;
using System.Windows.Forms;
using CommandManagement;
using Crownwood.DotNetMagic.Common;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Menus;
using IRPresentation.CommandManagement;
using Xunit;
using ZalbeDor;

namespace Tests
{
    /// <summary>
    /// What the main window sets up for its views, without the main window: the commands of the
    /// main menu and toolbar, and forms that host a view.
    /// </summary>
    internal static class Ui
    {
        private static GuiBuilder guiBuilder;
        public static MenuControl Menu;
        public static ToolControl ToolBar;

        public static GuiBuilder GuiBuilder
        {
            get
            {
                if (guiBuilder == null)
                {
                    guiBuilder = new GuiBuilder(VisualStyle.Office2003);
                    Menu = new MenuControl();
                    guiBuilder.BuildMainMenu(Menu);
                    ToolBar = new ToolControl();
                    guiBuilder.BuildMainToolbar(ToolBar);
                }
                return guiBuilder;
            }
        }

        public static Form Show(Control control)
        {
            GuiBuilder.ToString();
            Form form = new Form();
            form.ClientSize = new System.Drawing.Size(800, 600);
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Runs a command as its menu item does, once its update handler has enabled it.
        /// </summary>
        public static void Run(string commandName)
        {
            CommandManager.Instance.UpdateCommands();
            Command command = CommandManager.Instance.Commands[commandName];
            Assert.True(command.Enabled, commandName + " is disabled");
            command.Execute();
            Application.DoEvents();
        }

        public static ProjectModel Project()
        {
            ProjectModel project = new ProjectModel();
            ScreenModelConverter.ProjectModel = project;
            return project;
        }

        /// <summary>
        /// Runs the action on the next modal dialog once it is open, as a user answering it.
        /// </summary>
        public static void Answer(Action<Form> action)
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Modal)
                    {
                        timer.Stop();
                        timer.Dispose();
                        action(form);
                        return;
                    }
                }
            };
            timer.Start();
        }

        public static void Answer(DialogResult result)
        {
            Answer(delegate(Form dialog) { dialog.DialogResult = result; });
        }
    }
}
