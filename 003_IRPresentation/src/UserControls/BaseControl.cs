/*
 * Connects a user control to an application settings object and a project model, and passes change
 * events from each to a virtual refresh hook that subclasses override. Setting ProjectModel moves
 * the change subscription from the old model to the new one and calls RefreshFromModel. Command
 * connectors come from an overridable factory on the first Load. They start handling commands when
 * the control gains focus and stop when it loses focus. Dispose removes both subscriptions so
 * neither source keeps a delegate into the control.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ZalbeDor;
using IRPresentation.CommandManagement;

namespace IRPresentation.UserControls {
    /// <summary>
    /// Subclasses customise behaviour only through RefreshFromModel, RefreshFromApplicationSettings
    /// and CreateCommandConnectors; all three do nothing by default.
    /// </summary>
    public class BaseControl : UserControl {
        private System.ComponentModel.Container components = null;
        private ProjectModel projectModel;
        private ApplicationSettings applicationSettings;
        /// <summary>
        /// Stays null until the first Load. If the override returns null, Enter and Leave skip the
        /// connectors.
        /// </summary>
        private CommandConnector[] commandConnectors;
        /// <summary>
        /// The delegate instances are kept so that the exact same instance can be passed to the
        /// Remove calls later.
        /// </summary>
        private BaseModel.ModelChangeHandler applicationSettingsChangeHandler;
        private BaseModel.ModelChangeHandler projectModelChangeHandler;

        /// <summary>
        /// Null settings are allowed, and the parameterless constructor passes null. In that case
        /// there is no settings subscription, and RefreshFromApplicationSettings runs only on Load.
        /// </summary>
        public BaseControl(ApplicationSettings applicationSettings) {
            InitializeComponent();
            this.projectModel = null;
            this.applicationSettings = applicationSettings;
            this.applicationSettingsChangeHandler = null;
            this.projectModelChangeHandler = null;
            if (this.applicationSettings !=null) {
                this.applicationSettingsChangeHandler = new BaseModel.ModelChangeHandler(ApplicationSettings_OnModelChange);
                this.applicationSettings.AddModelChangeEventHandler(this.applicationSettingsChangeHandler);
            }
            this.commandConnectors = null;
        }
        public BaseControl() : this(null) {
        }

        protected ApplicationSettings ApplicationSettings {
            get { return this.applicationSettings; }
        }

        public ProjectModel ProjectModel {
            get { return this.projectModel; }
            set { 
                // Assigning the model already held does nothing, so there is no redundant refresh
                // and no second subscription.
                if (this.projectModel != value) {
                    if (this.projectModel != null && this.projectModelChangeHandler != null) {
                        this.projectModel.RemoveModelChangeEventHandler(this.projectModelChangeHandler);
                    }
                    this.projectModel = value;
                    // The refresh runs before the new handler is attached, so a change raised
                    // during the refresh does not call back into this control.
                    this.RefreshFromModel();
                    if (this.projectModel != null) {
                        this.projectModelChangeHandler = new BaseModel.ModelChangeHandler(this.projectModel_OnModelChange);
                        this.projectModel.AddModelChangeEventHandler(this.projectModelChangeHandler);
                    }
                }
            }
        }

        protected virtual void RefreshFromModel() {}
        protected virtual void RefreshFromApplicationSettings() {}
        protected virtual CommandConnector[] CreateCommandConnectors() {return null;}

        /// <summary>
        /// Returns an empty collection rather than null when no model is set, so callers can
        /// iterate without a null check.
        /// </summary>
        protected BaseModelCollection GetLowestLevelCurrentModels() {
            BaseModelCollection models = new BaseModelCollection();
            if (this.ProjectModel != null) {
                models = this.ProjectModel.GetLowestLevelCurrentModels();
            }
            return models;
        }
        /// <summary>
        /// True for Design and Simulate on a current ScreenModel; false when there is no model or the
        /// current model is not a screen.
        /// </summary>
        protected bool IsGuiViewActive() {
            bool isGuiViewActive = false;
            if (this.ProjectModel != null) {
                ScreenModel screenModel = this.ProjectModel.CurrentModel as ScreenModel;
                if (screenModel != null) {
                    isGuiViewActive = (screenModel.Interaction == InteractionEnum.Design ||
                        screenModel.Interaction == InteractionEnum.Simulate);
                }
            }
            return isGuiViewActive;
        }
        /// <summary>
        /// Narrower than IsGuiViewActive: Simulate alone does not count.
        /// </summary>
        protected bool IsDesignViewActive() {
            bool isDesignViewActive = false;
            if (this.ProjectModel != null) {
                ScreenModel screenModel = this.ProjectModel.CurrentModel as ScreenModel;
                if (screenModel != null) {
                    isDesignViewActive = (screenModel.Interaction == InteractionEnum.Design);
                }
            }
            return isDesignViewActive;
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Both handlers are removed, so neither the settings nor the project model keeps
                // calling back into a disposed control.
                if (this.applicationSettingsChangeHandler != null) {
                    this.applicationSettings.RemoveModelChangeEventHandler(applicationSettingsChangeHandler);
                }
                if (this.projectModel != null && this.projectModelChangeHandler != null) {
                    this.projectModel.RemoveModelChangeEventHandler(this.projectModelChangeHandler);
                }
                if (this.components != null) {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.Name = "BaseControl";
            this.Load += new System.EventHandler(this.BaseControl_Load);
            this.Enter += new System.EventHandler(this.BaseControl_Enter);
            this.Leave += new System.EventHandler(this.BaseControl_Leave);
        }
        private void ApplicationSettings_OnModelChange(object model, EventArgs eventArgs) {
            this.RefreshFromApplicationSettings();
        }
        private void projectModel_OnModelChange(object model, EventArgs eventArgs) {
            this.RefreshFromModel();
        }
        private void BaseControl_Load(object sender, EventArgs e) {
            // When the override returns a non-null array, a later Load reuses it. When it returns
            // null, the factory is called again on each Load.
            if (this.commandConnectors == null) {
                this.commandConnectors = this.CreateCommandConnectors();
            }
            this.RefreshFromApplicationSettings();
        }
        private void BaseControl_Enter(object sender, EventArgs e) {
            if (this.commandConnectors != null) {
                CommandConnector.StartHandlingAllCommands(this.commandConnectors);
            }
        }
        private void BaseControl_Leave(object sender, EventArgs e) {
            if (this.commandConnectors != null) {
                CommandConnector.StopHandlingAllCommands(this.commandConnectors);
            }
            // The model refresh on Leave happens only while the control sits on a form; a detached
            // control has a null ParentForm and skips it.
            if (this.ParentForm != null) {
                this.RefreshFromModel();
            }
        }
    }
}
