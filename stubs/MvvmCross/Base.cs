// Replaces MvvmCross 6.x MvvmCross.Base: main-thread dispatcher and resource loader, written from the callers.
using System;
using System.Threading;

namespace MvvmCross.Base
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action, bool shouldSkipInvokeRequiredCheck = false);
    }

    /// <summary>Runs actions on the synchronization context it was built on (the UI thread); without one, inline.</summary>
    public class MvxSynchronizationContextDispatcher : IMvxMainThreadDispatcher
    {
        readonly SynchronizationContext _context;
        public MvxSynchronizationContextDispatcher() : this(SynchronizationContext.Current) { }
        public MvxSynchronizationContextDispatcher(SynchronizationContext context) => _context = context;

        public bool IsOnMainThread => _context == null || SynchronizationContext.Current == _context;

        /// <summary>Inline when already on the main thread, unless the check is skipped; otherwise posted to it.</summary>
        public bool RequestMainThreadAction(Action action, bool shouldSkipInvokeRequiredCheck = false)
        {
            if (_context == null || (!shouldSkipInvokeRequiredCheck && IsOnMainThread)) action();
            else _context.Post(_ => action(), null);
            return true;
        }
    }

    /// <summary>The code resolves it and calls nothing on it.</summary>
    public interface IMvxResourceLoader { }

    public class MvxFileResourceLoader : IMvxResourceLoader { }
}
