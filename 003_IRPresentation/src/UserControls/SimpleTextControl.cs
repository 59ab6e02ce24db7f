#region Using directives

using System.ComponentModel;
using System.Windows.Forms;

using ZalbeDor;
using IxteTor;

#endregion

namespace IRPresentation.UserControls
{
	/// <summary>
	/// Summary description for SimpleTextControl.
	/// </summary>
	public class SimpleTextControl : BaseTextControl, IModelView
	{
		#region Private Variables
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		#endregion Private Variables

		#region Public methods
		/// <summary>For design time and dummy model use.</summary>
		public SimpleTextControl() : this(null as SimpleTextModel, null)
		{
		}

		/// <summary>
		/// Render start id 1, as in ScreenTextControl; the tag suffixes come from the render's
		/// endId.
		/// </summary>
		public SimpleTextControl(SimpleTextModel simpleTextModel,
			ApplicationSettings applicationSettings) : base(simpleTextModel)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			EditStyles editStyles = new EditStyles(this.TextProcessor, applicationSettings);
			// The render works on this control's TextProcessor so the document and the model view
			// stay in step.
			this.BaseTextRender = new SimpleTextRender
				(simpleTextModel, this.TextProcessor, applicationSettings, editStyles, 1);
		}
		#endregion Public methods

		#region Protected methods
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
		#endregion Protected methods

		#region Private methods
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// SimpleTextControl
			// 
			this.Name = "SimpleTextControl";
		}
		#endregion Component Designer generated code
		#endregion Private methods
	}
}
