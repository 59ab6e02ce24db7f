/*
 * A group model that also carries a rich text string, copied on clone and recorded through
 * UpdateValue when set. It can be built empty with a name (default "Section"), as a copy of
 * another SimpleTextModel, or from an existing GroupModel, whose children it clones.
 */
using System;
using System.Xml.Serialization;
using ZalbeDor;
using ZalbeDor.Change;
using IxteTor.Change;

namespace ZalbeDor
{
    [Serializable]
    public class SimpleTextModel : GroupModel
    {
        private string richText;

        public SimpleTextModel() : this("Section")
        {
        }

        protected SimpleTextModel(SimpleTextModel simpleTextModel) : base(simpleTextModel)
        {
            using (IgnoringChangeManager icm = new IgnoringChangeManager(ChangeHistory.Instance))
            {
                richText = simpleTextModel.richText;
            }
        }

        /// <summary>
        /// Takes the group's name and adds a clone of each child, so the source group keeps its own
        /// children; RichText starts unset.
        /// </summary>
        internal SimpleTextModel(GroupModel groupModel) : this(groupModel.Name)
        {
            using (IgnoringChangeManager icm = new IgnoringChangeManager(ChangeHistory.Instance))
            {
                foreach (BaseModel model in groupModel)
                {
                    Add(model.Clone() as BaseModel);
                }
            }
        }

        public SimpleTextModel(string name) : base(name)
        {
        }

        /// <summary>
        /// Creates a copy of this model.
        /// </summary>
        public override object Clone()
        {
            return new SimpleTextModel(this);
        }


        #region Properties

        public string RichText
        {
            get { return richText; }
            set
            {
                UpdateValue("RichText", ref richText, value);
            }
        }

        #endregion
    }
}
