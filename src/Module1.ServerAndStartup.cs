/*
 * Static helpers that connect native structures in this module to managed services.
 * Permission-file helpers open a file source, read or write one kind of record, and close the
 * source in a finally block. Server queries report any exception through ReportException and turn
 * it into false. Several handle types hold the IntPtr of a GCHandle in their first eight bytes and
 * are read, retargeted or freed through it. The rest runs module start-up and unload, keeping a
 * shared reference count, a reference-counted lock object and the exit-callback lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.Helper.Utils;
using Autodesk.Revit.RS.Common.ClientServer.PermissionSource;
using Autodesk.Revit.RS.Common.ClientServer.PermissionSource.FileSource;
using CrtSupport;

internal partial class Module1
{
    /// <summary>
    /// Copies _Val into _Ptr when _Ptr is non-null, and does nothing for a null _Ptr. If
    /// AssignRequestGuid throws, completed stays false, so the finally passes _Ptr to delete before
    /// the exception continues.
    /// </summary>
    internal static unsafe void AssignWithCleanup(RequestGUID* _Ptr, RequestGUID* _Val)
    {
        bool completed = false;
        try
        {
            if (_Ptr != null)
            {
                AssignRequestGuid(_Ptr, _Val);
            }
            completed = true;
        }
        finally
        {
            if (!completed)
            {
                delete(_Ptr, _Ptr);
            }
        }
    }

    /// <summary>
    /// Treats self as a NonelementVersionHelper and hands it to ReleaseNonelementVersionHelper.
    /// </summary>
    internal static unsafe void ReleaseVersionHelper(LatestServerStreamNonelementVersionHelper* self)
    {
        ReleaseNonelementVersionHelper((NonelementVersionHelper*)self);
    }

    internal static unsafe void ApplyVersion(LatestServerStreamNonelementVersionHelper* self, VersionNumber* version)
    {
    }

    internal static unsafe void ApplyDataKey(LatestServerStreamNonelementVersionHelper* self, DataKey* key, DataIdentifier* id)
    {
    }

    internal static unsafe void FlushStream(LatestServerStreamNonelementVersionHelper* self)
    {
    }

    internal static unsafe void ResetStream(LatestServerStreamNonelementVersionHelper* self)
    {
    }

    internal static unsafe void CloseStream(LatestServerStreamNonelementVersionHelper* self)
    {
    }

    internal static unsafe ulong GetReadSequenceId(ServerDataReadSequence* self)
    {
        return 0uL;
    }

    /// <summary>
    /// Every ServerDataStorage reports Server, whatever self holds.
    /// </summary>
    internal static unsafe DataStorageType.Enum GetStorageType(ServerDataStorage* self)
    {
        return DataStorageType.Enum.Server;
    }

    /// <summary>
    /// Allocates a 128-byte block and builds a ServerDataStorage in it. A null allocation gives a
    /// null result rather than an exception. If construction throws, constructed stays false and
    /// the block goes to delete, so it is not left allocated while the exception propagates.
    /// </summary>
    internal static unsafe DataStorageInterface* CreateDataStorage(DLLAccess_RSCloudClientInteropImpl* self)
    {
        ServerDataStorage* memory = (ServerDataStorage*)AllocateMemory(128uL);
        bool constructed = false;
        ServerDataStorage* storage;
        try
        {
            if (memory != null)
            {
                storage = ConstructServerDataStorage(memory);
            }
            else
            {
                storage = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(memory);
            }
        }
        return (DataStorageInterface*)storage;
    }

    /// <summary>
    /// Turns the native AString into a managed string and lets SharedUtils.isWellFormedServerName
    /// decide.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsWellFormedServerName(DLLAccess_RSCloudClientInteropImpl* self, AString* targetNode)
    {
        return SharedUtils.isWellFormedServerName(new string(GetAStringChars(targetNode)));
    }

    /// <summary>
    /// Opens the user file for writing (not read-only) and writes the whole table. The finally
    /// calls closePermissionSource even when opening or writing throws; the exception then reaches
    /// the caller.
    /// </summary>
    internal static unsafe void WriteUserTable(AString* filePath, UserTable userTable, PermissionsFormatVersion permissionsFormatVersion)
    {
        string path = new string(GetAStringChars(filePath));
        UserFileSource userFileSource = new UserFileSource();
        try
        {
            userFileSource.openPermissionSource(path, permissionsFormatVersion, SourceOption.Write, readOnly: false);
            userFileSource.writeUserTable(userTable);
        }
        finally
        {
            userFileSource.closePermissionSource();
        }
    }

    /// <summary>
    /// Starts from an empty UserTable passed by ref, so readUserTable can fill it or replace it.
    /// The table is returned only after the source is closed. A read failure propagates and returns
    /// nothing.
    /// </summary>
    internal static unsafe UserTable ReadUserTable(AString* filePath, PermissionsFormatVersion permissionsFormatVersion)
    {
        UserTable userTable = new UserTable();
        string path = new string(GetAStringChars(filePath));
        UserFileSource userFileSource = new UserFileSource();
        try
        {
            userFileSource.openPermissionSource(path, permissionsFormatVersion, SourceOption.Read, readOnly: true);
            userFileSource.readUserTable(ref userTable);
        }
        finally
        {
            userFileSource.closePermissionSource();
        }
        return userTable;
    }

    /// <summary>
    /// Same open, write, close order as WriteUserTable, writing every checkout record in the
    /// collection.
    /// </summary>
    internal static unsafe void WriteWorksetRecords(AString* filePath, ICollection<PermissionRecord> worksetCheckouts, PermissionsFormatVersion permissionsFormatVersion)
    {
        string path = new string(GetAStringChars(filePath));
        WorksetPermissionFileSource worksetPermissionFileSource = new WorksetPermissionFileSource();
        try
        {
            worksetPermissionFileSource.openPermissionSource(path, permissionsFormatVersion, SourceOption.Write, readOnly: false);
            worksetPermissionFileSource.writeAllRecords(worksetCheckouts);
        }
        finally
        {
            worksetPermissionFileSource.closePermissionSource();
        }
    }

    /// <summary>
    /// readAll appends into the new list, which is returned after the source is closed.
    /// </summary>
    internal static unsafe List<PermissionRecord> ReadWorksetRecords(AString* filePath, PermissionsFormatVersion permissionsFormatVersion)
    {
        List<PermissionRecord> list = new List<PermissionRecord>();
        string path = new string(GetAStringChars(filePath));
        WorksetPermissionFileSource worksetPermissionFileSource = new WorksetPermissionFileSource();
        try
        {
            worksetPermissionFileSource.openPermissionSource(path, permissionsFormatVersion, SourceOption.Read, readOnly: true);
            worksetPermissionFileSource.readAll(list);
        }
        finally
        {
            worksetPermissionFileSource.closePermissionSource();
        }
        return list;
    }

    /// <summary>
    /// Writes the whole RequestsPack through a RequestFileSource opened for writing, then closes
    /// it.
    /// </summary>
    internal static unsafe void WriteRequestsPack(AString* filePath, RequestsPack requestsPack, PermissionsFormatVersion permissionsFormatVersion)
    {
        string path = new string(GetAStringChars(filePath));
        RequestFileSource requestFileSource = new RequestFileSource();
        try
        {
            requestFileSource.openPermissionSource(path, permissionsFormatVersion, SourceOption.Write, readOnly: false);
            requestFileSource.writeAll(requestsPack);
        }
        finally
        {
            requestFileSource.closePermissionSource();
        }
    }

    /// <summary>
    /// Fills a new RequestsPack through readAll and returns it after the source is closed.
    /// </summary>
    internal static unsafe RequestsPack ReadRequestsPack(AString* filePath, PermissionsFormatVersion permissionsFormatVersion)
    {
        RequestsPack requestsPack = new RequestsPack();
        string path = new string(GetAStringChars(filePath));
        RequestFileSource requestFileSource = new RequestFileSource();
        try
        {
            requestFileSource.openPermissionSource(path, permissionsFormatVersion, SourceOption.Read, readOnly: true);
            requestFileSource.readAll(requestsPack);
        }
        finally
        {
            requestFileSource.closePermissionSource();
        }
        return requestsPack;
    }

    /// <summary>
    /// Any exception is reported and becomes false, so to the caller a failed query looks the same
    /// as a single open application.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsMultipleRevitAppOpen(DLLAccess_RSCloudClientInteropImpl* self)
    {
        try
        {
            return DataStorageClient.DataStorageDataClient.MultipleRevitApplicationsAreOpen();
        }
        catch (Exception ex)
        {
            ReportException(ex);
            return false;
        }
    }

    /// <summary>
    /// The return value is whatever RevitServerHostNodes returned. The list is filled only when
    /// that call produced at least one entry, whatever the bool said. If the query itself throws,
    /// result stays false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetRevitServerHostNodes(DLLAccess_RSCloudClientInteropImpl* self, RevitServerNodeList* listOfRevitServerHostNodes)
    {
        ArrayList arrayList = null;
        bool result = false;
        try
        {
            result = DataStorageClient.ServerInfo.RevitServerHostNodes(ref arrayList);
            if (arrayList.Count > 0)
            {
                PopulateList(arrayList, listOfRevitServerHostNodes);
            }
        }
        catch (Exception ex)
        {
            ReportException(ex);
        }
        return result;
    }

    /// <summary>
    /// Returns true only when the query reports success and PopulateList finishes. A query that
    /// returns false leaves the native list untouched. An exception is reported and gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetRevitServerNodes(DLLAccess_RSCloudClientInteropImpl* self, RevitServerNodeList* listOfRevitServerNodes)
    {
        ArrayList arrayList = null;
        try
        {
            if (DataStorageClient.ServerInfo.RevitServerNodes(ref arrayList))
            {
                PopulateList(arrayList, listOfRevitServerNodes);
                return true;
            }
        }
        catch (Exception ex)
        {
            ReportException(ex);
        }
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CanConnectHosts(DLLAccess_RSCloudClientInteropImpl* self, AString* firstHostNode, AString* secondHostNode)
    {
        return true;
    }

    /// <summary>
    /// Converts the host name and asks the data client whether the service there answers.
    /// Exceptions are reported and give false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CheckServiceAlive(AString* revitServerHost)
    {
        try
        {
            return DataStorageClient.DataStorageDataClient.IsServiceAlive(new string(GetAStringChars(revitServerHost)));
        }
        catch (Exception ex)
        {
            ReportException(ex);
            return false;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsVersionIntervalValid(ServerDataStorage* self, VersionInterval* versions)
    {
        return true;
    }

    internal static unsafe void DisposeServerStorage(ServerDataStorage* self)
    {
    }

    /// <summary>
    /// Hands self to ReleaseUsername as a Username.
    /// </summary>
    internal static unsafe void ReleaseLockResult(DataLockResult* self)
    {
        ReleaseUsername((Username*)self);
    }

    /// <summary>
    /// Reads the token pointer held at the start of the slot. A null pointer does nothing.
    /// Otherwise the token is released, then passed to delete. The slot still holds the old pointer
    /// afterwards.
    /// </summary>
    internal static unsafe void ReleaseModelSessionToken(ModelSessionSlot* slot)
    {
        ModelSessionToken* ptr = *(ModelSessionToken**)slot;
        if (ptr != null)
        {
            ReleaseModelSessionToken(ptr);
            delete(ptr);
        }
    }

    /// <summary>
    /// Passes the pointer stored in the handle to delete without clearing the handle.
    /// </summary>
    internal static unsafe void FreeServerHandle(ServerHandle* handle)
    {
        delete(*(void**)handle);
    }

    /// <summary>
    /// Passes the pointer stored in the handle to ReleaseExceptionBuffer.
    /// </summary>
    internal static unsafe void ReleaseExceptionBufferHandle(ExceptionBufferHandle* handle)
    {
        ReleaseExceptionBuffer(*(void**)handle);
    }

    /// <summary>
    /// Rebuilds the GCHandle from the handle's first eight bytes, frees it, then zeroes those
    /// bytes. After this, SetModelIdentityTarget or GetModelIdentityTarget on the same handle
    /// throw, because GCHandle.FromIntPtr rejects a zero pointer.
    /// </summary>
    [System.Security.SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeModelIdentityHandle(ModelIdentityHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    /// <summary>
    /// Replaces the object the existing GCHandle refers to, without allocating a new handle, and
    /// returns the same handle so calls can be chained.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe ModelIdentityHandle* SetModelIdentityTarget(ModelIdentityHandle* handle, ModelIdentity t)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        gcHandle.Target = t;
        return handle;
    }

    /// <summary>
    /// Casts the handle's target. A null target returns null, and a target of another type throws
    /// InvalidCastException.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe ModelIdentity GetModelIdentityTarget(ModelIdentityHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        return (ModelIdentity)gcHandle.Target;
    }

    /// <summary>
    /// Same free-then-zero order as FreeModelIdentityHandle.
    /// </summary>
    [System.Security.SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeProductReleaseHandle(ProductReleaseHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    /// <summary>
    /// Same lookup as GetModelIdentityTarget, cast to ProductReleaseVersion.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe ProductReleaseVersion GetProductReleaseVersion(ProductReleaseHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        return (ProductReleaseVersion)gcHandle.Target;
    }

    /// <summary>
    /// Same free-then-zero order as FreeModelIdentityHandle.
    /// </summary>
    [System.Security.SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeDataFormatHandle(DataFormatHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    /// <summary>
    /// Casts the GCHandle target to DataFormatVersion.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe DataFormatVersion GetDataFormatVersion(DataFormatHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        return (DataFormatVersion)gcHandle.Target;
    }

    /// <summary>
    /// Same free-then-zero order as FreeModelIdentityHandle.
    /// </summary>
    [System.Security.SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreePermissionsFormatHandle(PermissionsFormatHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    /// <summary>
    /// Casts the GCHandle target to PermissionsFormatVersion, the value the permission-file helpers
    /// above take.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe PermissionsFormatVersion GetPermissionsFormatVersion(PermissionsFormatHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        return (PermissionsFormatVersion)gcHandle.Target;
    }

    /// <summary>
    /// Passes the pointer stored in the slot to FreeMemoryBlock without clearing the slot.
    /// </summary>
    internal static unsafe void ReleaseHandleValue(HandleValueSlot* slot)
    {
        FreeMemoryBlock(*(void**)slot);
    }

    /// <summary>
    /// Releases id and does nothing with self.
    /// </summary>
    internal static unsafe void ProcessDataIdentifier(ServerDataWriteSequence* self, DataIdentifier* id)
    {
        ReleaseDataIdentifier(id);
    }

    internal static unsafe void FlushWriteSequence(ServerDataWriteSequence* self)
    {
    }

    internal static unsafe void CloseWriteSequence(ServerDataWriteSequence* self)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CanPipelineStream(ServerDataPipelineFileStream* self)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsSimpleStreamOpen(ServerDataSimpleFileStream* self)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsSimpleStreamWritable(ServerDataSimpleFileStream* self)
    {
        return true;
    }

    internal static unsafe void ReportStreamProgress(ServerDataSimpleFileStream* self, AProgressCtrl* pCtrl)
    {
    }

    /// <summary>
    /// Same guarded pattern as AssignWithCleanup: appends pString through self viewed as an
    /// AStringBuilder, and passes self to delete if the append throws. Returns self, null included.
    /// </summary>
    internal static unsafe AString* AppendStringContent(AString* self, string pString)
    {
        bool completed = false;
        try
        {
            if (self != null)
            {
                AppendToBuilder((AStringBuilder*)self, pString);
            }
            completed = true;
        }
        finally
        {
            if (!completed)
            {
                delete(self, self);
            }
        }
        return self;
    }

    /// <summary>
    /// Returns false only for 0 and 1. For example, uint.MaxValue gives true at the first test, 3
    /// passes both inequalities and gives true, and 1 gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeDllMainReasonValid()
    {
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }

    /// <summary>
    /// Wraps the original load failure and the later one in a single exception, so the caller sees
    /// both.
    /// </summary>
    internal static void ThrowNestedException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadExceptionWithInner(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds handler to the shared ModuleUninitializer, which is how RegisterModuleUnload attaches
    /// OnModuleUnload.
    /// </summary>
    internal static void RegisterUninitializeHandler(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Returns 0 without reading cookie.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe int KeepAliveCookie(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    [System.Security.SecuritySafeCritical]
    internal static bool ShouldRunStartup()
    {
        // Start-up is needed when the process scope is active but not yet initialized, or when the
        // app-domain scope is active, not yet initialized, and native start-up has not begun.
        return (CheckProcessScope() && !ProcessInitialized) || (CheckAppDomainScope() && !AppDomainInitialized && __native_startup_state == __enative_startup_state.__uninitialized);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsStartupComplete()
    {
        return StartupCompleted;
    }

    /// <summary>
    /// Setting ModuleLoaded to 0 makes OnModuleUnload skip all its work.
    /// </summary>
    internal static void ResetModuleLoaded()
    {
        ModuleLoaded = 0;
    }

    /// <summary>
    /// Setting UnloadStarted back to 0 lets the next OnModuleUnload call win the exchange and run
    /// the exit callbacks again.
    /// </summary>
    internal static void ResetUnloadStarted()
    {
        UnloadStarted = 0;
    }

    internal static void ClearIsInitialized()
    {
        IsInitialized = false;
    }

    /// <summary>
    /// This and the next three methods each set one progress state back to Uninitialized.
    /// </summary>
    internal static void ResetCurrentProgressState()
    {
        CurrentProgressState = Progress.State.Uninitialized;
    }

    internal static void ResetPendingProgressState()
    {
        PendingProgressState = Progress.State.Uninitialized;
    }

    internal static void ResetFinalProgressState()
    {
        FinalProgressState = Progress.State.Uninitialized;
    }

    internal static void ResetPreviousProgressState()
    {
        PreviousProgressState = Progress.State.Uninitialized;
    }

    /// <summary>
    /// Replaces the message held at self before initializing the default app domain. If that step
    /// throws, LoadLanguageSupport builds its ModuleLoadException from this message.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe void EnsureDefaultAppDomain(LanguageSupport* self)
    {
        init_StringHolder((GcHandleSlot*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultAppDomain();
    }

    /// <summary>
    /// Sets the unload-stage message first, then hooks OnModuleUnload into the uninitializer.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void RegisterModuleUnload(LanguageSupport* self)
    {
        init_StringHolder((GcHandleSlot*)self, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUninitializeHandler(OnModuleUnload);
    }

    [System.Security.SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the exit callback, then clears ProcessInitialized. Only when this module owns native
    /// start-up does it run _cexit, put the native state back to uninitialized and drop ownership;
    /// that state is what ShouldRunStartup checks. AppDomainInitialized is cleared last, and cookie
    /// is ignored.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe int OnExitCallback(void* cookie)
    {
        _exit_callback();
        ProcessInitialized = false;
        if (NativeStartupOwned)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            NativeStartupOwned = false;
        }
        AppDomainInitialized = false;
        return 0;
    }

    /// <summary>
    /// Runs on an unload event and undoes one load, counted through ModuleReferenceCount.
    /// </summary>
    [System.Runtime.ConstrainedExecution.PrePrepareMethod]
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void OnModuleUnload(object source, EventArgs arguments)
    {
        // The exchange sets UnloadStarted to 1 and returns the old value, so only the first
        // caller to arrive while it is 0 runs the exit callbacks; later unload events for the same
        // module do nothing.
        if (ModuleLoaded != 0 && Interlocked.Exchange(ref UnloadStarted, 1) == 0)
        {
            // The app-domain callback runs on every effective unload, but the process callback
            // runs only when this decrement reaches zero. With a count of 2, for example, it drops
            // to 1 and only the app callback runs.
            bool flag = Interlocked.Decrement(ref ModuleReferenceCount) == 0;
            RunAppExitCallback();
            if (flag)
            {
                RunProcessExitCallback();
            }
        }
    }

    /// <summary>
    /// Undoes the reference-count increment made by LoadLanguageSupport, running the process
    /// callback only when the count drops to zero.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void HandleLoadFailure(LanguageSupport* self, Exception innerException)
    {
        try
        {
            // With a count of 1, the decrement gives 0 and both callbacks run. With a count of 3
            // it gives 2 and only the app callback runs.
            if (Interlocked.Decrement(ref ModuleReferenceCount) == 0)
            {
                RunAppExitCallback();
                RunProcessExitCallback();
            }
            else
            {
                RunAppExitCallback();
            }
        }
        catch (Exception nestedException)
        {
            // A failure during cleanup is thrown together with the load failure that led here.
            ThrowNestedException(innerException, nestedException);
        }
        catch
        {
            // The untyped catch handles thrown objects that are not Exception; the nested
            // exception is then null.
            ThrowNestedException(innerException, null);
        }
    }

    /// <summary>
    /// Gives the slot at self a fresh GCHandle and returns self.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe LanguageSupport* InitializeSupportHandle(LanguageSupport* self)
    {
        AllocateGcHandle((GcHandleSlot*)self);
        return self;
    }

    /// <summary>
    /// Passes the slot at self to destructCS_StringHolder.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe void FreeSupportHandle(LanguageSupport* self)
    {
        destructCS_StringHolder((GcHandleSlot*)self);
    }

    /// <summary>
    /// Stores a generic failure message, counts this module as loaded, then runs the core
    /// initialization. Any failure undoes the count and becomes a ModuleLoadException built from
    /// whichever message self holds at that moment.
    /// </summary>
    [System.Runtime.ConstrainedExecution.ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void LoadLanguageSupport(LanguageSupport* self)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            init_StringHolder((GcHandleSlot*)self, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // The increment sits in the finally of an empty try so that a thread abort cannot
                // split it from setting flag. flag then tells the catch whether there is an
                // increment to undo.
                Interlocked.Increment(ref ModuleReferenceCount);
                flag = true;
            }
            InitializeLanguageSupportCore(self);
        }
        catch (Exception innerException)
        {
            if (flag)
            {
                HandleLoadFailure(self, innerException);
            }
            ThrowModuleLoadExceptionWithInner(dt_StringHolder((GcHandleSlot*)self), innerException);
        }
        catch
        {
            if (flag)
            {
                HandleLoadFailure(self, null);
            }
            ThrowModuleLoadExceptionWithInner(dt_StringHolder((GcHandleSlot*)self), null);
        }
    }

    /// <summary>
    /// GCHandle.Alloc(null) makes a normal handle with no target. Its IntPtr is written into the
    /// slot's first pointer.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe GcHandleSlot* AllocateGcHandle(GcHandleSlot* slot)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(void**)slot = intPtr.ToPointer();
        return slot;
    }

    /// <summary>
    /// Rebuilds the GCHandle from EncodedHandle and returns it boxed as a ValueType. Returns null
    /// when nothing is stored.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe ValueType GetStoredHandle()
    {
        if (EncodedHandle != null)
        {
            return GCHandle.FromIntPtr(new IntPtr(EncodedHandle));
        }
        return null;
    }

    /// <summary>
    /// Clears EncodedHandle before SetStoredValue.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void StoreValue(object value)
    {
        EncodedHandle = null;
        SetStoredValue(value);
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    [System.Security.SecuritySafeCritical]
    internal static bool HasStoredValue()
    {
        return GetStoredValue() != null;
    }

    /// <summary>
    /// The first Begin creates the shared lock object and sets the depth to 0, and every Begin adds
    /// one. For example, Begin, Begin, End leaves depth 1 with the object kept; one more End makes
    /// it 0 and releases it.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void BeginCriticalSection()
    {
        if (!HasStoredValue())
        {
            StoreValue(new object());
            CriticalSectionDepth = 0;
        }
        CriticalSectionDepth++;
    }

    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void EndCriticalSection()
    {
        // Each End must match a Begin. An extra End takes the depth below zero, and
        // ReleaseStoredValue is never reached.
        CriticalSectionDepth--;
        if (CriticalSectionDepth == 0)
        {
            ReleaseStoredValue();
        }
    }

    /// <summary>
    /// Locks the shared object. Monitor.Enter throws ArgumentNullException if no object is stored,
    /// so TryMonitorEnter checks first.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void MonitorEnterStored()
    {
        Monitor.Enter(GetStoredValue());
    }

    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void MonitorExitStored()
    {
        Monitor.Exit(GetStoredValue());
    }

    /// <summary>
    /// Returns true only when the lock was taken. Callers should call TryMonitorExit only after a
    /// true result, because Monitor.Exit on an object this thread does not hold throws.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryMonitorEnter()
    {
        bool result = false;
        if (HasStoredValue())
        {
            MonitorEnterStored();
            result = true;
        }
        return result;
    }

    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryMonitorExit()
    {
        bool result = false;
        if (HasStoredValue())
        {
            MonitorExitStored();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Always raises the depth by one, whatever the result. EndCriticalSectionScope undoes that
    /// step.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    [System.Security.SecurityCritical]
    internal static bool EnsureStoredAndCheck()
    {
        BeginCriticalSection();
        return HasStoredValue();
    }

    [System.Security.SecurityCritical]
    [DebuggerStepThrough]
    internal static void EndCriticalSectionScope()
    {
        EndCriticalSection();
    }

    /// <summary>
    /// Allocates 256 bytes, room for 32 eight-byte function pointers (256 / 8). The begin and end
    /// pointers are set to the same encoded address, meaning the list is empty. Returns 1 only when
    /// the shared lock object exists.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        int result = 0;
        if (EnsureStoredAndCheck())
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            _onexit_m_appdomain_lock_held = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            _onexit_m_appdomain_module_lock_held = _onexit_m_appdomain_lock_held;
            _onexit_t_size_m_appdomain_lock_held = 32uL;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Sets up the app-domain exit list with the same 256-byte, 32-entry layout as _initatexit_m.
    /// Unlike that method, it returns 1 even when nothing was allocated.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        if (EnsureStoredAndCheck())
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }
        return 1;
    }

    /// <summary>
    /// Returns the handle of the module that contains ThisModule, which ResolveMethodPointer
    /// resolves tokens against.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Reads the pointer's value as a metadata token, truncated to 32 bits. It resolves that token
    /// to a method in this module and returns the method's native entry point as a function
    /// pointer.
    /// </summary>
    [System.Security.SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        return (delegate*<void*>)GetModuleHandle().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer().ToPointer();
    }
}
