/*
 * Two flags keep the model and the text processor from feeding each other. isTextChanged records
 * an edit made since the last write-back, and isUpdatingModel stops the model's change event from
 * reloading the document while the render writes into the model.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ZalbeDor;

namespace IRPresentation.UserControls
{
	/// <summary>
	/// A text view of a model: its render builds the document in the text processor, and the
	/// user's edits go back to the model when the view is left or asked to. The document follows
	/// changes made to the model elsewhere while the view doesn't have the focus.
	/// </summary>
	public class BaseTextControl : UserControl, IModelView, IPrintable, IExportable
	{
		private System.ComponentModel.IContainer components;
		private MyTern textProcessor;
		private BaseTextRender baseTextRender;
		private readonly BaseModel model;
		/// <summary>
		/// The delegate is kept so Dispose can remove the same handler. It stays null when there is
		/// no model.
		/// </summary>
		private readonly BaseModel.ModelChangeHandler modelChangeHandler;
		private bool isTextChanged;
		private bool isUpdatingModel;

		public BaseTextControl(BaseModel model)
		{
			InitializeComponent();
			this.model = model;
			if (model != null)
			{
				modelChangeHandler = new BaseModel.ModelChangeHandler(Model_OnModelChange);
				model.AddModelChangeEventHandler(modelChangeHandler);
			}
		}

		protected MyTern TextProcessor
		{
			get { return textProcessor; }
		}

		protected BaseTextRender BaseTextRender
		{
			get { return baseTextRender; }
			// Assigning a render loads the document at once, as long as a model is present.
			set
			{
				baseTextRender = value;
				LoadDocument();
			}
		}

		#region IModelView

		public BaseModel Model
		{
			get { return model; }
		}

		public void UpdateModelData()
		{
			if (isTextChanged && baseTextRender != null)
			{
				isTextChanged = false;
				// The flag covers UpdateModel so that Model_OnModelChange ignores the events this
				// write raises. The finally block clears it even when UpdateModel throws.
				isUpdatingModel = true;
				try
				{
					baseTextRender.UpdateModel();
				}
				finally
				{
					isUpdatingModel = false;
				}
			}
		}

		#endregion

		#region IPrintable

		public void Print()
		{
			textProcessor.TerPrint(true);
		}

		#endregion

		#region IExportable

		public bool CanExport
		{
			get { return baseTextRender != null; }
		}

		/// <summary>
		/// Asks for a file, starting in the folder given, and writes the document there as RTF.
		/// </summary>
		public void Export(string defaultPath)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.DefaultExt = "rtf";
			dialog.Filter = "Rich text files (*.rtf)|*.rtf|All files (*.*)|*.*";
			// The suggested name comes from the model, so a model named "Login" suggests
			// "Login.rtf".
			dialog.FileName = model.Name + ".rtf";
			if (defaultPath != null)
			{
				dialog.InitialDirectory = defaultPath;
			}
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				ExportTo(dialog.FileName);
			}
		}

		internal void ExportTo(string fileName)
		{
			// Writes the whole document as RTF, replacing any file already at that path.
			File.WriteAllText(fileName, FieldControl.GetAllRtf(textProcessor));
		}

		#endregion

		private void LoadDocument()
		{
			if (baseTextRender != null && model != null)
			{
				baseTextRender.LoadDocument();
			}
		}

		private void Model_OnModelChange(object changedModel, EventArgs eventArgs)
		{
			// No reload happens while the focus is inside the text processor, so an edit in
			// progress is not overwritten by the model.
			if (!isUpdatingModel && !textProcessor.ContainsFocus)
			{
				LoadDocument();
			}
		}

		private void textProcessor_RtfChanged(object sender, EventArgs eventArgs)
		{
			isTextChanged = true;
		}

		private void textProcessor_Leave(object sender, EventArgs e)
		{
			UpdateModelData();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (modelChangeHandler != null)
				{
					// Removing the stored handler means the model no longer calls into this
					// control after it is disposed.
					model.RemoveModelChangeEventHandler(modelChangeHandler);
				}
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.textProcessor = new MyTern(this.components);
			this.SuspendLayout();
			this.textProcessor.Dock = DockStyle.Fill;
			this.textProcessor.Name = "textProcessor";
			this.textProcessor.TabIndex = 0;
			this.textProcessor.WordWrap = true;
			this.textProcessor.VertScrollBar = true;
			this.textProcessor.RtfChanged += new MyTern.RtfChangedHandler(this.textProcessor_RtfChanged);
			this.textProcessor.Leave += new EventHandler(this.textProcessor_Leave);
			this.Controls.Add(this.textProcessor);
			this.Name = "BaseTextControl";
			this.ResumeLayout(false);
		}
	}
}
