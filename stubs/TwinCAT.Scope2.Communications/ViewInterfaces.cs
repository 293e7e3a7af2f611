// Stand-in for the Communications library's view interfaces: the scope configuration as the view control describes and copies it.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TwinCAT.Scope2.Communications
{
    public interface IScopeView
    {
        string Title { get; }
        IScopeOperating Operating { get; }
        List<IScopeChart> Charts { get; }
        ITriggerModule TriggerModule { get; }
    }

    public interface IScopeOperating
    {
        string DataFileName { get; }
        long RecordTime { get; }
        RunMode RunMode { get; }
        bool ServerUseFileStore { get; }
        StopMode StopMode { get; }
        string Comment { get; }
    }

    public interface IScopeChart
    {
        scopeDisplayModes ChartType { get; set; }
        IScopeCursorModule CursorModule { get; set; }
        string Name { get; set; }
        IScopeChartOperating Operating { get; set; }
        IScopeChartStyle Style { get; set; }
        IScopeXAxis XAxis { get; set; }
        List<IScopeYAxis> YAxes { get; set; }
        Guid GUID { get; }
        int SortPriority { get; }
    }

    public interface IScopeChartOperating
    {
        long DisplayWidth { get; }
    }

    public interface IScopeChartStyle
    {
        bool AutoStartOnRecord { get; }
        int BackgroundColorValue { get; }
        long BaseTime { get; }
        int BorderColorValue { get; }
        Size ButtonSize { get; }
        string Comment { get; }
        ButtonsEnabled EnabledButtons { get; }
        TimesEnabled EnabledTimeLabels { get; }
        bool IsSmooth { get; }
        bool ScaleOnZoom { get; }
        bool ShowName { get; }
        int SmoothTime { get; }
        bool StackedYAxes { get; }
        float TimeStripFontSize { get; }
        float ToolStripFontSize { get; }
        bool VisibleTimestrip { get; }
        bool VisibleToolstrip { get; }
        bool YZoom { get; }
    }

    public interface IScopeXAxis
    {
        int SortPriority { get; }
        IScopeXAxisStyle Style { get; set; }
    }

    public interface IScopeXAxisStyle
    {
        int ColorValue { get; }
        int LineWidth { get; }
        int Ticks { get; }
        bool UseGrid { get; }
        int GridLineWidth { get; }
        int GridColorValue { get; }
        bool UseSubGrid { get; }
        int SubDivisions { get; }
        string Comment { get; }
    }

    public interface IScopeYAxis
    {
        List<IScopeChannel> Channels { get; set; }
        string Name { get; set; }
        int SortPriority { get; }
        IScopeYAxisStyle Style { get; set; }
    }

    public interface IScopeYAxisStyle
    {
        bool Enabled { get; }
        bool AutoScale { get; }
        double AxisMax { get; }
        double AxisMin { get; }
        int ColorValue { get; }
        int LineWidth { get; }
        bool ShowCursorValue { get; }
        int Ticks { get; }
        bool UseGrid { get; }
        int GridColorValue { get; }
        int GridLineWidth { get; }
        bool UseSubGrid { get; }
        int SubDivisions { get; }
        bool Logarithmic { get; }
        string Comment { get; }
        bool ShowName { get; }
    }

    public interface IScopeChannel
    {
        IScopeChannelAcquisition Acquisition { get; set; }
        int IdentHandle { get; }
        string Name { get; set; }
        int SortPriority { get; }
        IScopeChannelStyle Style { get; set; }
    }

    public interface IScopeChannelAcquisition
    {
        string AmsNetIdString { get; }
        int ArrayLength { get; }
        int ContextMask { get; }
        Scope2DataType DataType { get; }
        bool Disabled { get; }
        int FileHandle { get; }
        bool ForceOversampling { get; }
        uint IndexGroup { get; }
        uint IndexOffset { get; }
        bool IsArray { get; }
        bool IsSymbolBased { get; }
        uint Oversample { get; }
        uint SampleTime { get; }
        string SymbolComment { get; }
        string SymbolName { get; }
        int TargetPort { get; }
        bool UseLocalServer { get; }
        bool UseTaskSampletime { get; }
        uint VariableSize { get; }
    }

    public interface IScopeChannelStyle
    {
        bool Antialias { get; }
        bool AutoMarks { get; }
        ulong BitMask { get; }
        int ColorValue { get; }
        string Comment { get; }
        float LineWidth { get; }
        int MarkColorValue { get; }
        int MarkSize { get; }
        bool Marks { get; }
        double Offset { get; }
        double ScaleFactor { get; }
        bool ShowCursorValue { get; }
        bool SolidLine { get; }
        long TimeShift { get; }
        bool Visible { get; }
    }

    public interface IScopeCursorModule
    {
        bool AbsTimeVisible { get; }
        bool ChartTimeVisible { get; }
        List<IScopeCursor> Cursors { get; set; }
        bool DeltaValues { get; }
        bool RecordTimeVisible { get; }
        bool ShowSelectedOnly { get; }
    }

    public interface IScopeCursor
    {
        int SortPriority { get; }
        IScopeCursorStyle Style { get; set; }
    }

    public interface IScopeCursorStyle
    {
        int ColorValue { get; }
        string Comment { get; }
        string Name { get; }
        /// <summary>True for a horizontal cursor.</summary>
        bool Orientation { get; set; }
        int Width { get; }
    }

    public interface ITriggerModule
    {
        List<ITriggerGroup> TriggerGroups { get; set; }
    }

    public interface ITriggerGroup
    {
        bool ChopPostTrigger { get; }
        bool ChopPreTrigger { get; }
        string Comment { get; }
        bool Enabled { get; }
        long PosttriggerTime { get; }
        long PretriggerTime { get; }
        ExecuteReportSettings ReportSettings { get; }
        int SortPriority { get; }
        long SubSaveLength { get; }
        string SubSavePath { get; }
        string Title { get; }
        TriggerEventAction TriggerAction { get; }
        int TriggerPrePercent { get; }
        List<ITriggerSet> TriggerSets { get; set; }
    }

    public interface ITriggerSet
    {
        TriggerCombineOptions CombineOption { get; }
        int ConnectedChannelHandle { get; }
        bool Enabled { get; }
        string Name { get; }
        TriggerReleaseOptions ReleaseOption { get; }
        int SortPriority { get; }
        double Threshold { get; }
    }
}
