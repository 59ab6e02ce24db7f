using System;
using Crownwood.DotNetMagic.Common;
using ZalbeDor;
using IRPresentation.CommandManagement;
using IRPresentation.Widget;

namespace IRPresentation
{
    /// <summary>
    /// The constructor half of MainForm.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>
        /// Builds the window after the expiry warning and the licence check; when the check
        /// refuses, the program ends without showing it.
        /// </summary>
        public MainForm(string[] args)
        {
            InitializeComponent();
            titleTemplate = Text;

            applicationSettings = ApplicationSettings.Load();
            securityManager = new SecurityManager();
            CheckExpiration();
            if (!CheckAuthorization())
            {
                Environment.Exit(0);
            }

            visualStyle = VisualStyle.Office2003;
            widgetFactory = new WidgetFactory();
            guiBuilder = new GuiBuilder(visualStyle);
            CreateDockingManager();
            CreateMenu();
            guiBuilder.BuildMainToolbar(toolBar);

            LoadApplicationSettingsChangeHandler();
            LoadBackUpFiles();
            LoadStartupProject(args);
            timerBackUp.Enabled = true;
            timerBackUp.Interval = applicationSettings.AutoBackUp * 60 * 1000;
        }
    }
}
