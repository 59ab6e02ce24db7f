/*
 * Provides a collection editor that can be opened again while its own dialog is still showing,
 * which happens when nested menu or tree item collections are edited.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;

namespace ZalbeDor.Widget
{
	/// <summary>
	/// Summary description for ReentrantCollectionEditor.
	/// </summary>
	public class ReentrantCollectionEditor : CollectionEditor
	{
		public ReentrantCollectionEditor(Type type) : base(type)
		{
			this.collectionForm = null;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// A SuspendManager wraps the edit only when the value is a BaseModel; otherwise the
			// using statement holds null, which C# allows and simply does not dispose.
			using (SuspendManager suspendManager = (value is BaseModel ? new SuspendManager(value as BaseModel) : null))
			{
				// When this editor's form is already visible, a fresh editor for the same
				// collection type handles the nested edit instead of reusing the busy form.
				if (this.collectionForm != null && this.collectionForm.Visible)
				{
					ReentrantCollectionEditor reentrantCollectionEditor = new ReentrantCollectionEditor(this.CollectionType);
					return reentrantCollectionEditor.EditValue(context, provider, value);
				}
				return base.EditValue(context, provider, value);
			}
		}
		
		protected override CollectionEditor.CollectionForm CreateCollectionForm()
		{
			// Stores the form so EditValue can tell whether it is on screen.
			this.collectionForm = base.CreateCollectionForm();
			return this.collectionForm;
		}
		
		private CollectionForm collectionForm;
	}
}
