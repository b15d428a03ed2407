/*
 * Declares the blittable struct layouts that Module1's functions receive as pointers. Handle
 * structs carry one 64-bit slot, and the task structs wrap a record-list handle. ServerDataStorage
 * reserves a fixed block of bytes, and the remaining empty structs only give pointer parameters a
 * type.
 */
using System.Runtime.InteropServices;

// The module's native layouts. A slot holder keeps one 64-bit value in its first field: a
// GCHandle, a native pointer or an address, as the functions of Module1 read it.
internal struct AccessTokenHandle { internal long Slot; }
/// <summary>
/// Each holder is exactly 8 bytes, the size of its one long, so any holder's address can be read or
/// written as a long* as well.
/// </summary>
internal struct SessionTokenHandle { internal long Slot; }
internal struct ServiceClientHandle { internal long Slot; }
internal struct ResourceListHandle { internal long Slot; }
internal struct ResourceMapHandle { internal long Slot; }
internal struct ExceptionHandle { internal long Slot; }
internal struct CentralCallbackHandle { internal long Slot; }
internal struct ModelVersionHandle { internal long Slot; }
internal struct WriteRecordListHandle { internal long Slot; }
internal struct ModelWriteRecordHandle { internal long Slot; }
internal struct HashSetHandle { internal long Slot; }
internal struct GenericHandle { internal long Slot; }
internal struct GcHandleSlot { internal long Slot; }
internal struct ModelIdentityHandle { internal long Slot; }
internal struct ProductReleaseHandle { internal long Slot; }
internal struct DataFormatHandle { internal long Slot; }
internal struct PermissionsFormatHandle { internal long Slot; }
internal struct PermissionsUpdatesHandle { internal long Slot; }
internal struct PermissionsUpdatesRecord { internal long Slot; }
internal struct CheckoutRelinquishRecord { internal long Slot; }
internal struct GrantDenyRecord { internal long Slot; }
internal struct RawHandle { internal long Slot; }
internal struct CheckoutElementRecord { internal long Slot; }
internal struct CheckoutRelinquishUpdatesRef { internal long Slot; }
internal struct CheckoutElementUpdatesRef { internal long Slot; }
internal struct GrantDenyUpdatesRef { internal long Slot; }
internal struct ModelSessionSlot { internal long Slot; }
internal struct ServerHandle { internal long Slot; }
internal struct ExceptionBufferHandle { internal long Slot; }
internal struct HandleValueSlot { internal long Slot; }
internal struct IteratorValue { internal long Slot; }
internal struct IteratorValueAlt { internal long Slot; }

/// <summary>
/// Records is the only field, so a task pointer and &amp;task-&gt;Records share an address.
/// QueueWriteDataWithCache passes the latter to dt_WriteRecordList to reach the collection it adds
/// records to.
/// </summary>
internal struct WriteDataWithCacheTask { internal WriteRecordListHandle Records; }
/// <summary>
/// QueueWriteServerModelData reaches its collection the same way, through dt_ModelWriteRecordList.
/// </summary>
internal struct WriteServerModelDataTask { internal ModelWriteRecordHandle Records; }

/// <summary>
/// The explicit size with no fields makes sizeof(ServerDataStorage) 128, the byte count
/// ConstructServerDataStorage clears. The struct exposes none of those bytes, so only raw-pointer
/// code uses them.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 128)]
internal struct ServerDataStorage { }

// The module's access object, and the server data sequences and streams: nothing in them is read.
internal struct DLLAccess_RSCloudClientInteropImpl { }
internal struct ServerDataReadSequence { }
internal struct ServerDataWriteSequence { }
internal struct ServerDataStream { }
internal struct ServerDataPipelineFileStream { }
internal struct ServerDataSimpleFileStream { }
internal struct ServerModelDataReadSequence { }
internal struct ServerModelDataWriteSequence { }
internal struct ServerModelDataFileStream { }
internal struct LatestServerStreamNonelementVersionHelper { }

/// <summary>
/// Neither the outer nor the nested types declare fields, and each such empty struct still has a
/// size of 1 byte.
/// </summary>
internal struct namespace_useReadServerModelDataTaskCostAccumulator { internal struct accessedBy_useReadServerModelDataTaskCostAccumulator { } }
internal struct namespace_useReadServerPermissionUpdatesTaskCostAccumulator { internal struct accessedBy_useReadServerPermissionUpdatesTaskCostAccumulator { } }
internal struct namespace_useWriteDataWithCacheTaskCostAccumulator { internal struct accessedBy_useWriteDataWithCacheTaskCostAccumulator { } }
internal struct namespace_useWriteServerModelDataTaskCostAccumulator { internal struct accessedBy_useWriteServerModelDataTaskCostAccumulator { } }

// Names this assembly's module for GetModuleHandle.
internal class ThisModule { }
