/*
 * Provides the abstract drawing surface of a chart control and turns mouse, wheel and keyboard
 * input into chart interactions: panning, rubber-band zoom, dragging and key-stepping of chart
 * cursors, point-range selection on graphs, dragging of single graph points, and coordinate
 * tooltips. The current MouseMode decides which Start, Move, End or Cancel method each mouse-down,
 * mouse-move and mouse-up reaches. That mode is reset from DefaultMouseMode and switched to Cursor
 * while the pointer hovers near an enabled cursor, and a right click cancels the gesture in
 * progress. Most gestures raise events whose arguments carry a Cancel flag so handlers can veto
 * them, while derived classes draw pan offsets and zoom rectangles through SetPanning and SetZoom.
 * Shared state includes the margin-inset CanvasRect used to map pixels to normalized or axis
 * values, flags for the gesture in progress, and a thread-pool timer that closes a wheel-scaling
 * session a quarter second after the last notch.
 */
namespace TwinCAT.Scope2.Charting.ChartingBase
{
    using System;
using System.ComponentModel;
using System.Drawing;
    using System.Diagnostics;
    using System.Text;
    using System.Windows.Forms;
using System.Threading;

    /// <summary>
    /// Zeichenst체tzelement des Chart-Controls
    /// </summary>
    public abstract class ChartCanvasBase : UserControl
    {
        // Referenz auf das hosting Control
        private Chart parentChart;
        /// <summary>
        /// Balloon tooltip used by the ToolTip mouse mode to show axis values under the click; it
        /// is shown for five seconds or until a right click hides it.
        /// </summary>
        private System.Windows.Forms.ToolTip toolTip1 = new System.Windows.Forms.ToolTip();
        /// <summary>
        /// True while the left button drags one or two grabbed chart cursors; while set, hover
        /// detection is suspended so the mode stays Cursor for the whole drag.
        /// </summary>
        bool cursorMouseActive = false;
        /// <summary>
        /// True when arrow keys may step the grabbed cursors. It is set together with a successful
        /// grab in StartCursor and cleared again by every hover check in FindMouseMode, so keys
        /// work only until the pointer next moves.
        /// </summary>
        bool cursorKeyActive = false;
        /// <summary>
        /// Hover tolerance in normalized canvas units: a cursor counts as hit when its position
        /// lies within 0.02 of the pointer, that is 2 % of the canvas width or height.
        /// </summary>
        float delta = 0.02f;
        /// <summary>
        /// One-shot timer that ends a wheel session; it is created disabled and re-armed for 250 ms
        /// after each wheel notch.
        /// </summary>
        System.Threading.Timer scaleWheelTimer;

        /// <summary>
        /// Stellt einen neuen Grid dar
        /// </summary>
        /// <param name="axis">Achse f체r den neuen Grid</param>
        /// <returns></returns>
        public abstract IGrid AddGrid(Axis axis);

        /// <summary>
        /// Entfernt eine Grid
        /// </summary>
        /// <param name="grid">Grid, der entfernt werden soll</param>
        /// <returns>True, wenn die Grid entfernt wurde</returns>
        public abstract bool RemoveGrid(IGrid grid);

        /// <summary>
        /// Stellt einen neuen Sub-Grid dar
        /// </summary>
        /// <param name="axis">Achse f체r den neuen Grid</param>
        /// <returns></returns>
        public abstract ISubGrid AddSubGrid(Axis axis);

        /// <summary>
        /// Entfernt eine Grid
        /// </summary>
        /// <param name="grid">Grid, der entfernt werden soll</param>
        /// <returns>True, wenn die Grid entfernt wurde</returns>
        public abstract bool RemoveSubGrid(ISubGrid grid);
        public abstract void AddCursor(Cursor cursor);
        public abstract bool RemoveCursor(Cursor cursor);

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="parent">Chart, welches das Control instanziert</param>
        protected ChartCanvasBase(Chart parent)
        {
            // The parent chart supplies the graphs, cursors and axes that all hit tests,
            // selections and tooltips iterate over.
            parentChart = parent;

            // Farbstift zum zeichnen des Rahmens
            pen = new Pen(this.ForeColor);

            // Rand
            this.Margin = new Padding(5);
            // Initial drawing area, inset by the margin on each side; later updates go through
            // SetCanvasRect on resize and margin changes.
            canvasRect = new Rectangle(
                this.ClientRectangle.Left + this.Margin.Left,
                this.ClientRectangle.Top + this.Margin.Top,
                this.ClientRectangle.Width - this.Margin.Vertical,
                this.ClientRectangle.Height - this.Margin.Horizontal
                );

            // Fading and animation are turned off so the balloon appears and disappears at once on
            // each click.
            toolTip1.BackColor = System.Drawing.SystemColors.Info;
            toolTip1.ForeColor = System.Drawing.SystemColors.InfoText;
            toolTip1.UseAnimation = false;
            toolTip1.IsBalloon = true;
            toolTip1.UseFading = false;

            // Timer f체r einzelne scrollwheel clicks
            scaleWheelTimer = new System.Threading.Timer(new TimerCallback(scaleWheelTimer_Tick), null, -1, -1);
        }

