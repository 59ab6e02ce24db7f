/*
 * Shows the properties of the current lowest-level models in a PropertyGrid and reloads them after
 * each model or application settings refresh. Only models that implement IPropertiesModel
 * contribute. The grid is enabled when at least one does and design view is active.
 * GetScreenAndWidgetModels separately collects the project's current model, followed by its
 * widgets when it is a screen.
 */
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using ZalbeDor;
using ZalbeDor.Widget;
using ZalbeDor.Field;

namespace IRPresentation.UserControls
{
    public class PropertiesControl : BaseOptionsControl
    {
        private System.Windows.Forms.PropertyGrid pgridProperties;
        private System.Windows.Forms.Panel pnlDivider;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public PropertiesControl(ApplicationSettings applicationSettings) : base(applicationSettings)
        {
            InitializeComponent();
        }

        protected override void RefreshFromModel()
        {
            base.RefreshFromModel();
            LoadProperties();
        }

        protected override void RefreshFromApplicationSettings()
        {
            base.RefreshFromApplicationSettings();
            LoadProperties();
        }

        /// <summary>
        /// Returns an empty collection when there is no project or no current model.
        /// </summary>
        protected BaseModelCollection GetScreenAndWidgetModels()
        {
            BaseModelCollection bmc = new BaseModelCollection();
            if (null != ProjectModel)
            {
                BaseModel bm = ProjectModel.CurrentModel;
                if (null != bm)
                {
                    bmc.Add(bm);
                    if (bm is ScreenModel)
                    {
                        ScreenModel screenModel = (ScreenModel)bm;
                        foreach (WidgetModel widgetModel in screenModel.WidgetModels)
                        {
                            bmc.Add(widgetModel);
                        }
                    }
                }
            }
            return bmc;
        }

        private void LoadProperties()
        { 
            ArrayList propertiesList = new ArrayList();
            // Outside GUI view the list stays empty, so the grid is disabled and shows nothing.
            if (IsGuiViewActive())
            {
                BaseModelCollection lowestLevelCurrents = GetLowestLevelCurrentModels();
                IPropertiesModel ipm;
                foreach (BaseModel bm in lowestLevelCurrents)
                {
                    // Models without IPropertiesModel give null here and are skipped.
                    ipm = bm as IPropertiesModel;
                    if (null != ipm)
                        propertiesList.Add(ipm.Properties);
                }
            }

            pgridProperties.Enabled = (propertiesList.Count > 0) && IsDesignViewActive();
            // With several objects selected, PropertyGrid shows only the properties they share.
            pgridProperties.SelectedObjects = propertiesList.ToArray();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pgridProperties = new System.Windows.Forms.PropertyGrid();
            this.pnlDivider = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // cboOptions
            // 
            this.cboOptions.Name = "cboOptions";
            this.cboOptions.Size = new System.Drawing.Size(168, 21);
            // 
            // pgridProperties
            // 
            this.pgridProperties.CommandsVisibleIfAvailable = true;
            this.pgridProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgridProperties.LargeButtons = false;
            this.pgridProperties.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.pgridProperties.Location = new System.Drawing.Point(0, 26);
            this.pgridProperties.Name = "pgridProperties";
            this.pgridProperties.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.pgridProperties.Size = new System.Drawing.Size(168, 166);
            this.pgridProperties.TabIndex = 0;
            this.pgridProperties.Text = "pgridProperties";
            this.pgridProperties.ToolbarVisible = false;
            this.pgridProperties.ViewBackColor = System.Drawing.SystemColors.Window;
            this.pgridProperties.ViewForeColor = System.Drawing.SystemColors.WindowText;
            // 
            // pnlDivider
            // 
            this.pnlDivider.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlDivider.Location = new System.Drawing.Point(0, 21);
            this.pnlDivider.Name = "pnlDivider";
            this.pnlDivider.Size = new System.Drawing.Size(168, 5);
            this.pnlDivider.TabIndex = 2;
            // 
            // PropertiesControl
            // 
            this.Controls.Add(this.pgridProperties);
            this.Controls.Add(this.pnlDivider);
            this.Name = "PropertiesControl";
            this.Size = new System.Drawing.Size(168, 192);
            this.Controls.SetChildIndex(this.cboOptions, 0);
            this.Controls.SetChildIndex(this.pnlDivider, 0);
            this.Controls.SetChildIndex(this.pgridProperties, 0);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
