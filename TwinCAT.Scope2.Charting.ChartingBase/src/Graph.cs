using System;
using System.Collections.Generic;
using System.Drawing;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
    /// <summary>
    /// This is a base class for any graph in the chart.
    /// Here are the basic elements that concern the appearance, 
    /// graph values and user control.
    /// </summary>
    /// <typeparam name="X">
    /// This is the data type of the X coordinate of the graph.
    ///  The type must be a comparable basic C# type, e.g. int, double etc. or an enumeration.
    ///  Furthermore it also must be convertable to double. This is necessary for zooming.
    /// </typeparam>
    /// <typeparam name="Y">
    /// This is the data type of the Y coordinate of the graph.
    /// The type must be a comparable basic C# type, e.g. int, double etc. or an enumeration.
    /// Furthermore it also must be convertable to double. This is necessary for zooming.
    /// </typeparam>
    public partial class Graph<X, Y> : GraphBase, IGraph, IDisposable
        where X : IConvertible, IComparable
        where Y : IConvertible, IComparable
    {
        /// <summary>
        /// The owning control; every change that needs a redraw goes through its InvokeDetermin.
        /// </summary>
        private ChartControl parentControl;
        /// <summary>
        /// Rolling state per axis. The value is the accumulated shift of the display range, and the
        /// base is the display minimum at which that shift began. Both return to zero whenever the
        /// series is rebuilt.
        /// </summary>
        private double yShiftValue;
        private double yShiftBase;
        private double xShiftValue;
        private double xShiftBase;
        /// <summary>
        /// Pairs appended or inserted since the last SetValues. Only these are passed to the series
        /// unless a full reset is pending.
        /// </summary>
        private List<X> addNewXVals;
        private List<Y> addNewYVals;
        private List<X> insertNewXVals;
        private List<Y> insertNewYVals;
        /// <summary>
        /// Pairs removed at the start or end since the last SetValues. SetValues hands these counts
        /// to the series and then zeroes them.
        /// </summary>
        private int removeBeginValues;
        private int removeEndValues;
        private ICalculator<X> xCalculator;
        private ICalculator<Y> yCalculator;
        private ChartCanvasBase canvas;
        private ISeries series;
        private Axis xAxis;
        private Axis yAxis;
        private List<X> xValues;
        private List<Y> yValues;
        private bool needResetValues;
        private bool allowXRolling;
        private bool allowYRolling;
        private bool xGrowOnly;
        private bool yGrowOnly;
        private Pen pen;
        private Color color;
        private float lineWidth;
        private SeriesTypes seriesType;
        private double xOffset;
        private double yOffset;
        private ulong xBitMask;
        private ulong yBitMask;
        private bool marks;
        private Color markColor;
        private bool rescaleOnClear;
        /// <summary>
        /// The connected extremes hold raw values of the value type. XExtreme and YExtreme hold the
        /// same ends in display units, after the scale factor and offset are applied.
        /// </summary>
        private Range<X> xConnectedExtreme = new Range<X>();
        private ValueRange xExtreme = new ValueRange();
        private Range<Y> yConnectedExtreme = new Range<Y>();
        private ValueRange yExtreme = new ValueRange();
        private ValueRange xDisplayRange = new ValueRange();
        private ValueRange yDisplayRange = new ValueRange();
        private bool antialias = true;
        private float markSize = 1f;
        private double yScaleFactor = 1;
        private double xScaleFactor = 1;
        private bool visible = true;
        private Range<int> selectedRange = new Range<int>();
        private bool selectable = true;

        /// <summary>
        /// Destructor.
        /// </summary>
        ~Graph()
        {
            // The finalizer passes false, so it only sets the disposed flag and leaves managed
            // members alone.
            Dispose(false);
        }

        internal Graph(ChartControl parent, Axis xAxis, Axis yAxis, ChartCanvasBase canvas)
        {
            // ToString returns this name, which includes both type arguments and the hash number.
            name = String.Format("Graph<{0},{1}>({2})", typeof(X).ToString(), typeof(Y).ToString(), this.HashNumber);
            // With grow-only set, removing values never shrinks the extremes.
            xGrowOnly = true;
            yGrowOnly = true;
            // This must run before the change handlers below. It sets parentControl, which the bit
            // mask handlers call into, and it creates the series, which the pen and color chain
            // writes to.
            SetEnviroment(parent, xAxis, yAxis, canvas);
            // Only the listed value types get a calculator. Any other type argument leaves the
            // calculator field null.
            InitCalculator();
            xValues = new List<X>();
            yValues = new List<Y>();
            addNewXVals = new List<X>();
            addNewYVals = new List<Y>();
            insertNewXVals = new List<X>();
            insertNewYVals = new List<Y>();
            xConnectedExtreme = new Range<X>();
            yConnectedExtreme = new Range<Y>();
            pen = Pens.Red;
            antialias = true;
            xBitMask = 0xFFFFFFFFFFFFFFFF;
            yBitMask = 0xFFFFFFFFFFFFFFFF;
            markColor = Color.Red;

            // The fields above were assigned directly, so their handlers are raised here by hand.
            // OnPenChanged goes on through Color, which builds a new Pen from the color and width
            // and hands it to the series.
            OnPenChanged();
            OnAntialiasChanged();
            OnXBitMaskChanged();
            OnYBitMaskChanged();
            OnMarkColorChanged();
            OnmarkSizeChanged();

            // The display ranges are copied from the axes so that the first SetValues already has
            // a mapping range.
            YDisplayRange = yAxis.DisplayRange;
            XDisplayRange = xAxis.DisplayRange;
        }

        /// <summary>
        /// This function sets all variables which saves the environment settings in the graph,
        /// e.g. axes, canvas etc.
        /// </summary>
        /// <param name="xAxis">
        /// This is the x axis the graph uses as the values for the x coordinate.
        /// </param>
        /// <param name="yAxis">
        /// This is the y axis the graph uses as the values for the y coordinate.
        /// </param>
        /// <param name="canvas">
        /// This is the canvas the graph will be drawn on.
        /// </param>
        private void SetEnviroment(ChartControl parent, Axis xAxis, Axis yAxis, ChartCanvasBase canvas)
        {
            // The handlers subscribed here are the ones Release removes. Move calls Release first
            // so that a graph is never subscribed twice.
            parentControl = parent;
            this.xAxis = xAxis;
            this.yAxis = yAxis;
            xAxis.DisplayRangeChanged += new EventHandler(xAxis_DisplayRangeChanged);
            yAxis.DisplayRangeChanged += new EventHandler(yAxis_DisplayRangeChanged);
            xAxis.LogarithmicChanged += new EventHandler(xAxis_LogarithmicChanged);
            yAxis.LogarithmicChanged += new EventHandler(yAxis_LogarithmicChanged);
            this.canvas = canvas;
            // Each call creates a new series on the given canvas. The disposed flag is cleared
            // because Move may reattach the graph.
            series = canvas.AddSeries(seriesType);
            disposed = false;
        }

        /// <summary>
        /// Picks the calculator by exact type match. A nullable or enum type argument matches none
        /// of these branches.
        /// </summary>
        private void InitCalculator()
        {
            if (typeof(X) == typeof(bool))
                xCalculator = new boolCalculator() as ICalculator<X>;
            else if (typeof(X) == typeof(sbyte))
                xCalculator = new sbyteCalculator() as ICalculator<X>;
            else if (typeof(X) == typeof(short))
                xCalculator = new shortCalculator() as ICalculator<X>;
            else if (typeof(X) == typeof(int))
                xCalculator = new intCalculator() as ICalculator<X>;
            else if (typeof(X) == typeof(long))
                xCalculator = new longCalculator() as ICalculator<X>;
            else if (typeof(X) == typeof(float))
                xCalculator = new floatCalculator() as ICalculator<X>;
            else if (typeof(X) == typeof(double))
                xCalculator = new doubleCalculator() as ICalculator<X>;
            else if (typeof(X) == typeof(byte))
                xCalculator = new byteCalculator() as ICalculator<X>;
            else if (typeof(X) == typeof(ushort))
                xCalculator = new ushortCalculator() as ICalculator<X>;
            else if (typeof(X) == typeof(uint))
                xCalculator = new uintCalculator() as ICalculator<X>;
            else if (typeof(X) == typeof(ulong))
                xCalculator = new ulongCalculator() as ICalculator<X>;
            else if (typeof(X) == typeof(DateTime))
                xCalculator = new timeCalculator() as ICalculator<X>;

            // Same selection for the Y type, made independently of X.
            if (typeof(Y) == typeof(bool))
                yCalculator = new boolCalculator() as ICalculator<Y>;
            else if (typeof(Y) == typeof(sbyte))
                yCalculator = new sbyteCalculator() as ICalculator<Y>;
            else if (typeof(Y) == typeof(short))
                yCalculator = new shortCalculator() as ICalculator<Y>;
            else if (typeof(Y) == typeof(int))
                yCalculator = new intCalculator() as ICalculator<Y>;
            else if (typeof(Y) == typeof(long))
                yCalculator = new longCalculator() as ICalculator<Y>;
            else if (typeof(Y) == typeof(float))
                yCalculator = new floatCalculator() as ICalculator<Y>;
            else if (typeof(Y) == typeof(double))
                yCalculator = new doubleCalculator() as ICalculator<Y>;
            else if (typeof(Y) == typeof(byte))
                yCalculator = new byteCalculator() as ICalculator<Y>;
            else if (typeof(Y) == typeof(ushort))
                yCalculator = new ushortCalculator() as ICalculator<Y>;
            else if (typeof(Y) == typeof(uint))
                yCalculator = new uintCalculator() as ICalculator<Y>;
            else if (typeof(Y) == typeof(ulong))
                yCalculator = new ulongCalculator() as ICalculator<Y>;
            else if (typeof(Y) == typeof(DateTime))
                yCalculator = new timeCalculator() as ICalculator<Y>;
        }
    } //class Graph
}
