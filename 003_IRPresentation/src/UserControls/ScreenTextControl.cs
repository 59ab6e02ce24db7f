#region Using directives
using System.ComponentModel;
using System.Windows.Forms;

using ZalbeDor;
using IxteTor;
#endregion

namespace IRPresentation.UserControls
{
	/// <summary>
	/// Summary description for ScreenTextControl.
	/// </summary>
	public class ScreenTextControl : BaseTextControl
	{
		#region Private Variables
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		#endregion Private Variables

		#region Public methods
		/// <summary>For design time and dummy model use.</summary>
		public ScreenTextControl() : this(null as ScreenModel, null)
		{
		}

		/// <summary>
		/// Render start id is 1; ScreenTextRender advances endId from it to give unique tag names
		/// and table ids.
		/// </summary>
		public ScreenTextControl(ScreenModel screenModel, ApplicationSettings applicationSettings) :
			base(screenModel)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			EditStyles editStyles
				= new EditStyles(this.TextProcessor, applicationSettings);
			// The render shares this control's TextProcessor, so both act on the same document.
			this.BaseTextRender =
				new ScreenTextRender
				(screenModel, this.TextProcessor, applicationSettings, editStyles, 1);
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
			// ScreenTextControl
			// 
			this.Name = "ScreenTextControl";
		}
		#endregion Component Designer generated code
		#endregion Private methods
	}
}
