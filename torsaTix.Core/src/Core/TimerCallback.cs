/*
 * Assembly-internal delegate type invoked with a single untyped state object.
 */
namespace torsaTix.Core
{
    internal delegate void TimerCallback(object state);
}
