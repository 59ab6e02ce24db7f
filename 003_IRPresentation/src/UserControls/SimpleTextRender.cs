/*
 * Renders a SimpleTextModel as a heading plus a tagged rich-text body, on top of GroupTextRender.
 * Each override does its own part first and then calls the base class, so group content follows
 * the body. UpdateYourModel copies the body RTF back into RichText.
 */
using ZalbeDor;
using IxteTor;
using System.Windows.Forms;

namespace IRPresentation.UserControls
{
	public class SimpleTextRender : GroupTextRender
	{
		#region Private variables
		private SimpleTextModel simpleTextModel;
		private string bodyTag;
		#endregion Private variables

		public SimpleTextRender
			(SimpleTextModel simpleTextModel,
			MyTern textProcessor,
			ApplicationSettings applicationSettings,
			EditStyles editStyles,
			int startId)
			: base(simpleTextModel, textProcessor, applicationSettings, editStyles, startId)
		{
			this.simpleTextModel = simpleTextModel;
			this.headingTag = "Name" + this.endId;
			// Store the body end id in the body tag to aviod tag id conflicts with 
			// widget group tags.
			this.bodyTag = "Body" + this.endId;
		}

		protected override void InitializeDocument()
		{
			MoveCursorToDocumentEnd();
			// Uses the Heading style when the model's Count is greater than zero, and EmptyHeading
			// when it is zero.
			EditStyles.Style editStyle =
				(simpleTextModel.Count > 0) ? EditStyles.Style.Heading : EditStyles.Style.EmptyHeading;
			this.InitializeHeading(editStyle);
			EditStyles.ApplyStyle(EditStyles.Style.Normal);
			InsertTag(this.bodyTag, " \n", false);
			InsertText(" ", true);	// A save place to put the cursor.
			base.InitializeDocument();
		}

		protected override void UpdateDocument()
		{
			UpdateHeading(simpleTextModel);
			UpdateRtfBlock(this.bodyTag, simpleTextModel.RichText);
			base.UpdateDocument();
		}

		protected override void UpdateYourModel()
		{
			using (new SuspendManager(this.simpleTextModel))
			{
				string value = GetRtfBlock(this.bodyTag);
				simpleTextModel.RichText = value;
				// The base update runs inside the same SuspendManager scope as the RichText
				// assignment.
				base.UpdateYourModel();
			}
		}
	}
}
