// Stand-in for the TwinCAT.Scope2.Tools trace source: a System.Diagnostics.TraceSource
// with the calls that the parts make.
using System;
using System.Diagnostics;

namespace TwinCAT.Scope2.Tools
{
    public class TcTraceSource : TraceSource
    {
        public TcTraceSource(string name, int id) : base(name, SourceLevels.Warning)
        {
            Id = id;
        }

        public int Id { get; }

        public void TraceError(string message) => TraceEvent(TraceEventType.Error, Id, message);

        public void TraceError(string format, params object[] args) => TraceEvent(TraceEventType.Error, Id, format, args);

        public void TraceError(Exception ex) => TraceError(ex.ToString());

        public void TraceVerbose(string message) => TraceEvent(TraceEventType.Verbose, Id, message);
    }
}
