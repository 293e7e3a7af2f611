/*
 * Holds the appearance of one scope cursor (color, line width, orientation, name, comment) and
 * keeps the chart cursors of its parent cursor in step with it. Each setter acts only when the
 * value really changes, then calls an On…Changed hook that copies the new value onto every chart
 * cursor of the parent before raising the public event. Setting the parent applies all settings at
 * once and gives a still-default color a palette color chosen by a static instance counter. The
 * file also defines the exception types thrown for scope view errors.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.Tools;
using TwinCAT.Scope2.Charting.ChartingBase;
using TwinCAT.Scope2.View.ScopeViewControlLib.Properties;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
	[Serializable]
	public class CursorStyle : ICloneable, IScopeCursorStyle
	{

		#region Constants

		/// <summary>
		/// Counts every CursorStyle constructed, clones included; OnParentCursorChanged takes it
		/// modulo the palette length, so successive styles step through the palette.
		/// </summary>
		private static uint Count = 0;
		#endregion



		#region Data Members



		private ScopeViewControlCursor parentCursor;
		/// <summary>
		/// The field: target puts NonSerialized on the event's hidden backing field, so subscribers
		/// are not serialized with the style.
		/// </summary>
		[field:NonSerialized]
        public event EventHandler ParentCursorChanged;

		/// <summary>
		/// Plum also serves as the "no color chosen yet" marker: OnParentCursorChanged replaces it
		/// with a palette color only while it is still Plum.
		/// </summary>
		private Color color = Color.Plum;
		[field:NonSerialized]
        public event EventHandler ColorChanged;

		private int width = 1;
		[field:NonSerialized]
        public event EventHandler WidthChanged;



		/// <summary>
		/// Sixteen ARGB slots: ColorTable fills the lower entries from the scope palette and
		/// entries 8 to 15 from the colors of the module's first eight cursors.
		/// </summary>
		private int[] colorTable;

		private string name;
		[field:NonSerialized]
        public event EventHandler NameChanged;

		private CursorDirection orientation;
		[field:NonSerialized]
        public event EventHandler OrientationChanged;

		private string comment;
		[field:NonSerialized]
        public event EventHandler CommentChanged;
		#endregion


		#region Construction
		public CursorStyle()
		{
			// Every slot starts gray, so ColorTable still returns a full table when no parent is
			// set.
			colorTable = new int[16];
			for(int i = 0; i < colorTable.Length; i++)
			{
				colorTable[i] = ColorConversion.ColorToRGB(Color.Gray);
			}
			CursorStyle.Count++;
		}


		public CursorStyle(IScopeCursorStyle ics) : this()
		{
			this.ColorValue = ics.ColorValue;
			this.Name = ics.Name;
			// The interface carries orientation as a bool, true meaning horizontal, the same
			// mapping as the explicit implementation below.
			this.Orientation = ics.Orientation ? CursorDirection.Horizontal : CursorDirection.Vertical;
			this.Width = ics.Width;
			this.Comment = ics.Comment;
		}

		internal CursorStyle(ScopeViewControlCursor parent) : this()
		{
			// Assigning through the property runs OnParentCursorChanged, which pushes this style
			// onto the parent's chart cursors.
			this.ParentCursor = parent;
		}
		#endregion


		#region Properties

		[XmlIgnore]
		public ScopeViewControlCursor ParentCursor
		{
			get
			{
				return this.parentCursor;
			}
			internal set
			{
				// Reference comparison, so assigning the same parent again does not reapply the
				// style.
				if(parentCursor != value)
				{
					this.parentCursor = value;
					this.OnParentCursorChanged();
				}
			}
		}
		
		
		
		/// <summary>
		/// Color is persisted through ColorValue as a plain int instead.
		/// </summary>
		[XmlIgnore]
		public Color Color
		{
			get
			{
				return this.color;
			}
			set
			{
				if(this.color != value)
				{
					this.color = value;
					this.OnColorChanged();
				}
			}
		}




		public int ColorValue
		{
			get
			{
				// ToArgb packs alpha, red, green and blue into one int; the setter goes through
				// Color, so ColorChanged still fires.
				return ((Color)this.color).ToArgb();
			}
			set
			{
				this.Color = Color.FromArgb(value);
			}
		}
		public int Width
		{
			get
			{
				return this.width;
			}
			set
			{
				// Widths below one are clamped, so 0 or -3 become 1.
				if(value < 1)
					value = 1;
				if(this.width != value)
				{
					this.width = value;
					this.OnWidthChanged();
				}
			}
		}

		/// <summary>
		/// Rebuilt from the parent on every read, and the internal array itself is returned, so
		/// callers share it with this style.
		/// </summary>
		[XmlIgnore]
		public int[] ColorTable
		{
			get
			{
				if(this.parentCursor != null)
				{
					for(int i = 0; i < this.parentCursor.ParentCursorModule.ParentChart.ParentScope.CursorColorTable.Length; i++)
					{
						this.colorTable[i] = this.parentCursor.ParentCursorModule.ParentChart.ParentScope.CursorColorTable[i].ToArgb();
					}
					for(int i = 0; i < this.parentCursor.ParentCursorModule.Cursors.Count; i++)
					{
						// Only eight cursors fit the upper half; cursor i lands in slot i+8, so
						// the third cursor (i = 2) goes to slot 10.
						if(i == 8)
						{
							break;
						}else
						{
							this.colorTable[i+8] = this.parentCursor.ParentCursorModule.Cursors[i].Style.Color.ToArgb();
						}
					}
				}
				return this.colorTable;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				if(this.name != value)
				{
					this.name = value;
					this.OnNameChanged();
				}
			}
		}
		public CursorDirection Orientation
		{
			get
			{
				return this.orientation;
			}
			set
			{
				if(this.orientation != value)
				{
					this.orientation = value;
					OnOrientationChanged();
				}
			}
		}
		public string Comment
		{
			get
			{
				return this.comment;
			}
			set
			{
				if(this.comment != value)
				{
					this.comment = value;
					this.OnCommentChanged();
				}
			}
		}
		#endregion


		#region Event Handlers
		/// <summary>
		/// Raises the <see cref="ParentCursorChanged"/> event.
		/// </summary>
		protected internal virtual void OnParentCursorChanged()
		{
			if(parentCursor != null)
			{
				// Example: with Count 5 and an eight-entry palette the style takes palette entry 5
				// % 8 = 5.
				if(this.color == Color.Plum)
					this.Color = this.parentCursor.ParentCursorModule.ParentChart.ParentScope.CursorColorTable[
						CursorStyle.Count % (uint)this.parentCursor.ParentCursorModule.ParentChart.ParentScope.CursorColorTable.Length];

				foreach(Cursor cur in this.parentCursor.ChartCursor)
				{
					cur.Color = this.color;
					cur.Direction = this.orientation;
					cur.LineWidth = this.width;
					// Spreads cursors across the axis: Index 0 gives 11 % 100 = 11, position 0.11;
					// Index 8 gives 99, 0.99; Index 9 gives 110 % 100 = 10, 0.10.
					cur.Position = 0.01F * ((11 * (this.parentCursor.Index + 1)) % 100);
				}
			}
			// Raised after the chart cursors are updated, so handlers see the chart already in
			// sync.
			if(ParentCursorChanged != null)
			{
				ParentCursorChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Raises the <see cref="ColorChanged"/> event.
		/// </summary>
		protected internal virtual void OnColorChanged()
		{
			if(parentCursor != null)
			{
				foreach(Cursor cur in this.parentCursor.ChartCursor)
				{
					cur.Color = this.color;
				}
			}
			if(ColorChanged != null)
			{
				ColorChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Raises the <see cref="WidthChanged"/> event.
		/// </summary>
		protected internal virtual void OnWidthChanged()
		{
			if(parentCursor != null)
			{
				foreach(Cursor cur in this.parentCursor.ChartCursor)
				{
					cur.LineWidth = this.width;
				}
			}
			if(WidthChanged != null)
			{
				WidthChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Name has no chart counterpart, so only the event is raised.
		/// </summary>
		protected internal virtual void OnNameChanged()
		{
			if(this.NameChanged != null)
			{
				NameChanged(this, EventArgs.Empty);
			}
		}
		protected internal virtual void OnOrientationChanged()
		{
			if(parentCursor != null)
			{
				foreach(Cursor cur in this.parentCursor.ChartCursor)
				{
					cur.Direction = this.orientation;
				}
			}
			if(OrientationChanged != null)
			{
				OrientationChanged(this, EventArgs.Empty);
			}
		}
		protected internal virtual void OnCommentChanged()
		{
			if(this.parentCursor != null)
			{
				// A comment is not drawn; changing it only flags the parent cursor as having
				// unsaved changes.
				this.parentCursor.UnsavedChanges = true;
			}
			if(CommentChanged != null)
			{
				CommentChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Methods
		public long[] GetTimes()
		{
			return null;
		}

		public object[] GetPickValues()
		{
			return null;
		}

		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// The copy constructor copies only color, name, orientation, width and comment; the
			// clone has no parent, a gray color table and no subscribers, and it increments Count.
			CursorStyle obj = new CursorStyle(this);
			return obj;
		}

		#endregion
		#region IScopeCursorStyle Members



		/// <summary>
		/// Exposes orientation as a bool: true for horizontal, false for vertical.
		/// </summary>
		bool IScopeCursorStyle.Orientation
		{
			get
			{
				return this.orientation == CursorDirection.Horizontal;
			}
			set
			{
				if(value)
					this.Orientation = CursorDirection.Horizontal;
				else
					this.Orientation = CursorDirection.Vertical;
			}
		}

		#endregion
	}


	#region Exceptions

	public class ScopeViewException : System.ApplicationException
	{
		public ScopeViewException(string message)
			: base(message)
		{

		}
		public ScopeViewException(string message, System.Exception innerException)
			: base(message, innerException)
		{

		}
	}

	public class ScopeStateException : ApplicationException
	{
		/// <summary>
		/// Both states are public fields so a catcher can compare the state it asked for with the
		/// one the view was in.
		/// </summary>
		public ScopeViewControlStates ActualState;
		public ScopeViewControlStates RequestedState;
		internal ScopeStateException(ScopeViewControlStates actual, ScopeViewControlStates requested)
			: base(string.Format("Invalid ScopeState! {0} requested, actual: {1}", requested, actual))
		{
			this.ActualState = actual;
			this.RequestedState = requested;
		}
	}

	public class ScopeNotEmptyException : ApplicationException
	{
		public ScopeNotEmptyException()
			: base(Properties.Resources.Exception_Message_ScopeNotEmpty)
		{
		}
	}

	public class ScopeInvalidDatatypeException : ApplicationException
	{
		/// <summary>
		/// The message joins the data type name, the resource text and the signal name with no
		/// separators added here.
		/// </summary>
		public ScopeInvalidDatatypeException(string name, AdsDatatypeId dataType)
			: base(dataType.ToString() + Properties.Resources.Exception_Message_DataTypeInvalid + name)
		{
		}
	}

	#region ScopeViewControl-Exceptions

	public class ScopeInvalidProductLevel : ScopeViewException
	{
        /// <summary>
        /// Both overloads produce the same message; this one formats the enum levels through their
        /// ToString names.
        /// </summary>
        public ScopeInvalidProductLevel(Scope2ProductLevel actual, Scope2ProductLevel requiered, string requestedFeature) :
            base(string.Format("A feature is denied: '{0}'. A level of '{1}' is required; current level is '{2}'. Activate a TE130X-license in the current TwinCAT project.", requestedFeature, requiered, actual))
        {
        
        }

        public ScopeInvalidProductLevel(string actual, string requiered, string requestedFeature)
            : base(string.Format("A feature is denied: '{0}'. A level of '{1}' is required; current level is '{2}'. Activate a TE130X-license in the current TwinCAT project.", requestedFeature, requiered, actual))
        {

        }
	}

    public class ScopeUnkownProductVersionException : ScopeViewException
    {
        public ScopeUnkownProductVersionException()
            : base(string.Format("It is not possible to determine a product-level for {0}. Please try to reinstall and try again.", "TwinCAT Scope2"))
        {

        }
    }
	#endregion

	#endregion
}
