/*
 * Manages the time window and mouse interaction of one scope chart view: how wide the window is
 * (DisplayWidth), where it sits in record time, whether it follows live data, and an undo/redo
 * history of window changes. Setting ParentChart hooks every chart's zoom, panning, click, wheel
 * and Y-axis events, and each handler turns the gesture into new DisplayWidth and Goto calls on
 * the chart's DisplayGroup. Every DisplayWidth change runs PerformDisplayWidth, which clamps and
 * rounds the width, may set it again (re-entering itself) and then re-fetches or restarts the
 * display. Handlers set ignorePTChanges while they make several intermediate changes, so only one
 * combined changeset reaches the undo stack at the end.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

using TwinCAT.Scope2.Charting;
using TwinCAT.Scope2.Charting.ChartingBase;

using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.ScopeClient;
using TwinCAT.Scope2.View.ScopeViewControlLib.Properties;

namespace TwinCAT.Scope2.View.ScopeViewControlLib{
	/// <summary>
	/// Operating settings of a chart(view).
	/// </summary>
	[Serializable]
	public class ChartOperating : IScopeChartOperating, IDisposable{

		#region consts, variables, events
		/// <summary>
		/// Defines the timebase-minimum.
		/// </summary>
		public const long DisplayWidthMinimum = 10000;	//must equal MinimumTimeBase in ChartLiveDrawHandling

		/// <summary>
		/// Drags shorter than this many pixels on the canvas are treated as accidental and cancel a
		/// zoom.
		/// </summary>
		const int MinimalMovePixels = 20;

		/// <summary>
		/// While true, AddTimePosChange discards entries, so the many width and position changes
		/// made during one gesture, undo or redo do not each create an undo step.
		/// </summary>
		bool ignorePTChanges = false;
		/// <summary>
		/// panningActive and zoomActive mark that Y axes carry a manual range; the next
		/// PerformDisplayWidth that passes its state guard, or StartDisplayIntern, then restores
		/// their scale via ResetPanningZoom.
		/// </summary>
		bool panningActive = false;
		bool zoomActive = false;

		/// <summary>
		/// The bottom entry of UnDoStack is a baseline that undo never pops, which is why
		/// UndoPossible means a count above one.
		/// </summary>
		private Stack<PositionTimeChangeset> UnDoStack;
		private Stack<PositionTimeChangeset> ReDoStack;

		/// <summary>
		/// Wheel zooms in live mode are applied only after this timer sees a pause in wheel events.
		/// </summary>
		private Timer wheelEndTimer;
		/// <summary>
		/// Width accumulated by wheel steps but not yet applied; zero means no wheel zoom is
		/// pending, which SetChartsScreen checks.
		/// </summary>
		private long newWheelDWidth = 0;

		private ScopeViewControlChart parentChart;
		private long startTime;
		private long endTime;
		private long positionOffset;
		private long positionAbsolute;
		/// <summary>
		/// Default width; the constructor's baseline changeset uses the same value so the first
		/// real change compares against it.
		/// </summary>
		private long displayWidth = 100000000L;
		private bool live;
		private MouseModes activeMouseMode;
		private bool undoPossible;
		private bool redoPossible;

		/// <summary>
		/// Occurs when parentChart hast been changed.
		/// </summary>
		internal event EventHandler ParentChartChanged;
		/// <summary>
		/// Occurs when starttime of active chart changed.
		/// </summary>
		internal event EventHandler StartTimeChanged; 
		/// <summary>
		/// Occurs when endttime of active chart changed.
		/// </summary>
		internal event EventHandler EndTimeChanged;
		/// <summary>
		/// Occurs when startposition of the active chart changed.
		/// </summary>
		internal event EventHandler PositionOffsetChanged;
		/// <summary>
		/// Occurs when absolut position of active chart changed.
		/// </summary>
		internal event EventHandler PositionAbsoluteChanged; 
		/// <summary>
		/// Occurs when timebase of active chart changed.
		/// </summary>
		public event EventHandler DisplayWidthChanged;
		/// <summary>
		/// Occurs when live display state changed.
		/// </summary>
		public event EventHandler LiveChanged;
		/// <summary>
		/// Occurs when mouse mode of active chart changed.
		/// </summary>
		public event EventHandler ActiveMouseModeChanged;	
		/// <summary>
		/// Occurs when UnDo-ability changed.
		/// </summary>
		public event EventHandler UndoPossibleChanged;
		/// <summary>
		/// Occurs when ReDo-ability changed.
		/// </summary>
		public event EventHandler RedoPossibleChanged;
		#endregion

		#region construction and initialisation
		/// <summary>
		/// A parent chart is not set here, so nothing touches the charts until ParentChart is
		/// assigned.
		/// </summary>
		internal ChartOperating(){
			UnDoStack = new Stack<PositionTimeChangeset>();
			ReDoStack = new Stack<PositionTimeChangeset>();
			// Baseline entry at the default width and position zero, keeping the stack non-empty
			// for AddTimePosChange and Peek in undo.
			UnDoStack.Push(new PositionTimeChangeset(100000000L,0L));
			activeMouseMode = MouseModes.NONE;
			wheelEndTimer = new Timer();
			// 400 ms without another wheel event ends a wheel zoom.
			wheelEndTimer.Interval = 400;
			wheelEndTimer.Tick += new EventHandler(wheelEndTimer_Tick);
		}

		internal ChartOperating(IScopeChartOperating iops) : this(){
			// Goes through the property, but parentChart is still null, so OnDisplayWidthChanged
			// only raises DisplayWidthChanged and does not run PerformDisplayWidth.
			DisplayWidth = iops.DisplayWidth;
		}
		#endregion

		#region eventhandling methodes
		/// <summary>
		/// SetDisplayWidth in PerformDisplayWidth works from the canvas pixel width, so a resize
		/// that leaves the canvas width different from the group's Resolution recomputes the width.
		/// </summary>
		void Canvas_CanvasRectChanged(object sender, EventArgs e){
			try {
				if(ParentChart.DisplayGroup != null)
					if(!(ParentChart.ChartControl.Charts[0].Canvas.CanvasRect.Width == ParentChart.DisplayGroup.Resolution)) {
						PerformDisplayWidth();
					}
			} catch (Exception err) {
				Errorhandler(err);
			}
		}

		private void ChartControl_ChartAdded(object sender, ChartElementEventArgs e) {
			try {
				Chart newChart = e.ChartElement as Chart;
				InitChart(newChart);
			} catch (Exception err) {
				Errorhandler(err);
			}
		}

		/// <summary>
		/// Turns a finished pan into a new start time and, in PANNING_XY, shifts the Y axes by the
		/// vertical drag.
		/// </summary>
		private void Canvas_PanningEnds(object sender, MouseCancelEventArgs e) {
			long tstart = 0;
            try {
                // The pan is redrawn by the Goto and ForceDetermin below rather than by the canvas
                // itself.
                e.Redraw = false;
                if (e.MoveX != 0){
					ignorePTChanges = true;
					// Dragging right moves the window earlier: at position 1,000,000,000, width
					// 100,000,000 and a relative move of 0.25, tstart is 975,000,000.
					tstart = positionAbsolute - (long)(e.RelativeMoveX * displayWidth);
					// Relative Verschiebung - [-1...1]
					Goto(tstart);
				}
				// With ScaleOnZoom the axes are rescaled from their data; otherwise the current
				// range is shifted by the drag. Logarithmic axes always shift.
				if (activeMouseMode == MouseModes.PANNING_XY) {
					panningActive = true;
					foreach(Axis yAxis in ((ChartCanvasBase)sender).ParentChart.YAxes) {
						if(!yAxis.Logarithmic) {
							if(ParentChart.Style.ScaleOnZoom) {
								yAxis.Autoscale = false;
								yAxis.ReScale();
							} else {
								ContinueAutoScale(yAxis, e);
								yAxis.Autoscale = false;
							}
						} else {
							ContinueAutoScaleLog(yAxis, e);
							yAxis.Autoscale = false;
						}
					}
				}
				ParentChart.ChartControl.ForceDetermin();
			} catch (Exception err) {
				Errorhandler(err);
			} finally {
				// The flag is set only when a horizontal move happened, so a pure vertical pan
				// adds no undo entry.
				if (ignorePTChanges) {
					ignorePTChanges = false;
					AddTimePosChange(new PositionTimeChangeset(this.displayWidth, tstart));
				}
			}
		}

		/// <summary>
		/// Shifts the range by the relative vertical move times the shown span: range 0..10 with
		/// RelativeMoveY 0.2 becomes 2..12.
		/// </summary>
		void ContinueAutoScale(Axis yAxis, MouseCancelEventArgs e) {
			double relOffset = e.RelativeMoveY * yAxis.DisplayRange.Difference;
			double yMinNew = yAxis.DisplayRange.Min + relOffset;
			double yMaxNew = yAxis.DisplayRange.Max + relOffset;
			ValueRange myRange = new ValueRange(yMinNew, yMaxNew);
			yAxis.ManualRange = myRange;
		}

		/// <summary>
		/// DisplayRange of a logarithmic axis is treated as exponents, so the shift is rounded to
		/// whole decades and the new bounds are raised to powers of ten before becoming the manual
		/// range.
		/// </summary>
		void ContinueAutoScaleLog(Axis yAxis, MouseCancelEventArgs e) {
			double relOffset = e.RelativeMoveY * yAxis.DisplayRange.Difference;
			// Example: exponents 0..3 with RelativeMoveY 0.4 give 1.2, rounded to 1, so the manual
			// range becomes 10..10,000.
			relOffset = Math.Round(relOffset);
			double yMinNew = yAxis.DisplayRange.Min + relOffset;
			double yMaxNew = yAxis.DisplayRange.Max + relOffset;
			ValueRange myRange = new ValueRange(Math.Pow(10.0, yMinNew), Math.Pow(10.0, yMaxNew)); 
			yAxis.ManualRange = myRange;
		}

		/// <summary>
		/// Turns a zoom rectangle into a narrower width and a new start time, and in ZOOM_XY also
		/// sets each Y axis to the dragged vertical span.
		/// </summary>
		private void Canvas_ZoomEnds(object sender, MouseCancelEventArgs e) {
			long tstart = 0;
            try {
                // A rectangle under 20 pixels in either direction is canceled and changes nothing.
                if (Math.Abs(e.MoveX) < MinimalMovePixels || Math.Abs(e.MoveY) < MinimalMovePixels) {
                    e.Cancel = true;
                } else if (e.MoveX != 0){
					ignorePTChanges = true;
					long oldstart = positionAbsolute;
					// The selected fraction of the canvas width becomes the new width: 0.2 of
					// 100,000,000 gives 20,000,000.
					float selArea = Math.Abs(e.RelativeMoveX);
					float displayWidthOld = displayWidth;
					long selareaConvert = (long)(displayWidth * selArea);
					// The setter runs PerformDisplayWidth, which may round or clamp the width;
					// downMm below is half the difference, so a 20,000,000 selection widened to
					// 30,000,000 starts 5,000,000 earlier and stays centered.
					this.DisplayWidth = selareaConvert;
					
					// ****** determin new position and render new
					long downMm = (displayWidth - selareaConvert) / 2;
					// Offset of the left edge of the rectangle, whichever way it was dragged, as a
					// share of the canvas width applied to the width before zooming.
					long upMm;
					if (e.EndLocation.X < e.StartLocation.X)
						upMm = (long)((e.EndLocation.X / e.BaseRectangle.Width) * displayWidthOld);
					else
						upMm = (long)((e.StartLocation.X / e.BaseRectangle.Width) * displayWidthOld);

					// New start: old start plus the left edge offset, minus the centering margin.
					tstart = oldstart + upMm - downMm;
					Goto(tstart);

					// ******* Y-Axes handling
					if (activeMouseMode == MouseModes.ZOOM_XY) {
						// Marks the Y axes as manually ranged so a later PerformDisplayWidth
						// resets them.
						if (e.MoveY != 0) {
							zoomActive = true;
							foreach(Axis yAxis in ((ChartCanvasBase)sender).ParentChart.YAxes) {
								// Screen Y grows downward, so Height minus Y is the distance from
								// the bottom; the start point gives yMax and the end point yMin.
								double yMax = yAxis.DisplayRange.Min + ((e.BaseRectangle.Height - e.StartLocation.Y) / e.BaseRectangle.Height) * yAxis.DisplayRange.Difference;
								double yMin = yAxis.DisplayRange.Min + ((e.BaseRectangle.Height - e.EndLocation.Y) / e.BaseRectangle.Height) * yAxis.DisplayRange.Difference;
								if(!yAxis.Logarithmic) {
									// Swaps the bounds for upward drags so the range is passed as
									// lower, upper.
									if (e.MoveY > 0)
										yAxis.ManualRange = new ValueRange(yMin, yMax);
									else
										yAxis.ManualRange = new ValueRange(yMax, yMin);
								} else {
									// As in panning, logarithmic axes hold exponents, so the
									// bounds are raised to powers of ten.
									if (e.MoveY > 0)
										yAxis.ManualRange = new ValueRange(Math.Pow(10.0, yMin), Math.Pow(10.0, yMax));
									else
										yAxis.ManualRange = new ValueRange(Math.Pow(10.0, yMax), Math.Pow(10.0, yMin));
								}
								yAxis.Autoscale = false;
							}
						}
					}
				}
			} catch (Exception err) {
				Errorhandler(err);
			} finally {
				if (ignorePTChanges) {
					ignorePTChanges = false;
					AddTimePosChange(new PositionTimeChangeset(this.displayWidth, tstart));
				}
			}
		}

        /// <summary>
        /// Applies ranges reported by the chart's own zoom: the horizontal axis sets width and
        /// start, vertical axes take their range only when the style allows Y zoom.
        /// </summary>
        void Chart_ZoomEnds(object sender, ZoomEventArgs e) {
            long tstart = 0;
            try {
                // Set before the loop, so one undo entry is recorded in finally even if no
                // horizontal axis is in the ranges.
                ignorePTChanges = true;
                foreach (var axis in e.AxisRanges.Keys) {
                    // The range minimum is the new start and its span the new width; Goto then
                    // reapplies the start after the width change.
                    if (axis.Direction == System.Windows.Forms.Orientation.Horizontal) {
                        ValueRange range = e.AxisRanges[axis];
                        tstart = (long)range.Min;
                        this.DisplayWidth = (long)range.Difference;
                        Goto(tstart);
                    } else {
                        if (ParentChart.Style.YZoom) {
                            zoomActive = true; // Sonst resetted PerformDisplayWith die Anzeirten!
                            axis.ManualRange = e.AxisRanges[axis];
                            axis.Autoscale = false;
                        }
                    }
                }
            } catch (Exception err) {
                Errorhandler(err);
            } finally {
                if (ignorePTChanges) {
                    ignorePTChanges = false;
                    AddTimePosChange(new PositionTimeChangeset(this.displayWidth, tstart));
                }
            }
		}

		/// <summary>
		/// Stored changesets carry Y ranges only for axes that existed when they were pushed, so a
		/// new axis restarts the history.
		/// </summary>
		private void Chart_YAxisAdded(object sender, ChartElementEventArgs e) {
			try {
				ResetUndoStack();
			} catch (Exception err) {
				Errorhandler(err);
			}
		}

		/// <summary>
		/// Right click steps back one window change.
		/// </summary>
		private void Canvas_MouseClick(object sender, MouseEventArgs e) {
			try {
				if (e.Button == MouseButtons.Right)
					UndoTimePositionChange();
			} catch (Exception err) {
				Errorhandler(err);
			}
		}

		/// <summary>
		/// Only live mode zooms by wheel; each notch changes the pending width by two units one
		/// decade below its leading digit.
		/// </summary>
		private void Canvas_MouseWheel(object sender, MouseEventArgs e) {
			try {
                if(Live) {
                    wheelEndTimer.Enabled = false;
                    // Consecutive notches build on the pending width, not on the applied one.
                    long tempDWidth = newWheelDWidth == 0 ? displayWidth : newWheelDWidth;
                    // Example: 100,000,000 gives exponent 8 and a step of 20,000,000, so a notch
                    // up yields 80,000,000; from there the exponent is 7 and the next step only
                    // 2,000,000.
                    int tempPot = (int)Math.Log10((double)tempDWidth);
                    if (e.Delta > 0)
                        newWheelDWidth = tempDWidth - (long)Math.Pow(10, tempPot - 1) * 2;
                    else
                        newWheelDWidth = tempDWidth + (long)Math.Pow(10, tempPot - 1) * 2;
                    // Clamped so the pending width never goes below the minimum timebase.
                    if(newWheelDWidth < DisplayWidthMinimum)
                        newWheelDWidth = DisplayWidthMinimum;
                    // A change to at least double or at most half the applied width is applied at
                    // once; smaller ones only move the X axis range as a preview until the timer
                    // fires.
                    float wheelRelation = (float)displayWidth / (float)newWheelDWidth;
                    if(wheelRelation>= 2 || wheelRelation <= 0.5) {
                        this.DisplayWidth = newWheelDWidth;
                        newWheelDWidth = 0;
                    } else {
                        // When the recorded span is still shorter than the window, the preview
                        // starts at the current position; otherwise it ends at endTime so the
                        // newest data stays at the right edge.
                        if (!Live || endTime < startTime + displayWidth) {
                            foreach(var chart in ParentChart.ChartControl.Charts) {
                                chart.XAxes[0].ManualRange = new ValueRange(positionAbsolute, positionAbsolute + newWheelDWidth);
                            }
                        } else {
                            foreach(var chart in ParentChart.ChartControl.Charts) {
                                chart.XAxes[0].ManualRange = new ValueRange(endTime - newWheelDWidth, endTime);
                            }
                        }
                        // Disabled at the top of each event and restarted here, so the timer fires
                        // only 400 ms after the last notch.
                        wheelEndTimer.Start();
                    }
                }
			} catch (Exception err) {
				Errorhandler(err);
			}
		}

		/// <summary>
		/// Applies the pending wheel width once, then clears it so SetChartsScreen returns to the
		/// normal range.
		/// </summary>
		void wheelEndTimer_Tick(object sender, EventArgs e) {
			try {
				this.DisplayWidth = newWheelDWidth;
				newWheelDWidth = 0;
				wheelEndTimer.Stop();
			} catch (Exception err) {
				Errorhandler(err);
			}
		}
		#endregion

		#region properties and change handler
		/// <summary>
		/// <para>Handles the containing Object.</para>
		/// </summary>
		[XmlIgnore]
		public ScopeViewControlChart ParentChart { 
			get { return parentChart; }
			internal set {
				if (parentChart != value) {
					parentChart = value;
					OnParentChartChanged();
				}
			}
		}
		/// <summary>
		/// Execute the ParentChartChanged event. Method is called everytime ParentChart has been changed.
		/// </summary>
		protected internal virtual void OnParentChartChanged() {
			// Subscribes to canvas-size changes of the first chart only, to added charts, and
			// initialises every existing chart.
			if (parentChart != null) {
				parentChart.ChartControl.Charts[0].Canvas.CanvasRectChanged += new EventHandler(Canvas_CanvasRectChanged);
				parentChart.ChartControl.ChartAdded += new EventHandler<ChartElementEventArgs>(ChartControl_ChartAdded);
				foreach (Chart canvasChart in parentChart.ChartControl.Charts) {
					InitChart(canvasChart);
				}
			}

			if (this.ParentChartChanged != null) {
				ParentChartChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// starttime of live mode.
		/// </summary>
		internal long StartTime {
			get { return startTime; }
			set {
				if (startTime != value) {
					startTime = value;
					OnStartTimeChanged();
				}
			}
		}
		/// <summary>
		/// Execute the StartTimeChanged event. Method is called everytime StartTime has been changed.
		/// </summary>
		protected internal virtual void OnStartTimeChanged() {
			// Keeps PositionOffset equal to positionAbsolute minus StartTime whenever either
			// changes through its property.
			this.PositionOffset = this.positionAbsolute - this.StartTime;
			if (this.StartTimeChanged != null) {
				StartTimeChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// endtime of live mode.
		/// </summary>
		internal long EndTime {
			get { return endTime; }
			set {
				if (endTime != value) {
					endTime = value;
					OnEndTimeChanged();
				}
			}
		}
		/// <summary>
		/// Execute the EndTimeChanged event. Method is called everytime EndTime has been changed.
		/// </summary>
		protected internal virtual void OnEndTimeChanged() {
			if (this.EndTimeChanged != null) {
				EndTimeChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// startposition in record time of the loaded displaykurvedata in reply
		/// </summary>
		internal long PositionOffset {
			get { return positionOffset; }
			set {
				if (positionOffset != value) {
					positionOffset = value;
					OnPositionOffsetChanged();
				}
			}
		}
		/// <summary>
		/// Executes the PositionOffsetChanged event.
		/// </summary>
		protected internal virtual void OnPositionOffsetChanged() {
			if (this.PositionOffsetChanged != null) {
				PositionOffsetChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// absolute position of the loaded displayeddata in recordtime.
		/// </summary>
		internal long PositionAbsolute {
			get { return positionAbsolute; }
			set {
				if (positionAbsolute != value) {
					positionAbsolute = value;
					OnPositionAbsoluteChanged();
				}
			}
		}
		/// <summary>
		/// Execute the PositioAbsoluteChanged event.
		/// </summary>
		protected internal virtual void OnPositionAbsoluteChanged() {
			// Same relation as in OnStartTimeChanged: offset is absolute position minus start
			// time.
			this.PositionOffset = this.positionAbsolute - this.StartTime;
			if (this.PositionAbsoluteChanged != null) {
				PositionAbsoluteChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Width in nanoseconds of the displayed values.
		/// </summary>
		public long DisplayWidth {
			get { return displayWidth; }
			set {
				if (displayWidth != value) {
					displayWidth = value;
					// May run PerformDisplayWidth again from inside PerformDisplayWidth, since
					// that method corrects the width by assigning this property.
					OnDisplayWidthChanged();
				}
			}
		}
		/// <summary>
		/// Execute the DisplayWidthChanged event. Method is called everytime DisplayWidth has been changed.
		/// </summary>
		protected virtual void OnDisplayWidthChanged() {
			// Without a parent chart only the event is raised; with one the width is applied and
			// the view is marked unsaved.
			if (parentChart != null) {
				PerformDisplayWidth();
				parentChart.UnsavedChanges = true;
			}		
			if (DisplayWidthChanged != null) {
				DisplayWidthChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// <para>Live display state.</para>
		/// </summary>
		[XmlIgnore]
		public bool Live {
			get { return this.live; }
			set {
				if (live != value) {
					live = value;
					OnLiveChanged();
				}
			}
		}
		/// <summary>
		/// <para>Execute the LiveChanged event. Method is called everytime Live has been changed.</para>
		/// </summary>
		protected virtual void OnLiveChanged() {
			// Live display disables mouse gestures; a stopped display switches to panning, in both
			// axes if the style allows Y zoom.
			if(ParentChart != null) {
				if(Live) {
					this.ActiveMouseMode = MouseModes.NONE;
				} else {
					if(ParentChart.Style.YZoom) {
						this.ActiveMouseMode = MouseModes.PANNING_XY;
					} else {
						this.ActiveMouseMode = MouseModes.PANNING_X;
					}
				}
			}
			if (LiveChanged != null) {
				LiveChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// <para>Active MauseMode</para>
		/// </summary>
		[XmlIgnore]
		public MouseModes ActiveMouseMode {
			get { return this.activeMouseMode; }
			set {
				if (this.activeMouseMode != value) {
					this.activeMouseMode = value;
					OnActiveMouseModeChanged();
				}
			}
		}
		/// <summary>
		/// <para>Execute the ActiveMouseModeChanged event. Method is called everytime ActiveMouseMode has been changed.</para>
		/// </summary>
		protected internal virtual void OnActiveMouseModeChanged() {
			// Maps the view's mouse mode onto the default mouse mode of every chart canvas;
			// ParentChart must be set before this runs.
			switch (activeMouseMode) {
				case MouseModes.NONE:
					foreach(Chart chart in ParentChart.ChartControl.Charts)
						chart.Canvas.DefaultMouseMode = MouseMode.None;
					break;
				case MouseModes.CURSOR:
					foreach(Chart chart in ParentChart.ChartControl.Charts)
						chart.Canvas.DefaultMouseMode = MouseMode.Cursor;
					break;
				case MouseModes.ZOOM_X:
					foreach(Chart chart in ParentChart.ChartControl.Charts)
						chart.Canvas.DefaultMouseMode = MouseMode.ZoomHorizontalOnly;
					break;
				case MouseModes.ZOOM_XY:
					foreach (Chart chart in ParentChart.ChartControl.Charts)
						chart.Canvas.DefaultMouseMode = MouseMode.Zoom;
					break;
				case MouseModes.PANNING_X:
					foreach (Chart chart in ParentChart.ChartControl.Charts)
						chart.Canvas.DefaultMouseMode = MouseMode.PanningHorizontalOnly;
					break;
				case MouseModes.PANNING_XY:
					foreach(Chart chart in ParentChart.ChartControl.Charts)
						chart.Canvas.DefaultMouseMode = MouseMode.Panning;
					break;
			}
			if (ActiveMouseModeChanged != null) {
				ActiveMouseModeChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Indicates wether an earlier TimePosition could be undone.
		/// </summary>
		[XmlIgnore]
		public bool UndoPossible {
			get { return undoPossible; }
			set { 
				if (undoPossible != value) {
					undoPossible = value;
					OnUndoPossibleChanged();
				}
			}
		}
		/// <summary>
		/// Execute the UndoPossibleChanged event. Method is called everytime UndoPossible has been changed.
		/// </summary>
		protected internal virtual void OnUndoPossibleChanged() {
			if (UndoPossibleChanged != null) {
				UndoPossibleChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Indicates wether an undone TimePosition could be redone.
		/// </summary>
		[XmlIgnore]
		public bool RedoPossible {
			get { return redoPossible; }
			set {
				if (redoPossible != value) {
					redoPossible = value;
					OnRedoPossibleChanged();
				}
			}
		}

		/// <summary>
		/// Execute the RedoPossibleChanged event. Method is called everytime RedoPossible has been changed.
		/// </summary>
		protected internal virtual void OnRedoPossibleChanged() {
			if (RedoPossibleChanged != null) {
				RedoPossibleChanged(this, EventArgs.Empty);
			}
		}
        #endregion
        #region IDisposable Member
        private bool disposed = false;
        /// <summary>
        /// Indicates if this object has been disposed
        /// </summary>
        public bool Disposed {
            get { return disposed; }
        }
        /// <summary>
        /// called by dispose or destructor
        /// disponse all ressources
        /// </summary>
        /// <param name="disposing">true if dispose, false if destructor</param>
        protected virtual void Dispose(bool disposing) {
            // Only the undo stack is emptied; the finalizer path skips it and just marks the
            // object disposed.
            if (!this.disposed) {
                if (disposing) {
                    if(UnDoStack != null) {
                        UnDoStack.Clear();
                        UnDoStack = null;
                    }
                }
            }
            this.disposed = true;
        }
        /// <summary>
        /// destructor
        /// </summary>
        ~ChartOperating() {
            Dispose(false);
        }
        /// <summary>
        /// Dispose all ressources by calling this.Dispose(true), CALLED by user!
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region methodes
		/// <summary>
		/// Central routine after every width change: enforce the minimum, round to a multiple of
		/// it, limit to the record time, label the X axes, then re-fetch or restart the display at
		/// the new width. Each correcting assignment re-enters this method through the setter and
		/// returns, so only the innermost call with an accepted width does the display work.
		/// </summary>
		internal void PerformDisplayWidth() {
			try {
				// Widths below 10,000 are raised to the minimum first.
				if(displayWidth < DisplayWidthMinimum) {
					this.DisplayWidth = DisplayWidthMinimum;
					return;
				}

				// Rounds up to the next multiple of the minimum: 123,456,789 has remainder 6,789,
				// so 3,211 is added to give 123,460,000.
				if(displayWidth % DisplayWidthMinimum != 0)	{// If the display width is no exact multiple of the minimum width
					this.DisplayWidth = this.DisplayWidth + (DisplayWidthMinimum - displayWidth % DisplayWidthMinimum);
					return;
				}
                
				long maxTimeBase = 0;
				// In single shot outside REPLY, the width is kept below the record time by a
				// margin depending on its size.
				if (this.ParentChart.ParentScope.Operating.StopMode == StopMode.SINGLE_SHOT && ParentChart.ParentScope.Operating.State != ScopeViewControlStates.REPLY) {
					maxTimeBase = this.ParentChart.ParentScope.Operating.RecordTime;
					// Record time 1,000,000,000 gives 900,000,000; 300,000,000 gives 280,000,000;
					// 100,000,000 gives 90,000,000. A result of zero or below disables the clamp.
					if(maxTimeBase > 600000000)
						maxTimeBase = maxTimeBase - 100000000;
					else if(maxTimeBase > 200000000)
						maxTimeBase = maxTimeBase - 20000000;
					else
						maxTimeBase = maxTimeBase - 10000000;

					if ((displayWidth > maxTimeBase) && (maxTimeBase > 0)){
						this.DisplayWidth = maxTimeBase;
						return;
					}
				} else if (displayWidth > this.ParentChart.ParentScope.Operating.RecordTime){
					this.DisplayWidth = this.ParentChart.ParentScope.Operating.RecordTime;
					return;
				}

				// Axis labels run from 0 to the width, so the time scale is relative to the window
				// start.
				foreach (Chart Canvas in ParentChart.ChartControl.Charts) {
					if (Canvas.XAxes.Count > 0) {
						Canvas.XAxes[0].LabelRange = new ValueRange(0.0, displayWidth);
					}
				}
				// Before recording there is no data to fetch, so only the labels are updated.
				if(ParentChart.ParentScope.State < ScopeViewControlStates.RECORD)
					return;

				if (panningActive | zoomActive)
					ResetPanningZoom();
				if(ParentChart != null) {
					bool islive = live;
					// Layout is suspended while the display is stopped, resized and restarted;
					// ResumeLayout is in finally.
					ParentChart.ChartPanel.SuspendLayout();
					if (live)
						StopDisplay();
					// StopDisplay cleared live; restoring the field without the event makes the
					// nested call, started by raising the width to LiveMinimum, stop and then
					// restart the live display itself.
					if(islive && displayWidth < ParentChart.DisplayGroup.LiveMinimum) {
						live = islive;
						this.DisplayWidth = ParentChart.DisplayGroup.LiveMinimum;
						return;
					}
					// The group may adjust the width to the canvas pixel width; assigning through
					// the property re-enters this method when it differs.
					if(ParentChart.ChartControl.Charts[0].Canvas.CanvasRect.Width > 0) {
						DisplayWidth = ParentChart.DisplayGroup.SetDisplayWidth(displayWidth, (uint)ParentChart.ChartControl.Charts[0].Canvas.CanvasRect.Width);
					}
					// A stopped window that would run past the end of the data is moved back to
					// end at EndTime; otherwise a live display restarts, or a stopped one is
					// refreshed at its current position.
					if(!islive && displayWidth + PositionAbsolute > ParentChart.DisplayGroup.EndTime) {
						Goto(ParentChart.DisplayGroup.EndTime - displayWidth);
					} else {
						if (islive)
							StartDisplay();
						else
							Goto(this.positionAbsolute);
					}
				}
			} catch (Exception err) {
				Errorhandler(err);
			} finally {
				// The display group is already at the position a Goto above moved it to; the
				// chart's position follows only with the frame.
				AddTimePosChange(new PositionTimeChangeset(this.displayWidth, ParentChart.DisplayGroup != null ? ParentChart.DisplayGroup.Position : this.positionAbsolute));
				// Auto marks are re-evaluated for the new width and canvas width on every channel.
				foreach (ScopeViewControlChannel channel in ParentChart.Channels) {
					channel.Style.CheckAutoMarks(displayWidth, ParentChart.ChartControl.Charts[0].Canvas.CanvasRect.Width);
				}
				ParentChart.ChartPanel.ResumeLayout();
			}
		}

		/// <summary>
		/// Records a width/position pair and the current Y axis ranges as an undo step, unless the
		/// change is suppressed or duplicates the top entry.
		/// </summary>
		private void AddTimePosChange(PositionTimeChangeset ptChange) {
			if (ignorePTChanges)
				return;

			if (UnDoStack.Count > 0) {
				// Kept when the width differs, or when the position differs both from the top
				// entry and from startTime; for example (100,000,000, startTime) after
				// (100,000,000, 0) is dropped, but (50,000,000, startTime) is kept.
				if ((ptChange.position != UnDoStack.Peek().position && ptChange.position != startTime) || ptChange.timeBase != UnDoStack.Peek().timeBase) {
					// A scroll step directly after another scroll step replaces it, so a run of
					// scrolls undoes as one.
					if (ptChange.scroll == true && UnDoStack.Peek().scroll == true)
						UnDoStack.Pop();
					// Manual range and autoscale flag of every Y axis are stored so undo can
					// restore the vertical zoom as well.
					if (ParentChart != null) {
						foreach (Chart myChart in ParentChart.ChartControl.Charts) {
							foreach (Axis myaxis in myChart.YAxes) {
								ptChange.YScales.Add(new AxisRangeSet(myaxis, myaxis.ManualRange, myaxis.Autoscale));
							}
						}
					}
					UnDoStack.Push(ptChange);
					// A new change invalidates everything that could be redone.
					UndoPossible = UnDoStack.Count > 1;
					ReDoStack.Clear();
					RedoPossible = false;
				}
			}
		}

		/// <summary>
		/// An unknown-project error is replaced by one whose message is the chart name in quotes;
		/// everything goes to the owning scope's error handler.
		/// </summary>
		private void Errorhandler(Exception err) {
			if (err is ScopeClientException)
				if ((err as ScopeClientException).ErrorCode == ScopeClientErrorCode.unknownProject) {
					err = new ScopeClientException(ScopeClientErrorCode.unknownProject, "\"" + ParentChart.Name + "\"");
				}
			ParentChart.ParentScope.Errorhandler(err);
		}


		private void InitChart(Chart c){
			// The chart's own automatic panning and zoom are turned off so these handlers decide
			// the new window.
			c.AutoPanning = false;
			c.AutoZoom = false;
			c.ScaleAfterZoom = true;
			c.ZoomEnds += new EventHandler<ZoomEventArgs>(Chart_ZoomEnds);
			 c.Canvas.PanningEnds += new EventHandler<MouseCancelEventArgs>(Canvas_PanningEnds);
			c.Canvas.MouseClick += new MouseEventHandler(Canvas_MouseClick);
			c.Canvas.MouseWheel += new MouseEventHandler(Canvas_MouseWheel);			
			c.YAxisAdded += new EventHandler<ChartElementEventArgs>(Chart_YAxisAdded);

			// New charts start in zoom mode when stopped, which differs from OnLiveChanged
			// choosing panning when live ends.
			if (live == true)
				ActiveMouseMode = MouseModes.NONE;
			else
				ActiveMouseMode = ParentChart.Style.YZoom ? MouseModes.ZOOM_XY : MouseModes.ZOOM_X;
		}

		/// <summary>
		/// Clears both flags and restores the scale of every Y axis of the parent chart.
		/// </summary>
		private void ResetPanningZoom() {
			panningActive = false;
			zoomActive = false;
			foreach (ScopeViewControlYAxis axis in ParentChart.Axes) {
				axis.Style.ResetScale();
			}
		}

		private void ResetUndoStack() {
			ResetPanningZoom();
			UnDoStack.Clear();
			UndoPossible = false;
			ReDoStack.Clear();
			RedoPossible = false;
			// New baseline at the current width and start time.
			UnDoStack.Push(new PositionTimeChangeset(displayWidth, startTime));
		}
		/// <summary>
		/// Starts the live display.
		/// </summary>
		public void StartDisplay() {
			// A chart with no connected element reports through a message box; other errors go to
			// Errorhandler.
			try {
				StartDisplayIntern();
			} catch(Exception err) {
				if(err is	ScopeClientException && (err as ScopeClientException).ErrorCode == ScopeClientErrorCode.NoElementConnected) {
					MessageBox.Show(ParentChart.ChartControl, Resources.Message_Text_ChartEmpty + (ParentChart.Name), Resources.Message_Caption_ChartEmpty, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				} else {
					Errorhandler(err);
				}
			}
		}
		private void StartDisplayIntern() {
			// Live display is started only while recording, and not for an empty display group.
			if (ParentChart.ParentScope.State == ScopeViewControlStates.RECORD) {
				if(ParentChart.DisplayGroup.Empty)
					return;
				// The width is raised to LiveMinimum and to at least two samples; both assignments
				// run PerformDisplayWidth.
				if (displayWidth < ParentChart.DisplayGroup.LiveMinimum)
					this.DisplayWidth = ParentChart.DisplayGroup.LiveMinimum;

				if (displayWidth < ParentChart.DisplayGroup.SampleWidth * 2)
					this.DisplayWidth = ParentChart.DisplayGroup.SampleWidth * 2;
				else {
					// Assigned to the field, so no event is raised and PerformDisplayWidth does
					// not run again, since PerformDisplayWidth is itself a caller of this method.
					displayWidth = ParentChart.DisplayGroup.SetDisplayWidth(displayWidth, (uint)ParentChart.ChartControl.Charts[0].Canvas.CanvasRect.Width);
				}
				ParentChart.DisplayGroup.StartDisplay();
				Live = true;

				this.AddTimePosChange(new PositionTimeChangeset(this.displayWidth, this.positionAbsolute));

			}
			// Panning or zoom flags are cleared here even when not recording.
			if (panningActive | zoomActive)
				ResetPanningZoom();

			// Assigns the style's IsSmooth its current value after the live state changed.
			ParentChart.Style.IsSmooth = ParentChart.Style.IsSmooth;
		}

		/// <summary>
		/// Same as StartDisplay, but tells the caller through failed whether an exception occurred.
		/// </summary>
		internal void TryStartDisplay(out bool failed) {
			failed = false;
			try {
				StartDisplayIntern();
			} catch(Exception err) {
				failed = true;
				if(err is	ScopeClientException && (err as ScopeClientException).ErrorCode == ScopeClientErrorCode.NoElementConnected) {
					MessageBox.Show(ParentChart.ChartControl, Resources.Message_Text_ChartEmpty + (ParentChart.Name), Resources.Message_Caption_ChartEmpty, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				} else {
					Errorhandler(err);
				}
			}
		}

		/// <summary>
		/// Stop the display. Values are no longer actualized.
		/// </summary>
		public void StopDisplay() {
			try {
				// Cleared first so OnLiveChanged switches to a panning mouse mode even if stopping
				// the group fails.
				Live = false;
				if (ParentChart.ParentScope.State == ScopeViewControlStates.RECORD) {
					ParentChart.DisplayGroup.StopDisplay();
					this.AddTimePosChange(new PositionTimeChangeset(this.displayWidth, this.positionAbsolute));
				}
				ParentChart.Style.IsSmooth = ParentChart.Style.IsSmooth;
			} catch(Exception err) {
				Errorhandler(err);
			}
		}

        /// <summary>
        /// Gets a new display while being in record/stop-state.
        /// </summary>
        public void RenewDisplay() {
            // Fetches a fresh display for the current window in RECORD and later states.
            try {
                if (this.ParentChart.ParentScope.State >= ScopeViewControlStates.RECORD) {
                    ParentChart.DisplayGroup.GetDisplay();
                }
            } catch (Exception err) {
                Errorhandler(err);
            }
        }

		/// <summary>
		/// Closed display is set to the new position.
		/// </summary>
		/// <param name="position">time or position in time base</param>
		public void Goto(long position) {
            try {
                if (ParentChart.ParentScope.State >= ScopeViewControlStates.RECORD) {
                    // Live display follows the newest data itself, so positioning applies only
                    // when stopped.
                    if (!Live) {
                        DisplayGroup display = ParentChart.DisplayGroup;
                        // Values below half of RecordStartTime are taken as relative to it, but
                        // -1, which is the end. For example, a start of 5,000,000,000 and
                        // 200,000,000 give 5,200,000,000.
                        if (position != -1 && position < display.RecordStartTime / 2)
                            position += display.RecordStartTime;
                        // -1 means the last window that ends at EndTime.
                        if (position == -1)
                            position = display.EndTime - displayWidth;
                        // A window past the end is pulled back to end at EndTime; if the group
                        // already stands there it is only refreshed.
                        if (position + displayWidth >= display.EndTime) {
                            if (display.Position == display.EndTime - displayWidth) {
                                ParentChart.DisplayGroup.GetDisplay();
                                return;
                            } else {
                                position = display.EndTime - displayWidth;
                            }
                        }
                        // Outside REPLY the window may not start closer to RecordStartTime than a
                        // margin of one frame's time, and at least three minimal send frames.
                        if (position <= display.RecordStartTime) {
                            if (ParentChart.ParentScope.State != ScopeViewControlStates.REPLY) {
                                // Example: width 100,000,000 and 10 frames per display give
                                // 10,000,000; with MinSendFrameTime 5,000,000 the margin becomes
                                // 15,000,000.
                                long minRecSTime = ParentChart.DisplayGroup.FramesPerDisplay != 0
                                    ? displayWidth / ParentChart.DisplayGroup.FramesPerDisplay
                                    : ParentChart.DisplayGroup.LiveMinimum;
                                if (minRecSTime < 3 * ParentChart.DisplayGroup.MinSendFrameTime)
                                    minRecSTime = 3 * ParentChart.DisplayGroup.MinSendFrameTime;
                                if (position < display.RecordStartTime + minRecSTime)
                                    position = display.RecordStartTime + minRecSTime;
                            } else {
                                // In REPLY the window may start at RecordStartTime itself; if
                                // already there it is only refreshed.
                                if (ParentChart.DisplayGroup.Position == display.RecordStartTime) {
                                    ParentChart.DisplayGroup.GetDisplay();
                                    return;
                                } else {
                                    position = display.RecordStartTime;
                                }
                            }
                        }
                        // Positions the group, fetches the data and records the step.
                        ParentChart.DisplayGroup.Goto(position);
                        ParentChart.DisplayGroup.GetDisplay();
                        this.AddTimePosChange(new PositionTimeChangeset(this.displayWidth, position));
                    }
                }

            } catch (Exception err) {
                Errorhandler(err);
            }
		}

		/// <summary>
		/// Scroll with a tenth of the current timebase
		/// </summary>
		/// <param name="direction"></param>
		public void Scroll(Direction direction) {
			// A tenth of the width: 100,000,000 scrolls by 10,000,000.
			long shifttime = (long)(displayWidth / 10);
			Scroll(direction, shifttime);
		}

		/// <summary>
		/// Scroll with one timebase
		/// </summary>
		public void ScrollBig(Direction direction) {
			long shifttime = (long)(displayWidth);
			Scroll(direction, shifttime);
		}

		/// <summary>
		/// Scroll with explicit amount of time
		/// </summary>
		/// <param name="direction"></param>
		/// <param name="shifttime"></param>
		public void Scroll(Direction direction, long shifttime) {
			// Scrolls a stopped display by shifttime, limited to the recorded data, and records a
			// scroll step.
			try {
				if (ParentChart.ParentScope.State < ScopeViewControlStates.RECORD)
					return;

				if(Live)
					return;

				DisplayGroup display = ParentChart.DisplayGroup;
				// At least one sample is scrolled.
				if (shifttime < display.SampleWidth)
					shifttime = display.SampleWidth;
				// Outside REPLY, a window that would end up within the minimal send frame time of
				// the start jumps to startTime, where Goto applies its start margin.
				if(shifttime + positionOffset < display.MinSendFrameTime && ParentChart.ParentScope.State != ScopeViewControlStates.REPLY) {
					Goto(startTime);
					return;
				}
                   
                if (direction == Direction.Forward) {
                    // A step past the end is shortened to reach exactly the end; if one sample or
                    // less remains, nothing happens.
                    if (PositionAbsolute + displayWidth + shifttime > display.EndTime) {
                        shifttime = display.EndTime - PositionAbsolute - displayWidth;
                        if (shifttime <= (long)display.SampleWidth)
                            return;
                    }
                    display.GetFrame(true, shifttime);
                    // The scroll flag lets AddTimePosChange merge this step with a preceding
                    // scroll.
                    AddTimePosChange(new PositionTimeChangeset(this.displayWidth, display.Position, true));
                } else {
                    // Stepping back past the start time jumps to startTime instead.
                    if (positionOffset - shifttime < 0) {
                        Goto(startTime);
                        return;
                    }
                    // A step before RecordStartTime is shortened to reach it; if one sample or
                    // less remains, nothing happens.
                    if (positionAbsolute - shifttime < display.RecordStartTime) {
                        shifttime = positionAbsolute - display.RecordStartTime;
                        if (shifttime <= (long)display.SampleWidth)
                            return;
                    }
                    display.GetFrame(false, shifttime);
                    AddTimePosChange(new PositionTimeChangeset(this.displayWidth, display.Position, true));
                }
			} catch(Exception err) {
				Errorhandler(err);
			}
		}

		/// <summary>
		/// Resets timebase and position to the earlier value
		/// </summary>
		public void UndoTimePositionChange() {
			try {
				// Set so re-applying an old entry does not push it again.
				ignorePTChanges = true;
				// The baseline stays; with only the baseline, undo re-applies it.
				if (UnDoStack.Count > 1) {
					ReDoStack.Push(UnDoStack.Pop());
					RedoPossible = true;
				}
				
				// The new top is the state to return to.
				PositionTimeChangeset ptchange = UnDoStack.Peek();
				ResolvePosTimeChangeset(ptchange);

				UndoPossible = UnDoStack.Count > 1;
			
			} catch (Exception err) {
				Errorhandler(err);
			} finally {
				ignorePTChanges = false;
			}
		}

		private void ResolvePosTimeChangeset(PositionTimeChangeset ptchange) {
			// Width first, so Goto clamps the position against the restored width.
			DisplayWidth = ptchange.timeBase;
			Goto(ptchange.position);
			if (ptchange.YScales.Count <= 0)
				return;
			foreach (AxisRangeSet range in ptchange.YScales) {
				range.Axis.ManualRange = range.ValueRange;
				range.Axis.Autoscale = range.Autoscale;
				// A manual range restored here marks panning active so the next width change
				// resets it.
				if (range.Autoscale == false)
					panningActive = true;
			}

		}

		/// <summary>
		/// Resets timebase and position to the nearer Value
		/// </summary>
		public void RedoTimePositionChange() {
			// Re-applies the most recently undone entry and moves it back onto the undo stack.
			try {
				ignorePTChanges = true;
				if (ReDoStack.Count > 0) {
					PositionTimeChangeset ptchange = ReDoStack.Pop();
					ResolvePosTimeChangeset(ptchange);
					RedoPossible = ReDoStack.Count > 0;
					UnDoStack.Push(ptchange);
					UndoPossible = UnDoStack.Count > 1;
				}
			} catch (Exception err) {
				Errorhandler(err);
			} finally {
				ignorePTChanges = false;
			}
		}
		#endregion
		#region Overrides of IScopeChartOperating
		/// <summary>
		/// Cconverts to string.
		/// </summary>
		/// <returns>Returns name of the chart.</returns>
		public override string ToString() {
			return ParentChart.Name + ".Operating";
		}
		#endregion

		/// <summary>
		/// Sets the X range of every chart from the given start, end and absolute position, taking
		/// a pending wheel zoom into account.
		/// </summary>
		internal void SetChartsScreen(long tStart, long tend, long tposAbs) {
            // Without a pending wheel zoom the range is the current window from tposAbs.
            if (newWheelDWidth == 0) { // default
                foreach(var chart in ParentChart.ChartControl.Charts) {
                    chart.XAxes[0].ManualRange = new ValueRange(tposAbs, tposAbs + displayWidth);
                }
                ParentChart.ChartControl.ForceDetermin();
            } else {
                // With a pending wheel zoom, live data spanning at least a window is shown ending
                // at tend; otherwise the preview starts at tposAbs.
                if(Live && tend - tStart >= displayWidth) {
                    foreach(var chart in ParentChart.ChartControl.Charts) {
                        chart.XAxes[0].ManualRange = new ValueRange(tend - newWheelDWidth, tend);
                    }
                } else {
                    foreach(var chart in ParentChart.ChartControl.Charts) {
                        chart.XAxes[0].ManualRange = new ValueRange(tposAbs, tposAbs + newWheelDWidth);
                    }
                }
            }
		}
	}//ChartOperating
}
