// Stand-in for the client error dispatcher library: the scope client imports its namespace and calls nothing in it.
namespace TwinCAT.Scope2.ClientErrorDispatcher
{
    internal static class NamespaceMarker { }
}
