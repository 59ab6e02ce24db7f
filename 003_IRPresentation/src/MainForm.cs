/*
 * This is the main window of the specification editor. It hosts four docked panels and a central
 * panel that shows one editor view for the project's current node, and it wires named menu
 * commands to handlers. A project is installed through SetProjectModel, which hands it to every
 * docked BaseControl, builds the matching central view and subscribes to the model's change
 * events. Each change sets two dirty flags: saving clears one and the backup timer clears the
 * other. New, Open, Tutorial and window closing all pass through UserWantsToCloseProject, which
 * may prompt to save and then deletes the backup and stops the timer. Licensing checks, the
 * expiration warning and recovery of leftover backup files also live here.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using CommandManagement;
using Crownwood.DotNetMagic.Common;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Docking;
using Crownwood.DotNetMagic.Menus;
using ZalbeDor;
using IRPresentation.CommandManagement;
using IRPresentation.Dialog;
using IRPresentation.UserControls;
using IRPresentation.Widget;
using IxteTor;
using IxteTor.Change;

namespace IRPresentation
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// DockingManager form names.
        /// </summary>
        private const string requirementsName = "Specification";
        /// <summary>
        /// Titles under which the docked contents are registered; the same strings are used later
        /// to look contents up for toggling visibility and for the checked state of the View menu
        /// items.
        /// </summary>
        private const string widgetsName = "Widgets";
        private const string propertiesName = "Properties";
        private const string fieldsName = "Details";
        
        /// <summary>
        /// Main entry point.
        /// </summary>
        public static void Run(string[] args)
        {
            // An exception that escapes the message loop lands here and its full text, including
            // the stack trace, is shown in a CrashError dialog; Run then returns normally instead
            // of rethrowing.
            try
            {
                Application.Run(new MainForm(args));
            }
            catch (Exception ex)
            {
                CrashError error = new CrashError(ex.ToString());
                error.ShowDialog();
            }
        }

        /// <summary>
        /// CheckExpiration compares the current local time against this date; passing it only
        /// produces a warning and the program keeps running.
        /// </summary>
        private readonly
            DateTime expirationDate = new DateTime(2006,9,01);
        
        /// <summary>
        /// Always false here; its only use is being passed to the About dialog.
        /// </summary>
        private static Boolean Prerelease
        { 
            get { return false; }
        }

        /// <summary>
        /// A use counter increases each time the program is run if no license is available.
        /// </summary>
        private void CheckUseCounter()
        {
            // The trial length and the stored run count both come from the security manager; the
            // dialog is shown once the count passes half the trial.
            int trialCount = securityManager.TrialCount;
            int useCount = securityManager.UseCounter;
            // A stored count of zero is replaced locally by one past the trial length, so the
            // dialog is shown. This substitute is never written back: the increment below works on
            // the stored property.
            if(useCount == 0) { useCount = trialCount + 1; }
            // Integer division. With a trial count of 30, runs 1 to 15 show nothing and run 16
            // onwards shows the dialog; with 31 the threshold is still 15.
            if (useCount > trialCount/2)
            {
                TrialCounter trialCounter = new TrialCounter(trialCount, useCount);
                trialCounter.ShowDialog();
            }
            // Incremented on every call after the dialog closes, whether or not the dialog was
            // shown.
            securityManager.UseCounter ++;
        }

        /// <summary>
        /// Checks to see if the application has been authorized
        /// for proprietary use.
        /// </summary>
        private bool CheckAuthorization()
        {
            Boolean result = true;
            SecurityManager sm = securityManager;
            // The result stays true for any authorized install, whatever its serial type.
            if (sm.IsAuthorized)
            {
                // Authorized installs with a trial serial type still go through trial counting; other
                // serial types skip it.
                if (sm.SerialType == SerialNumber.SerialType.Trial)
                {
                    CheckUseCounter();
                }
            }
            else
            {
                // Not authorized, verify name and code
                // if it is invalid, display the product activation dialog
                Activate sd = new Activate(sm);
                sd.ShowDialog();
                // The authorization state is read again after the Activate dialog closes, so the
                // result is false if the user closed it without activating.
                result = sm.IsAuthorized;
            }
            return result;
        }

        private ApplicationSettings applicationSettings;
        /// <summary>
        /// Kept so that Dispose can detach exactly this delegate from the settings model.
        /// </summary>
        private ZalbeDor.BaseModel.ModelChangeHandler applicationSettingsChangeHandler;
        private SecurityManager securityManager;

        private readonly WidgetFactory widgetFactory;
        private readonly VisualStyle visualStyle;
        private CommandManagement.GuiBuilder guiBuilder;
        private DockingManager dockingManager;

        /// <summary>
        /// The project currently being edited; it is replaced only through SetProjectModel so that
        /// event subscriptions and dirty flags stay consistent.
        /// </summary>
        private ProjectModel projectModel;
        /// <summary>
        /// Stays null until the first project is installed; SetProjectModel uses that to know
        /// whether there is an old model to detach from.
        /// </summary>
        private ZalbeDor.BaseModel.ModelChangeHandler projectModelChangeHandler;

        /// <summary>
        /// Holds the placeholders [ProductName], [ProjectName] and [Node], which
        /// AdjustApplicationTitle replaces; the designer sets the window text to the same pattern.
        /// </summary>
        private readonly string titleTemplate;

        private void LoadApplicationSettingsChangeHandler()
        {
            // Subscribes only when settings exist; the delegate is stored for removal in Dispose.
            if (applicationSettings != null)
            {
                applicationSettingsChangeHandler = new ZalbeDor.BaseModel.ModelChangeHandler(ApplicationSettings_OnModelChange);
                applicationSettings.AddModelChangeEventHandler(applicationSettingsChangeHandler);
            }
        }

        private void ApplicationSettings_OnModelChange(Object model, EventArgs eventArgs)
        {
            // AutoBackUp is in minutes, so 5 becomes 5 * 60 * 1000 = 300000 ms. While the timer is
            // stopped the new value is not applied here; every place that enables the timer
            // recomputes the interval itself.
            if (timerBackUp.Enabled)
                timerBackUp.Interval = applicationSettings.AutoBackUp * 60 * 1000;
        }

        private void LoadStartupProject(string[] args)
        {
            // Only a single argument is treated as a project path. No arguments, or two or more,
            // fall through to the tutorial or an empty project depending on the settings.
            if (args.Length == 1)
            {
                string fileName = args[0];
                SetProjectModel(ProjectModel.LoadFile(fileName));
            }
            else if (applicationSettings.AutomaticallyLoadTutorial)
            {
                LoadTutorial();
            }
            else
            {
                LoadNewProject();
            }
        }

        private void LoadBackUpFiles()
        {
            // The recovery dialog appears only when at least one backup file is found.
            string[] backUpFiles = ProjectModel.GetBackUpFiles();
            if (backUpFiles.Length > 0)
            {
                BackupRecovery br = new BackupRecovery(backUpFiles);
                br.ShowDialog();
            }
        }

        private void LoadTutorial()
        {
            using (new IxteTor.WaitCursor())
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // The manifest resource name is the default namespace, the folder and the file
                // name, including its space.
                string resourceName = "IRPresentation.Resources.Quick Tutorial.lspec";
                Stream stream = assembly.GetManifestResourceStream(resourceName);
                SetProjectModel(ProjectModel.LoadStream(stream));
                // The stream is closed after the model has been read, while the wait cursor is
                // still showing.
                stream.Close();
            }
        }

        private void CheckExpiration()
        {
            // Uses local time; the result is only a warning, and nothing is returned to stop
            // startup.
            if(DateTime.Now > expirationDate)
            {
                string ms = string.Format("This software version is obsolete. You can continue to use it,\n" +
                                          "but you should check here for an newer version:\n\n" +
                                          "http://www.spec-tool.example");
                SimpleMessageBox.ShowWarning(ms);
            }
        }

        private void SetProjectModel(ProjectModel projectModel)
        {
            // This is a reference comparison. Passing the model that is already loaded does
            // nothing, so the dirty flags and the undo history are kept.
            if (projectModel != this.projectModel)
            {
                if (projectModelChangeHandler != null)
                {
                    // Detaches from the outgoing model so that its later changes no longer mark
                    // this window dirty or rebuild the view.
                    this.projectModel.RemoveModelChangeEventHandler(projectModelChangeHandler);
                }
                this.projectModel = projectModel;

                // The screen converter holds the project in a static property, so it must be
                // updated together with the form's own field.
                ScreenModelConverter.ProjectModel = projectModel;

                // Every docked panel that derives from BaseControl receives the new project; other
                // content controls are skipped.
                foreach (Content content in dockingManager.Contents)
                {
                    BaseControl baseControl = content.Control as BaseControl;
                    if (baseControl != null)
                    {
                        baseControl.ProjectModel = this.projectModel;
                    }
                }
                
                LoadInnerControl(this.projectModel.CurrentModel);
                AdjustApplicationTitle();
                // The change handler is attached only after the view and title are built, and both
                // flags are then cleared. A freshly installed project therefore starts clean.
                projectModelChangeHandler = 
                    new ZalbeDor.BaseModel.ModelChangeHandler(projectModel_OnModelChange);
                this.projectModel.AddModelChangeEventHandler(projectModelChangeHandler);
                isProjectModelDirty = false;
                isBackUpProjectModelDirty = false;

                // The undo history is cleared so that Undo cannot replay changes that belonged to
                // the previous project.
                ChangeHistory.Instance.Clear();
            }
        }

        /// <summary>
        /// For example, a project named Demo with current node Login gives "Demo - &lt;product
        /// name&gt; [Login]". With no current node, [Node] becomes an empty string and leaves a
        /// trailing space.
        /// </summary>
        private void AdjustApplicationTitle()
        {
            string text = titleTemplate;
            text = text.Replace("[ProductName]", Application.ProductName);
            text = text.Replace("[ProjectName]", projectModel.Name);
            string currentNodeName = "";
            if (projectModel.CurrentModel != null)
            {
                currentNodeName = "[" + projectModel.CurrentModel.Name + "]";
            }
            text = text.Replace("[Node]", currentNodeName);

            Text = text;
        }

        private void CreateDockingManager()
        {
            // The inner and outer controls are set first, so docked windows are arranged around
            // the toolbar and leave the central panel to fill what remains.
            dockingManager = new DockingManager(this, visualStyle);
            dockingManager.InnerControl = panelInner;
            dockingManager.OuterControl = toolBar;

            // Add requirements
            RequirementsControl requirementsControl 
                    = new RequirementsControl(applicationSettings, guiBuilder);
            Content requirementsContent = dockingManager.Contents.Add(requirementsControl, 
                    requirementsName);
            FieldControl detailsControl = new FieldControl(applicationSettings);
            Content detailsContent = dockingManager.Contents.Add(detailsControl, 
                    fieldsName);
            // Details is docked on the left, and Specification is then added to the same zone at
            // index 0, so the two share one tabbed window; the right side does the same for
            // Properties and Widgets.
            WindowContent ppWC = dockingManager.AddContentWithState(detailsContent, State.DockLeft);
            dockingManager.AddContentToZone(requirementsContent, ppWC.ParentZone, 0); // tabbedMode

            // Add widgets
            WidgetsControl widgetControl
                    = new WidgetsControl(widgetFactory, applicationSettings);
            Content widgetContent = dockingManager.Contents.Add(widgetControl,
                    widgetsName);
            PropertiesControl propertiesControl = new PropertiesControl(applicationSettings);
            Content propertiesContent = dockingManager.Contents.Add(propertiesControl,
                    propertiesName);
            ppWC = dockingManager.AddContentWithState(propertiesContent, State.DockRight);
            dockingManager.AddContentToZone(widgetContent, ppWC.ParentZone, 0); // tabbedMode

            // A layout saved by MainForm_Closing replaces the default arrangement built above when
            // one exists.
            if (applicationSettings.DockingManagerConfiguration != null)
            {
                dockingManager.LoadConfigFromArray(applicationSettings.DockingManagerConfiguration);
            }

            toolBar.Visible = applicationSettings.IsToolbarVisible;
        }

        /// <summary>
        /// Any change to the project marks it both unsaved and not yet backed up.
        /// </summary>
        public void projectModel_OnModelChange(Object model, EventArgs eventArgs)
        {
            isProjectModelDirty = true;
            isBackUpProjectModelDirty = true;

            IModelView modelView = null;
            // The current view is recognized only when the central panel holds exactly one control
            // that implements IModelView.
            if(panelInner.Controls.Count == 1)
                    modelView = panelInner.Controls[0] as IModelView;

            // The view is rebuilt only when the current node differs from the one it shows, or
            // when there is no view; the command states are then refreshed for the new node.
            if(modelView == null ||  projectModel.CurrentModel != modelView.Model)
            {
                LoadInnerControl(projectModel.CurrentModel);
                CommandManager.Instance.UpdateCommands();
            }

            // The title is refreshed on every change, because the project or node name may have
            // been edited even when the view is kept.
            AdjustApplicationTitle();
        }

        private void LoadInnerControl(ZalbeDor.BaseModel baseModel)
        {
            using (new WaitCursor())
            {
                // The order matters: pending edits in the old view are written into the model
                // before that view is taken out of the panel.
                UpdateModelData();
                DeleteExistingInnerControlControls();
                AddNewInnerControlControl(baseModel);
            }
        }

        private void AddNewInnerControlControl(ZalbeDor.BaseModel baseModel)
        {
            // When the model type has no view, nothing is added and the central panel stays empty.
            Control control = CreateControlForModel(baseModel);
            if (control != null)
            {
                control.Dock = DockStyle.Fill; // Fill the window
                panelInner.Controls.Add(control);
            }
        }

        /// <summary>
        /// Holds the view removed during the previous switch; it is disposed only at the next
        /// switch, one switch later.
        /// </summary>
        private Control[] controlsToDispose;

        private void DeleteExistingInnerControlControls()
        {
            if (controlsToDispose != null)
            {
                // Hang on to controls so that view can complete pending actions.
                foreach (Control control in controlsToDispose)
                    control.Dispose();
                controlsToDispose = null;
            }

            // With an empty panel the array has length zero, so the next call disposes nothing.
            // Clear removes the controls from the panel without disposing them.
            controlsToDispose = new Control[panelInner.Controls.Count];
            if (panelInner.Controls.Count == 1)
                panelInner.Controls.CopyTo(controlsToDispose, 0);
            panelInner.Controls.Clear();
        }

        /// <summary>
        /// Asks every docked panel and the central view to write pending edits into the model. It
        /// runs before switching views, before saving and before closing a project.
        /// </summary>
        private void UpdateModelData()
        {
            foreach (Content content in dockingManager.Contents)
            {
                UpdateModelView(content.Control); 
            }
            if (panelInner.Controls.Count > 0)
            {
                UpdateModelView(panelInner.Controls[0]);
            }
        }

        private static void UpdateModelView(Control control)
        {
            IModelView modelView = control as IModelView;
            if (modelView != null)
                modelView.UpdateModelData();
        }

        private UserControl CreateControlForModel(ZalbeDor.BaseModel baseModel)
        {
            UserControl control = null;
            // The types are checked in order: ScreenModel, SimpleTextModel, then GroupModel. A
            // null model, or any other type, yields null.
            if (baseModel != null)
            {
                if (baseModel is ScreenModel)
                {
                    control = 
                        new ScreenControl((ScreenModel) baseModel, 
                                          applicationSettings,
                                          widgetFactory,
                                          guiBuilder);
                }
                else if (baseModel is SimpleTextModel)
                {
                    control = 
                        new SimpleTextControl((SimpleTextModel) baseModel, applicationSettings);
                }
                else if (baseModel is GroupModel)
                {
                    control = 
                        new GroupTextControl((GroupModel) baseModel, applicationSettings);
                }
            }

            return control;
        }

        private void PrepareFileDialog(FileDialog fileDialog)
        {
            // For an extension "abc" the filter becomes "Project files (*.abc)|*.abc|All files
            // (*.*)|*.*".
            fileDialog.DefaultExt = ProjectModel.FileExtension;
            string filterString =
                string.Format("Project files (*.{0})|*.{0}|All files (*.*)|*.*",
                              ProjectModel.FileExtension);
            fileDialog.Filter = filterString;
        }

        private void ToggleDockingWindowVisibility(string contentName)
        {
            // Contents are looked up by their title, using one of the name constants above.
            Content content = dockingManager.Contents[contentName];
            bool isVisible = !content.Visible;
            if (isVisible)
            {
                dockingManager.ShowContent(content);
            }
            else
            {
                dockingManager.HideContent(content);
            }
        }

        private void AdjustDockingWindowCheckedState(string contentName, Command cmd)
        {
            // Does nothing until the docking manager has been created, leaving the command's
            // checked state as it was.
            if (dockingManager != null) 
            {
                Content content = dockingManager.Contents[contentName];
                cmd.Checked = content.Visible;
            }
        }

        private void SaveProjectWithNewFilename()
        {
            PrepareFileDialog(saveProjectFileDialog);
            // Cancelling the dialog changes nothing, and the project stays dirty.
            if (saveProjectFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                string filename = saveProjectFileDialog.FileName;
                try
                {
                    SaveFile(filename);
                    AdjustApplicationTitle();
                }
                catch (Exception e)
                {
                    // On failure the exception is traced and reported. The dirty flag stays set,
                    // because SaveFile clears it only after a successful save.
                    Trace.WriteLine(e.ToString());
                    string s = (string.Format("Unable to save file: {0}.", filename));
                    SimpleMessageBox.ShowError(s);
                }
            }
        }

        private void SaveFile(string path)
        {
            // Edits still held by the views are written into the model before it is serialized.
            UpdateModelData();

            // A null path means the model saves to its own stored path; otherwise the given path
            // is used.
            if (path == null)
            {
                projectModel.SaveFile();
            }
            else
            {
                projectModel.SaveFile(path);
            }
            // Only the save flag is cleared; the backup flag keeps its own state until the next
            // timer tick.
            isProjectModelDirty = false;
        }

        private void SaveProject()
        {
            // A project that has never been saved has no path, so Save turns into Save As.
            if (projectModel.FilePath == null)
            {
                SaveProjectWithNewFilename();
            }
            else
            {
                try
                {
                    SaveFile(null);
                }
                catch
                {
                    // Errors are reported but swallowed, so the project remains dirty and callers
                    // can detect the failure through that flag.
                    SimpleMessageBox.ShowError("There was an error in saving the file.");
                }
            }
        }

        private bool UserWantsToCloseProject()
        {
            // The project is allowed to close unless the user cancels or the save fails.
            bool isOkToCloseProject = true;

            UpdateModelData();

            // When asking is turned off in the settings, or the project is clean, it closes
            // without a prompt and unsaved changes are dropped.
            if (applicationSettings.AskToSaveChanges)
            {
                if (isProjectModelDirty)
                {
                    string message =
                        string.Format("Do you want to save changes to '{0}'?",
                                      projectModel.Name);
                    DialogResult dr =
                        SimpleMessageBox.ShowWarning(message,
                                                     MessageBoxButtons.YesNoCancel);

                    if (dr == DialogResult.Yes)
                    {
                        SaveProject();
                        // After Yes, the project may close only if the save actually cleared the
                        // flag. A cancelled Save As or a failed save keeps it open.
                        isOkToCloseProject = !isProjectModelDirty;
                    }
                    else if (dr == DialogResult.Cancel)
                    {
                        isOkToCloseProject = false;
                    }
                }
            }

            if (isOkToCloseProject)
            {
                // Once closing is agreed, the backup is deleted and the timer stopped; the callers
                // that open another project restart the timer.
                projectModel.DestroyBackUp();
                timerBackUp.Enabled = false;
            }

            return isOkToCloseProject;
        }

        /// <summary>
        /// This flag tracks changes not yet written to the project file.
        /// </summary>
        private bool isProjectModelDirty;
        /// <summary>
        /// This flag tracks changes made since the last backup; it is cleared independently by
        /// timerBackUp_Tick.
        /// </summary>
        private bool isBackUpProjectModelDirty;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the settings handler so that the settings model no longer holds a
                // reference to this form.
                if (applicationSettingsChangeHandler != null)
                {
                    applicationSettings.RemoveModelChangeEventHandler(applicationSettingsChangeHandler);
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private IExportable GetIExportable()
        {
            IExportable exportable = null;
            // Returns the central view when it implements IExportable, and null when the panel is
            // empty or the view does not implement it.
            if (panelInner.Controls.Count > 0)
            {
                exportable = panelInner.Controls[0] as IExportable;
            }
            return exportable;
        }

        private IPrintable GetIPrintable()
        {
            IPrintable printable = null;
            // Same lookup as GetIExportable, but for IPrintable.
            if (panelInner.Controls.Count > 0)
            {
                printable = panelInner.Controls[0] as IPrintable;
            }
            return printable;
        }

        private void AddNewChildModel(ZalbeDor.BaseModel baseModel)
        {
            // The cast expects the current node to be a group; OnAddXChildUpdate enables the child
            // commands only in that case.
            GroupModel currentGroupModel = projectModel.CurrentModel as GroupModel;
            currentGroupModel.Add(baseModel);
            // Making the new node current selects it right after it is added.
            projectModel.CurrentModel = baseModel;
        }

        private void CreateMenu()
        {
            // The menu is built from the GUI builder's definitions before any handlers are
            // connected to its command names.
            guiBuilder.BuildMainMenu(menuMain);

            // Each connector pairs a command name with an execute handler and an optional update
            // handler that sets the enabled or checked state; null means no update handler. The
            // two sibling commands share one update handler, and the two child commands share
            // another.
            CommandConnector[] connectors =
            {
                new CommandConnector("New", OnNew, null),
                new CommandConnector("Open", OnOpen, null),
                new CommandConnector("Save", OnSave, null),
                new CommandConnector("SaveAs", OnSaveAs, null),
                new CommandConnector("Export", OnExport, OnExportUpdate),
                new CommandConnector("Print", OnPrint, OnPrintUpdate),
                new CommandConnector("Exit", OnExit, null),

                new CommandConnector("Undo", OnUndo, OnUndoUpdate),
                new CommandConnector("Redo", OnRedo, OnRedoUpdate),

                new CommandConnector("ViewRequirements", OnViewRequirements, OnViewRequirementsUpdate),
                new CommandConnector("ViewWidgets", OnViewWidgets, OnViewWidgetsUpdate),
                new CommandConnector("ViewProperties", OnViewProperties, OnViewPropertiesUpdate),
                new CommandConnector("ViewFields", OnViewFields, OnViewFieldsUpdate),
                new CommandConnector("ViewToolbar", OnViewToolbar, OnViewToolbarUpdate),
                new CommandConnector("ViewOptions", OnViewOptions, null),

                new CommandConnector("AddScreenSibling", OnAddScreenSibling, OnAddXSiblingUpdate),
                new CommandConnector("AddScreenChild", OnAddScreenChild, OnAddXChildUpdate),
                new CommandConnector("AddTextSibling", OnAddTextSibling, OnAddXSiblingUpdate),
                new CommandConnector("AddTextChild", OnAddTextChild, OnAddXChildUpdate),

                new CommandConnector("Contents", OnContents, null),
                new CommandConnector("Index", OnIndex, null),
                new CommandConnector("Search", OnSearch, null),
                new CommandConnector("Tutorial", OnTutorial, null),
                
                new CommandConnector("About", OnAbout, null),
                new CommandConnector("Activate", OnActivate, null),
           };

            CommandConnector.StartHandlingAllCommands(connectors);
        }

        public void OnNew(Command cmd)
        {
            if (UserWantsToCloseProject())
            {
                LoadNewProject();
            }
        }

        private void LoadNewProject()
        {
            SetProjectModel(new ProjectModel());
            // The timer is started for the new project, with its interval computed from the
            // settings' backup time in minutes.
            timerBackUp.Enabled = true;
            timerBackUp.Interval = applicationSettings.AutoBackUp * 60 * 1000;
        }

        public void OnOpen(Command cmd)
        {
            if (UserWantsToCloseProject())
            {
                PrepareOpenFileDialog();
                timerBackUp.Enabled = true;
                timerBackUp.Interval = applicationSettings.AutoBackUp * 60 * 1000;
            }
        }

        private void PrepareOpenFileDialog()
        {
            PrepareFileDialog(openProjectFileDialog);
            if (openProjectFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                string filename = openProjectFileDialog.FileName;
                try
                {
                    // On a load error the message is shown and SetProjectModel is never reached,
                    // so the current model object stays loaded.
                    ProjectModel newProject = ProjectModel.LoadFile(filename);
                    SetProjectModel(newProject);
                }
                catch
                {
                    string s = string.Format("Unable to load file: {0}.", filename);
                    SimpleMessageBox.ShowError(s);
                }
            }
        }

        public void OnSave(Command cmd)
        {
            SaveProject();
        }

        public void OnSaveAs(Command cmd)
        {
            SaveProjectWithNewFilename();
        }

        private void OnExport(Command cmd)
        {
            IExportable exportable = GetIExportable();
            if (exportable != null)
            {
                // Passes the project's file path, which is null for a project that has never been
                // saved.
                exportable.Export(projectModel.FilePath);
            }
        }

        public void OnExportUpdate(Command cmd)
        {
            // Disabled by default; enabled only when the central view is exportable and reports
            // that it can export.
            cmd.Enabled = false;
            IExportable exportable = GetIExportable();
            if (exportable != null)
            {
                cmd.Enabled = exportable.CanExport;
            }
        }

        private void OnPrint(Command cmd)
        {
            IPrintable printable = GetIPrintable();
            printable.Print();
        }

        public void OnPrintUpdate(Command cmd)
        {
            // Enabled exactly when the central view implements IPrintable.
            cmd.Enabled = false;
            IPrintable printable = GetIPrintable();
            if (printable != null)
            {
                cmd.Enabled = true;
            }
        }

        private void OnUndo(Command cmd)
        {
            // Undo and Redo act on the shared history, which SetProjectModel clears whenever the
            // project changes.
            ChangeHistory.Instance.Undo();
        }

        public void OnUndoUpdate(Command cmd)
        {
            cmd.Enabled = ChangeHistory.Instance.CanUndo;
        }

        private void OnRedo(Command cmd)
        {
            ChangeHistory.Instance.Redo();
        }

        public void OnRedoUpdate(Command cmd)
        {
            cmd.Enabled = ChangeHistory.Instance.CanRedo;
        }

        public void OnViewRequirements(Command cmd)
        {
            ToggleDockingWindowVisibility(requirementsName);
        }

        public void OnViewRequirementsUpdate(Command cmd)
        {
            AdjustDockingWindowCheckedState(requirementsName, cmd);
        }

        public void OnViewWidgets(Command cmd)
        {
            ToggleDockingWindowVisibility(widgetsName);
        }

        public void OnViewWidgetsUpdate(Command cmd)
        {
            AdjustDockingWindowCheckedState(widgetsName, cmd);
        }

        public void OnViewProperties(Command cmd)
        {
            ToggleDockingWindowVisibility(propertiesName);
        }

        public void OnViewPropertiesUpdate(Command cmd)
        {
            AdjustDockingWindowCheckedState(propertiesName, cmd);
        }

        public void OnViewFields(Command cmd)
        {
            ToggleDockingWindowVisibility(fieldsName);
        }

        public void OnViewFieldsUpdate(Command cmd)
        {
            AdjustDockingWindowCheckedState(fieldsName, cmd);
        }

        public void OnViewToolbar(Command cmd)
        {
            toolBar.Visible = !toolBar.Visible;
        }

        public void OnViewToolbarUpdate(Command cmd)
        {
            cmd.Checked = toolBar.Visible;
        }

        public void OnViewOptions(Command cmd)
        {
            OptionsDialog dialog = new OptionsDialog(applicationSettings);
            dialog.ShowDialog();
        }

        public void OnAddXSiblingUpdate(Command cmd)
        {
            bool enable = false;
            // A sibling needs a current node, and cannot be added next to the project node itself.
            if (projectModel != null && projectModel.CurrentModel != null &&
                projectModel.CurrentModel != projectModel)
            {
                enable = true;
            }

            cmd.Enabled = enable;
        }

        public void OnAddXChildUpdate(Command cmd)
        {
            bool enable = false;
            // Children can be added only under a group node.
            if (projectModel != null && projectModel.CurrentModel != null
                && projectModel.CurrentModel is GroupModel)
            {
                enable = true;
            }

            cmd.Enabled = enable;
        }

        public void OnAddScreenChild(Command cmd)
        {
            AddNewChildModel(new ScreenModel());
        }

        public void OnAddScreenSibling(Command cmd)
        {
            // Where the sibling is inserted is decided by the project model.
            projectModel.AddSiblingToCurrentModel(new ScreenModel());
        }

        public void OnAddTextChild(Command cmd)
        {
            AddNewChildModel(new SimpleTextModel());
        }

        public void OnAddTextSibling(Command cmd)
        {
            projectModel.AddSiblingToCurrentModel(new SimpleTextModel());
        }

        private string HelpFile
        {
            get
            {
                // The help file is expected in the same folder as the executing assembly.
                string executablePath = 
                    Assembly.GetExecutingAssembly().Location;

                string fullPath = Path.GetFullPath(executablePath);
                
                // Remove executable name from the path
                fullPath = 
                    fullPath.Substring(0, fullPath.Length - 
                            (Path.GetFileName(fullPath).Length));
                
                return fullPath + "PelbeLio.chm";
            }
        }

        private void OnContents(Command cmd) 
        { 
            Help.ShowHelp(this, HelpFile); 
        }

        private void OnIndex(Command cmd) 
        { 
            Help.ShowHelpIndex(this, HelpFile); 
        }

        private void OnSearch(Command cmd) 
        {
            // Opens the search page of the help file with an empty search term.
            HelpNavigator flags = HelpNavigator.Find;
            Help.ShowHelp(this, HelpFile, flags, "");
        }

        private void OnTutorial(Command cmd)
        {
            if (UserWantsToCloseProject())
            {
                // The tutorial is loaded from the embedded resource and replaces the project that
                // was just closed.
                LoadTutorial();
                // The previous project's timer was stopped when it was closed.
                timerBackUp.Enabled = true;
                timerBackUp.Interval = applicationSettings.AutoBackUp * 60 * 1000;
            }
        }

        private void OnAbout(Command cmd)
        {
            AboutDialog dialog = new AboutDialog(securityManager, Prerelease);
            dialog.ShowDialog();
        }

        private void OnActivate(Command cmd)
        {
            Activate dialog = new Activate(securityManager);
            dialog.ShowDialog();
        }

        private void OnCrash(Command cmd)
        {
            throw new Exception("Forced crash test");
        }

        private void OnChangeHistoryDebug(Command cmd)
        {
            ChangeHistoryDebug changeHistoryDebug = new ChangeHistoryDebug();
            // Shown modelessly, so the debug window stays open beside the main form.
            changeHistoryDebug.Show();
        }


        private void OnExit(Command cmd)
        {
            // Closing goes through MainForm_Closing, so the user still gets the save prompt and
            // can cancel.
            Close();
        }

        private void MainForm_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Layout and toolbar state are saved before the save prompt, so they are stored even
            // if the user then cancels closing.
            applicationSettings.IsToolbarVisible = toolBar.Visible;
            applicationSettings.DockingManagerConfiguration = dockingManager.SaveConfigToArray();
            applicationSettings.Save();
            // Setting Cancel keeps the window open when the user cancels or the save fails.
            e.Cancel = ! UserWantsToCloseProject();
        }

        private void timerBackUp_Tick(object sender, EventArgs e)
        {
            try
            {
                // A backup is written only when the project changed since the last one. The flag
                // is cleared only on success, so a failing backup is retried, and reported again,
                // on each tick.
                if (isBackUpProjectModelDirty)
                {
                    projectModel.BackUpFile();
                    isBackUpProjectModelDirty = false;
                }
            }
            catch
            {
                SimpleMessageBox.ShowError("There was an error in backing up the file.");
            }
        }

        #region Generated Code

        /// <summary>
        /// The central panel that holds the editor view for the current node; it is also the
        /// docking manager's inner control.
        /// </summary>
        private Panel panelInner;
        private MenuControl menuMain;
        private global::Crownwood.DotNetMagic.Controls.ToolControl toolBar;
        private global::System.Windows.Forms.OpenFileDialog openProjectFileDialog;
        private global::System.Windows.Forms.SaveFileDialog saveProjectFileDialog;
        /// <summary>
        /// The backup timer. Its interval and enabled state are set in code whenever a project is
        /// opened, not in the designer.
        /// </summary>
        private global::System.Windows.Forms.Timer timerBackUp;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private global::System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Supplies the background colours for the panel, menu, toolbar and form.
        /// </summary>
        private Crownwood.DotNetMagic.Controls.OfficeExtender officeExtender;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new global::System.ComponentModel.Container();
            global::System.Resources.ResourceManager res =
                new global::System.Resources.ResourceManager(typeof(global::IRPresentation.MainForm));
            this.panelInner = new global::System.Windows.Forms.Panel();
            this.menuMain = new global::Crownwood.DotNetMagic.Menus.MenuControl();
            this.openProjectFileDialog = new global::System.Windows.Forms.OpenFileDialog();
            this.saveProjectFileDialog = new global::System.Windows.Forms.SaveFileDialog();
            this.toolBar = new global::Crownwood.DotNetMagic.Controls.ToolControl();
            this.officeExtender = new global::Crownwood.DotNetMagic.Controls.OfficeExtender(this.components);
            this.timerBackUp = new global::System.Windows.Forms.Timer(this.components);
            ((global::System.ComponentModel.ISupportInitialize)(this.toolBar)).BeginInit();
            this.SuspendLayout();
            this.panelInner.BackColor = global::System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(190)))), ((int)(((byte)(245)))));
            this.panelInner.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.panelInner.Location = new global::System.Drawing.Point(0, 29);
            this.panelInner.Name = "panelInner";
            this.officeExtender.SetOffice2003BackColor(this.panelInner, global::Crownwood.DotNetMagic.Controls.Office2003Color.Window);
            this.panelInner.Size = new global::System.Drawing.Size(480, 281);
            this.panelInner.TabIndex = 0;
            this.menuMain.AllowLayered = true;
            this.menuMain.AnimateStyle = global::Crownwood.DotNetMagic.Menus.Animation.System;
            this.menuMain.AnimateTime = 100;
            this.menuMain.Cursor = global::System.Windows.Forms.Cursors.Arrow;
            this.menuMain.Direction = global::Crownwood.DotNetMagic.Common.LayoutDirection.Horizontal;
            this.menuMain.Dock = global::System.Windows.Forms.DockStyle.Top;
            this.menuMain.Font = new global::System.Drawing.Font("Tahoma", 11F, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.World);
            this.menuMain.HighlightTextColor = global::System.Drawing.SystemColors.MenuText;
            this.menuMain.IgnoreF10 = false;
            this.menuMain.Location = new global::System.Drawing.Point(0, 0);
            this.menuMain.Name = "menuMain";
            this.officeExtender.SetOffice2003BackColor(this.menuMain, global::Crownwood.DotNetMagic.Controls.Office2003Color.Default);
            this.menuMain.Size = new global::System.Drawing.Size(480, 25);
            this.menuMain.Style = global::Crownwood.DotNetMagic.Common.VisualStyle.Office2003;
            this.menuMain.TabIndex = 2;
            this.menuMain.TabStop = false;
            this.menuMain.Text = "menuControl1";
            this.toolBar.Location = new global::System.Drawing.Point(0, 25);
            this.toolBar.Name = "toolBar";
            this.officeExtender.SetOffice2003BackColor(this.toolBar, global::Crownwood.DotNetMagic.Controls.Office2003Color.Default);
            this.toolBar.Size = new global::System.Drawing.Size(480, 4);
            this.toolBar.TabIndex = 1;
            this.timerBackUp.Tick += new global::System.EventHandler(this.timerBackUp_Tick);
            this.AutoScaleBaseSize = new global::System.Drawing.Size(5, 13);
            this.ClientSize = new global::System.Drawing.Size(480, 310);
            this.Controls.Add(this.panelInner);
            this.Controls.Add(this.toolBar);
            this.Controls.Add(this.menuMain);
            this.Icon = ((global::System.Drawing.Icon)(res.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.officeExtender.SetOffice2003BackColor(this, global::Crownwood.DotNetMagic.Controls.Office2003Color.Default);
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "[ProjectName] - [ProductName] [Node]";
            this.WindowState = global::System.Windows.Forms.FormWindowState.Maximized;
            this.Closing += new global::System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            ((global::System.ComponentModel.ISupportInitialize)(this.toolBar)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
