/*
 * Converts between the host's native structures and the library's managed objects. A static
 * constructor loads language support between setting up and freeing a support handle, once, before
 * any member of Module1 is used. Resource ids pair a key's mapped type with an identifier's value,
 * and they are queued into a task's record list together with managed copies of native path
 * strings. PopulateList goes the other way and copies managed names into a native node list.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using CrtSupport;

internal partial class Module1
{
  /// <summary>
  /// The finally frees the support handle even when loading throws. A throw still fails the type
  /// initializer, so every later use of Module1 fails as well.
  /// </summary>
  static unsafe Module1()
  {
    LanguageSupport languageSupport;
    InitializeSupportHandle(&languageSupport);
    try
    {
      LoadLanguageSupport(&languageSupport);
    }
    finally
    {
      FreeSupportHandle(&languageSupport);
    }
  }

  internal static void DoNothing()
  {
  }

  internal static unsafe GUIDvalue CreateGuidValue(GUIDvalue* value)
  {
    return *value;
  }

  internal static unsafe Guid ToManaged(GUIDvalue value)
  {
    // Reads the first 16 bytes of value as a Guid, so GUIDvalue must begin with the GUID's bytes
    // in Guid's own order.
    return *(Guid*)&value;
  }

  internal static void ReportException(Exception ex)
  {
    Trace.TraceError("{0}: {1}", ex.GetType().FullName, ex.Message);
  }

  internal static void HandleManagedException(Exception ex)
  {
    // Unlike ReportException, logs the whole ToString text, which adds the stack trace and any
    // inner exceptions to the type and message.
    Trace.TraceError(ex.ToString());
  }

  /// <summary>
  /// Each field stays null until its Create method runs, and every later call replaces it with a
  /// new instance.
  /// </summary>
  internal static TaskCostAccumulator readServerModelDataAccumulator;
  internal static TaskCostAccumulator readServerPermissionUpdatesAccumulator;
  internal static TaskCostAccumulator writeDataWithCacheAccumulator;
  internal static TaskCostAccumulator writeServerModelDataAccumulator;

  internal static void CreateReadServerModelDataAccumulator()
  {
    readServerModelDataAccumulator = new TaskCostAccumulator();
  }

  internal static void CreateReadServerPermissionUpdatesAccumulator()
  {
    readServerPermissionUpdatesAccumulator = new TaskCostAccumulator();
  }

  internal static void CreateWriteDataWithCacheAccumulator()
  {
    writeDataWithCacheAccumulator = new TaskCostAccumulator();
  }

  internal static void CreateWriteServerModelDataAccumulator()
  {
    writeServerModelDataAccumulator = new TaskCostAccumulator();
  }

  internal static unsafe ModelDataResourceId MakeResourceId(DataKey* dataKey, DataIdentifier* dataId)
  {
    return new ModelDataResourceId(ToResourceType(&dataKey->Type), dataId->Value);
  }

  internal static unsafe ModelDataResourceId MakeServerResourceId(DataKey* dataKey, DataIdentifier* dataId)
  {
    return MakeResourceId(dataKey, dataId);
  }

  internal static unsafe void QueueWriteDataWithCache(WriteDataWithCacheTask* task, DataKey* dataKey, ModelDataResourceId id, AString* localFilePath, AString* dataFileName, ModelDataResourceWriteAction action)
  {
    // new string on a char pointer copies up to the first NUL, and a null Chars pointer gives an
    // empty string.
    dt_WriteRecordList(&task->Records).Add(new DataStorageClient.WriteDataRecord(id, new string(GetAStringChars(localFilePath)), new string(GetAStringChars(dataFileName)), action));
  }

  internal static unsafe void QueueWriteServerModelData(WriteServerModelDataTask* task, DataKey* dataKey, ModelDataResourceId id, AString* localFilePath, AString* dataFileName, ModelDataResourceWriteAction action)
  {
    dt_ModelWriteRecordList(&task->Records).Add(new ModelWriteDataRecord(id, new string(GetAStringChars(localFilePath)), new string(GetAStringChars(dataFileName)), action));
  }

  internal static unsafe ServerDataStorage* ConstructServerDataStorage(ServerDataStorage* memory)
  {
    // Zeroes the whole storage in place and returns the same pointer, so the caller keeps
    // ownership of the memory.
    NativeMemory.Clear(memory, (nuint)sizeof(ServerDataStorage));
    return memory;
  }

  internal static unsafe void PopulateList(ArrayList names, RevitServerNodeList* list)
  {
    // Sizes the block as one AString per name, multiplied in int. For example, 3 names at 8 bytes
    // each in a 64-bit process give 24 bytes.
    list->Items = (AString*)AllocateMemory((ulong)(names.Count * sizeof(AString)));
    list->Count = names.Count;
    for (int i = 0; i < names.Count; i++)
    {
      // The block's contents are not relied on, so each slot is first cleared to a null pointer,
      // the empty string, before text is appended to it.
      list->Items[i] = default;
      AppendStringContent(&list->Items[i], (string)names[i]);
    }
  }
}

internal class TaskCostAccumulator
{
}
