// Stand-in for the Communications library's scope serialization: a plain copy of an IScopeView that XmlSerializer writes and reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace TwinCAT.Scope2.Communications
{
    public static class ScopeXmlSerializer
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ScopeViewSerializable));

        /// <summary>Writes the scope as XML at the stream's position; the stream stays open.</summary>
        public static void WriteScope(ScopeViewSerializable scope, Stream stream)
        {
            serializer.Serialize(stream, scope);
        }

        /// <summary>Reads a scope that WriteScope wrote, from the stream's position to its end.</summary>
        public static ScopeViewSerializable ReadScope(Stream stream)
        {
            return (ScopeViewSerializable)serializer.Deserialize(stream);
        }
    }

    /// <summary>Copies the members of an interface into a serializable object, member by member.</summary>
    internal static class SerializableCopy
    {
        internal static void From(object target, Type iface, object source)
        {
            if (source == null)
                return;
            foreach (PropertyInfo member in iface.GetProperties())
            {
                PropertyInfo property = target.GetType().GetProperty(member.Name);
                property.SetValue(target, Convert(member.GetValue(source, null), property.PropertyType), null);
            }
        }

        internal static List<T> List<T>(IEnumerable source)
        {
            return (List<T>)Convert(source, typeof(List<T>));
        }

        private static object Convert(object value, Type type)
        {
            bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            if (value == null || (!isList && type.IsInstanceOfType(value)))
                return value;
            if (!isList)
                return Activator.CreateInstance(type, value);
            IList list = (IList)Activator.CreateInstance(type);
            foreach (object item in (IEnumerable)value)
                list.Add(Convert(item, type.GetGenericArguments()[0]));
            return list;
        }
    }

    [XmlRoot("ScopeView")]
    public class ScopeViewSerializable : IScopeView
    {
        public ScopeViewSerializable() { }
        public ScopeViewSerializable(IScopeView source) { SerializableCopy.From(this, typeof(IScopeView), source); }
        public string Title { get; set; }
        public ScopeOperatingSerializable Operating { get; set; }
        public List<ScopeChartSerializable> Charts { get; set; }
        public TriggerModuleSerializable TriggerModule { get; set; }
        IScopeOperating IScopeView.Operating => Operating;
        List<IScopeChart> IScopeView.Charts => new List<IScopeChart>(Charts);
        ITriggerModule IScopeView.TriggerModule => TriggerModule;
    }

    public class ScopeOperatingSerializable : IScopeOperating
    {
        public ScopeOperatingSerializable() { }
        public ScopeOperatingSerializable(IScopeOperating source) { SerializableCopy.From(this, typeof(IScopeOperating), source); }
        public string DataFileName { get; set; }
        public long RecordTime { get; set; }
        public RunMode RunMode { get; set; }
        public bool ServerUseFileStore { get; set; }
        public StopMode StopMode { get; set; }
        public string Comment { get; set; }
    }

    public class ScopeChartSerializable : IScopeChart
    {
        public ScopeChartSerializable() { }
        public ScopeChartSerializable(IScopeChart source) { SerializableCopy.From(this, typeof(IScopeChart), source); }
        public scopeDisplayModes ChartType { get; set; }
        public CursorModuleSerializable CursorModule { get; set; }
        public string Name { get; set; }
        public ChartOperatingSerializable Operating { get; set; }
        public ChartStyleSerializable Style { get; set; }
        public XAxisSerializable XAxis { get; set; }
        public List<YAxisSerializable> YAxes { get; set; }
        public Guid GUID { get; set; }
        public int SortPriority { get; set; }
        IScopeCursorModule IScopeChart.CursorModule { get => CursorModule; set => CursorModule = new CursorModuleSerializable(value); }
        IScopeChartOperating IScopeChart.Operating { get => Operating; set => Operating = new ChartOperatingSerializable(value); }
        IScopeChartStyle IScopeChart.Style { get => Style; set => Style = new ChartStyleSerializable(value); }
        IScopeXAxis IScopeChart.XAxis { get => XAxis; set => XAxis = new XAxisSerializable(value); }
        List<IScopeYAxis> IScopeChart.YAxes { get => new List<IScopeYAxis>(YAxes); set => YAxes = SerializableCopy.List<YAxisSerializable>(value); }
    }

    public class ChartOperatingSerializable : IScopeChartOperating
    {
        public ChartOperatingSerializable() { }
        public ChartOperatingSerializable(IScopeChartOperating source) { SerializableCopy.From(this, typeof(IScopeChartOperating), source); }
        public long DisplayWidth { get; set; }
    }

    public class ChartStyleSerializable : IScopeChartStyle
    {
        public ChartStyleSerializable() { }
        public ChartStyleSerializable(IScopeChartStyle source) { SerializableCopy.From(this, typeof(IScopeChartStyle), source); }
        public bool AutoStartOnRecord { get; set; }
        public int BackgroundColorValue { get; set; }
        public long BaseTime { get; set; }
        public int BorderColorValue { get; set; }
        public Size ButtonSize { get; set; }
        public string Comment { get; set; }
        public ButtonsEnabled EnabledButtons { get; set; }
        public TimesEnabled EnabledTimeLabels { get; set; }
        public bool IsSmooth { get; set; }
        public bool ScaleOnZoom { get; set; }
        public bool ShowName { get; set; }
        public int SmoothTime { get; set; }
        public bool StackedYAxes { get; set; }
        public float TimeStripFontSize { get; set; }
        public float ToolStripFontSize { get; set; }
        public bool VisibleTimestrip { get; set; }
        public bool VisibleToolstrip { get; set; }
        public bool YZoom { get; set; }
    }

    public class XAxisSerializable : IScopeXAxis
    {
        public XAxisSerializable() { }
        public XAxisSerializable(IScopeXAxis source) { SerializableCopy.From(this, typeof(IScopeXAxis), source); }
        public int SortPriority { get; set; }
        public XAxisStyleSerializable Style { get; set; }
        IScopeXAxisStyle IScopeXAxis.Style { get => Style; set => Style = new XAxisStyleSerializable(value); }
    }

    public class XAxisStyleSerializable : IScopeXAxisStyle
    {
        public XAxisStyleSerializable() { }
        public XAxisStyleSerializable(IScopeXAxisStyle source) { SerializableCopy.From(this, typeof(IScopeXAxisStyle), source); }
        public int ColorValue { get; set; }
        public int LineWidth { get; set; }
        public int Ticks { get; set; }
        public bool UseGrid { get; set; }
        public int GridLineWidth { get; set; }
        public int GridColorValue { get; set; }
        public bool UseSubGrid { get; set; }
        public int SubDivisions { get; set; }
        public string Comment { get; set; }
    }

    public class YAxisSerializable : IScopeYAxis
    {
        public YAxisSerializable() { }
        public YAxisSerializable(IScopeYAxis source) { SerializableCopy.From(this, typeof(IScopeYAxis), source); }
        public List<ChannelSerializable> Channels { get; set; }
        public string Name { get; set; }
        public int SortPriority { get; set; }
        public YAxisStyleSerializable Style { get; set; }
        List<IScopeChannel> IScopeYAxis.Channels { get => new List<IScopeChannel>(Channels); set => Channels = SerializableCopy.List<ChannelSerializable>(value); }
        IScopeYAxisStyle IScopeYAxis.Style { get => Style; set => Style = new YAxisStyleSerializable(value); }
    }

    public class YAxisStyleSerializable : IScopeYAxisStyle
    {
        public YAxisStyleSerializable() { }
        public YAxisStyleSerializable(IScopeYAxisStyle source) { SerializableCopy.From(this, typeof(IScopeYAxisStyle), source); }
        public bool Enabled { get; set; }
        public bool AutoScale { get; set; }
        public double AxisMax { get; set; }
        public double AxisMin { get; set; }
        public int ColorValue { get; set; }
        public int LineWidth { get; set; }
        public bool ShowCursorValue { get; set; }
        public int Ticks { get; set; }
        public bool UseGrid { get; set; }
        public int GridColorValue { get; set; }
        public int GridLineWidth { get; set; }
        public bool UseSubGrid { get; set; }
        public int SubDivisions { get; set; }
        public bool Logarithmic { get; set; }
        public string Comment { get; set; }
        public bool ShowName { get; set; }
    }

    public class ChannelSerializable : IScopeChannel
    {
        public ChannelSerializable() { }
        public ChannelSerializable(IScopeChannel source) { SerializableCopy.From(this, typeof(IScopeChannel), source); }
        public ChannelAcquisitionSerializable Acquisition { get; set; }
        public int IdentHandle { get; set; }
        public string Name { get; set; }
        public int SortPriority { get; set; }
        public ChannelStyleSerializable Style { get; set; }
        IScopeChannelAcquisition IScopeChannel.Acquisition { get => Acquisition; set => Acquisition = new ChannelAcquisitionSerializable(value); }
        IScopeChannelStyle IScopeChannel.Style { get => Style; set => Style = new ChannelStyleSerializable(value); }
    }

    public class ChannelAcquisitionSerializable : IScopeChannelAcquisition
    {
        public ChannelAcquisitionSerializable() { }
        public ChannelAcquisitionSerializable(IScopeChannelAcquisition source) { SerializableCopy.From(this, typeof(IScopeChannelAcquisition), source); }
        public string AmsNetIdString { get; set; }
        public int ArrayLength { get; set; }
        public int ContextMask { get; set; }
        public Scope2DataType DataType { get; set; }
        public bool Disabled { get; set; }
        public int FileHandle { get; set; }
        public bool ForceOversampling { get; set; }
        public uint IndexGroup { get; set; }
        public uint IndexOffset { get; set; }
        public bool IsArray { get; set; }
        public bool IsSymbolBased { get; set; }
        public uint Oversample { get; set; }
        public uint SampleTime { get; set; }
        public string SymbolComment { get; set; }
        public string SymbolName { get; set; }
        public int TargetPort { get; set; }
        public bool UseLocalServer { get; set; }
        public bool UseTaskSampletime { get; set; }
        public uint VariableSize { get; set; }
    }

    public class ChannelStyleSerializable : IScopeChannelStyle
    {
        public ChannelStyleSerializable() { }
        public ChannelStyleSerializable(IScopeChannelStyle source) { SerializableCopy.From(this, typeof(IScopeChannelStyle), source); }
        public bool Antialias { get; set; }
        public bool AutoMarks { get; set; }
        public ulong BitMask { get; set; }
        public int ColorValue { get; set; }
        public string Comment { get; set; }
        public float LineWidth { get; set; }
        public int MarkColorValue { get; set; }
        public int MarkSize { get; set; }
        public bool Marks { get; set; }
        public double Offset { get; set; }
        public double ScaleFactor { get; set; }
        public bool ShowCursorValue { get; set; }
        public bool SolidLine { get; set; }
        public long TimeShift { get; set; }
        public bool Visible { get; set; }
    }

    public class CursorModuleSerializable : IScopeCursorModule
    {
        public CursorModuleSerializable() { }
        public CursorModuleSerializable(IScopeCursorModule source) { SerializableCopy.From(this, typeof(IScopeCursorModule), source); }
        public bool AbsTimeVisible { get; set; }
        public bool ChartTimeVisible { get; set; }
        public List<CursorSerializable> Cursors { get; set; }
        public bool DeltaValues { get; set; }
        public bool RecordTimeVisible { get; set; }
        public bool ShowSelectedOnly { get; set; }
        List<IScopeCursor> IScopeCursorModule.Cursors { get => new List<IScopeCursor>(Cursors); set => Cursors = SerializableCopy.List<CursorSerializable>(value); }
    }

    public class CursorSerializable : IScopeCursor
    {
        public CursorSerializable() { }
        public CursorSerializable(IScopeCursor source) { SerializableCopy.From(this, typeof(IScopeCursor), source); }
        public int SortPriority { get; set; }
        public CursorStyleSerializable Style { get; set; }
        IScopeCursorStyle IScopeCursor.Style { get => Style; set => Style = new CursorStyleSerializable(value); }
    }

    public class CursorStyleSerializable : IScopeCursorStyle
    {
        public CursorStyleSerializable() { }
        public CursorStyleSerializable(IScopeCursorStyle source) { SerializableCopy.From(this, typeof(IScopeCursorStyle), source); }
        public int ColorValue { get; set; }
        public string Comment { get; set; }
        public string Name { get; set; }
        public bool Orientation { get; set; }
        public int Width { get; set; }
    }

    public class TriggerModuleSerializable : ITriggerModule
    {
        public TriggerModuleSerializable() { }
        public TriggerModuleSerializable(ITriggerModule source) { SerializableCopy.From(this, typeof(ITriggerModule), source); }
        public List<TriggerGroupSerializable> TriggerGroups { get; set; }
        List<ITriggerGroup> ITriggerModule.TriggerGroups { get => new List<ITriggerGroup>(TriggerGroups); set => TriggerGroups = SerializableCopy.List<TriggerGroupSerializable>(value); }
    }

    public class TriggerGroupSerializable : ITriggerGroup
    {
        public TriggerGroupSerializable() { }
        public TriggerGroupSerializable(ITriggerGroup source) { SerializableCopy.From(this, typeof(ITriggerGroup), source); }
        public bool ChopPostTrigger { get; set; }
        public bool ChopPreTrigger { get; set; }
        public string Comment { get; set; }
        public bool Enabled { get; set; }
        public long PosttriggerTime { get; set; }
        public long PretriggerTime { get; set; }
        public ExecuteReportSettings ReportSettings { get; set; }
        public int SortPriority { get; set; }
        public long SubSaveLength { get; set; }
        public string SubSavePath { get; set; }
        public string Title { get; set; }
        public TriggerEventAction TriggerAction { get; set; }
        public int TriggerPrePercent { get; set; }
        public List<TriggerSetSerializable> TriggerSets { get; set; }
        List<ITriggerSet> ITriggerGroup.TriggerSets { get => new List<ITriggerSet>(TriggerSets); set => TriggerSets = SerializableCopy.List<TriggerSetSerializable>(value); }
    }

    public class TriggerSetSerializable : ITriggerSet
    {
        public TriggerSetSerializable() { }
        public TriggerSetSerializable(ITriggerSet source) { SerializableCopy.From(this, typeof(ITriggerSet), source); }
        public TriggerCombineOptions CombineOption { get; set; }
        public int ConnectedChannelHandle { get; set; }
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public TriggerReleaseOptions ReleaseOption { get; set; }
        public int SortPriority { get; set; }
        public double Threshold { get; set; }
    }
}
