/*
 * Renders a group model as one rich-text document made from the output of child renderers.
 * GroupTextControl builds a GroupTextRender on its text processor with a fresh EditStyles.
 * InitializeDocument writes a title line for a project model, then creates a ScreenTextRender or
 * SimpleTextRender for each screen or simple-text child and loads it at the end of the document.
 * Child renderers receive consecutive id ranges, and later reloads and model updates are passed on
 * to them in document order.
 */
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;

using SubSystems.TE;
using IxteTor;

using IRPresentation.CommandManagement;
using ZalbeDor;

namespace IRPresentation.UserControls
{
    public class GroupTextControl : BaseTextControl, IModelView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public GroupTextControl(GroupModel groupModel, ApplicationSettings applicationSettings) : base(groupModel)
        {
            InitializeComponent();
            // Id numbering for this renderer starts at 0.
            BaseTextRender = new GroupTextRender(groupModel, TextProcessor, applicationSettings, new EditStyles(TextProcessor, applicationSettings), 0);
        }

        public GroupTextControl() : this(null, null)
        {
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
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
            // 
            // GroupTextControl
            // 
            this.Name = "GroupTextControl";

        }
        #endregion
    }

    public class GroupTextRender : BaseTextRender
    {
        GroupModel groupModel;
        /// <summary>
        /// Child renderers in the order their text appears; rebuilt on each InitializeDocument.
        /// </summary>
        ArrayList textRenderers;

        public GroupTextRender(GroupModel groupModel, MyTern textProcessor, ApplicationSettings applicationSettings, EditStyles editStyles, int startId)
            : base(groupModel, textProcessor, applicationSettings, editStyles, startId)
        {
            this.groupModel = groupModel;
            textRenderers = new ArrayList();
        }

        protected override void UpdateYourModel()
        {
            // The SuspendManager is disposed when the block ends, even if a child's UpdateModel
            // throws.
            using (new SuspendManager(groupModel))
            {
                foreach (BaseTextRender docRender in textRenderers)
                {
                    docRender.UpdateModel();
                }
            }
        }

        protected override void UpdateDocument()
        {
            foreach (BaseTextRender docRender in textRenderers)
            {
                docRender.LoadDocument();
            }
        }

        /// <summary>
        /// Numbers children from EndId + 1 and stores the next free id. With EndId 0, a first child
        /// using ids 1 to 5 and a second using 6 to 9, id ends at 10 and endId becomes 10. With no
        /// children, endId becomes EndId + 1.
        /// </summary>
        protected override void InitializeDocument()
        {
            textRenderers.Clear();
            int id = EndId + 1;
            LoadGroupDocuments(groupModel, ref id);
            endId = id;
        }

        private void LoadGroupDocuments(GroupModel groupModel, ref int startId)
        {
            MoveCursorToDocumentEnd();
            if (groupModel is ProjectModel)
            {
                EditStyles.ApplyStyle(EditStyles.Style.MainTitle);
                InsertText(groupModel.Name + "\n", true);
            }

            ScreenTextRender screenTextRender;
            SimpleTextRender simpleTextRender;
            // Every child gets a leading newline, even one that is neither a screen nor simple
            // text and is then skipped; simple text gets a second newline.
            foreach (BaseModel model in groupModel)
            {
                MoveCursorToDocumentEnd();
                InsertText("\n", true);
                if (model is ScreenModel)
                {
                    screenTextRender = new ScreenTextRender((ScreenModel)model, TextProcessor, ApplicationSettings, EditStyles, startId);
                    textRenderers.Add(screenTextRender);
                    screenTextRender.LoadDocument();
                    startId = screenTextRender.EndId + 1; // We need to add one since the end of the above IDs are inclusive...
                }
                else if (model is SimpleTextModel)
                {
                    simpleTextRender = new SimpleTextRender((SimpleTextModel)model, TextProcessor, ApplicationSettings, EditStyles, startId);
                    textRenderers.Add(simpleTextRender);
                    InsertText("\n", true);
                    simpleTextRender.LoadDocument();
                    startId = simpleTextRender.EndId + 1; // We need to add one since the end of the above IDs are inclusive...
                }
            }
        }
    }
}
