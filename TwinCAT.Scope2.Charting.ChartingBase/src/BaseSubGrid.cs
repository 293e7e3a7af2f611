using System;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace TwinCAT.Scope2.Charting.ChartingBase
{
    /// <summary>
    /// Zeichenklasse für die Unterteilungen der Achse
    /// </summary>
    public class BaseSubGrid : ISubGrid, IGrid, IDisposable
    {
        #region Attributes
        /// <summary>
        /// Achse, die den SubGrid besitzt.
        /// </summary>
        private Axis parentAxis;

        /// <summary>
        /// Anzahl der zu zeichnenden Striche (Unterteilungen)
        /// </summary>
        private int subDivisions;

        /// <summary>
        /// Anzahl der Striche des subgrids
        /// </summary>
        private int subGridDivisions;

        /// <summary>
        /// Gibt oder setzt die Sichtbarkeit eines SubGrids
        /// </summary>
        /// <remarks>true -> Gitter wird angezeigt, false -> wird nicht angezeigt</remarks>
        private bool visible;

        /// <summary>
        /// Enabled if SubGrid can be drawn
        /// </summary>
        private bool enabled;

        /// <summary>
        /// Gibt oder setzt die Farbe, in der die Gitterlinien des Strichgitters gezeichnet werden.
        /// </summary>
        private Color color;

        /// <summary>
        /// Eigenschaft der Klasse Pen mit der die Zeichenparameter eines Stiftes beschrieben werden. (von Microsoft .NET aus System.Drawing)
        /// </summary>
        private Pen pen;

        /// <summary>
        /// Stiftbreite für den Strich-Grid
        /// </summary>
        private int lineWidth;

        /// <summary>
        /// Base ticks for the value are visible
        /// </summary>
        private int visibleBaseTicks;

        /// <summary>
        /// Gives or set the dash style of the ticks
        /// </summary>
        private DashStyle dashStyle;
        #endregion

        #region constructor, destructor
        /// <summary>
        /// The defaults are visible, enabled, a light gray DashDot pen of width 1 and five
        /// subdivisions. SubGridDivisions and VisibleBaseTicks start at 0. The pen is built once
        /// from these values, and later Color or LineWidth changes only raise events.
        /// </summary>
        public BaseSubGrid(Axis parentAxis)
        {
            this.parentAxis = parentAxis;

            this.visible = true;
            lineWidth = 1;

            enabled = true;
            color = Color.LightGray;
            pen = new Pen(color, (float) lineWidth);
            pen.DashStyle = DashStyle.DashDot;

            subDivisions = 5;
        }

        protected bool disposed = false;
        public bool Disposed
        {
            get
            {
                return disposed;
            }
        }

        /// <summary>
        /// Repeated calls do nothing after the first. The pen is released only on the explicit
        /// Dispose path, because the finalizer path must not touch other managed objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // free managed resources
                    if (pen != null) pen.Dispose();
                }
            }
            disposed = true;
        }

        /// <summary>
        /// Runs only when Dispose was never called and only marks the grid as disposed.
        /// </summary>
        ~BaseSubGrid()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Gibt die Grid-Inputachse zurück.
        /// </summary>
        public Axis ParentAxis
        {
            get
            {
                return parentAxis;
            }
        }

        /// <summary>
        /// Sets if base values shall be visible even if thay are out of visible range
        /// </summary>
        public int VisibleBaseTicks { get => visibleBaseTicks; set => visibleBaseTicks = value; }

        /// <summary>
        /// DashStyle and VisibleBaseTicks raise no change event, unlike the other settings.
        /// DashStyle starts at the enum default Solid, independent of the pen's own dash style.
        /// </summary>
        public DashStyle DashStyle { get => dashStyle; set => dashStyle = value; }

        /// <summary>
        /// Gibt oder setzt die Anzahl der zu zeichnenden Unterteilungen.
        /// </summary>
        public int SubDivisions
        {
            get
            {
                return subDivisions;
            }
            set
            {
                // The value is capped at 25 from above only, so zero and negative counts are
                // stored. Setting 30 when 25 is already held raises no event.
                if (value > 25) value = 25;
                if (subDivisions != value)
                {
                    subDivisions = value;
                    // The field is updated before the event is raised, so handlers read the new
                    // count.
                    OnSubDivisionsChanged();
                }
            }
        }

        public event EventHandler SubDivisionsChanged;
        protected virtual void OnSubDivisionsChanged()
        {
            if (SubDivisionsChanged != null)
            {
                SubDivisionsChanged(this, EventArgs.Empty);
            }
        }

        public int SubGridDivisions
        {
            get
            {
                return subGridDivisions;
            }
            set
            {
                // There is no range check; the event fires only on a real change.
                if (subGridDivisions != value)
                {
                    subGridDivisions = value;
                    OnSubGridDivisionsChanged();
                }
            }
        }

        public event EventHandler SubGridDivisionsChanged;
        protected internal virtual void OnSubGridDivisionsChanged()
        {
            if (SubGridDivisionsChanged != null)
            {
                SubGridDivisionsChanged(this, EventArgs.Empty);
            }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    OnVisibleChanged();
                }
            }
        }

        public event EventHandler VisibleChanged;
        protected internal virtual void OnVisibleChanged()
        {
            if (VisibleChanged != null)
            {
                VisibleChanged(this, EventArgs.Empty);
            }
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnEnabledChanged();
                }
            }
        }

        public event EventHandler EnabledChanged;
        protected internal virtual void OnEnabledChanged()
        {
            if (EnabledChanged != null)
            {
                EnabledChanged(this, EventArgs.Empty);
            }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                // Color equality also compares names, so a named color and an ARGB color with the
                // same channels count as a change.
                if (color != value)
                {
                    color = value;
                    OnColorChanged();
                }

            }
        }

        public event EventHandler ColorChanged;
        protected internal virtual void OnColorChanged()
        {
            if (ColorChanged != null)
            {
                ColorChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gibt oder setzt die Breite, mit der die Gitterlinien des Strichgitter gezeichnet werden.
        /// </summary>
        public int LineWidth
        {
            get { return lineWidth; }
            set
            {
                if (lineWidth != value)
                {
                    lineWidth = value;
                    OnLineWidthChanged();
                }

            }
        }

        public event EventHandler LineWidthChanged;
        protected internal virtual void OnLineWidthChanged()
        {
            if (LineWidthChanged != null)
            {
                LineWidthChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Eigenschaft der Klasse Pen mit der die Zeichenparameter eines Stiftes beschrieben werden. (von Microsoft .NET aus System.Drawing)
        /// </summary>
        public Pen Pen
        {
            get { return pen; }
            // The grid disposes whatever pen it holds when it is disposed, so a pen assigned here
            // becomes owned by the grid. Replacing the pen raises no event.
            set { pen = value; }
        }
    }
}
