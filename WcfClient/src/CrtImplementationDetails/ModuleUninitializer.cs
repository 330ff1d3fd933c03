// ModuleUninitializer.cs
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Security;

namespace CrtImplementationDetails
{
    // Synchronized Singleton (AppDomain members guarded against race condition)
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload, so a registration never overlaps the
        /// unload pass over the stack.
        /// </summary>
        private static object @lock = new object();
        internal static readonly ModuleUninitializer _ModuleUninitializer;

        // Register object for later disposal
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // Lets the finally block release the monitor only if Monitor.Enter actually acquired
            // it.
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions( );
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions( );
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the handler's code now, so it is ready to run when the unload event
                // later invokes it.
                RuntimeHelpers.PrepareDelegate(handler);
                // Pushing onto the base Stack puts the newest handler on top, which fixes the
                // order used at unload.
                Push(handler);
            }
            finally
            {
                if (lockTaken == true)
                    Monitor.Exit(@lock);
            }
        }

        /// <summary>
        /// Runs once per AppDomain and creates the single instance, so the unload hooks exist
        /// before any handler can be added.
        /// </summary>
        [SecurityCritical]
        static ModuleUninitializer( )
        {
            _ModuleUninitializer = new ModuleUninitializer( );
        }

        // Hook the AppDomain unload and process exit events
        [SecuritySafeCritical]
        private ModuleUninitializer( )
        {
            // One delegate serves both events, so either domain unload or process exit runs the
            // registered handlers.
            EventHandler handler = new EventHandler( SingletonDomainUnload );
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit+= handler;
        }

        // Invoke registered handlers in reverse order of registration, synchronized
        [SecurityCritical]
        [PrePrepareMethod( )]
        private void SingletonDomainUnload(Object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions( );
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions( );
                Monitor.Enter(@lock, ref lockTaken);

                // Stack enumeration goes from top to bottom, so handlers run in reverse order of
                // registration: registering A then B invokes B, then A, each with the original
                // event's source and arguments.
                IEnumerator enumerator = GetEnumerator( );
                try
                {
                    while (enumerator.MoveNext( ))
                    {
                        ( (EventHandler)enumerator.Current )( source, arguments );
                    }

                }
                finally
                {
                    // A non-generic IEnumerator need not implement IDisposable, so the cast is
                    // checked before disposing.
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                        disposable.Dispose( );
                }
            }
            finally
            {
                if (lockTaken == true)
                    Monitor.Exit(@lock);
            }
        }
    }
}
