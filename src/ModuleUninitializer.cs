using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using System.Threading;

/// <summary>
/// Process-wide stack of handlers that run when the AppDomain unloads or the process exits.
/// </summary>
internal class ModuleUninitializer : System.Collections.Stack
{
    private static object @lock;
    internal static ModuleUninitializer _ModuleUninitializer;

    [SecuritySafeCritical]
    internal void AddHandler(EventHandler handler)
    {
        // this method can be called from many threads and can be
        // interupted by a thread abort internal to excutable code.
        // until uninitialization can be made robust we need to protect it
        // from random aborts (otherwise we'll get many many crash dialogs)
        bool locked = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            // This Enter overload sets locked only once the lock is held, so finally releases only
            // a lock that was taken.
            Monitor.Enter(@lock, ref locked);
            // The handler is prepared now, so running it during unload does not need to
            // JIT-compile it.
            RuntimeHelpers.PrepareDelegate(handler);
            Push(handler);
        }
        finally
        {
            if (locked)
                Monitor.Exit(@lock);
        }
    }

    [SecurityCritical]
    static ModuleUninitializer()
    {
        // The lock is created before the singleton, so it exists before any registered handler can
        // run.
        @lock = new object();
        _ModuleUninitializer = new ModuleUninitializer();
    }

    [PrePrepareMethod]
    [SecurityCritical]
    private void SingletonDomainUnload(object source, EventArgs arguments)
    {
        bool locked = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            Monitor.Enter(@lock, ref locked);
            // Enumerating a Stack yields the newest item first, so handlers run in reverse order
            // of registration.
            foreach (EventHandler handler in this)
            {
                handler(source, arguments);
            }
        }
        finally
        {
            if (locked)
                Monitor.Exit(@lock);
        }
    }

    [SecuritySafeCritical]
    private ModuleUninitializer()
    {
        EventHandler handler = new EventHandler(SingletonDomainUnload);
        // Registered for both events, so the handlers run whether the domain unloads or the
        // process exits.
        AppDomain.CurrentDomain.DomainUnload += handler;
        AppDomain.CurrentDomain.ProcessExit += handler;
    }
}
