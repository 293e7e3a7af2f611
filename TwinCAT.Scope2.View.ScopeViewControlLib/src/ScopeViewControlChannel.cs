/*
 * Binds one scope signal to a Y axis, to a client channel that acquires its samples, and to a
 * typed graph that draws them. Property setters change state and call an On...Changed method only
 * when the value differs; that method raises the event. Connect must run after ParentAxis is set,
 * because it reaches the scope client through the axis, its chart and its scope. After that,
 * samples arrive as boxed objects, and AddValues or InsertValues unbox them by
 * acquisition.DataType into the matching Graph<long, T>. PickData reads a single value back and
 * applies the style's scale factor, offset and bit mask to it.
 */
using System;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.Charting.ChartingBase;
using TwinCAT.Scope2.ScopeClient;
using System.Collections.Generic;


namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
	/// <summary>
	/// Summary description for ScopeViewControlChannel.
	/// </summary>
	[Serializable]
	public class ScopeViewControlChannel : IScopeChannel, IScopeStyled, IDisposable
	{
		/// <summary>
		/// Starts at -1 from the default constructor and is copied from the source by the
		/// IScopeChannel constructor; it is only read and written through SortPriority.
		/// </summary>
		private int sortPriority;

		#region Fields

		/// <summary>
		/// Shared by all instances and advanced once per construction, since every constructor
		/// chains to the parameterless one.
		/// </summary>
		internal static int Counter = 0;
		/// <summary>
		/// Holds Counter as it was before the increment, so the first channel gets 0.
		/// </summary>
		internal int Count;
		private bool disposed = false;

		private string name;
		public event EventHandler NameChanged;
		private ScopeViewControlYAxis parentAxis;
		public event EventHandler ParentAxisChanged;
		private ScopeClient.ClientChannel scopeClientChannel;
		private Acquisition acquisition;
		public event EventHandler AcquisitionChanged;
		private ChannelStyle style;
		public event EventHandler StyleChanged;
		private IGraph chartChannel;
		public event EventHandler ChartChannelChanged;
		private bool unsavedChanges;
		public event EventHandler UnsavedChangesChanged;
		private object tag;
		public event EventHandler TagChanged;
		/// <summary>
		/// Defaults to Counter after the increment, which is one above Count; the IScopeChannel
		/// constructor can override it.
		/// </summary>
		private int identHandle;
		public event EventHandler IdentHandleChanged;
		private int level;

		#endregion

		#region Constructors

		internal ScopeViewControlChannel()
		{
			acquisition = new Acquisition();
			style = new ChannelStyle();

			// Example: with Counter at 0, Count becomes 0, the name becomes "Channel (0)", Counter
			// becomes 1 and identHandle becomes 1.
			Count = Counter;
			// Goes through the Name setter, so a freshly built channel already has unsavedChanges
			// set to true; no handlers or client channel exist yet to be notified.
			Name = string.Format("Channel ({0})", Counter++);

			identHandle = Counter;

			// Every constructor sets the same level, and Level only exposes it.
			level = 4;
			sortPriority = -1;
		}

		/// <summary>
		/// The interface setters build new Acquisition and ChannelStyle objects from the source's
		/// and assign the fields directly, so AcquisitionChanged and StyleChanged are not raised
		/// here.
		/// </summary>
		internal ScopeViewControlChannel(IScopeChannel ichannel)
			: this()
		{
			((IScopeChannel)this).Acquisition = ichannel.Acquisition;
			Name = ichannel.Name;
			((IScopeChannel)this).Style = ichannel.Style;
			// An IdentHandle of 0 on the source keeps the counter-based handle from the default
			// constructor.
			if (ichannel.IdentHandle != 0)
				identHandle = ichannel.IdentHandle;

			level = 4;
			// Overrides the -1 set by the chained constructor.
			sortPriority = ichannel.SortPriority;
		}

		internal ScopeViewControlChannel(ScopeViewControlYAxis parent)
			: this()
		{
			// Setting a non-null axis runs OnParentAxisChanged, which gives the acquisition and
			// style a reference back to this channel; passing null changes nothing, because
			// parentAxis is already null.
			ParentAxis = parent;
			level = 4;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets reference to the channel.
		/// </summary>
		public ScopeViewControlChannel Self
		{
			get { return this; }
		}

		/// <summary>
		/// Gets or sets the channel name.
		/// </summary>
		public string Name
		{
			get { return name; }
			set
			{
				// Name writes unsavedChanges through the field, so UnsavedChangesChanged is not
				// raised and the parent axis is not flagged by a rename.
				if (name != value)
				{
					name = value;
					unsavedChanges = true;
					OnNameChanged();
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="NameChanged"/> event.
		/// </summary>
		protected internal virtual void OnNameChanged()
		{
			// Once Connect has created a client channel, renaming keeps its name in step.
			// TitleChanged is raised as well, because Title mirrors Name.
			if (scopeClientChannel != null)
			{
				scopeClientChannel.Name = name;
			}

			if (NameChanged != null)
			{
				NameChanged(this, new EventArgs());
			}

			if (TitleChanged != null)
			{
				TitleChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Gets or sets to which axis the channel belongs (levelwise).
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public ScopeViewControlYAxis ParentAxis
		{
			get { return parentAxis; }
			internal set
			{
				// Compares references, so assigning the same axis again raises nothing.
				if (!ReferenceEquals(parentAxis, value))
				{
					parentAxis = value;
					OnParentAxisChanged();
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="ParentAxisChanged"/> event.
		/// </summary>
		protected internal virtual void OnParentAxisChanged()
		{
			// Attaching links the acquisition and style back to this channel. Detaching removes
			// the graph from the chart reached through the graph's own Y axis and clears those
			// links, so chartChannel must be set before the axis is cleared.
			if (parentAxis != null)
			{
				acquisition.ParentChannel = this;
				style.ParentChannel = this;
			}
			else
			{
				chartChannel.YAxis.ParentChart.RemoveGraph(chartChannel);
				style.ParentChannel = null;
				acquisition.ParentChannel = null;
			}

			if (ParentAxisChanged != null)
			{
				ParentAxisChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Set by Connect; OnNameChanged uses it to forward renames and PickData uses it to read
		/// values.
		/// </summary>
		internal ScopeClient.ClientChannel ScopeClientChannel
		{
			get { return scopeClientChannel; }
			set { scopeClientChannel = value; }
		}

		/// <summary>
		/// Gets or sets the reference to the acquisition object.
		/// </summary>
		public Acquisition Acquisition
		{
			get { return acquisition; }
			set
			{
				// Unlike the IScopeChannel setter, this setter stores the given object itself
				// rather than a new copy, and it does not set its ParentChannel.
				if (!ReferenceEquals(acquisition, value))
				{
					acquisition = value;
					OnAcquisitionChanged();
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="AcquisitionChanged"/> event.
		/// </summary>
		protected internal virtual void OnAcquisitionChanged()
		{
			if (AcquisitionChanged != null)
				AcquisitionChanged(this, new EventArgs());
		}

		/// <summary>
		/// Gets or sets the style of the channel.
		/// </summary>
		public ChannelStyle Style
		{
			get { return style; }
			set
			{
				if (!ReferenceEquals(style, value))
				{
					style = value;
					OnStyleChanged();
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="StyleChanged"/> event.
		/// </summary>
		protected virtual void OnStyleChanged()
		{
			if (StyleChanged != null)
				StyleChanged(this, new EventArgs());
		}

		/// <summary>
		/// Get or sets the Chart channel.
		/// </summary>
		public IGraph ChartChannel
		{
			get { return chartChannel; }
			set
			{
				// The previous graph is disposed before it is replaced, so this channel owns its
				// graph; assigning null disposes the current one.
				if (!ReferenceEquals(chartChannel, value))
				{
					if (chartChannel != null)
						chartChannel.Dispose();
					chartChannel = value;
					OnChartChannelChanged();
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="ChartChannelChanged"/> event.
		/// </summary>
		protected internal virtual void OnChartChannelChanged()
		{
			if (ChartChannelChanged != null)
				ChartChannelChanged(this, new EventArgs());
		}

		/// <summary>
		/// Gets or sets wether the channel has unsaved changes.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool UnsavedChanges
		{
			get { return unsavedChanges; }
			set
			{
				if (unsavedChanges != value)
				{
					unsavedChanges = value;
					OnUnsavedChangesChanged();
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="UnsavedChangesChanged"/> event.
		/// </summary>
		protected internal virtual void OnUnsavedChangesChanged()
		{
			// Only a change to true is passed up to the axis; clearing the flag here leaves the
			// axis flag as it was.
			if (parentAxis != null)
			{
				if (unsavedChanges)
					parentAxis.UnsavedChanges = true;
			}

			if (UnsavedChangesChanged != null)
				UnsavedChangesChanged(this, new EventArgs());
		}

		/// <summary>
		/// Used to associate the channel with additional information.
		/// <remarks>Used internally.</remarks>
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public object Tag
		{
			get { return tag; }
			set
			{
				// Tag is typed object, so != compares references and two boxes holding the same
				// value count as a change.
				if (tag != value)
				{
					tag = value;
					OnTagChanged();
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="TagChanged"/> event.
		/// </summary>
		protected internal virtual void OnTagChanged()
		{
			if (TagChanged != null)
				TagChanged(this, new EventArgs());
		}

		/// <summary>
		/// Gets or sets ident handle..
		/// </summary>
		public int IdentHandle
		{
			get { return identHandle; }
			set
			{
				if (identHandle != value)
				{
					identHandle = value;
					OnIdentHandleChanged();
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="IdentHandleChanged"/> event.
		/// </summary>
		protected internal virtual void OnIdentHandleChanged()
		{
			if (IdentHandleChanged != null)
				IdentHandleChanged(this, new EventArgs());
		}

		/// <summary>
		/// Returns true if already disposed.
		/// </summary>
		public bool Disposed
		{
			get { return disposed; }
		}


		#endregion

		#region IDisposable Members

		/// <summary>
		/// The graph is disposed only on the explicit Dispose path; the finalizer path disposes
		/// nothing. Once disposed is set, later calls do nothing more.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (chartChannel != null)
					{
						chartChannel.Dispose();
						chartChannel = null;
					}
				}
			}
			disposed = true;
		}

		~ScopeViewControlChannel()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			// The graph has already been released, so the finalizer is no longer needed.
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Methods

		internal void Connect(bool forcelocal)
		{
			// A true value permanently sets UseLocalServer on the acquisition; false leaves the
			// stored setting untouched.
			if (forcelocal)
				acquisition.UseLocalServer = forcelocal;

			// With forced oversampling, the requested sample time is divided by the factor using
			// integer division, for example 1000 / 3 gives 333; a factor of 0 leaves it unchanged.
			uint sampletime = acquisition.SampleTime;
			if (acquisition.ForceOversampling && acquisition.Oversample != 0)
				sampletime /= acquisition.Oversample;

			// Requires a parent axis whose chart has a scope with a ScopeClient. Forcing local
			// replaces the acquisition's AmsNetId with the local one for this call only.
			scopeClientChannel = parentAxis.ParentChart.ParentScope.ScopeClient.AddChannel(name
				, forcelocal ? TwinCAT.Ads.AmsNetId.Local : acquisition.AmsNetId
				, acquisition.UseLocalServer
				, acquisition.Description
				, sampletime);
			// Tagging the client channel with this instance lets code holding only the client
			// channel find its view channel again.
			scopeClientChannel.Tag = this;
		}

		/// <summary>
		/// times and values are parallel lists. Each value is unboxed with an exact cast, so a
		/// boxed int under INT64 throws InvalidCastException, and chartChannel must be the
		/// Graph&lt;long, T&gt; whose T matches the data type. Types not listed fall through and
		/// the data is dropped.
		/// </summary>
		internal void AddValues(List<Int64> times, List<Object> values)
		{
			//Convert Values from Objects to PropertyDataType
			switch (acquisition.DataType)
			{
				// BOOL and BIT both use bool.
				case Scope2DataType.BOOL:
					List<bool> valBOOL = values.ConvertAll<bool>(v => (bool)v);
					(chartChannel as Graph<Int64, bool>).AddRange(times, valBOOL);
					break;

				case Scope2DataType.BIT:
					List<bool> valBIT = values.ConvertAll<bool>(v => (bool)v);
					(chartChannel as Graph<Int64, bool>).AddRange(times, valBIT);
					break;

				case Scope2DataType.INT16:
					List<short> valInt16 = values.ConvertAll<short>(v => (short)v);
					(chartChannel as Graph<long, short>).AddRange(times, valInt16);
					break;

				case Scope2DataType.INT32:
					List<int> valInt32 = values.ConvertAll<int>(v => (int)v);
					(chartChannel as Graph<long, int>).AddRange(times, valInt32);
					break;

				case Scope2DataType.INT64:
					List<long> valInt64 = values.ConvertAll<long>(v => (long)v);
					(chartChannel as Graph<long, long>).AddRange(times, valInt64);
					break;

				case Scope2DataType.SBYTE:
					List<sbyte> valSByte = values.ConvertAll<sbyte>(v => (sbyte)v);
					(chartChannel as Graph<long, sbyte>).AddRange(times, valSByte);
					break;

				case Scope2DataType.REAL32:
					List<float> valReal32 = values.ConvertAll<float>(v => (float)v);
					(chartChannel as Graph<long, float>).AddRange(times, valReal32);
					break;

				case Scope2DataType.REAL64:
					List<double> valReal64 = values.ConvertAll<double>(v => (double)v);
					(chartChannel as Graph<long, double>).AddRange(times, valReal64);
					break;

				case Scope2DataType.UINT16:
					List<ushort> valUInt16 = values.ConvertAll<ushort>(v => (ushort)v);
					(chartChannel as Graph<long, ushort>).AddRange(times, valUInt16);
					break;

				case Scope2DataType.UINT32:
					List<uint> valUInt32 = values.ConvertAll<uint>(v => (uint)v);
					(chartChannel as Graph<long, uint>).AddRange(times, valUInt32);
					break;

				case Scope2DataType.UINT64:
					List<ulong> valUInt64 = values.ConvertAll<ulong>(v => (ulong)v);
					(chartChannel as Graph<long, ulong>).AddRange(times, valUInt64);
					break;

				case Scope2DataType.BYTE:
					List<byte> valByte = values.ConvertAll<byte>(v => (byte)v);
					(chartChannel as Graph<long, byte>).AddRange(times, valByte);
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Called by the Scope object to associate the values with the correct data series.
		/// </summary>
		/// <param name = "times">Time reference</param>
		/// <param name="values">New data values</param>
		internal void InsertValues(List<Int64> times, List<Object> values)
		{
			//Convert Values from Objects to PropertyDataType
			switch (acquisition.DataType)
			{

				// BOOL and BIT share the bool graph here as well.
				case Scope2DataType.BOOL:
					List<bool> valBOOL = values.ConvertAll<bool>(v => (bool)v);
					(chartChannel as Graph<long, bool>).InsertRange(times, valBOOL);
					break;

				case Scope2DataType.BIT:
					List<bool> valBIT = values.ConvertAll<bool>(v => (bool)v);
					(chartChannel as Graph<long, bool>).InsertRange(times, valBIT);
					break;

				case Scope2DataType.INT16:
					List<short> valInt16 = values.ConvertAll<short>(v => (short)v);
					(chartChannel as Graph<long, short>).InsertRange(times, valInt16);
					break;

				case Scope2DataType.INT32:
					List<int> valInt32 = values.ConvertAll<int>(v => (int)v);
					(chartChannel as Graph<long, int>).InsertRange(times, valInt32);
					break;

				case Scope2DataType.INT64:
					List<long> valInt64 = values.ConvertAll<long>(v => (long)v);
					(chartChannel as Graph<long, long>).InsertRange(times, valInt64);
					break;

				case Scope2DataType.SBYTE:
					List<sbyte> valSByte = values.ConvertAll<sbyte>(v => (sbyte)v);
					(chartChannel as Graph<long, sbyte>).InsertRange(times, valSByte);
					break;

				case Scope2DataType.REAL32:
					List<float> valReal32 = values.ConvertAll<float>(v => (float)v);
					(chartChannel as Graph<long, float>).InsertRange(times, valReal32);
					break;

				case Scope2DataType.REAL64:
					List<double> valReal64 = values.ConvertAll<double>(v => (double)v);
					(chartChannel as Graph<long, double>).InsertRange(times, valReal64);
					break;

				case Scope2DataType.UINT16:
					List<ushort> valUInt16 = values.ConvertAll<ushort>(v => (ushort)v);
					(chartChannel as Graph<long, ushort>).InsertRange(times, valUInt16);
					break;

				case Scope2DataType.UINT32:
					List<uint> valUInt32 = values.ConvertAll<uint>(v => (uint)v);
					(chartChannel as Graph<long, uint>).InsertRange(times, valUInt32);
					break;

				case Scope2DataType.UINT64:
					List<ulong> valUInt64 = values.ConvertAll<ulong>(v => (ulong)v);
					(chartChannel as Graph<long, ulong>).InsertRange(times, valUInt64);
					break;

				case Scope2DataType.BYTE:
					List<byte> valByte = values.ConvertAll<byte>(v => (byte)v);
					(chartChannel as Graph<long, byte>).InsertRange(times, valByte);
					break;

				// Unlisted data types are ignored and nothing is inserted.
				default:
					break;
			}
		}

		/// <summary>
		/// Returns the channel name as a string.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

		internal object PickData(float pos)
		{
			// Returns null without a parent axis, because the display group is reached through it.
			if (parentAxis == null)
				return null;

			object point = parentAxis.ParentChart.DisplayGroup.PickChannelData(scopeClientChannel, pos);

			if (point != null)
			{
				// The value is returned unchanged unless the style is not the identity: a factor
				// of 1, an offset of 0 and, where a mask applies, a mask with all 64 bits set.
				if (style.ScaleFactor != 1.0 ||
					style.Offset != 0.0 ||
					(style.CanUseBitMask && style.BitMask != unchecked((ulong)-1)))
				{
					switch (acquisition.DataType)
					{
						case Scope2DataType.BOOL:
							// A boolean becomes ScaleFactor or 0, and the offset is then added;
							// for BOOL the result stays a double.
							point = ((bool)point) ? style.ScaleFactor : 0;
							point = (double)point + style.Offset;
							break;
						case Scope2DataType.BIT:
							point = ((bool)point) ? style.ScaleFactor : 0;
							point = (double)point + style.Offset;
							// The range check with half-unit margins keeps Convert.ToByte from
							// overflowing. Example: factor 2, offset 1 and true give 3.0, which is
							// whole and becomes the byte 3.
							byte btmp = ((double)point > byte.MinValue - 0.5 && (double)point < byte.MaxValue + 0.5) ? Convert.ToByte(point) : (byte)0;
							if (btmp == (double)point)
								point = btmp;
							break;
						case Scope2DataType.INT16:
							// The mask is cut to the value's width before the AND. Example: 243
							// with mask 0x0F and factor 10 gives 3 * 10 = 30.0, returned as the
							// short 30; with factor 0.5 it gives 1.5, which rounds to 2, does not
							// match, and stays a double.
							point = style.Offset + (((short)point) & ((short)style.BitMask)) * style.ScaleFactor;
							short stmp = ((double)point > short.MinValue - 0.5 && (double)point < short.MaxValue + 0.5) ? Convert.ToInt16(point) : (short)0;
							if (stmp == (double)point)
								point = stmp;
							break;
						case Scope2DataType.INT32:
							point = style.Offset + (((int)point) & ((int)style.BitMask)) * style.ScaleFactor;
							int itmp = ((double)point > int.MinValue - 0.5 && (double)point < int.MaxValue + 0.5) ? Convert.ToInt32(point) : 0;
							if (itmp == (double)point)
								point = itmp;
							break;
						case Scope2DataType.INT64:
							point = style.Offset + (((long)point) & ((long)style.BitMask)) * style.ScaleFactor;
							long ltmp = ((double)point > long.MinValue - 0.5 && (double)point < long.MaxValue + 0.5) ? Convert.ToInt64(point) : 0;
							if (ltmp == (double)point)
								point = ltmp;
							break;
						case Scope2DataType.SBYTE:
							point = style.Offset + (((sbyte)point) & ((sbyte)style.BitMask)) * style.ScaleFactor;
							sbyte sbtmp = ((double)point > sbyte.MinValue - 0.5 && (double)point < sbyte.MaxValue + 0.5) ? Convert.ToSByte(point) : (sbyte)0;
							if (sbtmp == (double)point)
								point = sbtmp;
							break;
						case Scope2DataType.REAL32:
							// Floating-point types are scaled and offset without masking and are
							// not narrowed back.
							point = style.Offset + ((float)point) * style.ScaleFactor;
							break;
						case Scope2DataType.REAL64:
							point = style.Offset + ((double)(double)point) * style.ScaleFactor;
							break;
						case Scope2DataType.UINT16:
							point = style.Offset + (((ushort)point) & ((ushort)style.BitMask)) * style.ScaleFactor;
							// Negative results from a negative offset or factor fall back to the
							// signed type of the same width. Example: 5 with factor 1 and offset
							// -10 gives -5.0, returned as the short -5.
							if ((double)point >= 0)
							{
								ushort i16tmp = ((double)point < ushort.MaxValue + 0.5) ? Convert.ToUInt16(point) : (ushort)0;
								if (i16tmp == (double)point)
									point = i16tmp;
							}
							else
							{
								short i16tmp = ((double)point > short.MinValue - 0.5) ? Convert.ToInt16(point) : (short)0;
								if (i16tmp == (double)point)
									point = i16tmp;
							}
							break;
						case Scope2DataType.UINT32:
							// Same pattern as UINT16, with uint for non-negative results and int
							// for negative ones.
							point = style.Offset + (((uint)point) & ((uint)style.BitMask)) * style.ScaleFactor;
							if ((double)point >= 0)
							{
								uint u32tmp = ((double)point < uint.MaxValue + 0.5) ? Convert.ToUInt32(point) : 0;
								if (u32tmp == (double)point)
									point = u32tmp;
							}
							else
							{
								int i32tmp = ((double)point > int.MinValue - 0.5) ? Convert.ToInt32(point) : 0;
								if (i32tmp == (double)point)
									point = i32tmp;
							}
							break;
						case Scope2DataType.UINT64:
							// Same pattern again, with ulong for non-negative results and long for
							// negative ones.
							point = style.Offset + (((ulong)point) & ((ulong)style.BitMask)) * style.ScaleFactor;
							if ((double)point >= 0)
							{
								ulong utmp = ((double)point < ulong.MaxValue + 0.5) ? Convert.ToUInt64(point) : 0;
								if (utmp == (double)point)
									point = utmp;
							}
							else
							{
								long i64tmp = ((double)point > long.MinValue - 0.5) ? Convert.ToInt64(point) : 0;
								if (i64tmp == (double)point)
									point = i64tmp;
							}
							break;
						case Scope2DataType.BYTE:
							// Same as the INT16 case, but narrowed to byte.
							point = style.Offset + (((byte)point) & ((byte)style.BitMask)) * style.ScaleFactor;
							byte tmp = ((double)point > byte.MinValue - 0.5 && (double)point < byte.MaxValue + 0.5) ? Convert.ToByte(point) : (byte)0;
							if (tmp == (double)point)
								point = tmp;
							break;
						default:
							break;
					}
				}
			}

			// Returns the boxed double when no integer type matches the result exactly, or the raw
			// value when no transform applies.
			return point;
		}

		#endregion

		#region IScopeChannel Members

		/// <summary>
		/// The setter wraps the incoming value in a new Acquisition; it bypasses
		/// OnAcquisitionChanged and does not link ParentChannel.
		/// </summary>
		IScopeChannelAcquisition IScopeChannel.Acquisition
		{
			get { return acquisition; }
			set { acquisition = new Acquisition(value); }
		}

		string IScopeChannel.Name
		{
			get { return name; }
			// Goes through the public Name setter, so renaming through the interface raises the
			// same events.
			set { Name = value; }
		}

		IScopeChannelStyle IScopeChannel.Style
		{
			get { return style; }
			// Like the acquisition setter, it builds a new ChannelStyle without raising
			// StyleChanged.
			set { style = new ChannelStyle(value); }
		}

		#endregion

		#region IScopeStyled Members

		[System.Xml.Serialization.XmlIgnore]
		public ILayoutEvents Settings
		{
			// Exposes the same style object as Style, seen through ILayoutEvents.
			get { return Style; }
		}

		#endregion

		#region IScopeViewControlChannel Members

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public string Title
		{
			// Title is another name for Name; setting it raises NameChanged and TitleChanged
			// through OnNameChanged.
			get { return Name; }
			set { Name = value; }
		}

		/// <summary>
		/// Shows the sorting level of the channel.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public int Level
		{
			get { return level; }
		}

		/// <summary>
		/// Raised when the <see cref="Name"/> property is changed.
		/// </summary>
		public event EventHandler TitleChanged;

		#endregion

		#region IScopeChannel Members

		/// <summary>
		/// Display order of the channel.
		/// </summary>
		public int SortPriority
		{
			get { return sortPriority; }
			// A plain field write: no event is raised and unsavedChanges is not set.
			set { sortPriority = value; }
		}

		#endregion

		/// <summary>
		/// Returns the default value for this channel's data type.
		/// </summary>
		/// <returns>Default value of the channel's data type.</returns>
		internal object GetDefault()
		{
			// Returns a zero boxed as the same CLR type that AddValues and InsertValues unbox for
			// that data type, so the value passes their exact casts.
			object defaultvalue = null;
			switch (acquisition.DataType)
			{
				case Scope2DataType.BOOL:
					defaultvalue = (bool)false;
					break;
				case Scope2DataType.BIT:
					defaultvalue = (bool)false;
					break;
				case Scope2DataType.INT16:
					defaultvalue = (short)0;
					break;
				case Scope2DataType.INT32:
					defaultvalue = (int)0;
					break;
				case Scope2DataType.INT64:
					defaultvalue = (long)0;
					break;
				case Scope2DataType.SBYTE:
					defaultvalue = (sbyte)0;
					break;
				case Scope2DataType.REAL32:
					defaultvalue = (float)0;
					break;
				case Scope2DataType.REAL64:
					defaultvalue = (double)0;
					break;
				case Scope2DataType.UINT16:
					defaultvalue = (ushort)0;
					break;
				case Scope2DataType.UINT32:
					defaultvalue = (uint)0;
					break;
				case Scope2DataType.UINT64:
					defaultvalue = (ulong)0;
					break;
				case Scope2DataType.BYTE:
					defaultvalue = (byte)0;
					break;
				// UNSUPPORTED and any unlisted type both yield a double zero.
				case Scope2DataType.UNSUPPORTED:
					defaultvalue = (double)0;
					break;
				default:
					defaultvalue = (double)0;
					break;
			}
			return defaultvalue;
		}
	}
}
