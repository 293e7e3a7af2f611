using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using TwinCAT.Scope2.Tools;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.Charting.ChartingBase;
using TwinCAT.Scope2.Charting.ChartControlLib_GDI;


namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    /// <summary>
    /// Represents an x-axis of the scope chart with its graphical representation.
    /// </summary>
    [Serializable]
    public class ScopeViewControlXAxis : IScopeXAxis, IScopeStyled, System.IDisposable
    {
        #region Members

        private static int Counter;
        private string name;
        private ScopeViewControlChart parentChart;
        private XAxisStyle style;
        private bool unsavedChanges;
        private object tag;
        private bool disposed = false;

        #endregion Members
        #region Constructors

        /// <summary>
        /// The default Constructor
        /// </summary>
        /// <remarks>If this constructor is used, do not forget to set parentChart</remarks>
        public ScopeViewControlXAxis()
        {
            //Init members
            this.style = new XAxisStyle();
            // This counter is separate from the y-axis counter. The first x-axis is "X-Axis (1)",
            // the second "X-Axis (2)".
            this.name = string.Format("X-Axis ({0})", ++Counter);

            //Layout stuff
            this.level = (int)LevelIndices.CHARTAXIS;
            this.sortPriority = -1;   //-1 To guarantee Access of sortPriority later
        }
        /// <summary>
        /// Constructor with IScopeXAxis
        /// </summary>
        /// <param name="iaxis">IScopeXAxis to copy from</param>
        public ScopeViewControlXAxis(IScopeXAxis iaxis)
            : this()
        {
            ((IScopeXAxis)this).Style = iaxis.Style;
            // Only style and sort priority are copied. The name stays the generated "X-Axis (n)".
            this.level = (int)LevelIndices.CHARTAXIS;
            this.SortPriority = iaxis.SortPriority;
        }

        /// <summary>
        /// Additional Constructor  with an parent element of type ScopeViewControlChart
        /// </summary>
        /// <param name="parent">The parent chart of type ScopeViewControlChart in which the X-Axis should be member.</param>
        /// <remarks>Exists to avoid unnecessary recall of SetParent-Function</remarks>
        internal ScopeViewControlXAxis(ScopeViewControlChart parent)
            : this()
        {
            // Unlike the y-axis, attaching a parent creates no chart element. It only links the
            // style.
            this.ParentChart = parent;
            this.level = (int)LevelIndices.CHARTAXIS;
        }

        #endregion Constructors
        #region Properties
        #region Public Properties

        /// <summary>
        /// Represents the name of the X-Axis.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set 
            { 
                if (this.name != value)
                {
                    this.name = value;
                    OnNameChanged();
                }
            }
        }
        /// <summary>
        /// Event fired when Name-property changed
        /// </summary>
        public event EventHandler NameChanged;
        /// <summary>
        /// Raises the NameChanged event.
        /// </summary>
        protected virtual void OnNameChanged()
        {
            //Mark configuration as changed
            this.UnsavedChanges = true;
            //Call event
            if (this.NameChanged != null)
            {
                this.NameChanged(this, new EventArgs());
            }
            // Title mirrors Name, so layout listeners are told on every rename.
            if (this.TitleChanged != null)
            {
                this.TitleChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Represents the parent chart of type ScopeViewControlChart.
        /// </summary>
        [XmlIgnore()]
        public ScopeViewControlChart ParentChart
        {
            get { return this.parentChart; }
            set
            {
                if (this.parentChart != value)
                {
                    //Store parent
                    this.parentChart = value;
                    //Call paren changed
                    OnParentChartChanged();
                }
            }
        }
        /// <summary>
        /// Event fired when ParentChart-property changed
        /// </summary>
        internal event EventHandler ParentChartChanged;
        /// <summary>
        /// Raises the ParentChartChanged event.
        /// </summary>
        protected virtual void OnParentChartChanged()
        {
            //Pass styled reference to other
            this.style.ParentAxis = this;
            //Call event
            if (this.ParentChartChanged != null)
            {
                this.ParentChartChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// Represents the visual / graphical styling of the axis if its parent chart is currently visible.
        /// </summary>
        public XAxisStyle Style
        {
            get { return this.style; }
            set
            {
                if (this.style != value)
                {
                    this.style = value;
                    OnStyleChanged();
                }
            }
        }
        /// <summary>
        /// Event fired when Style-property changed
        /// </summary>
        public event EventHandler StyleChanged;
        /// <summary>
        /// Raises the StyleChanged event.
        /// </summary>
        protected virtual void OnStyleChanged()
        {
            //Call event
            if (this.StyleChanged != null)
            {
                this.StyleChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Represents if configuration changes that have not been saved yet.
        /// </summary>
        [XmlIgnore()]
        public bool UnsavedChanges
        {
            get { return this.unsavedChanges; }
            set
            {
                if (this.unsavedChanges != value)
                {
                    this.unsavedChanges = value;
                    // Raised only when the value actually changes. Repeating the same value sends
                    // no event.
                    OnUnsavedChangesChanged();
                }
            }
        }
        /// <summary>
        /// Event fired when UnsavedChanges-property changed
        /// </summary>
        public event EventHandler UnsavedChangesChanged;
        /// <summary>
        /// Raises the UnsavedChangesChanged event.
        /// </summary>
        protected internal virtual void OnUnsavedChangesChanged()
        {
            //Set if on parent chart it is allocated
            if (this.parentChart != null)
            {
                //Config property has changed
                if (this.unsavedChanges) this.parentChart.UnsavedChanges = true;
            }
            //Call Event
            if (this.UnsavedChangesChanged != null)
            {
                this.UnsavedChangesChanged(this, new EventArgs());
            }
        }
       
        /// <summary>
        /// Optional property to store arbitrary data.
        /// </summary>
        [XmlIgnore()]
        public object Tag
        {
            get { return this.tag; }
            set
            {
                if (this.tag != value)
                {
                    this.tag = value;
                    OnTagChanged();
                }
            }
        }
        /// <summary>
        /// Event fired when Tag-property changed
        /// </summary>
        public event EventHandler TagChanged;
        /// <summary>
        /// Raises the TagChanged event.
        /// </summary>
        protected internal virtual void OnTagChanged()
        {
            //Call event
            if (this.TagChanged != null)
            {
                this.TagChanged(this, new EventArgs());
            }
        }

		#endregion
        #endregion
        #region Destructors

        /// <summary>
        /// Represents the state of the class disposing.
        /// </summary>
        public bool Disposed
        {
            get { return this.disposed; }
        }
        /// <summary>
        /// Disposes dependent properties.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // There is nothing to free. The call only records the disposed state, and later calls
            // do nothing.
            if (this.disposed == false)
            {
                if (disposing)
                {
                }
            }
            this.disposed = true;
        }
        /// <summary>
        /// Destructor
        /// </summary>
        ~ScopeViewControlXAxis()
        {
            Dispose(false);
        }
        /// <summary>
        /// Disposes dependent members.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        #endregion Destructors
        #region Interface functions

        IScopeXAxisStyle IScopeXAxis.Style
        {
            get { return this.style; }
            // Stores a new XAxisStyle built from value rather than the given object itself.
            set { this.Style = new XAxisStyle(value); }
        }
        #endregion Interface functions
        #region ILayoutItem-Implementation

        /// <summary>
        /// Returns the name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
        /// <summary>
        /// Get Style.
        /// </summary>
        [XmlIgnore()]
        public ILayoutEvents Settings
        {
            // Null if the style does not implement ILayoutEvents.
            get { return this.Style as ILayoutEvents; }
        }
        /// <summary>
        /// Equals Name property.
        /// </summary>
        [XmlIgnore()]
        public string Title
        {
            get { return this.Name; }
            set { this.Name = value; }
        }
        
        /// <summary>
        /// Excluded from binary serialization. Constructors do not run on deserialization, so the
        /// value is 0 afterwards.
        /// </summary>
        [NonSerialized()]
        private int level;
        /// <summary>
        /// Level index of the element. ScopeViewControlXAxis returns LevelIndex.CHARTAXIS.
        /// </summary>
        [XmlIgnore()]
        public int Level
        {
            get { return this.level; }
        }
        /// <summary>
        /// Occurs when the title property has been changed.
        /// </summary>
        public event EventHandler TitleChanged;
        #endregion ILayoutItem-Implementation
        #region IScopeSorted-Implementation

        [XmlIgnore()]
        private int sortPriority;
        public int SortPriority
        {
            get { return this.sortPriority; }
            set { this.sortPriority = value; }
        }
        #endregion
    }
}
