// Replaces MvvmCross 6.x MvvmCross.Base: main-thread dispatcher and resource loader, written from the callers.
using System;
using System.IO;
using System.Threading;

namespace MvvmCross.Base
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action, bool shouldSkipInvokeRequiredCheck = false);
        bool IsOnMainThread { get; }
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

    public interface IMvxResourceLoader
    {
        bool ResourceExists(string resourcePath);
        string GetTextResource(string resourcePath);
        void GetResourceStream(string resourcePath, Action<Stream> streamAction);
    }

    /// <summary>Resources are files under a base folder (the program folder by default).</summary>
    public class MvxFileResourceLoader : IMvxResourceLoader
    {
        readonly string _root;
        public MvxFileResourceLoader(string root = null) => _root = root ?? AppContext.BaseDirectory;
        string Full(string p) => Path.Combine(_root, p);
        public bool ResourceExists(string resourcePath) => File.Exists(Full(resourcePath));
        public string GetTextResource(string resourcePath) => File.ReadAllText(Full(resourcePath));

        public void GetResourceStream(string resourcePath, Action<Stream> streamAction)
        {
            using var s = File.OpenRead(Full(resourcePath));
            streamAction(s);
        }
    }
}
