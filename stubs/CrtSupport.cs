// Stands in for the C runtime and its support for mixed-mode modules: the module's start-up
// state, the at-exit lists, the stored lock object and native memory.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CrtSupport;

internal partial class Module1
{
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static __enative_startup_state __native_startup_state;
    internal static bool ProcessInitialized;
    internal static bool AppDomainInitialized;
    internal static bool NativeStartupOwned;
    internal static bool StartupCompleted;
    internal static bool IsInitialized;
    internal static int ModuleLoaded;
    internal static int UnloadStarted;
    internal static int ModuleReferenceCount;
    internal static Progress.State CurrentProgressState;
    internal static Progress.State PendingProgressState;
    internal static Progress.State FinalProgressState;
    internal static Progress.State PreviousProgressState;
    internal static unsafe void* EncodedHandle;
    internal static int CriticalSectionDepth;
    internal static unsafe delegate*<void>* _onexit_m_appdomain_lock_held;
    internal static unsafe delegate*<void>* _onexit_m_appdomain_module_lock_held;
    internal static ulong _onexit_t_size_m_appdomain_lock_held;
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    internal static ulong __exit_list_size_app_domain;

    internal static unsafe void* AllocateMemory(ulong size)
    {
        return NativeMemory.Alloc((nuint)size);
    }

    internal static unsafe void delete(void* ptr)
    {
        NativeMemory.Free(ptr);
    }

    internal static unsafe void FreeMemoryBlock(void* ptr)
    {
        delete(ptr);
    }

    internal static unsafe void ReleaseExceptionBuffer(void* ptr)
    {
        delete(ptr);
    }

    /// <summary>
    /// Returns the pointer unchanged, unlike the Windows EncodePointer, which returns it encoded
    /// with a per-process secret value.
    /// </summary>
    internal static unsafe void* EncodePointer(void* ptr)
    {
        return ptr;
    }

    internal static unsafe int _atexit_m(delegate*<void> function)
    {
        bool locked = TryMonitorEnter();
        try
        {
            long count = _onexit_m_appdomain_module_lock_held - _onexit_m_appdomain_lock_held;
            if ((ulong)count == _onexit_t_size_m_appdomain_lock_held)
            {
                _onexit_t_size_m_appdomain_lock_held *= 2;
                _onexit_m_appdomain_lock_held = (delegate*<void>*)Marshal.ReAllocHGlobal((IntPtr)_onexit_m_appdomain_lock_held, (IntPtr)(long)(_onexit_t_size_m_appdomain_lock_held * 8)).ToPointer();
                _onexit_m_appdomain_module_lock_held = _onexit_m_appdomain_lock_held + count;
            }
            *_onexit_m_appdomain_module_lock_held++ = function;
        }
        finally
        {
            if (locked)
                TryMonitorExit();
        }
        return 0;
    }

    internal static unsafe void _exit_callback()
    {
        RunExitList(ref _onexit_m_appdomain_lock_held, ref _onexit_m_appdomain_module_lock_held);
    }

    internal static unsafe void _app_exit_callback()
    {
        RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    // Runs a list last entry first, frees it and ends the critical section that its _initatexit_ call opened.
    private static unsafe void RunExitList(ref delegate*<void>* begin, ref delegate*<void>* end)
    {
        if (begin == null)
            return;
        for (delegate*<void>* entry = end; entry > begin;)
        {
            delegate*<void> function = *--entry;
            function();
        }
        Marshal.FreeHGlobal((IntPtr)begin);
        begin = null;
        end = null;
        EndCriticalSectionScope();
    }

    /// <summary>
    /// Only flushes the console writers, unlike the C runtime's _cexit, which also runs the
    /// registered atexit and _onexit functions and closes open files before returning.
    /// </summary>
    internal static void _cexit()
    {
        Console.Out.Flush();
        Console.Error.Flush();
    }

    internal static unsafe void InitializeLanguageSupportCore(LanguageSupport* self)
    {
        EnsureDefaultAppDomain(self);
        _initatexit_m();
        _initatexit_app_domain();
        __native_startup_state = __enative_startup_state.__initialized;
        NativeStartupOwned = true;
        ProcessInitialized = true;
        AppDomainInitialized = true;
        RegisterAtExit();
        RegisterModuleUnload(self);
        ModuleLoaded = 1;
        StartupCompleted = true;
    }

    internal static void InitializeDefaultAppDomain()
    {
        if (!AppDomain.CurrentDomain.IsDefaultAppDomain())
            throw new InvalidOperationException("The module runs only in the default application domain.");
    }

    internal static unsafe void RunProcessExitCallback()
    {
        OnExitCallback(null);
    }

    // The module has a native initializer, so both scopes take part in start-up.
    internal static bool CheckProcessScope()
    {
        return true;
    }

    internal static bool CheckAppDomainScope()
    {
        return true;
    }

    internal static unsafe object GetStoredValue()
    {
        return EncodedHandle == null ? null : GCHandle.FromIntPtr((IntPtr)EncodedHandle).Target;
    }

    internal static unsafe void SetStoredValue(object value)
    {
        EncodedHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static unsafe void ReleaseStoredValue()
    {
        GCHandle.FromIntPtr((IntPtr)EncodedHandle).Free();
        EncodedHandle = null;
    }
}

namespace CrtSupport
{
    // The stage message of a module load sits in the first field.
    internal struct LanguageSupport { internal GcHandleSlot Message; }

    internal static class Progress
    {
        internal enum State { Uninitialized }
    }

    internal enum __enative_startup_state { __uninitialized, __initialized }

    // Runs the handlers, last added first, once, when the process exits or the domain unloads.
    internal class ModuleUninitializer
    {
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        private readonly List<EventHandler> _handlers = new List<EventHandler>();
        private bool _ran;

        private ModuleUninitializer()
        {
            AppDomain.CurrentDomain.ProcessExit += RunHandlers;
            AppDomain.CurrentDomain.DomainUnload += RunHandlers;
        }

        internal void AddHandler(EventHandler handler)
        {
            lock (_handlers)
                _handlers.Add(handler);
        }

        private void RunHandlers(object source, EventArgs arguments)
        {
            EventHandler[] handlers;
            lock (_handlers)
            {
                if (_ran)
                    return;
                _ran = true;
                handlers = _handlers.ToArray();
            }
            for (int i = handlers.Length - 1; i >= 0; i--)
                handlers[i](source, arguments);
        }
    }

    public class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message)
        {
        }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }

        public Exception NestedException { get; }
    }
}
