using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
	/// <summary>
	/// Contract for a grid drawn along one axis; implementations own the Pen and release it through
	/// Dispose.
	/// </summary>
	public interface IGrid: IDisposable
	{
		#region Properties

		Axis ParentAxis{ get; }

		bool	Visible{ get; set; }

		bool	Enabled{ get; set; }

		Color	Color{ get; set; }
	
		int	LineWidth{ get; set; }

		Pen Pen{get;}

		DashStyle DashStyle{get; set;}

		#endregion Properties

		#region Events
		event EventHandler VisibleChanged;

		event EventHandler ColorChanged;

		event EventHandler LineWidthChanged;

		#endregion
	}

	/// <summary>
	/// A grid with finer lines between the main grid lines, controlled by the two division counts.
	/// </summary>
	public interface ISubGrid: IGrid
	{
		#region Properties

		int SubDivisions{ get; set; }

		int SubGridDivisions{ get; set; }

		#endregion Properties
	}

	/// <summary>
	/// Contract for one plotted signal bound to an X and a Y axis; values arrive as boxed objects
	/// so one interface serves every element type.
	/// </summary>
	public interface IGraph : IDisposable
	{
		#region Properties

		Axis XAxis { get; }

		Axis YAxis{ get; }

		/// <summary>
		/// Smallest and largest X value currently held, used for scaling; XExtremeChanged is raised
		/// when it moves.
		/// </summary>
		ValueRange XExtreme { get; }

		ValueRange YExtreme { get; }

		string Name{get;set;}

		Pen Pen{get;set;}

		Color Color{get;set;}

		//using the underlying memory as a rolling buffer. The caller has to use 
		//the signal Graph.DataRolledOver to properly synchronize the processing
		bool AllowYRolling{ get; set; }
		bool AllowXRolling{ get; set; }

		bool Antialias{get; set;}

		float LineWidth{get; set;}

		SeriesTypes SeriesType{get; set;}

		//only scales to new values, no downward scaling ever
		bool XGrowOnly{get; set;}

		bool YGrowOnly{get; set;}

		/// <summary>
		/// Bit masks are passed on to ICalculator.MaskValue and TransformValue before values are
		/// plotted.
		/// </summary>
		ulong XBitMask{get; set;}

		ulong YBitMask{get; set;}

		bool Marks{ get; set; }

		float MarkSize{ get; set; }

		Color MarkColor{ get; set; }

		double XScaleFactor { get; set; }
		double YScaleFactor { get; set; }

		bool Visible { get; set; }
		
		//the offset in x and y
		double XOffset{ get; set;}
		double YOffset{ get; set;}

		bool RescaleOnClear { get; set; }

		int Count { get; }

		//are values selectable by the user in an existing chart control?
		bool Selectable { get; set; }

		Range<int> SelectedRange { get; }

		bool Disposed { get; }

		#endregion Properties

		#region Events
		event EventHandler XExtremeChanged;
		event EventHandler YExtremeChanged;
		#endregion Events

		#region Functions

		/// <summary>
		/// Rebinds the graph to another control, axis pair and canvas.
		/// </summary>
		void Move(ChartControl parent, Axis xAxis, Axis yAxis, ChartCanvasBase canvas);

		void SetValues();

		void ClearValues();

		void Rescale();

		void RemoveFromCanvas();

		//for strings the boxing is actually for better readability
		void Add(object xItem, object yItem);

		void Insert(object xItem, object yItem);

		void AddRange(object xRange, object yRange);

		void InsertRange(object xRange, object yRange);

		void RemoveLast();

		void RemoveFirst();

		/// <summary>
		/// These trim from the front or back by value or by count, which keeps a growing recording
		/// bounded.
		/// </summary>
		void RemoveBeginSmallerX(object xItem);
		void RemoveBeginSmallerY(object yItem);

		void RemoveEndGreaterX(object xItem);
		void RemoveEndGreaterY(object yItem);

		void RemoveEndRange(int size);
		void RemoveBeginRange(int size);

		/// <summary>
		/// Returns the index of the value under the given client point.
		/// </summary>
		int HitPoint(Point point);

		//selects a number of indices and the whole associated ranges
		void SelectRange(int startIdx, int endIdx);

		void ResetRolling();

		#endregion Functions
	}

	/// <summary>
	/// The interface for a chart series. 
	/// </summary>
	public interface ISeries: IDisposable
	{
		//----------------------------------------------
		#region Functions
		
		void ClearValues();

		void AddValue(float xItem, float yItem);

		void AddValues(PointF[] points);

		void InsertValues(PointF[] points);


		void RemoveValues(int begin, int end);


		#endregion Functions

		//----------------------------------------------
		#region Properties
		//the zero position for the series
		float XZero{ get; set; }
	
		float YZero{ get; set; }

		float XShift{ get; set; }
		float YShift{ get; set; }

		Pen Pen{get;set;}

		float LineWidth{get; set;}

		Color Color{get;set;}

		bool Antialias{get; set;}

		bool Marks { get; set; }

		float MarkSize { get; set; }

		Color MarkColor { get; set; }

		bool Visible{ get; set; }

		Range<int> SelectedRange{ get; set;}

		int HitPoint(Point point);
		#endregion Properties

	}




	public enum LabelFormatType
	{
		NumericLarge,
		NumericShort,
		TimeSpan,
		DateTime,
		DateTimeCustomFormat
	}

}
