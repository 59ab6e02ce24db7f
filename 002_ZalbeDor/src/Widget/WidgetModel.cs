using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using ZalbeDor.Change;
using ZalbeDor.Field;
using ZalbeDor.Widget;
using IxteTor;
using IxteTor.Serialize;
using IxteTor.Change;

namespace ZalbeDor.Widget
{
	#region Description
	/// <summary>
	/// WidgetModel is a base class for all other Widgets.
	/// </summary>
	#endregion
	[Serializable()]
	public abstract partial class WidgetModel : BaseModel, IPropertiesModel, IDeserializationCallback
	{
		const int noFootnoteNumber = 0;

		private Size widgetSize;
		private Point widgetLocation; // I need this because I need to know where a widget is
		/// <summary>
		/// Plain number set through FootnoteNumber; any change to it is recorded for undo.
		/// </summary>
		private int footnoteNumber;
		private FieldModelCollection fieldModels;
		private bool hasFootnote;
		protected Font font;
		protected Color textColor;
		private int version;

		#region Contructors/Destructors
		/// <summary>
		/// The cast selects the string constructor; a bare null would be ambiguous with the copy
		/// constructor.
		/// </summary>
		public WidgetModel () : this((string) null)
		{
		}

		/// <summary>
		/// Protect the constructor. Copy constructor.
		/// </summary>
		/// <param name="widgetModel">the widget model to copy from.</param>
		protected WidgetModel (WidgetModel widgetModel)
			: base (widgetModel)
		{
			using (new IgnoringChangeManager (ChangeHistory.Instance))
			{
				this.font = widgetModel.font;
				this.textColor = widgetModel.textColor;
				this.version = widgetModel.version;

				widgetSize = widgetModel.widgetSize;
	            widgetLocation = widgetModel.widgetLocation;

				hasFootnote = widgetModel.hasFootnote;
				footnoteNumber = widgetModel.footnoteNumber;
				// Deep copy, so the new widget never shares field models with the source.
				fieldModels = widgetModel.fieldModels.Clone () as FieldModelCollection;

				// Watch the cloned collection, so field edits on the copy reach this copy.
				AddAllWatches ();
			}
		}

		#endregion

		#region Internal Methods
		internal override void Upgrade ()
		{
			base.Upgrade ();
			// Fields are upgraded whatever this widget's version is.
			fieldModels.Upgrade ();

			if (version == 0)
			{
				if (font == null)
				{
					// Cloned so each widget owns its own Font rather than sharing the static one.
					font = defaultFont.Clone () as Font;
				}

				// Color.Empty is what an unset Color field holds.
				if (textColor == Color.Empty)
				{
					textColor = defaultTextColor;
				}
				// Raised so these defaults are applied only once.
				version = 1;
			}
		}
		#endregion

		#region Event firers

		#region Properties

		[Description ("The size of the screen in millimeters.")]
		public Size Size
		{
			get
			{
				return widgetSize;
			}
			set
			{
				// Validation comes first. Out-of-range sizes throw before anything is recorded or
				// changed. A width of 0 throws.
				ValidateRange ("Width", 1, 1000, value.Width);
				ValidateRange ("Height", 1, 1000, value.Height);

				UpdateValue ("Size", ref widgetSize, value);
			}
		}

		[Description ("The position of the widget in millimeters.")]
		public Point Location
		{
			get
			{
				return widgetLocation;
			}
			set
			{
				// Allowed range is -1000..10000 on each axis, both ends inclusive.
				ValidateRange ("X", -1000, 10000, value.X);
				ValidateRange ("Y", -1000, 10000, value.Y);

				UpdateValue ("Location", ref widgetLocation, value);
			}
		}

		[Description ("Does this widget have a footnote?")]
		public bool HasFootnote
		{
			get
			{
				return hasFootnote;
			}
			set
			{
				UpdateValue ("HasFootnote", ref hasFootnote, value);
			}
		}

		[Browsable (false)]
		public int FootnoteNumber
		{
			get
			{
				return footnoteNumber;
			}
			set
			{
				UpdateValue ("FootnoteNumber", ref footnoteNumber, value);
			}
		}

		[Browsable (false)]
		public FieldModelCollection FieldModels
		{
			get
			{
				return fieldModels;
			}
		}

        /// <summary>
        /// We override this method, when the child is this widget, and we look for changes of the footnotes which
        /// are the child fields.
        /// </summary>
		protected override void OnChildModelChange ()
		{
			// This only turns a footnote on, never off. Setting HasFootnote here fires a change,
			// and childModel_OnModelChange then fires another, so listeners see two.
			if (!hasFootnote) // If it doesn't have a footnote, maybe it should?
			{
				bool changeNoFootnoteToFootnote = false;
				foreach (FieldModel field in fieldModels)
				{
					if (!field.ValueIsEmpty) // Say it really does have a footnote, because it contains a value.
					{
						changeNoFootnoteToFootnote = true;
						break;
					}
				}
				if (changeNoFootnoteToFootnote)
				{
					HasFootnote = true;
				}
			}

			base.OnChildModelChange ();
		}

		[Browsable (false)]
		public BaseModel Properties
		{
			get
			{
				// Returns the widget itself.
				return this;
			}
		}

		#endregion
		#endregion

		private void AddAllWatches ()
		{
			// Only the field collection is watched. Each field reaches the widget through the
			// collection.
			WatchChildModelChange (fieldModels); // for changes in fieldModels
		}

		#region IDeserializationCallback

		public virtual void OnDeserialization (object sender)
		{
			// Handlers are not serialized, so the field watch is rebuilt after loading.
			AddAllWatches ();
		}
		#endregion

		/// <summary>
		/// Shared defaults. Upgrade hands out a clone of the font, not this instance.
		/// </summary>
		static readonly Font defaultFont = new Font ("Arial", 10);
		static readonly Color defaultTextColor = Color.Black;
	}
}