        protected override void OnHandleDestroyed(System.EventArgs e)
        {
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Freigabe
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the pen, the tooltip, the timer and the two graph references held by the
            // canvas; every field except the timer is set to null, so the null checks skip it on a
            // repeated call.
            if (disposing)
            {
                if (pen != null)
                {
                    pen.Dispose();
                    pen = null;
                }
                if (transformGraph != null)
                {
                    transformGraph.Dispose();
                    transformGraph = null;
                }
                if (toolTip1 != null)
                {
                    toolTip1.Dispose();
                    toolTip1 = null;
                }
                if (selectedGraph != null)
                {
                    selectedGraph.Dispose();
                    selectedGraph = null;
                }
                if (scaleWheelTimer != null)
                {
                    scaleWheelTimer.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region public properties

        /// <summary>
        /// Chart, welches das ChartCanvasBase Control instanziert hat
        /// </summary>
        public Chart ParentChart
        {
            get { return parentChart; }
        }
        #endregion

        #region Pen
        /// <summary>
        /// Farbstift zum Zeichnen der Grafen
        /// </summary>
        public Pen Pen
        {
            get { return pen; }
            private set
            {
                // The change event fires only when a different Pen instance is assigned, which
                // happens each time the fore colour changes.
                if (pen != value)
                {
                    pen = value;
                    OnPenChanged();
                }
            }
        }

        /// <summary>
        /// Event for PenChanged
        /// </summary>
        public event EventHandler PenChangedEvent;

        /// <summary>
        /// On PenChanged
        /// </summary>
        protected virtual void OnPenChanged()
        {
            if (PenChangedEvent != null)
            {
                PenChangedEvent(this, EventArgs.Empty);
            }
        }
        #endregion

        #region CanvasRect

        /// <summary>
        /// Bereich, wo gezeichnet werden soll
        /// </summary>
        public Rectangle CanvasRect
        {
            get { return canvasRect; }
            private set
            {
                // Raises CanvasRectChanged only for a real change, so a resize that leaves the
                // inset rectangle equal stays silent.
                if (canvasRect != value)
                {
                    canvasRect = value;
                    OnCanvasRectChanged();
                }
            }
        }

        /// <summary>
        /// Event for CanvasRectChanged
        /// </summary>
        public event EventHandler CanvasRectChanged;

        /// <summary>
        /// On CanvasRectChanged
        /// </summary>
        protected virtual void OnCanvasRectChanged()
        {
            if (CanvasRectChanged != null)
            {
                CanvasRectChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region DefaultMouseMode
        /// <summary>
        /// Standard Mausmodus. Dieser wird nach Maus-Moduswechsel (Zoom/Pan) 
        /// bzw. vom Benutzerinterface gesetzt.
        /// </summary>
        [Category("Charting")]
        public MouseMode DefaultMouseMode
        {
            // The default mode is the one FindMouseMode falls back to whenever the pointer is not
            // near a cursor.
            get { return defaultMouseMode; }
            set
            {
                if (defaultMouseMode != value)
                {
                    defaultMouseMode = value;
                    OnDefaultMouseModeChanged();
                }
            }
        }

        /// <summary>
        /// Event for DefaultMouseModeChanged
        /// </summary>
        public event EventHandler DefaultMouseModeChanged;

        /// <summary>
        /// On DefaultMouseModeChanged
        /// </summary>
        protected internal virtual void OnDefaultMouseModeChanged()
        {
            // Changing the default also switches the current mode at once, so the new behaviour
            // applies without waiting for a mouse move.
            this.MouseMode = defaultMouseMode;
            if (DefaultMouseModeChanged != null)
            {
                DefaultMouseModeChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region MouseMode
        /// <summary>
        /// Aktueller Mausmodus
        /// </summary>
        [Category("Charting")]
        public MouseMode MouseMode
        {
            get { return mouseMode; }
            set
            {
                if (mouseMode != value)
                {
                    mouseMode = value;
                    OnMouseModeChanged();
                }
            }
        }

        /// <summary>
        /// Event for MouseModeChanged
        /// </summary>
        public event EventHandler MouseModeChanged;

        /// <summary>
        /// On MouseModeChanged
        /// </summary>
        protected virtual void OnMouseModeChanged()
        {
            // Picks the pointer shape for the new mode; ToolTip and any unlisted mode get the
            // default arrow.
            switch (mouseMode)
            {
                case MouseMode.None:
                    this.Cursor = Cursors.Default;
                    break;

                case MouseMode.Panning:
                    this.Cursor = Cursors.NoMove2D;
                    break;

                case MouseMode.PanningHorizontalOnly:
                    this.Cursor = Cursors.NoMoveHoriz;
                    break;

                case MouseMode.Zoom:
                    this.Cursor = Cursors.Cross;
                    break;

                case MouseMode.ZoomHorizontalOnly:
                    this.Cursor = Cursors.Cross;
                    break;

                case MouseMode.Cursor:
                    this.Cursor = Cursors.Hand;
                    break;

                case MouseMode.Select:
                    this.Cursor = Cursors.Hand;
                    break;

                case MouseMode.Transform:
                    // Entering Transform mode clears any point-drag state left from an earlier
                    // drag before a new one can begin.
                    EndTransform();
                    this.Cursor = Cursors.SizeAll;
                    break;

                default:
                    this.Cursor = Cursors.Default;
                    break;
            }
            // A mode switch aborts an unfinished pan, resetting its offset, and closes an open
            // wheel session as cancelled, so no gesture survives into a mode that would not finish
            // it.
            if (panningStarted) CancelPanning();

            if (wheelMouseActive) EndScaleWheel(true);

            if (MouseModeChanged != null)
            {
                MouseModeChanged(this, EventArgs.Empty);
            }

        }

        public IGraph SelectedGraph
        {
            get { return selectedGraph; }
            set
            {
                // Every assignment clears the highlighted range of the current graph and resets
                // both indices to -1, even when the same graph is assigned again. Callers that set
                // indices must therefore do so after assigning the graph, as SelectGraphRangeBegin
                // and MoveSelectionRange do.
                if (selectedGraph != null && !selectedGraph.Disposed)
                {
                    selectedGraph.SelectRange(-1, -1);
                    selectionEndIdx = -1;
                    selectionStartIdx = -1;
                }
                // The change event fires only when a different graph, or null, is assigned.
                if (selectedGraph != value)
                {
                    selectedGraph = value;
                    OnSelectedGraphChanged();
                }
            }
        }

        /// <summary>
        /// Event for SelectedGraphChanged
        /// </summary>
        public event EventHandler SelectedGraphChanged;

        /// <summary>
        /// On SelectedGraphChanged
        /// </summary>
        protected internal virtual void OnSelectedGraphChanged()
        {
            if (SelectedGraphChanged != null)
            {
                SelectedGraphChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);
            // A new pen is built from the new fore colour and assigned through the property, which
            // raises PenChangedEvent.
            Pen = new Pen(this.ForeColor);
        }

        /// <summary>
        /// Behandlungsmethode, wenn das Control verkleinert oder vergr철횩ert wird
        /// </summary>
        /// <param name="e">Ereignisargumente</param>
        protected override void OnResize(EventArgs e)
        {
            // The drawing rectangle is recomputed before the base resize handling runs, and the
            // whole control is repainted afterwards.
            SetCanvasRect();
            base.OnResize(e);
            this.Invalidate();
        }

        private void SetCanvasRect()
        {
            // Insets the client area by the margin. With a 300x200 client and a uniform margin of
            // 5, the canvas becomes (5, 5, 290, 190).
            CanvasRect = new Rectangle(
                this.ClientRectangle.Left + this.Margin.Left,
                this.ClientRectangle.Top + this.Margin.Top,
                this.ClientRectangle.Width - this.Margin.Vertical,
                this.ClientRectangle.Height - this.Margin.Horizontal
                );
        }

        /// <summary>
        /// Behandlungsmethode, wenn sich der 횆u횩ere Abstand des Controls ge채ndert hat.
        /// </summary>
        /// <param name="e">Ereignisargumente</param>
        protected override void OnMarginChanged(EventArgs e)
        {
            base.OnMarginChanged(e);
            // A new margin changes the inset canvas, so it is recomputed and the control
            // repainted.
            SetCanvasRect();
            this.Invalidate();
        }

        /// <summary>
        /// Behandlungsmethode, wenn eine Maustaste gedr체ckt wurde
        /// </summary>
        /// <param name="e">Ereignisargumenten</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // A left press begins the gesture belonging to the current mode; ToolTip mode shows
            // its tooltip at once instead.
            if (e.Button == MouseButtons.Left)
            {
                switch (mouseMode)
                {
                    case MouseMode.None:
                        break;
                    case MouseMode.Panning:
                        StartPanning(e.Location);
                        break;
                    case MouseMode.PanningHorizontalOnly:
                        StartPanning(e.Location);
                        break;
                    case MouseMode.Zoom:
                        StartZoom(e.Location);
                        break;
                    case MouseMode.ZoomHorizontalOnly:
                        StartZoom(e.Location);
                        break;
                    case MouseMode.Cursor:
                        StartCursor(e.Location);
                        break;
                    case MouseMode.ToolTip:
                        ShowToolTip(e.Location);
                        break;
                    case MouseMode.Select:
                        // A new range selection begins when no start point exists yet or when the
                        // previous range is already complete; otherwise this click supplies the
                        // end point of the range started earlier.
                        if (selectionStartIdx < 0 | selectionEndIdx >= 0)
                            SelectGraphRangeBegin(e.Location);
                        else
                            SelectGraphRangeEnd(e.Location);
                        break;
                    case MouseMode.Transform:
                        StartTransformation(e.Location);
                        break;
                }
            }

            // A right press aborts the gesture of the current mode: an open wheel session ends as
            // cancelled, a pan or zoom is reset, a cursor grab is released, the tooltip is hidden,
            // the selection is dropped, or the point drag is ended.
            if (e.Button == MouseButtons.Right)
            {
                if (wheelMouseActive) EndScaleWheel(true);

                switch (mouseMode)
                {
                    case MouseMode.None:
                        break;
                    case MouseMode.Panning:
                        if (panningStarted) CancelPanning();
                        break;
                    case MouseMode.PanningHorizontalOnly:
                        if (panningStarted) CancelPanning();
                        break;
                    case MouseMode.Zoom:
                        if (zoomStarted) CancelZoom();
                        break;
                    case MouseMode.ZoomHorizontalOnly:
                        if (zoomStarted) CancelZoom();
                        break;
                    case MouseMode.Cursor:
                        if (cursorMouseActive) CancelCursor();
                        break;
                    case MouseMode.ToolTip:
                        ClearToolTip();
                        break;
                    case MouseMode.Select:
                        SelectedGraph = null;
                        break;
                    case MouseMode.Transform:
                        EndTransform();
                        break;
                }
            }
        }

        /// <summary>
        /// Last pointer position seen by OnMouseMove, used to ignore move events that report an
        /// unchanged location.
        /// </summary>
        private Point lastPos;
        /// <summary>
        /// Behandlungsmethode, wenn sich der Mauszeiger bewegt hat.
        /// </summary>
        /// <param name="e">Ereignisargumente</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Move events at the same pixel are skipped so hover detection and drag updates run
            // only on real motion.
            if(lastPos.X != e.Location.X || lastPos.Y != e.Location.Y)
            {
                lastPos = e.Location;

                // Hover detection runs only while no pan, zoom, wheel session or cursor drag is
                // active, so the mode cannot flip in the middle of those gestures.
                if (!panningStarted && !zoomStarted && !wheelMouseActive && !cursorMouseActive)
                {
                    FindMouseMode(e.Location);
                }
                // Only a held left button drives the drag update of the current mode.
                if (e.Button == MouseButtons.Left)
                {
                    switch (mouseMode)
                    {
                        case MouseMode.None:
                            break;
                        case MouseMode.Panning:
                            if (panningStarted) MovePanning(e.Location);
                            break;
                        case MouseMode.PanningHorizontalOnly:
                            if (panningStarted) MovePanning(e.Location);
                            break;
                        case MouseMode.Zoom:
                            if (zoomStarted) MoveZoom(e.Location);
                            break;
                        case MouseMode.ZoomHorizontalOnly:
                            if (zoomStarted) MoveZoom(e.Location);
                            break;
                        case MouseMode.Cursor:
                            if (cursorMouseActive) MoveCursor(e.Location);
                            break;
                        case MouseMode.ToolTip:
                            break;
                        case MouseMode.Transform:
                            PerformTransformation(e.Location);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Funktion zur Erkennung eines Hover akkurat 체ber einem Cursor.
        /// </summary>
        /// <param name="location">Position der Maus.</param>
        private void FindMouseMode(Point location)
        {
            // Starts from no active cursors, so a cursor the pointer has left is no longer treated
            // as grabbed.
            activeXCursor = null;
            activeYCursor = null;

            // Maus Shit
            float canvasPosX = (float)(location.X - canvasRect.Left) / (float)canvasRect.Width;
            // Maps the pointer to 0..1 across the canvas, with Y flipped so 0 is the bottom. For a
            // canvas at left 5, top 5, size 200x100, the point (105, 30) gives X 0.5 and Y 1 -
            // 25/100 = 0.75.
            float canvasPosY = 1.0f - (float)(location.Y - canvasRect.Top) / (float)canvasRect.Height;

            // Any earlier grab, and with it arrow-key stepping, is dropped on each hover check.
            cursorMouseActive = false;
            cursorKeyActive = false;

            // Tracks the closest match per direction, so when several cursors are within tolerance
            // the nearest one is picked, and on a tie the first in the chart's list wins because
            // the comparison is strict.
            float minDiffX = float.MaxValue;
            float minDiffY = float.MaxValue;
            float diff, absDiff;

            // Disabled cursors are never hit.
            foreach(TwinCAT.Scope2.Charting.ChartingBase.Cursor cursor in parentChart.Cursors)
            {
                if(cursor.Enabled == true)
                {
                    // A horizontal cursor is a line at a Y level, so it is compared against the
                    // vertical pointer position; every other direction is compared against X.
                    if(cursor.Direction == CursorDirection.Horizontal)
                    {
                        diff = Math.Abs(cursor.Position - canvasPosY);
                        if (diff < delta && diff < minDiffY)
                        {
                            minDiffY = diff;
                            activeYCursor = cursor;
                        }

                    }
                    else
                    {
                        absDiff = Math.Abs(cursor.Position - canvasPosX);
                        if (absDiff < delta && absDiff < minDiffX)
                        {
                            minDiffX = absDiff;
                            activeXCursor = cursor;
                        }
                    }

                }
            }

            // Hovering near at least one cursor switches to Cursor mode; otherwise the default
            // mode is restored, overriding any mode set directly since the last hover check.
            if (activeXCursor != null || activeYCursor != null)
            {
                this.MouseMode = MouseMode.Cursor;
            }
            else
            {
                this.MouseMode = defaultMouseMode;
            }
        }


        /// <summary>
        /// Behandlungsmethode, wenn eine Maustaste losgelassen wurde
        /// </summary>
        /// <param name="e">Ereignisargumenten</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Releasing the left button finishes the gesture in progress. Panning and zoom end
            // only if they were started, that is, not vetoed by a start handler.
            if (e.Button == MouseButtons.Left)
            {
                switch (mouseMode)
                {
                    case MouseMode.None:
                        break;
                    case MouseMode.Panning:
                        if (panningStarted) EndPanning(e.Location);
                        break;
                    case MouseMode.PanningHorizontalOnly:
                        if (panningStarted) EndPanning(e.Location);
                        break;
                    case MouseMode.Zoom:
                        if (zoomStarted) EndZoom(e.Location);
                        break;
                    case MouseMode.ZoomHorizontalOnly:
                        if (zoomStarted) EndZoom(e.Location);
                        break;
                    case MouseMode.Cursor:
                        // Ending a cursor drag keeps the grabbed cursors and the key flag, so
                        // arrow keys can still step them until the pointer moves.
                        if (cursorMouseActive) EndMouseCursor();
                        break;
                    case MouseMode.ToolTip:
                        break;
                    case MouseMode.Transform:
                        EndTransform();
                        break;

                }
            }
        }

        /// <summary>
        /// Behandlungsmethode, wenn das Mausrad gedreht wurde
        /// </summary>
        /// <param name="e">Ereignisargumenten</param>

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // Wheel events whose position lies outside the client area are ignored.
            if (e.X < 0 || e.X > this.ClientRectangle.Width || e.Y < 0 || e.Y > this.ClientRectangle.Height)
                return;

            // The wheel scales only while no pan, zoom or cursor drag is running.
            if (!panningStarted && !zoomStarted && !cursorMouseActive)
            {
                // Keyed on the default mode rather than the current one, so the wheel still scales
                // while hovering switched the mode to Cursor; None, Select and Transform defaults
                // never scale.
                switch (defaultMouseMode)
                {
                    case MouseMode.None:
                        break;
                    case MouseMode.Panning:
                        if (!wheelMouseActive) StartScaleWheel(e);
                        ScalingScaleWheel(e.Delta, e.Location);
                        break;
                    case MouseMode.PanningHorizontalOnly:
                        if (!wheelMouseActive) StartScaleWheel(e);
                        ScalingScaleWheel(e.Delta, e.Location);
                        break;
                    case MouseMode.Zoom:
                        if (!wheelMouseActive) StartScaleWheel(e);
                        ScalingScaleWheel(e.Delta, e.Location);
                        break;
                    case MouseMode.ZoomHorizontalOnly:
                        if (!wheelMouseActive) StartScaleWheel(e);
                        ScalingScaleWheel(e.Delta, e.Location);
                        break;
                    case MouseMode.Cursor:
                        if (!wheelMouseActive) StartScaleWheel(e);
                        ScalingScaleWheel(e.Delta, e.Location);
                        break;
                    case MouseMode.ToolTip:
                        if (!wheelMouseActive) StartScaleWheel(e);
                        ScalingScaleWheel(e.Delta, e.Location);
                        break;
                    case MouseMode.Select:
                        break;
                    case MouseMode.Transform:
                        break;

                }
            }
        }

        /// <summary>
        /// Specifies whether the specified key is a regular input key or a special key that requires preprocessing.
        /// </summary>
        /// <param name="keyData">One of the Keys values.</param>
        /// <returns>true if the specified key is a regular input key; otherwise, false.</returns>
        protected override bool IsInputKey(Keys keyData)
        {
            // Reporting the four arrow keys as input keys makes them reach OnKeyDown instead of
            // being used for focus navigation.
            if (keyData == Keys.Up)
            {
                return true;
            }

            else if (keyData == Keys.Down)
            {
                return true;
            }

            else if (keyData == Keys.Left)
            {
                return true;
            }

            else if (keyData == Keys.Right)
            {
                return true;
            }
            return base.IsInputKey(keyData);
        }


        /// <summary>
        /// Behandlungsmethode, wenn die Taste gedr체ckt wurde.
        /// </summary>
        /// <param name="e">Ereignisargumenten</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys act only in Cursor mode, where they step grabbed cursors, and in Select mode,
            // where they edit the selected range or change the selected graph.
            switch (mouseMode)
            {
                case MouseMode.None:
                    break;
                case MouseMode.Panning:
                    break;
                case MouseMode.PanningHorizontalOnly:
                    break;
                case MouseMode.Zoom:
                    break;
                case MouseMode.ZoomHorizontalOnly:
                    break;
                case MouseMode.Cursor:
                    MoveCursorbyKey(e);
                    break;
                case MouseMode.ToolTip:
                    break;
                case MouseMode.Select:
                    MoveSelectionRange(e);
                    break;
                default:
                    break;
            }
            base.OnKeyDown(e);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ChartCanvasBase
            // 
            this.Name = "ChartCanvasBase";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Returns null unless a derived class overrides it.
        /// </summary>
        public virtual ISeries AddSeries(SeriesTypes type)
        {
            return null;
        }

        public virtual void RemoveSeries(ISeries series)
        {
        }

        /// <summary>
        /// Pan events carry a MouseCancelEventArgs; a start handler can veto the pan, a move
        /// handler can abort it, and an end handler can cancel the final result or control
        /// redrawing.
        /// </summary>
        public event EventHandler<MouseCancelEventArgs> PanningStarted;

        public event EventHandler<MouseCancelEventArgs> PanningMove;

        public event EventHandler<MouseCancelEventArgs> PanningEnds;

        /// <summary>
        /// Neues Panning wird gestartet.
        /// </summary>
        /// <param name="location">Position des Mauszeigers beim Start der Verschiebung</param>
        protected virtual void StartPanning(Point location)
        {
            // The start point is stored before handlers run, so it stays the reference point for
            // every later move and for the end.
            startPanningPosition = location;
            MouseCancelEventArgs args = new MouseCancelEventArgs(location);
            if (PanningStarted != null)
            {
                PanningStarted(this, args);
            }

            // After a veto nothing changes and panningStarted stays false, so later moves and the
            // release are ignored.
            if(!args.Cancel)
            {
                // Each graph's rolling state is reset before the pan begins.
                foreach (IGraph g in parentChart.Graphs)
                {
                    g.ResetRolling();
                }

                panningStarted = true;
            }
        }

        /// <summary>
        /// Bewegt die Verschiebung
        /// </summary>
        /// <param name="location"></param>
        protected virtual void MovePanning(Point location)
        {
            MouseCancelEventArgs args = new MouseCancelEventArgs(startPanningPosition, location, canvasRect);
            // In horizontal-only panning the vertical offset is zeroed before handlers see it.
            if (mouseMode == MouseMode.PanningHorizontalOnly) args.MoveY = 0;

            if (PanningMove != null)
            {
                PanningMove(this, args);
            }

            // A cancelled move aborts the whole pan and resets the offset; otherwise the derived
            // class shifts the drawing by the offsets and redraws.
            if (args.Cancel)
                CancelPanning();
            else
            {
                SetPanning(args.MoveX, args.MoveY, true);
            }
        }

        protected virtual void CancelPanning()
        {
            panningStarted = false;
            // Returns the drawing to its unshifted position and redraws it.
            SetPanning(0, 0, true);
        }

        protected virtual void EndPanning(Point location)
        {
            // Horizontal-only panning ends on the start row, so the final arguments carry no
            // vertical movement.
            if (mouseMode == MouseMode.PanningHorizontalOnly) location = new Point(location.X, startPanningPosition.Y);

            MouseCancelEventArgs args = new MouseCancelEventArgs(startPanningPosition, location, canvasRect);

            if (PanningEnds != null)
            {
                PanningEnds(this, args);
            }

            // The flag is cleared before the offset reset, and the temporary offset is always
            // returned to zero. A cancelled end forces a redraw; otherwise the handler's Redraw
            // value decides whether to redraw.
            panningStarted = false;
            if (args.Cancel)
            {
                SetPanning(0, 0, true);
            }
            else
            {
                SetPanning(0, 0, args.Redraw);
            }
        }

        public event EventHandler<MouseCancelEventArgs> ZoomStarted;

        public event EventHandler<MouseCancelEventArgs> ZoomMove;

        public event EventHandler<MouseCancelEventArgs> ZoomEnds;

        /// <summary>
        /// Neues Zoomen wird gestartet
        /// </summary>
        /// <param name="location">Aktuelle Position des Mauszeigers</param>
        protected virtual void StartZoom(Point location)
        {
            // Horizontal-only zoom anchors the start at the top of the canvas and, in MoveZoom and
            // EndZoom, the far corner at the bottom, so the rectangle always spans the full canvas
            // height.
            if (mouseMode == MouseMode.ZoomHorizontalOnly) location = new Point(location.X, canvasRect.Top);
            startZoomPosition = location;
            MouseCancelEventArgs args = new MouseCancelEventArgs(location);

            if (ZoomStarted != null)
            {
                ZoomStarted(this, args);
            }

            if (!args.Cancel)
            {
                zoomStarted = true;
            }
        }

        /// <summary>
        /// Methode zum Zoomen
        /// </summary>
        /// <param name="location">Position des Mauszeigers w채hrend des Zoom-Vorganges</param>
        protected virtual void MoveZoom(Point location)
        {
            // Pins the moving corner to the canvas bottom, matching the top anchor set by
            // StartZoom.
            if (mouseMode == MouseMode.ZoomHorizontalOnly) location = new Point(location.X, canvasRect.Bottom);

            MouseCancelEventArgs args = new MouseCancelEventArgs(startZoomPosition, location, canvasRect);
            if (ZoomMove != null)
            {
                ZoomMove(this, args);
            }

            if (args.Cancel)
                CancelZoom();
            else
            {
                // Normalizes the drag into a rectangle with a non-negative size. With start (50,
                // 40), end (20, 80), MoveX -30 and MoveY 40, the origin becomes (20, 40) and the
                // size 30x40.
                int mx = args.MoveX > 0 ? args.StartLocation.X : args.EndLocation.X;
                int my = args.MoveY > 0 ? args.StartLocation.Y : args.EndLocation.Y;

                SetZoom(new Rectangle(
                    new Point(mx, my),
                    new Size(Math.Abs(args.MoveX), Math.Abs(args.MoveY))));
            }
        }

        protected virtual void CancelZoom()
        {
            zoomStarted = false;
            // An empty rectangle removes the rubber band drawn by the derived class.
            SetZoom(new Rectangle(0, 0, 0, 0));
        }

        protected virtual void EndZoom(Point location)
        {
            if (mouseMode == MouseMode.ZoomHorizontalOnly) location = new Point(location.X, canvasRect.Bottom);

            if (ZoomEnds != null)
            {
                ZoomEnds(this, new MouseCancelEventArgs(startZoomPosition, location, canvasRect));
            }
            // After ZoomEnds handlers receive the final rectangle, the rubber band is cleared in
            // the same way as when cancelling.
            zoomStarted = false;
            SetZoom(new Rectangle(0, 0, 0, 0));
        }

        protected abstract void SetPanning(int x, int y, bool redraw);
        protected abstract void SetZoom(Rectangle rect);


        protected virtual void StartCursor(Point location)
        {
            // Maus Shit
            float canvasPosX = (float)(location.X - canvasRect.Left) / (float)canvasRect.Width;
            // Uses the same normalized mapping as FindMouseMode; the cursors it found on hover
            // jump straight to the click position.
            float canvasPosY = 1.0f - (float)(location.Y - canvasRect.Top) / (float)canvasRect.Height;

            // Both an X and a Y cursor can be grabbed at once when the click lies near their
            // crossing.
            if (activeXCursor != null)
            {
                activeXCursor.Position = canvasPosX;
                cursorMouseActive = true;

            }
            if (activeYCursor != null)
            {
                activeYCursor.Position = canvasPosY;
                cursorMouseActive = true;
            }

            // Arrow keys are enabled exactly when the click grabbed something; a click that hit
            // nothing clears all cursor state.
            cursorKeyActive = cursorMouseActive;
            if (!cursorMouseActive)
                CancelCursor();
        }

        protected virtual void MoveCursor(Point location)
        {
            // Repositions the grabbed cursors to the pointer on every drag step, using normalized
            // canvas coordinates.
            if (cursorMouseActive)
            {
                // Maus Shit
                float canvasPosX = (float)(location.X - canvasRect.Left) / (float)canvasRect.Width;
                float canvasPosY = 1.0f - (float)(location.Y - canvasRect.Top) / (float)canvasRect.Height;

                if (activeXCursor != null)
                    activeXCursor.Position = canvasPosX;
                if (activeYCursor != null)
                    activeYCursor.Position = canvasPosY;
            }
        }

        protected virtual void CancelCursor()
        {
            activeXCursor = null;
            activeYCursor = null;
            cursorMouseActive = false;
            cursorKeyActive = false;
        }

        protected virtual void EndMouseCursor()
        {
            // Only the drag flag is cleared; the grabbed cursors stay active for keyboard
            // stepping.
            cursorMouseActive = false;
        }

        /// <summary>
        /// Verschieben des Cursors mit den Pfeiltasten
        /// </summary>
        /// <param name="e">Ereignisargumenten</param>
        private void MoveCursorbyKey(KeyEventArgs e)
        {
            // Keys act only after a successful grab. Left and Right step the X cursor by -1 or +1,
            // Up and Down step the Y cursor by +1 or -1, because normalized Y grows upward, and
            // Escape releases the grab.
            if (cursorKeyActive)
            {
                if (activeXCursor != null && (e.KeyCode == Keys.Left | e.KeyCode == Keys.Right))
                {
                    activeXCursor.Move(e.KeyCode == Keys.Right ? 1 : -1);
                }
                else if (activeYCursor != null && (e.KeyCode == Keys.Up | e.KeyCode == Keys.Down))
                {
                    activeYCursor.Move(e.KeyCode == Keys.Up ? 1 : -1);
                }
                else if (e.KeyCode == Keys.Escape)
                    CancelCursor();
            }
        }

        private void ShowToolTip(Point location)
        {
            // A visible tooltip is hidden first, so each click shows a fresh one.
            if (toolTip1.Active)
                ClearToolTip();

            StringBuilder sb = new StringBuilder();
            int rows = 1;

            // The text lists a header, one value per X axis, a blank line, a header and one value
            // per Y axis; rows counts these lines to size the vertical offset.
            sb.AppendLine("X-Axes:");
            rows++;

            Axis a;
            double dv, min, max;
            foreach (Axis axis in parentChart.XAxes)
            {
                a = axis;
                if (!a.Logarithmic)
                {
                    // Linear axes interpolate the label range across the canvas width. With a
                    // range from 0 to 100, canvas left 5 and width 200, a click at X 55 gives 0 +
                    // 50 * 100 / 200 = 25.
                    dv = a.LabelRange.Min + ((location.X - canvasRect.Left) * a.LabelRange.Difference / canvasRect.Width);
                    sb.AppendLine(dv.ToString("G4"));
                }
                else
                {
                    // Logarithmic axes interpolate in the display range and raise 10 to the
                    // result. A display range from 0 to 3 at mid-canvas gives 10^1.5, shown as
                    // 31.62 with four significant digits.
                    dv = Math.Pow(10, (a.DisplayRange.Min + (location.X - canvasRect.Left) * a.DisplayRange.Difference / (canvasRect.Width)));
                    sb.AppendLine(dv.ToString("G4"));
                }
                rows++;
            }
            sb.AppendLine("");
            rows++;

            sb.AppendLine("Y-Axes:");
            rows++;

            foreach (Axis axis in parentChart.YAxes)
            {
                a = axis;
                if (!a.Logarithmic)
                {
                    // Screen Y grows downward, so the value is taken from the maximum downward; a
                    // click at the canvas top shows the range maximum.
                    dv = a.LabelRange.Max - ((location.Y - canvasRect.Top) * a.LabelRange.Difference / (canvasRect.Height));
                    sb.AppendLine(dv.ToString("G4"));
                }
                else
                {
                    // Same flipped interpolation for logarithmic Y axes, done in the display range
                    // before taking the power of ten.
                    double lx = (double)(location.Y - canvasRect.Top) / (double)canvasRect.Height;
                    double dx = a.DisplayRange.Max - lx * a.DisplayRange.Difference;
                    dv = Math.Pow(10, dx);
                    sb.AppendLine(dv.ToString("G4"));
                }
                rows++;
            }

            Graphics g = this.CreateGraphics();
            SizeF size = g.MeasureString(sb.ToString(), SystemFonts.StatusFont);

            int locx = 16;
            // Shifts the balloon 16 pixels left and one font line per row plus 34 pixels up, so it
            // opens above the pointer rather than covering it.
            int locy = SystemFonts.StatusFont.Height * rows + 34;

            toolTip1.Show(sb.ToString(), this, location.X - locx, location.Y - locy, 5000);
        }

        private void ClearToolTip()
        {
            toolTip1.Hide(this);
        }

        private void SelectGraphRangeEnd(Point point)
        {
            if (selectedGraph != null)
            {
                // A click that misses the graph stores a negative index, so the next click is
                // again treated as the end point.
                selectionEndIdx = selectedGraph.HitPoint(point);

                // The start index may be larger than the end index; SelectRange receives them in
                // click order.
                if (selectionEndIdx >= 0)
                {
                    Debug.WriteLine(string.Format("start Idx: {0} end Idx: {1}", selectionStartIdx, selectionEndIdx));
                    selectedGraph.SelectRange(selectionStartIdx, selectionEndIdx);
                }
            }
            else
            {
                // Without a selected graph, both indices are reset so the next click begins a new
                // selection.
                selectionEndIdx = -1;
                selectionStartIdx = -1;
            }
        }

        private void SelectGraphRangeBegin(Point point)
        {
            int selectStartIdx;

            // Clearing the end and the selected graph first means the SelectedGraph setter below
            // will not reset the start index assigned just before it.
            selectStartIdx = -1;
            selectionEndIdx = -1;
            // Searches graphs in list order; the first selectable graph with a point under the
            // click wins and gets a one-point range.
            SelectedGraph = null;
            foreach (IGraph graph in parentChart.Graphs)
            {
                if (graph.Selectable)
                {
                    selectStartIdx = graph.HitPoint(point);
                    if (selectStartIdx >= 0)
                    {
                        selectionStartIdx = selectStartIdx;
                        SelectedGraph = graph;
                        Debug.WriteLine(selectionStartIdx, "start Idx");
                        selectedGraph.SelectRange(selectionStartIdx, selectionStartIdx);
                        break;
                    }
                }
            }
            // If no graph was hit, all selection state is cleared.
            if (selectStartIdx < 0)
            {
                selectionStartIdx = selectionEndIdx = -1;
                SelectedGraph = null;
            }
        }

        private void MoveSelectionRange(KeyEventArgs e)
        {
            bool right = false;

            // Escape drops the selection; Return completes or flips the range; Prior and Next
            // switch graphs; arrow keys then move the active end.
            if (e.KeyCode == Keys.Escape)
            {
                SelectedGraph = null;
            }
            else if (e.KeyCode == Keys.Return)
            {
                if (selectedGraph != null)
                {
                    if (selectionStartIdx >= 0)
                    {
                        // Return on a start without an end makes a one-point range. On a complete
                        // range it swaps start and end, so the arrow keys then move the other
                        // edge.
                        if (selectionEndIdx < 0)
                        {
                            selectionEndIdx = selectionStartIdx;
                            selectedGraph.SelectRange(selectionStartIdx, selectionEndIdx);
                        }
                        else
                        {
                            int swap = selectionEndIdx;
                            selectionEndIdx = selectionStartIdx;
                            selectionStartIdx = swap;
                        }
                    }
                }
                else
                {
                    // Return with no graph selected selects the whole first graph, from index 0 to
                    // Count - 1.
                    if (parentChart.Graphs.Count > 0)
                    {
                        SelectedGraph = parentChart.Graphs[0];
                        selectionStartIdx = 0;
                        selectionEndIdx = selectedGraph.Count - 1;
                        selectedGraph.SelectRange(selectionStartIdx, selectionEndIdx);
                    }
                }
            }
            else if (e.KeyCode == Keys.Prior)
            {
                // Prior moves the selection to the next graph in the list, wrapping from the last
                // to the first, and selects all its points.
                if (parentChart.Graphs.Count > 0)
                {
                    if (selectedGraph == null)
                    {
                        SelectedGraph = parentChart.Graphs[0];
                    }
                    else
                    {
                        selectedGraph.SelectRange(-1, -1);

                        // When the current graph is not found in the list, the loops change
                        // nothing and the current graph gets its full range selected again.
                        if (selectedGraph == parentChart.Graphs[parentChart.Graphs.Count - 1])
                        {
                            SelectedGraph = parentChart.Graphs[0];
                        }
                        else
                        {
                            for (int i = 0; i < parentChart.Graphs.Count - 1; i++)
                            {
                                if (selectedGraph == parentChart.Graphs[i])
                                {
                                    SelectedGraph = parentChart.Graphs[i + 1];
                                    break;
                                }
                            }
                        }
                    }
                    // Indices are set after assigning the graph, because the setter resets them.
                    selectionStartIdx = 0;
                    selectionEndIdx = selectedGraph.Count - 1;
                    selectedGraph.SelectRange(selectionStartIdx, selectionEndIdx);
                }
            }
            else if (e.KeyCode == Keys.Next)
            {
                if (parentChart.Graphs.Count > 0)
                {
                    if (selectedGraph == null)
                    {
                        SelectedGraph = parentChart.Graphs[0];
                    }
                    else
                    {
                        selectedGraph.SelectRange(-1, -1);

                        // Next walks the list the other way, to the previous graph, wrapping from
                        // the first to the last.
                        if (selectedGraph == parentChart.Graphs[0])
                        {
                            SelectedGraph = parentChart.Graphs[parentChart.Graphs.Count - 1];
                        }
                        else
                        {
                            for (int i = 1; i < parentChart.Graphs.Count; i++)
                            {
                                if (selectedGraph == parentChart.Graphs[i])
                                {
                                    SelectedGraph = parentChart.Graphs[i - 1];
                                    break;
                                }
                            }
                        }
                    }
                    selectionStartIdx = 0;
                    selectionEndIdx = selectedGraph.Count - 1;
                    selectedGraph.SelectRange(selectionStartIdx, selectionEndIdx);
                }
            }

            // Only Right and Left continue to the range edit; every other key, including those
            // handled above, returns here.
            if (e.KeyCode == Keys.Right)
                right = true;
            else if (e.KeyCode == Keys.Left)
                right = false;
            else
                return;

            if (selectedGraph != null)
            {
                // Moves the end index when the range is complete, otherwise the start index, by
                // one point in the arrow's direction.
                if (selectionEndIdx >= 0)
                {
                    selectionEndIdx += right ? 1 : -1;
                    // Clamps to the graph's points: with 10 points and the end at 9, Right gives
                    // 10, clamped back to 9; Left at 0 gives -1, clamped to 0.
                    if (selectionEndIdx < 0) selectionEndIdx = 0;
                    if (selectionEndIdx >= selectedGraph.Count) selectionEndIdx = selectedGraph.Count - 1;
                    selectedGraph.SelectRange(selectionStartIdx, selectionEndIdx);
                }
                else if (selectionStartIdx >= 0)
                {
                    selectionStartIdx += right ? 1 : -1;
                    if (selectionStartIdx < 0) selectionStartIdx = 0;
                    if (selectionStartIdx >= selectedGraph.Count) selectionStartIdx = selectedGraph.Count - 1;
                    selectedGraph.SelectRange(selectionStartIdx, selectionStartIdx);
                }
            }
        }

        public event EventHandler<TransformMouseEventArgs> StartTransform;

        public event EventHandler<TransformMouseEventArgs> MoveTransform;

        private void StartTransformation(Point location)
        {
            // Drag state is reset so a click that hits no graph leaves nothing to move.
            transformationSelectionIdx = -1;
            startTransformationPosition = location;
            int selectStartIdx = -1;
            transformGraph = null;

            // Only the uppermost Curve
            for (int idx = parentChart.Graphs.Count - 1; idx >= 0; idx--)
            {
                // Searches from the last graph to the first, so the uppermost curve at the click
                // is picked when several overlap.
                IGraph graph = parentChart.Graphs[idx];

                selectStartIdx = graph.HitPoint(location);
                if (selectStartIdx >= 0)
                {
                    transformationSelectionIdx = selectStartIdx;
                    transformGraph = graph;
                    break;
                }
            }

            if (selectStartIdx < 0)
            {
                transformationSelectionIdx = -1;
                transformGraph = null;
            }
            else
            {
                // Converts the click into the picked graph's own axis coordinates, measured across
                // the full client area rather than the inset canvas.
                Axis xAxis = transformGraph.XAxis;
                Axis yAxis = transformGraph.YAxis;


                // With a display range from 0 to 10, a client width of 200 and a click at X 50,
                // the start X is 0 + 10 * 50 / 200 = 2.5.
                transformationStartX = xAxis.DisplayRange.Min + xAxis.DisplayRange.Difference *
                    (location.X - this.ClientRectangle.Left) / this.ClientRectangle.Width;

                // Y is measured down from the axis maximum, because screen Y grows downward.
                transformationStartY = yAxis.DisplayRange.Max - yAxis.DisplayRange.Difference *
                        (location.Y - this.ClientRectangle.Top) / this.ClientRectangle.Height;


                if (StartTransform != null)
                {
                    TransformMouseEventArgs e =
                        new TransformMouseEventArgs(transformGraph, transformationSelectionIdx,
                                                    location,
                                                    transformationStartX,
                                                    transformationStartY);
                    StartTransform(this, e);
                    // A start handler may veto the drag, which clears the picked graph so later
                    // moves do nothing.
                    if (e.Cancel)
                    {
                        EndTransform();
                    }
                }
            }
        }

        private void PerformTransformation(Point location)
        {
            if (transformGraph == null)
                return;

            // A move still at the start pixel is skipped, so no zero-distance move event follows
            // the start event.
            if (location == startTransformationPosition) // avoid start event handling
                return;

            int moveX = location.X - startTransformationPosition.X;
            int moveY = location.Y - startTransformationPosition.Y;

            Axis xAxis = transformGraph.XAxis;
            Axis yAxis = transformGraph.YAxis;


            // Displacement from the drag start, not from the previous move, scaled to axis units.
            // With a range difference of 10, a width of 200 and a move of 20 pixels, dX is 1.
            double dX = xAxis.DisplayRange.Difference * moveX / this.ClientRectangle.Width;
            // Negated because dragging down, a positive pixel move, lowers the data value.
            double dY = -yAxis.DisplayRange.Difference * moveY / this.ClientRectangle.Height;

            if (MoveTransform != null)
            {
                TransformMouseEventArgs args =
                    new TransformMouseEventArgs(transformGraph, transformationSelectionIdx,
                                                startTransformationPosition,
                                                transformationStartX, transformationStartY,
                                                location,
                                                dX, dY);
                // Handlers receive the start position, the start axis values, the current location
                // and the total deltas; cancelling ends the drag.
                MoveTransform(this, args);
                if (args.Cancel)
                {
                    EndTransform();
                }
            }
        }

        private void EndTransform()
        {
            // Clears all point-drag state; PerformTransformation then ignores moves until a new
            // StartTransformation.
            startTransformationPosition = Point.Empty;
            transformationSelectionIdx = -1;
            transformGraph = null;
            transformationStartX = transformationStartY = 0;
        }

        /// <summary>
        /// Wheel events: Starts opens a session, Scaling fires once per notch with the pointer
        /// position and the direction, and Ends closes it, carrying whether it was cancelled.
        /// </summary>
        public event EventHandler<ScaleEventArgs> ScaleWheelStarts;
        public event EventHandler<ScaleEventArgs> ScaleWheelScaling;
        public event EventHandler<ScaleEventArgs> ScaleWheelEnds;

        /// <summary>
        /// True from the first wheel notch until the session ends by timeout, cancellation, a right
        /// click or a mode change.
        /// </summary>
        private bool wheelMouseActive;

        private void StartScaleWheel(MouseEventArgs e)
        {
            // Arms the one-shot timer for 250 ms, so a single isolated notch still gets a closing
            // Ends event.
            scaleWheelTimer.Change(1000 / 4, -1);
            wheelMouseActive = true;

            if (ScaleWheelStarts != null)
            {
                ScaleWheelStarts(this, ScaleEventArgs.Empty);
            }
        }

        private void ScalingScaleWheel(int delta, Point point)
        {
            // The timer is stopped while handlers run, so it cannot close the session in the
            // middle of a notch.
            scaleWheelTimer.Change(-1, -1);

            // Pointer position as fractions of the canvas size, measured from the margin edge with
            // 0 at the top. With a margin of 5 and a canvas width of 200, X 105 gives 0.5.
            double lx = (double)(point.X - this.Margin.Left) / (double)canvasRect.Width;
            double ly = (double)(point.Y - this.Margin.Top) / (double)canvasRect.Height;
            // Only the direction of the wheel delta is passed on: +1 for a positive delta, -1
            // otherwise, however far the wheel turned.
            int scrollValue = delta > 0 ? 1 : -1;

            if (ScaleWheelScaling != null)
            {
                ScaleEventArgs e = new ScaleEventArgs(lx, ly, scrollValue);
                ScaleWheelScaling(this, e);
                if (e.Cancel)
                {
                    EndScaleWheel(true);
                    return;
                }
            }
            // Without auto refresh, ForceDetermin is called on the chart's parent control after
            // each notch.
            if(!parentChart.ParentControl.AutoRefresh)
                parentChart.ParentControl.ForceDetermin();

            // Re-arming after each notch keeps the session open until 250 ms pass without a new
            // notch.
            scaleWheelTimer.Change(1000 / 4, -1);
        }

        private void EndScaleWheel(bool cancel)
        {
            // Stops the timer first, so a pending timeout cannot raise a second Ends event after
            // this one.
            scaleWheelTimer.Change(-1, -1);
            wheelMouseActive = false;

            if (ScaleWheelEnds != null)
            {
                ScaleWheelEnds(this, new ScaleEventArgs(cancel));
            }
        }

        private void scaleWheelTimer_Tick(object obj)
        {
            // The System.Threading timer calls back on a thread-pool thread, so the end of the
            // session is marshalled to the UI thread with Invoke before events are raised.
            this.Invoke(new MethodInvoker(() =>
            {
                EndScaleWheel(false);
            }));
        }

        /// <summary>
        /// Cursors grabbed by hover detection: the nearest vertical-position cursor and the nearest
        /// horizontal one; either may be null.
        /// </summary>
        Cursor activeXCursor;
        Cursor activeYCursor;
        /// <summary>
        /// Point indices of the range on the selected graph; -1 means not set, and the start may
        /// lie after the end.
        /// </summary>
        int selectionStartIdx;
        int selectionEndIdx;

        /// <summary>
        /// Graph whose point is being dragged in Transform mode; null when no drag is active.
        /// </summary>
        IGraph transformGraph = null;

        private Pen pen;
        private Rectangle canvasRect;
        private MouseMode defaultMouseMode;
        private MouseMode mouseMode;
        private IGraph selectedGraph;
        /// <summary>
        /// Pixel where the pan began; every move and the end are measured from it.
        /// </summary>
        private Point startPanningPosition;
        private bool panningStarted;
        private Point startZoomPosition;
        private bool zoomStarted;
        private Point startTransformationPosition;
        /// <summary>
        /// Index of the dragged point on transformGraph, or -1 when none is picked.
        /// </summary>
        private int transformationSelectionIdx;
        private double transformationStartX;
        private double transformationStartY;
    }
}
