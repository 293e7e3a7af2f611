/*
 * Provides two shared trace sources for the scope control, created by static initializers before
 * first use.
 */
using TwinCAT.Scope2.Tools;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    public static class ScopeControlModule
    {
        public static TcTraceSource ScopeControlTrace = new TcTraceSource("ScopeControlTraceSource", 8443);
        /// <summary>
        /// Built with the same numeric argument as ScopeControlTrace, differing only in source
        /// name.
        /// </summary>
        public static TcTraceSource ScopeControlMemTrace = new TcTraceSource("ScopeControlMemoryTraceSource", 8443);
    }
}
