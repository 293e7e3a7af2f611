using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
    public class ZoomEventArgs : EventArgs
    {
        public Dictionary<Axis, ValueRange> AxisRanges;
        public ZoomEventArgs()
        {
            // Starts empty and holds at most one range per axis.
            AxisRanges = new Dictionary<Axis, ValueRange>();
        }
    }
    /// <summary>
    /// Represents a value range
    /// </summary>
    [TypeConverter(typeof(ValueRangeConverter))]
    public class ValueRange
    {
        private double min;

        /// <summary>
        /// Get the minimum of the range
        /// </summary>
        public double Min
        {
            get { return min; }
        }

        private double max;

        /// <summary>
        /// Get the maximum of the range
        /// </summary>
        public double Max
        {
            get { return max; }
        }

        /// <summary>
        /// Get range difference (Max-Min)
        /// </summary>
        public double Difference
        {
            // An empty range reports 0 whatever bounds it stores.
            get { if (empty) return 0; return (max - min); }
        }

        /// <summary>
        /// true if the range is not set
        /// </summary>
        public bool Empty
        {
            get { return empty; }
        }

        /// <summary>
        /// Only the (min, max) constructor, or copying a non-empty range, clears this.
        /// </summary>
        private bool empty = true;

        public ValueRange()
        {
            empty = true;
        }
        /// <summary>
        /// Generates a new Range Object (Min;Max)
        /// </summary>
        /// <param name="min">Lower bound of the range</param>
        /// <param name="max">Upper bound of the range</param>
        public ValueRange(double min, double max)
        {
            // The bounds are sorted, so Min never exceeds Max. (5, 1) stores Min 1 and Max 5.
            empty = false;
            if (min > max)
            {
                double temp = min;
                min = max;
                max = temp;
            }
            this.min = min;
            this.max = max;
        }
        public ValueRange(ValueRange range)
        {
            // A null source leaves the new range empty.
            if (range != null)
            {
                this.min = range.min;
                this.max = range.max;
                this.empty = range.empty;
            }
        }
        public static ValueRange operator *(ValueRange range, float factor)
        {
            // A negative factor swaps the ends, and the constructor re-sorts them: (1; 3) * -2
            // gives (-6; -2).
            return new ValueRange(range.min * factor, range.max * factor);
        }

        public static bool operator !=(ValueRange range1, ValueRange range2)
        {
            // Two nulls are equal, and null never equals a range. Two empty ranges are equal
            // whatever bounds they hold.
            if (((object)range1 == null) && ((object)range2 == null)) return false;
            if (((object)range1 == null) ^ ((object)range2 == null)) return true;
            if ((range1.empty == true) && (range2.empty == true)) return false;
            if ((range1.empty == true) ^ (range2.empty == true)) return true;
            return ((range1.min != range2.min) || (range1.max != range2.max));
        }

        public static bool operator ==(ValueRange range1, ValueRange range2)
        {
            return !(range1 != range2);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
    }
    /// <summary>
    /// TypeConverter to convert ValueRange into a string format "Min; Max".
    /// Also contains methods to convert a string into a ValueRange.
    /// </summary>
    public class ValueRangeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(
            ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(
            ITypeDescriptorContext context, Type destType)
        {
            if (destType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor) ||
                destType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destType);
        }

        public override object ConvertFrom(
            ITypeDescriptorContext context,
            System.Globalization.CultureInfo info, object value)
        {
            if (value is string)
            {
                // Empty parts are dropped, so "1;;2" still reads as two bounds. double.Parse
                // accepts surrounding spaces.
                string[] v = ((string)value).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    // Any other part count, or a parse failure, gives an empty range instead of an
                    // exception.
                    if (v.Length == 2)
                    {
                        double a = double.Parse(v[0]);
                        double b = double.Parse(v[1]);

                        return new ValueRange(a, b);
                    }
                    else return new ValueRange();
                }
                catch
                {
                    return new ValueRange();
                }
            }
            return base.ConvertFrom(context, info, value);
        }

        public override object ConvertTo(
            ITypeDescriptorContext context, System.Globalization.CultureInfo info,
            object value, Type destType)
        {
            if (destType == typeof(string))
            {
                ValueRange range = (ValueRange)value;
                // Uses the same ';' separator that ConvertFrom splits on, so the text reads back.
                return string.Format("{0}; {1}", range.Min, range.Max);
            }
            else if (destType ==
                typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
            {
                ValueRange range = (ValueRange)value;
                System.Reflection.ConstructorInfo ci = typeof(ValueRange).GetConstructor(
                        new Type[] { typeof(double), typeof(double) });
                // Designer code recreates the range through the (min, max) constructor, and true
                // marks the description as complete.
                return new System.ComponentModel.Design.Serialization.InstanceDescriptor(ci,
                    new object[] { range.Min, range.Max }, true);
            }
            return base.ConvertTo(context, info, value, destType);
        }
    }
    /// <summary>
    /// Event args used in GraphCollection events (GraphAdded and GraphRemoved)
    /// </summary>
    public class GraphCollectoinEventArgs : EventArgs
    {
        private IGraph item;
        /// <summary>
        /// Creates a new instance of GraphCollectoinEventArgs
        /// </summary>
        /// <param name="item">The item that is added/removed from the collection</param>
        public GraphCollectoinEventArgs(IGraph item)
        {
            this.item = item;
        }

        /// <summary>
        /// The item which was added/removedfrom the collection
        /// </summary>
        public IGraph Item
        {
            get { return item; }
        }
    }
    public class GraphCollectoinMultiEventArgs : EventArgs
    {
        private IGraph[] items;
        public GraphCollectoinMultiEventArgs(IGraph[] items)
        {
            this.items = items;
        }

        public IGraph[] Items
        {
            get { return items; }
        }
    }
    /// <summary>
    /// Implementation of ICollection<IGraph>. Contains Events for adding and remving any graph.
    /// </summary>
    public class GraphCollection : ICollection<IGraph>, IDisposable
    {
        #region Variables
        /// <summary>
        /// The elements List
        /// </summary>
        private List<IGraph> elements;
        #endregion

        #region constructors
        /// <summary>
        /// Creates a new instance of GraphCollection
        /// </summary>
        public GraphCollection()
        {
            elements = new List<IGraph>();
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when a graphs is added
        /// </summary>
        public event EventHandler<GraphCollectoinEventArgs> GraphAdded;
        /// <summary>
        /// Occurs when a graph is removed
        /// </summary>
        public event EventHandler<GraphCollectoinEventArgs> GraphRemoved;

        public event EventHandler<GraphCollectoinMultiEventArgs> GraphCollectionCleard;
        /// <summary>
        /// Raises the GraphAdded event
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected virtual void OnGraphAdded(GraphCollectoinEventArgs e)
        {
            if (GraphAdded != null)
            {
                GraphAdded(this, e);
            }
        }
        /// <summary>
        /// Raises the GraphRemoved event
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected virtual void OnGraphRemoved(GraphCollectoinEventArgs e)
        {
            if (GraphRemoved != null)
            {
                GraphRemoved(this, e);
            }
        }

        protected virtual void OnGraphCollectionCleared(GraphCollectoinMultiEventArgs e)
        {
            if (GraphCollectionCleard != null)
            {
                GraphCollectionCleard(this, e);
            }
        }
        #endregion
        #region IDisposable Members
        protected bool disposed = false;
        public bool Disposed
        {
            get { return this.disposed; }
        }

        /// <summary>
        /// Frees other objects that implement the IDisposable interface. Also can free the object itsself using GC. Sets a flag to indecate that this object has aloready been disposed.
        /// </summary>
        /// <param name="disposing">If true the the object and all elements implement IDisposable will be disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // On the finalizer path the graphs are left alone, since they may already have
                // been finalized.
                if (disposing)
                {
                    if (elements != null)
                    {
                        // Every graph still held is disposed. Afterwards elements is null, so only
                        // Disposed and Dispose may still be used.
                        foreach (IGraph item in elements)
                        {
                            item.Dispose();
                        }
                        elements.Clear();
                        elements = null;
                    }
                }
            }
            this.disposed = true;
        }

        /// <summary>
        /// Cleans all memory used by inherited steps
        /// <remarks>Destructors are actually not deterministic. It is not known when Dispose is called. There might be huge amounts of memory used in between.</remarks>
        /// </summary>
        ~GraphCollection()
        {
            Dispose(false);
        }
        /// <summary>
        /// Cleans all memory used by inherited steps
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region ICollection<IGraph> Members

        /// <summary>
        /// Adds a new item to the collection
        /// </summary>
        /// <param name="item">The item to add</param>
        public void Add(IGraph item)
        {
            elements.Add(item);
            // Raised after insertion, so handlers already find the item. Null and duplicate items
            // are accepted.
            OnGraphAdded(new GraphCollectoinEventArgs(item));
        }

        /// <summary>
        /// Clears all elements from the collection
        /// </summary>
        public void Clear()
        {
            // The snapshot is taken before clearing so handlers receive the graphs that were
            // removed. No GraphRemoved event fires for them.
            GraphCollectoinMultiEventArgs args = new GraphCollectoinMultiEventArgs(this.elements.ToArray());
            this.elements.Clear();
            OnGraphCollectionCleared(args);
        }
        /// <summary>
        /// Checks whether teh specified item is in this collection
        /// </summary>
        /// <param name="item">The item to search for</param>
        public bool Contains(IGraph item)
        {
            return elements.Contains(item);
        }
        /// <summary>
        /// Copies the elements into an array, startint a specified arrayIndex
        /// </summary>
        /// <param name="array">The array to copy the items to</param>
        /// <param name="arrayIndex">The start index</param>
        public void CopyTo(IGraph[] array, int arrayIndex)
        {
            this.elements.CopyTo(array, arrayIndex);
        }
        /// <summary>
        /// Get the number of items
        /// </summary>
        public int Count
        {
            get { return elements.Count; }
        }
        /// <summary>
        /// Get a value indicating whether this collection is readonly
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }
        /// <summary>
        /// Removes an item
        /// </summary>
        /// <param name="item">The item to remove</param>
        /// <returns>True if the item was removed from the collection</returns>
        public bool Remove(IGraph item)
        {
            // Only the first equal item is removed, and the event fires only when one was.
            bool success = elements.Remove(item);
            if (success) OnGraphRemoved(new GraphCollectoinEventArgs(item));
            return success;
        }

        #endregion
        #region IEnumerable<IGraph> Members

        /// <summary>
        /// Changing the collection during enumeration, including from an event handler, makes the
        /// enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerator<IGraph> GetEnumerator()
        {
            return elements.GetEnumerator();
        }
        /// <summary>
        /// Get an IEnumerator object
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return elements.GetEnumerator();
        }
        /// <summary>
        /// Use this property to read an element by its index. Elements cannot be set through the indexer.
        /// </summary>
        public IGraph this[int index]
        {
            // Out-of-range indices throw ArgumentOutOfRangeException.
            get { return elements[index]; }
        }
        #endregion

    }

    /// <summary>
    /// Class including all elements that labe a xx-, yy- or zz-Axis
    /// </summary>
    internal class ValueLabel : ChartElement
    {
        #region Variables
        private Color color;
        /// <summary>
        /// get the label color
        /// </summary>
        public Color Color
        {
            get { return color; }
            set
            {
                if (color != value)
                {
                    color = value;
                    OnColorChanged();
                }
            }
        }

        private Brush brush;
        /// <summary>
        /// Get the label color drawing brush
        /// </summary>
        public Brush Brush
        {
            get { return brush; }
            private set
            {
                if (brush != value)
                {
                    brush = value;
                    OnBrushChanged();
                }
            }
        }

        private StringFormat drawStringFormat;
        /// <summary>
        /// Get the label draw string format object
        /// </summary>
        public StringFormat DrawStringFormat
        {
            get { return drawStringFormat; }
            set
            {
                if (drawStringFormat != value)
                {
                    drawStringFormat = value;
                    OnDrawStringFormatChanged();
                }
            }
        }

        private string text;
        /// <summary>
        /// Gets and sets the value labels text.
        /// </summary>
        public string Text
        {
            get { return this.text; }
            private set
            {
                if (this.text != value)
                {
                    text = value;
                    OnTextChanged();
                }
            }
        }

        private Font font;
        /// <summary>
        /// Gets and sets the value labels font
        /// </summary>
        public Font Font
        {
            get { return font; }
            set
            {
                if (font != value)
                {
                    // The label keeps its own copy, which Dispose frees, while the caller keeps
                    // theirs. The check compares references, so passing the same instance again
                    // does nothing. A null value throws.
                    font = new Font(value, value.Style);
                    OnFontChanged();
                }
            }
        }

        private double labelValue;
        /// <summary>
        /// The value of the label
        /// </summary>
        public double Value
        {
            get { return labelValue; }
            set
            {
                if (labelValue != value)
                {
                    labelValue = value;
                    OnValueChanged();
                }
            }
        }

        private LabelFormat labelFormat;
        /// <summary>
        /// Gets or sets the value label format
        /// </summary>
        public LabelFormat LabelFormat
        {
            get { return labelFormat; }
            set
            {
                // This uses LabelFormat's != on type and format string, so an equal format raises
                // nothing.
                if (labelFormat != value)
                {
                    this.labelFormat = value;
                    OnLabelFormatChanged();
                }
            }
        }



        #endregion
        #region Events
        /// <summary>
        /// Occurs when the labels color changed
        /// </summary>
        public event EventHandler ColorChanged;
        /// <summary>
        /// Occurs when the labels color brush changed
        /// </summary>
        public event EventHandler BrushChanged;
        /// <summary>
        /// Occurs when the labels draw string fromat changed
        /// </summary>
        public event EventHandler DrawStringFormatChanged;
        /// <summary>
        /// Occurs when the labels font has changed
        /// </summary>
        public event EventHandler FontChanged;
        //Label Format has changed
        public event EventHandler LabelFormatChanged;
        //LabelValue Changed
        public event EventHandler ValueChanged;
        //LabelText Changed
        public event EventHandler TextChanged;
        #endregion

        #region Constructor
        /// <summary>
        /// Instianciate an instance of ValueLabel
        /// </summary>
        public ValueLabel()
            : base()
        {
            Name = String.Format("ValueLabel(id:{0})", elementNumber);
            this.InitLocals();
        }
        #endregion

        #region methods
        private void InitLocals()
        {
            // Fields are set directly so that construction raises no change events and no Refresh.
            this.color = Color.Black;
            this.brush = new SolidBrush(color);
            this.font = new Font("Verdana", 8.25f);
            // Value is still 0, so this raises nothing. A nonzero start value would reach
            // ValueToText while labelFormat is still unassigned.
            this.Value = 0;
            // Under G6 the sample -0.123456 prints all of its digits, which gives a typical label
            // width.
            this.labelFormat = new LabelFormat(
                LabelFormatType.NumericLarge,
                "G6",
                -0.123456);
            // The first text comes from plain ToString, not from the label format.
            this.text = Value.ToString();
            this.drawStringFormat = new StringFormat();

            Margin = new Padding(0);
        }

        /// <summary>
        /// Raises the ColorChanged event
        /// </summary>
        protected internal virtual void OnColorChanged()
        {
            // Each color change builds a new brush through the private Brush setter, which raises
            // BrushChanged before ColorChanged.
            Brush = new SolidBrush(color);
            if (ColorChanged != null)
            {
                ColorChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Raises the BrushChanged event
        /// </summary>
        protected virtual void OnBrushChanged()
        {
            if (BrushChanged != null)
            {
                BrushChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Raises the DrawStringFormatChanged event
        /// </summary>
        protected virtual void OnDrawStringFormatChanged()
        {
            if (DrawStringFormatChanged != null)
            {
                DrawStringFormatChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Raises the TextChanged event
        /// </summary>
        protected virtual void OnTextChanged()
        {
            if (TextChanged != null)
            {
                TextChanged(this, EventArgs.Empty);
            }

            this.Refresh(ClientRectangle);
        }
        /// <summary>
        /// Raises the FontChanged event
        /// </summary>
        protected virtual void OnFontChanged()
        {
            if (FontChanged != null)
            {
                FontChanged(this, EventArgs.Empty);
            }
            // Keeps the label at least one text line high for the current font.
            MinSize = new Size(0, font.Height);
        }
        /// <summary>
        /// Raises the ValueChanged event
        /// </summary>
        protected virtual void OnValueChanged()
        {
            // Text is updated before ValueChanged fires, so handlers read the new text.
            Text = labelFormat.ValueToText(labelValue);
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Raises the LabelFormatChanged event
        /// </summary>
        protected internal virtual void OnLabelFormatChanged()
        {
            this.Text = labelFormat.ValueToText(labelValue);

            if (LabelFormatChanged != null)
            {
                LabelFormatChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString(text, font, brush, ClientRectangle, drawStringFormat);
        }

        protected override void SetPreferredSize()
        {
            // The preferred size follows the actual size, so the text never asks for room.
            PreferredSize = Size;
        }

        protected override void OnResize()
        {
            // Set before base.OnResize so the base already sees the new size.
            PreferredSize = Size;
            base.OnResize();
        }


        #endregion
        #region Aufrumen
        /// <summary>
        /// Frees managed and unmanaged resources 
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Dispose does its work only once.
            if (disposed == true) return;
            if (disposing)
            {
                if (drawStringFormat != null) drawStringFormat.Dispose();
                if (brush != null)
                {
                    brush.Dispose();
                    brush = null;
                }
                if (font != null)
                {
                    font.Dispose();
                    font = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion
    }

    /// <summary>
    /// A label format object
    /// </summary>
    public class LabelFormat
    {
        private LabelFormatType type;
        /// <summary>
        /// Gets the format type
        /// </summary>
        public LabelFormatType Type
        {
            get { return type; }
        }

        private string formatString;
        /// <summary>
        /// Gets the formatstring which will be used to format the output
        /// </summary>
        public string FormatString
        {
            get { return formatString; }
        }

        private string sampleString;
        /// <summary>
        /// Gets or sets a string which can be used to get a standard width of a labels text 
        /// </summary>
        public string SampleString
        {
            get
            {
                return sampleString;
            }
            set
            {
                sampleString = value;
            }
        }

        internal LabelFormat(LabelFormatType type, string formatString, double defaultValue)
        {
            this.type = type;
            this.formatString = formatString;
            // type and formatString must be set first, because ValueToText reads them to build the
            // sample.
            sampleString = ValueToText(defaultValue);
        }

        public static bool operator ==(LabelFormat fm1, LabelFormat fm2)
        {
            if ((object)fm1 == null) return false;
            return fm1.Equals(fm2);
        }

        public static bool operator !=(LabelFormat fm1, LabelFormat fm2)
        {
            if ((object)fm1 == null) return true;
            return (!fm1.Equals(fm2));
        }

        /// <summary>
        /// Only type and format string are compared and the sample string is ignored. ValueLabel's
        /// setter therefore treats such formats as unchanged.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is LabelFormat)) return false;
            if (this.type != (obj as LabelFormat).type) return false;
            if (formatString != (obj as LabelFormat).formatString) return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Formats a value using this label format
        /// </summary>
        /// <param name="value">The value to convert to string</param>
        /// <returns>the converted string</returns>
        internal string ValueToText(double value)
        {
            switch (Type)
            {
                case LabelFormatType.NumericShort:
                    string shortstr = value.ToString(this.FormatString);
                    return shortstr;
                case LabelFormatType.NumericLarge:
                    string longstr = value.ToString(FormatString);
                    // The break goes in front of the exponent so the text prints as two shorter
                    // lines. 1234567 with G6 gives "1.23457" over "E+06".
                    int idx = longstr.IndexOf('E');
                    if (idx > 0) longstr = longstr.Insert(idx, "\r\n");
                    return longstr;
                case LabelFormatType.TimeSpan:
                    // The value is read as ticks of 100 ns, with any fraction truncated. The
                    // placeholders are {0} hours, {1} minutes, {2} seconds, {3} milliseconds and
                    // {4} total milliseconds. {0} drops whole days, so 25 hours shows 1.
                    TimeSpan ts = new TimeSpan((long)value);
                    return string.Format(
                        FormatString,
                        ts.Hours,
                        ts.Minutes,
                        ts.Seconds,
                        ts.Milliseconds,
                        ts.TotalMilliseconds);
                case LabelFormatType.DateTime:
                case LabelFormatType.DateTimeCustomFormat:
                    // Ticks are counted from DateTime.MinValue. Negative values or values past
                    // DateTime.MaxValue throw ArgumentOutOfRangeException.
                    DateTime t = new DateTime((long)value);
                    return t.ToString(FormatString);
                default:
                    // Any other format type gives null text.
                    return null;
            }
        }
    }
    #region Scale Automat Core
    internal static class ScaleAutomat
    {
        #region range helpers
        private static int[] DivisionSize = new int[] { 10, 15, 20, 25, 30, 40, 50, 60, 75, 80 };
        #endregion
        /// <summary>
        /// Creates pretty axis scales
        /// </summary>
        /// <param name="vRange">The ValueRange to scale into a better looking range</param>
        /// <param name="divisions">How many divisions the axis should have.</param>
        /// <param name="precision">How precise min and max should be labeled</param>
        /// <param name="margin">Factor applied to the range width before scaling</param>
        public static ValueRange Scale(ValueRange vRange, int divisions, int precision, float margin)
        {
            // Finds divisions equal steps, each a DivisionSize entry times a power of ten, that
            // together cover vRange. Example: (0; 100) with 10 divisions, precision 1 and margin 1
            // gives steps of 10 and returns (0; 100). divisions must not be negative, or the step
            // search never ends. precision must lie between 0 and 15, because Math.Round rejects
            // other digit counts.
            double min = vRange.Min;
            double max = vRange.Max;
            // Zero divisions leaves the range as it is.
            if (divisions == 0) return vRange;

            if (max < min)
            {
                double dummy = min;
                min = max;
                max = dummy;
            }
            double difflog = max - min;
            double centerlog = min + difflog / 2;
            // The margin widens only the span used to pick the step, not the center. A margin of
            // 1.1 picks a step for a span ten percent wider than the data.
            difflog *= margin;
            int msignLog = GetDekade(difflog);
            // GetDekade marks a zero span (min equal to max) with int.MaxValue. It is then treated
            // as a span of 1 in decade 0, so (5; 5) still gets a scale around 5.
            if (msignLog == int.MaxValue)
            {
                msignLog = 0;
                difflog = 1;
            }

            int signLog = GetDekade(centerlog);
            // offsetlog rescales values so the span has precision digits before the decimal point.
            // A span of 100 with precision 1 becomes 10 in units of 10.
            int offsetlog = msignLog - precision;
            double toGringLog = System.Math.Ceiling(Math.Round(difflog * System.Math.Pow(10, -offsetlog), precision));
            int stepLog = DivisionSize.Length;
            int factorLog = -2;
            // The step search below would never end on an infinite or NaN target.
            if (Double.IsInfinity(toGringLog) || Double.IsNaN(toGringLog))
                return vRange;
            // factorLog is -1 on the first pass, so candidate steps in rescaled units run 1, 1.5,
            // 2 and so on up to 8, then 10, 15 and onward. The first candidate whose divisions
            // cover the span wins.
            while (stepLog >= DivisionSize.Length)
            {
                factorLog++;
                stepLog = 0;
                for (; stepLog < DivisionSize.Length; stepLog++)
                {
                    if (divisions * DivisionSize[stepLog] * System.Math.Pow(10, factorLog) >= toGringLog)
                    {
                        break;
                    }
                }
            }
            double upLog,
                downLog, cmLog,
                scaleMaxLog = 0, scaleMinLog = 0, range = 0;
            bool toSmall;
            do
            {
                upLog = DivisionSize[stepLog] * (double)System.Math.Pow(10, factorLog);
                double centerVerschLog = Math.Round(centerlog * System.Math.Pow(10, -offsetlog),
                    Math.Abs(precision));
                cmLog = centerVerschLog;
                // The center is snapped toward zero onto a multiple of half a step, so the window
                // is laid out from a round mark. Ceiling keeps the same direction for negative
                // centers.
                if (centerVerschLog >= 0)
                    cmLog = upLog / 2 * System.Math.Floor(2 * centerVerschLog / upLog);
                else
                    cmLog = upLog / 2 * System.Math.Ceiling(2 * centerVerschLog / upLog);
                double upMaxLog = cmLog + divisions * upLog / 2;
                double upMinLog = cmLog - divisions * upLog / 2;
                range = upLog * System.Math.Pow(10, offsetlog);
                scaleMaxLog = upMaxLog * System.Math.Pow(10, offsetlog);
                scaleMinLog = upMinLog * System.Math.Pow(10, offsetlog);
                // A window that misses data is first shifted up by a third, a quarter or a half
                // step. The third and the quarter are tried only for fractional steps such as 1.5
                // or 7.5. If no shift covers the data, the next larger step is tried, moving to
                // the next decade after the last DivisionSize entry.
                if (scaleMaxLog < max || scaleMinLog > min)
                {
                    if (upLog % 1 != 0 && scaleMaxLog + range / 3 > max &&
                        scaleMinLog + range / 3 < min)
                    {
                        scaleMaxLog += range / 3;
                        scaleMinLog += range / 3;
                    }
                    else if (upLog % 1 != 0 && scaleMaxLog + range * 0.25 > max &&
                        scaleMinLog + range * 0.25 < min)
                    {
                        scaleMaxLog += range * 0.25;
                        scaleMinLog += range * 0.25;
                    }
                    else if (scaleMaxLog + range / 2 > max &&
                        scaleMinLog + range / 2 < min)
                    {
                        scaleMaxLog += range / 2;
                        scaleMinLog += range / 2;
                    }
                    else
                    {
                        stepLog++;
                        if (stepLog >= DivisionSize.Length)
                        {
                            stepLog = 0;
                            factorLog++;
                        }
                    }
                }

                toSmall = ((scaleMaxLog < max) || (scaleMinLog > min));
            } while (toSmall != false);

            // The width is always divisions times the chosen step, since the shifts move both ends
            // equally.
            return new ValueRange(scaleMinLog, scaleMaxLog);
        }
        /// <summary>
        /// Creates pretty logarithmic axis scales, given as decade exponents
        /// </summary>
        /// <param name="connectedRange">The ValueRange to scale into a better looking range</param>
        /// <param name="divisions">How many divisions the axis should have; receives the resulting number of divisions.</param>
        internal static ValueRange ScaleLogarithmic(ValueRange connectedRange, ref int divisions)
        {
            // Works in decade exponents, so a result of (-3; 6) means 10^-3 to 10^6. divisions is
            // set to the count actually used, never more than requested. Example: decades -3 to 5
            // with 3 divisions need 3 decades per step, start at 5 - 9 = -4 and return (-4; 5).
            double min = connectedRange.Min, max = connectedRange.Max;

            // Zero divisions returns the fixed exponent range (1; 2).
            if (divisions == 0) return new ValueRange(1,2);
            if (max == 0) max = 1;
            // A zero minimum has no logarithm. It is replaced by stepping down divisions decades
            // at a time from max's decade until the power of ten is not above 1. Example: max 1e9
            // with 4 divisions tries 10^5 and 10^1, then settles on 10^-3.
            if (min == 0)
            {
                int maxLogDecade = ScaleAutomat.GetDekade(max);
                int dummyFactor = 1;
                do
                {
                    min = Math.Pow(10, maxLogDecade - (divisions * dummyFactor++));
                } while (min > 1);
            }

            //swtich values if max is smaller than min
            if (max < min)
            {
                double dummy = min;
                min = max;
                max = dummy;
            }
            if (min < 0)
            {
                if (max < 0)
                {
                    max = -max;
                    min = -min;
                }
                else
                {
                    // For a range across zero, max takes the larger magnitude and min is placed
                    // divisions decades below max's decade.
                    max = max < -min ? -min : max;
                    min = Math.Pow(10, ScaleAutomat.GetDekade(max) - divisions);
                }
            }

            // GetDekade rounds away from 10^0, and the checks below pull each bound out to the
            // enclosing power. A min of 5 gives decade 0, and a max of 5 gives decade 1.
            int min_dekade = GetDekade(min);
            if (System.Math.Pow(10, min_dekade) > min)
                min_dekade--;

            int max_dekade = GetDekade(max);
            if (System.Math.Pow(10, max_dekade) < max)
                max_dekade++;

            // A range inside one decade is widened by a decade each way, so (10; 10) becomes
            // decades 0 to 2.
            if (max_dekade == min_dekade)
            {
                min_dekade--;
                max_dekade++;
            }
            int dek_dif = (max_dekade - min_dekade);
            // Decades per division, rounded up. With a step of 1 the division count becomes the
            // decade count, so 2 decades on 10 requested divisions give 2 divisions.
            int step = (int)Math.Ceiling((double)dek_dif / divisions);
            double scaleMin;
            if (step <= 1)
            {
                divisions = dek_dif;
                scaleMin = min_dekade;
            }
            else
            {
                divisions = (int)Math.Ceiling((double)dek_dif / step);
                scaleMin = max_dekade - divisions * step;
                // The scale is first anchored at max_dekade, then moved up by half the spare
                // decades below min_dekade, rounded down by integer division.
                scaleMin += ((int)min_dekade - (int)scaleMin) / 2;
            }

            double scaleMax = scaleMin + step * divisions;

            return new ValueRange(scaleMin, scaleMax);
        }
        #region range methods
        internal static int GetDekade(double value)
        {
            // Returns the exponent of the magnitude, rounded away from zero: 7.3 gives 1, 0.05
            // gives -2, 100 gives 2 and 1 gives 0. Zero returns int.MaxValue as a marker that
            // callers must check.
            if (value == 0) return int.MaxValue;
            double log = System.Math.Abs(value);
            double dekade = System.Math.Log10(log);
            if (dekade >= 0)
                return (int)System.Math.Ceiling(dekade);

            return (int)System.Math.Floor(dekade);
        }

        internal static double FloorSingle(double move, int significantPlaces)
        {
            // Keeps significantPlaces digits below the GetDekade exponent. FloorSingle(1234, 2)
            // uses a grid of 100 and gives 1200, where CeilingSingle gives 1300. Zero or negative
            // places return move unchanged.
            int massderungzehnerpotenz = GetDekade(move);

            massderungzehnerpotenz -= significantPlaces;

            if (significantPlaces <= 0) return move;
            double faktor = System.Math.Pow(10, massderungzehnerpotenz);
            move /= faktor;
            move = System.Math.Floor(move);
            move *= faktor;
            return move;
        }

        internal static double CeilingSingle(double move, int significantPlaces)
        {
            if (significantPlaces <= 0) return move;
            int massderungzehnerpotenz = GetDekade(move);

            massderungzehnerpotenz -= significantPlaces;

            double faktor = System.Math.Pow(10, massderungzehnerpotenz);
            move /= faktor;
            move = System.Math.Ceiling(move);
            move *= faktor;
            return move;
        }

        internal static double RoundSingle(double move, int significantPlaces)
        {
            // Math.Round sends halves to the even neighbour, so RoundSingle(1250, 2) gives 1200
            // and RoundSingle(1350, 2) gives 1400.
            if (significantPlaces <= 0) return move;
            int massderungzehnerpotenz = GetDekade(move);

            massderungzehnerpotenz -= significantPlaces;

            double faktor = System.Math.Pow(10, massderungzehnerpotenz);
            move /= faktor;
            move = System.Math.Round(move);
            move *= faktor;
            return move;
        }
        internal static ValueRange ScaleMove(double move, ValueRange inRange, int significantPlaces)
        {
            // Shifts the range by move and snaps the bound with the larger magnitude to a grid of
            // 10^(decade of the width minus significantPlaces), keeping the width. Equal
            // magnitudes snap max. Example: (0; 100) moved by 13 with 1 place snaps 113 to 110 and
            // returns (10; 110).
            double difference = inRange.Difference;
            // A zero width has no grid, so the range is only shifted.
            if (difference == 0) return new ValueRange(inRange.Min + move, inRange.Max + move);
            double min;
            int massderungzehnerpotenz;
            double grundfaktor;
            double val;
            double max;

            if (System.Math.Abs(inRange.Min) > System.Math.Abs(inRange.Max))
            {
                min = inRange.Min + move;
                massderungzehnerpotenz = GetDekade(difference) - significantPlaces;
                grundfaktor = System.Math.Pow(10, massderungzehnerpotenz);
                val = min / grundfaktor;
                val = System.Math.Round(val);
                min = val * grundfaktor;
                max = min + difference;
                return new ValueRange(min, max);
            }
            else
            {
                max = inRange.Max + move;
                massderungzehnerpotenz = GetDekade(difference) - significantPlaces;
                grundfaktor = System.Math.Pow(10, massderungzehnerpotenz);
                val = max / grundfaktor;
                val = System.Math.Round(val);
                max = val * grundfaktor;
                min = max - difference;
                return new ValueRange(min, max);
            }

        }
        #endregion
    }
    #endregion
}
