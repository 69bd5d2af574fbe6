/*
 * Disposable whose Dispose does nothing, returned by dialog members that show nothing.
 */
using System;

namespace torsaTix.PC.WpfUserDialog
{
    public class WpfUserDialogsDisposable : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
