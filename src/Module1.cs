/*
 * Connects native code to managed objects for a cloud model-storage client. Many methods treat
 * their native pointer argument as an 8-byte slot that holds a GCHandle. An initCS_ method
 * allocates a handle with no target and stores it, init_ methods set the target, dt_ and getter
 * methods cast the target back, and destructCS_ methods free the handle and zero the slot, so each
 * slot must follow that order. Other methods release native permission-update structures held by
 * pointer, and lazily create or reset static task cost accumulators. The rest convert native
 * GUIDs, data-key types, dates and user ids to managed or native form, and queue create or update
 * writes of model data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Autodesk.Revit.DB.Collaborate;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

internal partial class Module1
{

  /// <summary>
  /// Passes the address of DoNothing as an unmanaged function pointer to _atexit_m, so an exit-time
  /// callback is registered that performs no work.
  /// </summary>
  internal static unsafe void RegisterAtExit()
  {
    _atexit_m((delegate*<void>)&DoNothing);
  }

  /// <summary>
  /// Asks the managed client whether the model is accessible, with the result marshalled as a
  /// single byte; false means either no access or a failed check.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool ReturnFalseOnModelAccessDenied(DLLAccess_RSCloudClientInteropImpl* access, GUIDvalue* projectId, GUIDvalue* modelId)
  {
    // Starts false so that any exception thrown before the assignment below leaves the method
    // returning false.
    bool hasAccess = false;
    try
    {
      // Each native GUID value is first wrapped by CreateGuidValue and then turned into a
      // System.Guid before it reaches the managed API.
      Guid _modelId = ToManaged(CreateGuidValue(modelId));
      hasAccess = SynchronousManagementClientAccess.HasModelAccess(ToManaged(CreateGuidValue(projectId)), _modelId);
    }
    catch (Exception ex)
    {
      // The exception is reported first and then passed to HandleManagedException; the method
      // still returns the false value set above rather than letting the exception cross back into
      // native code.
      ReportException(ex);
      HandleManagedException(ex);
    }
    return hasAccess;
  }

  internal static unsafe void delete(void* ptr, void* unused)
  {
  }

  internal static unsafe int IsLocked(CSyncObject* this_, int requested, int* timeout)
  {
    return 1;
  }

  /// <summary>
  /// Forwards to UnlockSingleLock with the same lock pointer.
  /// </summary>
  internal static unsafe void Unlock(CSingleLock* this_)
  {
    UnlockSingleLock(this_);
  }

  /// <summary>
  /// Clears the static read-model-data accumulator so that the next
  /// EnsureReadServerModelDataAccumulator call builds a fresh one.
  /// </summary>
  internal static unsafe void ResetReadServerModelDataAccumulator(namespace_useReadServerModelDataTaskCostAccumulator.accessedBy_useReadServerModelDataTaskCostAccumulator* this_)
  {
    readServerModelDataAccumulator = null;
  }

  /// <summary>
  /// Lazy creation: the accumulator is built only when the static field is null, so repeated calls
  /// reuse the same instance until a reset clears it.
  /// </summary>
  internal static unsafe void EnsureReadServerModelDataAccumulator()
  {
    if (readServerModelDataAccumulator == null)
      CreateReadServerModelDataAccumulator();
  }

  /// <summary>
  /// Casts the singleton to its base type and hands it to ReleaseSingleton.
  /// </summary>
  internal static unsafe void destructorCalled(DllBasedSingleton* this_)
  {
    ReleaseSingleton((Singleton*)this_);
  }

  /// <summary>
  /// Orders resource/metadata pairs by their resource key only, so it can serve as a Comparison
  /// delegate for List.Sort; two pairs with equal keys compare as 0 whatever their metadata.
  /// </summary>
  internal static int compPairResourceToMetadata(KeyValuePair<ModelDataResourceInfo,ModelDataResourceMetadata> x,KeyValuePair<ModelDataResourceInfo,ModelDataResourceMetadata> y)
  {
    return x.Key.CompareTo(y.Key);
  }

  /// <summary>
  /// Copies the first 8 bytes of the right-hand iterator into this one and returns this, so
  /// assignments can be chained.
  /// </summary>
  [SpecialName]
  internal static unsafe IteratorValue* AssignIteratorValue(IteratorValue* this_, IteratorValue* _Right)
  {
    *(long*)this_ = *(long*)_Right;
    return this_;
  }

  [SpecialName]
  internal static unsafe IteratorValueAlt* AssignIteratorValueAlt(IteratorValueAlt* this_, IteratorValueAlt* _Right)
  {
    *(long*)this_ = *(long*)_Right;
    return this_;
  }

  /// <summary>
  /// The slot must still hold a live handle; after the handle is freed the slot is set to 0 so
  /// later reads see no handle.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void destructCS_AutoHandle(ServiceClientHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Free();
    *(long*)this_ = 0L;
  }

  /// <summary>
  /// Reads the handle stored in the slot and casts its target to the service client; this throws
  /// InvalidCastException if the target is of another type.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe DataStorageClient.ModelServiceClient getClient_AutoHandle(ServiceClientHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (DataStorageClient.ModelServiceClient)gcHandle.Target;
  }

  /// <summary>
  /// First step for an access-token slot: it must run before init_ServiceModelAccessToken or
  /// dtToken_ServiceModelAccessToken, which both read the handle stored here.
  /// </summary>
  [DebuggerStepThrough]
  [SecuritySafeCritical]
  internal static unsafe AccessTokenHandle* initCS_ServiceModelAccessToken(AccessTokenHandle* this_)
  {
    GCHandle gcHandle;
    // Allocating with a null target gives a normal handle whose target can be set later without
    // allocating a new handle.
    gcHandle = GCHandle.Alloc(null);
    *(long*)this_ = GCHandle.ToIntPtr(gcHandle).ToInt64();
    return this_;
  }

  /// <summary>
  /// Frees the handle created by initCS_ServiceModelAccessToken and zeroes the slot; calling it
  /// twice would try to rebuild a handle from 0.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void destructCS_ServiceModelAccessToken(AccessTokenHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Free();
    *(long*)this_ = 0L;
  }

  /// <summary>
  /// Replaces the target of the existing handle rather than allocating a new one, so the slot keeps
  /// the same handle value and the token stays reachable until the slot is destroyed.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe AccessTokenHandle* init_ServiceModelAccessToken(AccessTokenHandle* this_, Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess.ModelDataAccessToken t)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Target = t;
    return this_;
  }

  /// <summary>
  /// Returns the token previously stored by init_ServiceModelAccessToken, or null if only
  /// initCS_ServiceModelAccessToken has run.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess.ModelDataAccessToken dtToken_ServiceModelAccessToken(AccessTokenHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess.ModelDataAccessToken)gcHandle.Target;
  }

  /// <summary>
  /// Frees the handle that holds the resource/metadata pair list and zeroes the slot.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void destructCS_DataPairsHolder(ResourceListHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Free();
    *(long*)this_ = 0L;
  }

  /// <summary>
  /// Returns the list held by the slot's handle; the list object is shared, so changes made by the
  /// caller are seen by every other reader of this slot.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe List<KeyValuePair<ModelDataResourceInfo,ModelDataResourceMetadata>> getFdModelDataPairs_DataPairsHolder(ResourceListHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (List<KeyValuePair<ModelDataResourceInfo,ModelDataResourceMetadata>>)gcHandle.Target;
  }

  /// <summary>
  /// Reads the same slot in the same way as getFdModelDataPairs_DataPairsHolder, so for a given
  /// slot both getters return the same list object.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe List<KeyValuePair<ModelDataResourceInfo,ModelDataResourceMetadata>> getDOModelDataPairs_DataPairsHolder(ResourceListHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (List<KeyValuePair<ModelDataResourceInfo,ModelDataResourceMetadata>>)gcHandle.Target;
  }

  /// <summary>
  /// Frees the handle that keeps the stored string reachable and zeroes the slot.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void destructCS_StringHolder(GcHandleSlot* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Free();
    *(long*)this_ = 0L;
  }

  /// <summary>
  /// Stores the string as the target of the handle already in the slot; the slot must hold a live
  /// handle first.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe GcHandleSlot* init_StringHolder(GcHandleSlot* this_, string t)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Target = t;
    return this_;
  }

  [SecuritySafeCritical]
  internal static unsafe string dt_StringHolder(GcHandleSlot* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (string)gcHandle.Target;
  }

  /// <summary>
  /// Frees the handle for the resource-id-to-string map and zeroes the slot.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void destructCS_KeyTypeMap(ResourceMapHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Free();
    *(long*)this_ = 0L;
  }

  /// <summary>
  /// Returns the map held in the slot; localFileInputMap_KeyTypeMap reads the same slot, so both
  /// return the same dictionary for a given slot.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe Dictionary<Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.ModelDataResourceId,string> outputFileMap_KeyTypeMap(ResourceMapHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (Dictionary<Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.ModelDataResourceId,string>)gcHandle.Target;
  }

  [SecuritySafeCritical]
  internal static unsafe Dictionary<Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.ModelDataResourceId,string> localFileInputMap_KeyTypeMap(ResourceMapHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (Dictionary<Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.ModelDataResourceId,string>)gcHandle.Target;
  }

  /// <summary>
  /// Frees the handle that keeps the stored exception reachable and zeroes the slot.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void destructCS_DataStorageExceptionHolder(ExceptionHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Free();
    *(long*)this_ = 0L;
  }

  /// <summary>
  /// Stores an exception in the slot's existing handle so native code can hold it until
  /// dt_DataStorageExceptionHolder retrieves it.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe ExceptionHandle* init_DataStorageExceptionHolder(ExceptionHandle* this_, Exception t)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Target = t;
    return this_;
  }

  [SecuritySafeCritical]
  internal static unsafe Exception dt_DataStorageExceptionHolder(ExceptionHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (Exception)gcHandle.Target;
  }

  /// <summary>
  /// Same read as dt_DataStorageExceptionHolder; both return the same exception object for a given
  /// slot.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe Exception dtConst_DataStorageExceptionHolder(ExceptionHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (Exception)gcHandle.Target;
  }

  internal static unsafe void _Move_to_end(ulong count,void* buffer)
  {
  }

  internal static unsafe void init(ulong count,void* buffer)
  {
  }

  /// <summary>
  /// Steps back four bytes per offset without changing this_; for example a stored address of 4096
  /// with _Off 3 writes 4084 into result, which is then returned.
  /// </summary>
  internal static unsafe IteratorValue* IteratorMinus(IteratorValue* this_, IteratorValue* result, long _Off)
  {
    *(long*)result = *(long*)this_ - _Off * 4L;
    return result;
  }

  /// <summary>
  /// Steps forward four bytes per offset without changing this_; a stored address of 4096 with _Off
  /// 3 writes 4108 into result, and a negative offset moves backward the same way.
  /// </summary>
  internal static unsafe IteratorValue* IteratorPlus(IteratorValue* this_, IteratorValue* result, long _Off)
  {
    *(long*)result = _Off * 4L + *(long*)this_;
    return result;
  }

  /// <summary>
  /// Two iterators are equal only when their stored 8-byte values match exactly, so iterators
  /// offset by a fraction of a step compare unequal.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IteratorNotEqual(IteratorValue* _Left, IteratorValue* _Right)
  {
    return *(long*)_Left != *(long*)_Right;
  }

  internal static unsafe void DumpObject(CObject* this_, CDumpContext* dc)
  {
  }

  internal static unsafe void AssertObjectValid(CObject* this_)
  {
  }

  internal static unsafe void SerializeObject(CObject* this_, CArchive* ar)
  {
  }

  /// <summary>
  /// Forwards the pointer to the delete helper.
  /// </summary>
  internal static unsafe void DeletePointer(void* p)
  {
    delete(p);
  }

  /// <summary>
  /// Turns an HRESULT into a thrown exception: one specific code is routed to
  /// AfxThrowMemoryException and any other code to AfxThrowOleException.
  /// </summary>
  internal static void ThrowOleErrorResult(int hr)
  {
    if (hr == -2147024882)
    {
      AfxThrowMemoryException();
    }
    AfxThrowOleException(hr);
  }

  /// <summary>
  /// Clears the static permission-updates accumulator so that the next ensure call creates a new
  /// one.
  /// </summary>
  internal static unsafe void ResetReadServerPermissionUpdatesAccumulator(namespace_useReadServerPermissionUpdatesTaskCostAccumulator.accessedBy_useReadServerPermissionUpdatesTaskCostAccumulator* this_)
  {
    readServerPermissionUpdatesAccumulator = null;
  }

  /// <summary>
  /// Creates the permission-updates accumulator only when none exists; otherwise the existing one
  /// is kept.
  /// </summary>
  internal static unsafe void EnsureReadServerPermissionUpdatesAccumulator()
  {
    if (readServerPermissionUpdatesAccumulator == null)
      CreateReadServerPermissionUpdatesAccumulator();
  }

  /// <summary>
  /// Allocates an empty handle for a session-token slot; it must run before
  /// init_ServiceModelSessionToken or the dtToken readers use the slot.
  /// </summary>
  [SecuritySafeCritical]
  [DebuggerStepThrough]
  internal static unsafe SessionTokenHandle* initCS_ServiceModelSessionToken(SessionTokenHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.Alloc(null);
    *(long*)this_ = GCHandle.ToIntPtr(gcHandle).ToInt64();
    return this_;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void destructCS_ServiceModelSessionToken(SessionTokenHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Free();
    *(long*)this_ = 0L;
  }

  /// <summary>
  /// Sets the session token as the target of the slot's existing handle; the handle value in the
  /// slot does not change.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe SessionTokenHandle* init_ServiceModelSessionToken(SessionTokenHandle* this_, Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken.ServiceModelSessionToken t)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Target = t;
    return this_;
  }

  [SecuritySafeCritical]
  internal static unsafe Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken.ServiceModelSessionToken dtToken_ServiceModelSessionToken(SessionTokenHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken.ServiceModelSessionToken)gcHandle.Target;
  }

  [SecuritySafeCritical]
  internal static unsafe Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken.ServiceModelSessionToken dtTokenConst_ServiceModelSessionToken(SessionTokenHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken.ServiceModelSessionToken)gcHandle.Target;
  }

  /// <summary>
  /// Allocates an empty handle for a callback slot; the handle keeps the wrapper reachable once
  /// init_CentralLockedCallback sets it.
  /// </summary>
  [DebuggerStepThrough]
  [SecuritySafeCritical]
  internal static unsafe CentralCallbackHandle* initCS_CentralLockedCallback(CentralCallbackHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.Alloc(null);
    *(long*)this_ = GCHandle.ToIntPtr(gcHandle).ToInt64();
    return this_;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void destructCS_CentralLockedCallback(CentralCallbackHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Free();
    *(long*)this_ = 0L;
  }

  /// <summary>
  /// Stores the callback wrapper in the slot's handle so that dt_CentralLockedCallback can retrieve
  /// the same wrapper later.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe CentralCallbackHandle* init_CentralLockedCallback(CentralCallbackHandle* this_, DataStorageServices.CentralLockedCallBackWrapper t)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Target = t;
    return this_;
  }

  [SecuritySafeCritical]
  internal static unsafe DataStorageServices.CentralLockedCallBackWrapper dt_CentralLockedCallback(CentralCallbackHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (DataStorageServices.CentralLockedCallBackWrapper)gcHandle.Target;
  }

  /// <summary>
  /// Allocates an empty handle for a model-version slot before init_ModelVersion or dt_ModelVersion
  /// is used.
  /// </summary>
  [DebuggerStepThrough]
  [SecuritySafeCritical]
  internal static unsafe ModelVersionHandle* initCS_ModelVersion(ModelVersionHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.Alloc(null);
    *(long*)this_ = GCHandle.ToIntPtr(gcHandle).ToInt64();
    return this_;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void destructCS_ModelVersion(ModelVersionHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Free();
    *(long*)this_ = 0L;
  }

  /// <summary>
  /// Sets the model version as the target of the slot's handle; a later call replaces the previous
  /// version.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe ModelVersionHandle* init_ModelVersion(ModelVersionHandle* this_, ModelVersion t)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Target = t;
    return this_;
  }

  [SecuritySafeCritical]
  internal static unsafe ModelVersion dt_ModelVersion(ModelVersionHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (ModelVersion)gcHandle.Target;
  }

  /// <summary>
  /// Frees a native permission-updates object referenced by the slot; an empty slot (0) is skipped.
  /// </summary>
  internal static unsafe void DeletePermissionsUpdates(PermissionsUpdatesHandle* this_)
  {
    // The slot's first 8 bytes hold the address of the owned object.
    PermissionsUpdates* updates = (PermissionsUpdates*)*(long*)this_;
    if (updates != null)
    {
      // The object's contents are released before its memory is freed, since delete would
      // otherwise leave them unreleased.
      ReleasePermissionsUpdates(updates);
      delete(updates);
    }
  }

  /// <summary>
  /// Same release-then-delete sequence as DeletePermissionsUpdates, applied to a record whose first
  /// field holds the pointer.
  /// </summary>
  internal static unsafe void DeletePermissionsUpdatesRecord(PermissionsUpdatesRecord* this_)
  {
    PermissionsUpdates* updates = (PermissionsUpdates*)*(long*)this_;
    if (updates != null)
    {
      ReleasePermissionsUpdates(updates);
      delete(updates);
    }
  }

  /// <summary>
  /// Releases the checkout/relinquish updates held in the record and then frees them; a null
  /// pointer leaves the record untouched.
  /// </summary>
  internal static unsafe void DeleteCheckoutRelinquishRecord(CheckoutRelinquishRecord* this_)
  {
    CheckoutAndRelinquishWorksetsPermissionsUpdates* updates = (CheckoutAndRelinquishWorksetsPermissionsUpdates*)*(long*)this_;
    if (updates != null)
    {
      ReleaseCheckoutPermissionsUpdates(updates);
      delete(updates);
    }
  }

  /// <summary>
  /// Releases the grant/deny updates held in the record and then frees them; a null pointer leaves
  /// the record untouched.
  /// </summary>
  internal static unsafe void DeleteGrantDenyRecord(GrantDenyRecord* this_)
  {
    GrantDenyRequestsPermissionsUpdates* updates = (GrantDenyRequestsPermissionsUpdates*)*(long*)this_;
    if (updates != null)
    {
      ReleaseGrantDenyPermissionsUpdates(updates);
      delete(updates);
    }
  }

  /// <summary>
  /// Frees the address stored in the slot directly, with no null check and no release step
  /// beforehand.
  /// </summary>
  internal static unsafe void DeleteRawHandle(RawHandle* this_)
  {
    delete((void*)*(long*)this_);
  }

  /// <summary>
  /// Releases the element checkout updates held in the record, then frees their memory; skipped
  /// when the stored pointer is null.
  /// </summary>
  internal static unsafe void DeleteCheckoutElementRecord(CheckoutElementRecord* this_)
  {
    CheckoutElementPermissionUpdates* updates = (CheckoutElementPermissionUpdates*)*(long*)this_;
    if (updates != null)
    {
      ReleaseCheckoutElementPermissionUpdates(updates);
      delete(updates);
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsServerDataStreamAvailable(ServerDataStream* this_)
  {
    return false;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsFileStreamAvailable(ServerModelDataFileStream* this_)
  {
    return false;
  }

  internal static unsafe ulong GetReadSequenceLength(ServerModelDataReadSequence* this_)
  {
    return 0ul;
  }

  /// <summary>
  /// Destroys the node through its base part by casting it to StdBaseGp.
  /// </summary>
  internal static unsafe void DestroyCrsNodeGn(CrsNodeGn* this_)
  {
    DestroyStdBaseGp((StdBaseGp*)this_);
  }

  internal static unsafe void DestroyThreadRecord(ThreadRecord* this_)
  {
    DestroyStdBaseGp((StdBaseGp*)this_);
  }

  internal static unsafe void DestroyCrsNodeGq(CrsNodeGq* this_)
  {
  }

  /// <summary>
  /// Releases the tree node info that this reference points to.
  /// </summary>
  internal static unsafe void DestroyTreeNodeInfoRef(TreeNodeInfoRef* this_)
  {
    ReleaseTreeNodeInfo((TreeNodeInfo*)this_);
  }

  internal static unsafe void ReleaseWriteSequence(ServerModelDataWriteSequence* this_)
  {
  }

  internal static unsafe void DestroyWriteSequence(ServerModelDataWriteSequence* this_)
  {
  }

  /// <summary>
  /// Clears the static write-with-cache accumulator so that the next ensure call creates a new one.
  /// </summary>
  internal static unsafe void ResetWriteDataWithCacheAccumulator(namespace_useWriteDataWithCacheTaskCostAccumulator.accessedBy_useWriteDataWithCacheTaskCostAccumulator* this_)
  {
    writeDataWithCacheAccumulator = null;
  }

  /// <summary>
  /// Creates the write-with-cache accumulator on first use and keeps it until reset.
  /// </summary>
  internal static unsafe void EnsureWriteDataWithCacheAccumulator()
  {
    if (writeDataWithCacheAccumulator == null)
      CreateWriteDataWithCacheAccumulator();
  }

  /// <summary>
  /// Builds the resource id from the key and identifier and queues a Create write;
  /// UpdateDataWithCache differs only in queuing Update.
  /// </summary>
  internal static unsafe void CreateDataWithCache(WriteDataWithCacheTask* this_, DataKey* dataKey, DataIdentifier* dataId, AString* localFilePath, AString* dataFileName)
  {
    QueueWriteDataWithCache(this_, dataKey, MakeResourceId(dataKey, dataId), localFilePath, dataFileName, ModelDataResourceWriteAction.Create);
  }

  /// <summary>
  /// Same path as CreateDataWithCache, but the queued write uses the Update action.
  /// </summary>
  internal static unsafe void UpdateDataWithCache(WriteDataWithCacheTask* this_, DataKey* dataKey, DataIdentifier* dataId, AString* localFilePath, AString* dataFileName)
  {
    QueueWriteDataWithCache(this_, dataKey, MakeResourceId(dataKey, dataId), localFilePath, dataFileName, ModelDataResourceWriteAction.Update);
  }

  /// <summary>
  /// Throws the innermost exception of the given aggregate, if any
  /// </summary>
  /// <param name="ex"></param>
  internal static void ThrowExceptionIfExists(AggregateException ex)
  {
    if (ex != null)
    {
      // Walks the chain from the aggregate's first inner exception; for A wrapping B wrapping C,
      // the loop leaves last at C.
      Exception cur = ex.InnerException;
      // Starting from the aggregate itself means an aggregate with no inner exception is thrown as
      // it is.
      Exception last = ex;

      while (cur != null)
      {
        last = cur;
        cur = cur.InnerException;
      }

      // A null argument never reaches here, so the method returns normally for null and throws in
      // every other case.
      throw last;
    }
  }

  /// <summary>
  /// Frees the handle that keeps the write record list reachable and zeroes the slot.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void destructCS_WriteRecordList(WriteRecordListHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Free();
    *(long*)this_ = 0L;
  }

  [SecuritySafeCritical]
  internal static unsafe List<DataStorageClient.WriteDataRecord> dt_WriteRecordList(WriteRecordListHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (List<DataStorageClient.WriteDataRecord>)gcHandle.Target;
  }

  [SecuritySafeCritical]
  internal static unsafe List<DataStorageClient.WriteDataRecord> dtConst_WriteRecordList(WriteRecordListHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (List<DataStorageClient.WriteDataRecord>)gcHandle.Target;
  }

  /// <summary>
  /// Frees the handle that keeps the resource id set reachable and zeroes the slot.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void destructCS_ResourceIdSet(HashSetHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Free();
    *(long*)this_ = 0L;
  }

  [SecuritySafeCritical]
  internal static unsafe HashSet<Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.ModelDataResourceId> dt_ResourceIdSet(HashSetHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (HashSet<Autodesk.Revit.RS.Common.ClientServer.DataContract.Model.ModelDataResourceId>)gcHandle.Target;
  }

  /// <summary>
  /// Frees whatever object the slot's handle keeps alive and zeroes the slot.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void destructCS_GenericHandle(GenericHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Free();
    *(long*)this_ = 0L;
  }

  /// <summary>
  /// Clears the static write-server-model-data accumulator so that it is rebuilt on the next ensure
  /// call.
  /// </summary>
  internal static unsafe void ResetWriteServerModelDataAccumulator(namespace_useWriteServerModelDataTaskCostAccumulator.accessedBy_useWriteServerModelDataTaskCostAccumulator* this_)
  {
    writeServerModelDataAccumulator = null;
  }

  /// <summary>
  /// Creates the write-server-model-data accumulator only when the static field is null.
  /// </summary>
  internal static unsafe void EnsureWriteServerModelDataAccumulator()
  {
    if (writeServerModelDataAccumulator == null)
      CreateWriteServerModelDataAccumulator();
  }

  /// <summary>
  /// Uses MakeServerResourceId for the id and queues a Create write; UpdateServerModelData queues
  /// Update with the same id.
  /// </summary>
  internal static unsafe void CreateServerModelData(WriteServerModelDataTask* this_, DataKey* dataKey, DataIdentifier* dataId, AString* localFilePath, AString* dataFileName)
  {
    QueueWriteServerModelData(this_, dataKey, MakeServerResourceId(dataKey, dataId), localFilePath, dataFileName, ModelDataResourceWriteAction.Create);
  }

  /// <summary>
  /// Same path as CreateServerModelData, but the queued write uses the Update action.
  /// </summary>
  internal static unsafe void UpdateServerModelData(WriteServerModelDataTask* this_, DataKey* dataKey, DataIdentifier* dataId, AString* localFilePath, AString* dataFileName)
  {
    QueueWriteServerModelData(this_, dataKey, MakeServerResourceId(dataKey, dataId), localFilePath, dataFileName, ModelDataResourceWriteAction.Update);
  }

  /// <summary>
  /// Throws the innermost exception of the given aggregate, if any
  /// </summary>
  /// <param name="ex"></param>
  internal static void ThrowServerExceptionIfExists(AggregateException ex)
  {
    if (ex != null)
    {
      // For an aggregate wrapping X wrapping Y, cur moves X then Y, and Y is thrown; with no inner
      // exception the aggregate itself is thrown.
      Exception cur = ex.InnerException;
      Exception last = ex;

      while (cur != null)
      {
        last = cur;
        cur = cur.InnerException;
      }

      throw last;
    }
  }

  /// <summary>
  /// Frees the handle that keeps the model write record list reachable and zeroes the slot.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void destructCS_ModelWriteRecordList(ModelWriteRecordHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    gcHandle.Free();
    *(long*)this_ = 0L;
  }

  [SecuritySafeCritical]
  internal static unsafe List<ModelWriteDataRecord> dt_ModelWriteRecordList(ModelWriteRecordHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (List<ModelWriteDataRecord>)gcHandle.Target;
  }

  [SecuritySafeCritical]
  internal static unsafe List<ModelWriteDataRecord> dtConst_ModelWriteRecordList(ModelWriteRecordHandle* this_)
  {
    GCHandle gcHandle;
    gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)this_));
    return (List<ModelWriteDataRecord>)gcHandle.Target;
  }

  /// <summary>
  /// Builds a managed element permission id from two parts of the native invariant id: its integer
  /// value and the episode GUID of its invariant GUID.
  /// </summary>
  internal static unsafe ElementPermissionId ToManaged(InvariantElementId* nativeInvElemId)
  {
    OriginalElementId originalId = new OriginalElementId(GetInvariantElementIdValue(nativeInvElemId));
    // The native GUID passes through three steps: the episode value is extracted, wrapped by
    // CreateGuidValue, and converted to System.Guid.
    Guid episodeGuid = ToManaged(CreateGuidValue(GetEpisodeGuidValue(GetInvariantElementGuid(nativeInvElemId))));
    GUIDValue guidValue = new GUIDValue(episodeGuid);
    return new ElementPermissionId(guidValue, originalId);
  }

  /// <summary>
  /// Wraps the partition GUID as a managed workset permission id.
  /// </summary>
  internal static unsafe WorksetPermissionId ToManaged(PartitionGUID* nativePartitionGUID)
  {
    Guid partitionGuid = ToManaged(CreateGuidValue(GetPartitionGuidValue(nativePartitionGUID)));
    GUIDValue guidValue = new GUIDValue(partitionGuid);
    return new WorksetPermissionId(guidValue);
  }

  /// <summary>
  /// Wraps the native request GUID as a managed permission request id.
  /// </summary>
  internal static unsafe PermissionRequestId ToManaged(RequestGUID* nativeReqId)
  {
    Guid requestGuid = ToManaged(CreateGuidValue(GetRequestGuidValue(nativeReqId)));
    GUIDValue guidValue = new GUIDValue(requestGuid);
    return new PermissionRequestId(guidValue);
  }

  /// <summary>
  /// Wraps the native episode GUID in the managed EpisodeGuid type.
  /// </summary>
  internal static unsafe EpisodeGuid ToManaged(EpisodeGUID* episodeGUID)
  {
    Guid episodeGuid = ToManaged(CreateGuidValue(GetEpisodeGuidValue(episodeGUID)));
    GUIDValue guidValue = new GUIDValue(episodeGuid);
    return new EpisodeGuid(guidValue);
  }

  /// <summary>
  /// Maps the native key type's integer code to a resource type; for example 4 gives ElemTable and
  /// 16 gives Thumbnail.
  /// </summary>
  internal static unsafe ModelDataResourceType ToResourceType(DataKeyType* dataKeyType)
  {
    switch (*(int*)dataKeyType)
    {
      case 0:
        return ModelDataResourceType.Unknown;
      case 1:
        return ModelDataResourceType.BasicFileInfo;
      case 2:
        return ModelDataResourceType.Contents;
      case 3:
        return ModelDataResourceType.DocumentIncrementTable;
      case 4:
        return ModelDataResourceType.ElemTable;
      case 5:
        return ModelDataResourceType.History;
      case 6:
        return ModelDataResourceType.Latest;
      case 7:
        return ModelDataResourceType.PartitionTable;
      case 8:
        return ModelDataResourceType.Partition;
      case 9:
        return ModelDataResourceType.ProjectInformation;
      case 10:
        return ModelDataResourceType.TransmissionData;
      case 11:
        return ModelDataResourceType.Preview;
      case 12:
        return ModelDataResourceType.ContentDocuments;
      // Code 13 has no resource type of its own and falls through to Unknown.
      case 13:
        break;
      case 14:
        return ModelDataResourceType.Formats;
      case 15:
        return ModelDataResourceType.ExternalResources;
      case 16:
        return ModelDataResourceType.Thumbnail;
    }
    // Any code outside 0 to 16, negative values included, also gives Unknown.
    return ModelDataResourceType.Unknown;
  }

  internal static long ToNative(DateTime managedDateTime)
  {
    // A date before the epoch gives negative ticks and so a negative second count.
    TimeSpan elapsed = managedDateTime.Subtract(DateTime.UnixEpoch);
    // Integer division truncates toward zero, so 90.7 seconds after the epoch gives 90 and 1.5
    // seconds before it gives -1.
    return elapsed.Ticks / TimeSpan.TicksPerSecond;
  }

  /// <summary>
  /// Writes the managed user id's short value into the native struct and returns the same pointer
  /// so calls can be chained.
  /// </summary>
  internal static unsafe UserID* ToNative(UserID* this_, UserId managedUserId)
  {
    SetUserIdValue(this_, managedUserId.asShort());
    return this_;
  }

  /// <summary>
  /// Releases and frees the checkout/relinquish updates held by this reference, skipping a null
  /// pointer.
  /// </summary>
  internal static unsafe void DeleteCheckoutRelinquishUpdatesRef(CheckoutRelinquishUpdatesRef* this_)
  {
    CheckoutAndRelinquishWorksetsPermissionsUpdates* updates = (CheckoutAndRelinquishWorksetsPermissionsUpdates*)*(long*)this_;
    if (updates != null)
    {
      ReleaseCheckoutPermissionsUpdates(updates);
      delete(updates);
    }
  }

  /// <summary>
  /// Releases and frees the element checkout updates held by this reference, skipping a null
  /// pointer.
  /// </summary>
  internal static unsafe void DeleteCheckoutElementUpdatesRef(CheckoutElementUpdatesRef* this_)
  {
    CheckoutElementPermissionUpdates* updates = (CheckoutElementPermissionUpdates*)*(long*)this_;
    if (updates != null)
    {
      ReleaseCheckoutElementPermissionUpdates(updates);
      delete(updates);
    }
  }

  /// <summary>
  /// Releases and frees the grant/deny updates held by this reference, skipping a null pointer.
  /// </summary>
  internal static unsafe void DeleteGrantDenyUpdatesRef(GrantDenyUpdatesRef* this_)
  {
    GrantDenyRequestsPermissionsUpdates* updates = (GrantDenyRequestsPermissionsUpdates*)*(long*)this_;
    if (updates != null)
    {
      ReleaseGrantDenyPermissionsUpdates(updates);
      delete(updates);
    }
  }

  internal static unsafe void DestroyCrsNodeFv(CrsNodeFv* this_)
  {
  }

  internal static unsafe void DestroyCrsNodeEp(CrsNodeEp* this_)
  {
  }

  /// <summary>
  /// Releases the tree node info by casting this reference to TreeNodeInfo, as the other
  /// TreeNodeInfoRef destroy methods do.
  /// </summary>
  internal static unsafe void DestroyTreeNodeInfoRefIh(TreeNodeInfoRefIh* this_)
  {
    ReleaseTreeNodeInfo((TreeNodeInfo*)this_);
  }

  internal static unsafe void DestroyTreeNodeInfoRefFw(TreeNodeInfoRefFw* this_)
  {
    ReleaseTreeNodeInfo((TreeNodeInfo*)this_);
  }

  internal static unsafe void DestroyTreeNodeInfoRefIj(TreeNodeInfoRefIj* this_)
  {
    ReleaseTreeNodeInfo((TreeNodeInfo*)this_);
  }

  internal static unsafe void DestroyTreeNodeInfoRefEq(TreeNodeInfoRefEq* this_)
  {
    ReleaseTreeNodeInfo((TreeNodeInfo*)this_);
  }
}
