/*
 * Inert trace switch: the constructor discards its arguments, and TraceInfo always returns false,
 * so informational tracing stays off.
 */
namespace Obtario.Obex
{
    internal class TraceSwitch
    {
        internal TraceSwitch(object displayName, object description) { }
        internal bool TraceInfo { get { return false; } }
    }
}
