/*
 * Tests the module's data-storage layer from managed code through raw pointers: creating a
 * storage, converting native and managed ids, types and times, queuing write records, sorting
 * resource pairs and stepping iterators. Managed lists reach the native-shaped task structs as
 * GCHandle numbers, so the module appends to lists that the test reads afterwards. Memory that the
 * module allocates, such as the storage and the record lists, is released through the module's own
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Xunit;

public unsafe class DataTests
{
    [Fact]
    public void CreatedStorageIsAClearedServerStorage()
    {
        // A null argument still yields a server storage, and the cast lets the span below read its
        // raw bytes.
        ServerDataStorage* storage = (ServerDataStorage*)Module1.CreateDataStorage(null);
        Assert.Equal(DataStorageType.Enum.Server, Module1.GetStorageType(storage));
        // IndexOfAnyExcept returns -1 only when each of the first 128 bytes is zero, so the check
        // passes only for a cleared storage.
        Assert.True(new ReadOnlySpan<byte>(storage, 128).IndexOfAnyExcept((byte)0) < 0);
        Module1.delete(storage);
    }

    /// <summary>
    /// Turns a GCHandle to the object into a number that fits the Slot fields of the handle
    /// structs, and the handle keeps the list alive while the module writes into it.
    /// </summary>
    private static long Slot(object target)
    {
        return GCHandle.ToIntPtr(GCHandle.Alloc(target)).ToInt64();
    }

    private static void AssertQueued(IEnumerable<ModelWriteDataRecord> records)
    {
        ModelDataResourceId id = new ModelDataResourceId(ModelDataResourceType.Thumbnail, 42);
        // Each queue must hold exactly two records in call order, Create then Update, and both
        // carry Thumbnail id 42, which comes from key type 16 and identifier 42.
        Assert.Equal(new[] { (id, "/tmp/thumb.png", "thumb.png", ModelDataResourceWriteAction.Create), (id, "/tmp/thumb.png", "thumb.png", ModelDataResourceWriteAction.Update) },
            records.Select(r => (r.ResourceId, r.LocalFilePath, r.DataFileName, r.Action)));
    }

    [Fact]
    public void WritesAreQueuedWithTheKeysResourceId()
    {
        DataKey key = new DataKey { Type = new DataKeyType { Value = 16 } };
        DataIdentifier id = new DataIdentifier { Value = 42 };
        AString* path = Native.String("/tmp/thumb.png");
        AString* file = Native.String("thumb.png");
        List<DataStorageClient.WriteDataRecord> cached = new List<DataStorageClient.WriteDataRecord>();
        List<ModelWriteDataRecord> server = new List<ModelWriteDataRecord>();
        WriteDataWithCacheTask cacheTask = new WriteDataWithCacheTask { Records = new WriteRecordListHandle { Slot = Slot(cached) } };
        WriteServerModelDataTask serverTask = new WriteServerModelDataTask { Records = new ModelWriteRecordHandle { Slot = Slot(server) } };

        // Each call appends one record, and the cache task and the server task fill separate
        // lists.
        Module1.CreateDataWithCache(&cacheTask, &key, &id, path, file);
        Module1.UpdateDataWithCache(&cacheTask, &key, &id, path, file);
        Module1.CreateServerModelData(&serverTask, &key, &id, path, file);
        Module1.UpdateServerModelData(&serverTask, &key, &id, path, file);

        AssertQueued(cached);
        AssertQueued(server);
        Module1.destructCS_WriteRecordList(&cacheTask.Records);
        Module1.destructCS_ModelWriteRecordList(&serverTask.Records);
    }

    [Fact]
    public void NativeValuesConvert()
    {
        InvariantElementId element = new InvariantElementId { Episode = new EpisodeGUID { Value = new GUIDvalue { Value = Guid.NewGuid() } }, Id = 1234 };
        ElementPermissionId permissionId = Module1.ToManaged(&element);
        Assert.Equal(element.Episode.Value.Value, permissionId.EpisodeGuid.Value);
        Assert.Equal(1234, permissionId.ElementId.Value);

        DataKeyType type = new DataKeyType { Value = 16 };
        // Of the values tried, only 16 maps to Thumbnail, and its neighbours 13 and 17 fall back
        // to Unknown.
        Assert.Equal(ModelDataResourceType.Thumbnail, Module1.ToResourceType(&type));
        type.Value = 13;
        Assert.Equal(ModelDataResourceType.Unknown, Module1.ToResourceType(&type));
        type.Value = 17;
        Assert.Equal(ModelDataResourceType.Unknown, Module1.ToResourceType(&type));

        // The result is whole seconds since 1970-01-01 UTC, so 1.5 s after the epoch gives 1 and
        // the 500 ms are dropped, while one second before it gives -1.
        Assert.Equal(1, Module1.ToNative(new DateTime(1970, 1, 1, 0, 0, 1, 500, DateTimeKind.Utc)));
        Assert.Equal(-1, Module1.ToNative(new DateTime(1969, 12, 31, 23, 59, 59, DateTimeKind.Utc)));
        UserID user = default;
        // ToNative fills the given native UserID from the managed id and returns a pointer whose
        // Value holds 7.
        Assert.Equal(7, Module1.ToNative(&user, new UserId(7))->Value);
    }

    [Fact]
    public void AccumulatorIsKeptUntilReset()
    {
        Module1.EnsureWriteDataWithCacheAccumulator();
        // Ensure creates the shared accumulator only when none is set, so a second call keeps the
        // same instance.
        TaskCostAccumulator first = Module1.writeDataWithCacheAccumulator;
        Module1.EnsureWriteDataWithCacheAccumulator();
        Assert.Same(first, Module1.writeDataWithCacheAccumulator);
        // Reset clears the field, so the next Ensure has to build a new accumulator.
        Module1.ResetWriteDataWithCacheAccumulator(null);
        Module1.EnsureWriteDataWithCacheAccumulator();
        Assert.NotNull(Module1.writeDataWithCacheAccumulator);
        Assert.NotSame(first, Module1.writeDataWithCacheAccumulator);
    }

    [Fact]
    public void PairsSortByResourceTypeThenId()
    {
        KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata> Pair(ModelDataResourceType type, long id)
        {
            return new KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>(new ModelDataResourceInfo(new ModelDataResourceId(type, id)), new ModelDataResourceMetadata());
        }
        List<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>> pairs = new List<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>>
        {
            Pair(ModelDataResourceType.Thumbnail, 1), Pair(ModelDataResourceType.Contents, 9), Pair(ModelDataResourceType.Contents, 2)
        };
        // The comparer orders by resource type first, so both Contents entries come before
        // Thumbnail even though its id is smaller, and then by id, so 2 comes before 9.
        pairs.Sort(Module1.compPairResourceToMetadata);
        Assert.Equal(new[] { (ModelDataResourceType.Contents, 2L), (ModelDataResourceType.Contents, 9L), (ModelDataResourceType.Thumbnail, 1L) },
            pairs.ConvertAll(p => (p.Key.ResourceId.Type, p.Key.ResourceId.Id)));
    }

    [Fact]
    public void IteratorsMoveByFourByteElements()
    {
        IteratorValue start = new IteratorValue { Slot = 1000 };
        IteratorValue moved;
        IteratorValue back;
        // Moving 3 elements from slot 1000 adds 3 x 4 = 12 bytes, which gives 1012.
        Module1.IteratorPlus(&start, &moved, 3);
        Assert.Equal(1012, moved.Slot);
        Assert.True(Module1.IteratorNotEqual(&start, &moved));
        // Stepping back by the same count returns to 1000, so the two iterators compare equal.
        Module1.IteratorMinus(&moved, &back, 3);
        Assert.False(Module1.IteratorNotEqual(&start, &back));
    }
}
