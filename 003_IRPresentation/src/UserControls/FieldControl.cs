/*
 * Edits the rich-text description of the one widget or screen model that is currently selected and
 * writes it back to that model. LoadFields picks the model and fills the editor through
 * SetControlText, which raises ignoreTextChanges so its own changes are not seen as edits. User
 * edits reach ternDescription_RtfChanged and set ternChanged. UpdateModelFromDescription writes
 * that pending text to the model on leaving the editor, on UpdateModelData and at the start of
 * RefreshFromModel. With no single model or no GUI view active, the editor is cleared and
 * disabled.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SubSystems.TE;
using IxteTor;

using ZalbeDor;
using ZalbeDor.Widget;
using ZalbeDor.Field;

namespace IRPresentation.UserControls
{
    public class FieldControl : BaseOptionsControl, IModelView
    {
        /// <summary>
        /// The model whose text is shown, or null; UpdateModelFromDescription uses its type to
        /// choose where edited text is stored.
        /// </summary>
        ZalbeDor.BaseModel			    currentModel;
        EditStyles					    editStyles;
        /// <summary>
        /// True only while SetControlText replaces the text; it stops those changes from setting
        /// ternChanged or being written to a model.
        /// </summary>
        bool						    ignoreTextChanges;

        private System.Windows.Forms.Panel panel1;
        private MyTern ternDescription;
        bool ternChanged;
        private System.Windows.Forms.Label lblDescription;
        private System.ComponentModel.IContainer components;

        public FieldControl(ApplicationSettings applicationSettings) : base(applicationSettings)
        {
            InitializeComponent();
            ignoreTextChanges = false;

            editStyles					    = new EditStyles(ternDescription, applicationSettings);
            currentModel				    = null;
            ternChanged = false;
        }

        protected override void Dispose( bool disposing )
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Pending edits are saved before LoadFields replaces currentModel and the editor text,
        /// otherwise they would be lost.
        /// </summary>
        protected override void RefreshFromModel()
        {
            UpdateModelFromDescription();
            base.RefreshFromModel();

            LoadFields();
        }

        /// <summary>
        /// Looks up the sole lowest-level model again rather than using currentModel, and stores
        /// the full RTF in its named field. Does nothing during programmatic loads or when that
        /// model is not a widget.
        /// </summary>
        private void UpdateFieldModelFromControl(MyTern tern, string fieldModelName)
        {
            if (!ignoreTextChanges)
            {
                WidgetModel widgetModel = GetLowestLevelModel() as WidgetModel;
                if (widgetModel != null)
                {
                    FieldModel fieldModel = widgetModel.FieldModels[fieldModelName];
                    string s = GetAllRtf(tern);
                    fieldModel.Value = s;
                }
            }
        }

        /// <summary>
        /// The select-all needed to read the RTF changes the selection, so it is wrapped in
        /// SaveState and RestoreState.
        /// </summary>
        internal static string GetAllRtf(MyTern tern)
        {
            TextProcessorState state = new TextProcessorState(tern);
            state.SaveState();

            tern.SelectAll();
            string s = tern.TerGetRtfSel();

            state.RestoreState();
            return s;
        }

        private void UpdateModelFromDescription()
        {
            if(ternChanged)
            {
                if (currentModel is WidgetModel)
                {
                    UpdateFieldModelFromControl(ternDescription, "Description");
                }
                else if (currentModel is ScreenModel)
                {
                    UpdateScreenModelDescription(currentModel as ScreenModel);
                }
                // The flag is cleared whatever the model type, including when currentModel is
                // null.
                ternChanged = false;
            }
        }

        private void UpdateScreenModelDescription(ScreenModel screenModel)
        {
            screenModel.ScreenDescriptionRTF = GetAllRtf(ternDescription);
        }

        private BaseModel GetLowestLevelModel()
        {
            BaseModelCollection bmColl = GetLowestLevelCurrentModels();

            // Zero or several models give null, which LoadFields treats as nothing to edit.
            if (1 == bmColl.Count)
                return bmColl[0];
            return null;
        }

        private void LoadFields()
        {
            if (IsGuiViewActive())
            {
                currentModel = GetLowestLevelModel();
            }
            else
            {
                currentModel = null;
            }

            if (null == currentModel)
            {
                EnableControls(false);
            }
            else if (currentModel is WidgetModel)
            {
                LoadWidgetFields(currentModel as WidgetModel);
            }
            else if (currentModel is ScreenModel)
            {
                LoadScreenFields(currentModel as ScreenModel);
            }
            ternDescription.SetTerCursorPos(0, -1, false);
        }

        private void LoadScreenFields(ScreenModel screenModel)
        {
            SetControlText(ternDescription, screenModel.ScreenDescriptionRTF);
            EnableControls(true, false);
        }

        void Check(bool success)
        {
        }

        /// <summary>
        /// Deletes all text, resets the default font to the Normal style and inserts the RTF only
        /// when it is non-empty; the finally block clears ignoreTextChanges even if a call throws.
        /// </summary>
        private void SetControlText(MyTern tern, string rtf)
        {
            try
            {
                ignoreTextChanges = true;
                tern.SelectAll();
                Check(tern.TerDeleteBlock(false));
                // Set after the delete so that an empty editor, and text typed into it, uses the
                // Normal style's font and color.
                editStyles.SetDefaultStyle(EditStyles.Style.Normal);
                if (rtf != null && rtf.Length > 0)
                {
                    Check (tern.InsertRtfBuf(rtf, 0, 0, true));
                }
            }
            finally
            {
                ignoreTextChanges = false;
            }
        }

        private void EnableControls(bool enable)
        {
            EnableControls(enable, enable);
        }

        private void EnableControls(bool enableDescription, bool enableAssignedTo)
        {
            ternDescription.Enabled = enableDescription;
            // Disabling also clears the text, and the background follows: white when enabled, the
            // system Control color when disabled.
            if (!enableDescription)
            {
                SetControlText(ternDescription, null);
            }
            ternDescription.TerSetCtlColor(enableDescription ? Color.White : Color.FromKnownColor(KnownColor.Control), false);
        }

        private void LoadWidgetFields(WidgetModel widgetModel)
        {
            object objDescription = widgetModel.FieldModels["Description"].Value;

            // A null field value becomes an empty string, which SetControlText treats as no text.
            string description = objDescription == null ? "" : objDescription.ToString();
            SetControlText(ternDescription, description);

            EnableControls(true);
        }

        public ZalbeDor.BaseModel Model
        {
            get
            {
                return currentModel;
            }
        }
        public void UpdateModelData()
        {
            UpdateModelFromDescription();
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblDescription = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ternDescription = new MyTern(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cboOptions
            // 
            this.cboOptions.Name = "cboOptions";
            // 
            // lblDescription
            // 
            this.lblDescription.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblDescription.Location = new System.Drawing.Point(0, 21);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(152, 16);
            this.lblDescription.TabIndex = 2;
            this.lblDescription.Text = "Description";
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.ternDescription);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 37);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(152, 243);
            this.panel1.TabIndex = 4;
            // 
            // ternDescription
            // 
            this.ternDescription.BorderMargin = true;
            this.ternDescription.Command = 0;
            this.ternDescription.Data = "";
            this.ternDescription.DictPath = "";
            this.ternDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ternDescription.DoClassCleanup = false;
            this.ternDescription.FittedView = false;
            this.ternDescription.HorzScrollBar = false;
            this.ternDescription.HtmlAddOnKey = "";
            this.ternDescription.InServer = false;
            this.ternDescription.InWebPage = false;
            this.ternDescription.Location = new System.Drawing.Point(0, 0);
            this.ternDescription.Name = "ternDescription";
            this.ternDescription.PageMode = false;
            this.ternDescription.PrintViewMode = false;
            this.ternDescription.ReadOnlyMode = false;
            this.ternDescription.RTFOutput = true;
            this.ternDescription.ShowRuler = false;
            this.ternDescription.ShowStatusBar = false;
            this.ternDescription.ShowToolBar = false;
            this.ternDescription.Size = new System.Drawing.Size(148, 239);
            this.ternDescription.SpellTimeKey = "";
            this.ternDescription.TabIndex = 0;
            this.ternDescription.TernKey = "";
            this.ternDescription.Text = "tern1";
            this.ternDescription.UseWindow = true;
            this.ternDescription.VertScrollBar = true;
            this.ternDescription.WordWrap = true;
            this.ternDescription.RtfChanged += new MyTern.RtfChangedHandler(this.ternDescription_RtfChanged);
            this.ternDescription.Leave += new System.EventHandler(this.ternDescription_Leave);
            // 
            // FieldControl
            // 
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lblDescription);
            this.Name = "FieldControl";
            this.Size = new System.Drawing.Size(152, 280);
            this.Controls.SetChildIndex(this.cboOptions, 0);
            this.Controls.SetChildIndex(this.lblDescription, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private void ternDescription_Leave(object sender, System.EventArgs e)
        {
            UpdateModelFromDescription();
        }

        /// <summary>
        /// Changes made inside SetControlText are ignored, so only edits coming from the editor
        /// mark the description as changed.
        /// </summary>
        private void ternDescription_RtfChanged(object model, System.EventArgs eventArgs)
        {
            if(!ignoreTextChanges) ternChanged = true;
        }
    }
}
