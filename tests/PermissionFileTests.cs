/*
 * Round-trips permission data through files. User tables, workset records and request packs are
 * written to a fresh temporary path and read back with the same format version. A file written
 * under another version must be refused on read.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.RS.Common.ClientServer.PermissionSource;
using Xunit;

public unsafe class PermissionFileTests
{
    /// <summary>
    /// Every test reads with version 3, and the refusal test writes with 2 so that the two differ.
    /// </summary>
    private static readonly PermissionsFormatVersion Version = new PermissionsFormatVersion(3);

    private static AString* NewFilePath()
    {
        // A new GUID name on each call keeps tests from sharing or overwriting a file.
        return Native.String(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
    }

    private static PermissionRecord[] TwoRecords()
    {
        return new[] { new PermissionRecord(Guid.NewGuid(), 1), new PermissionRecord(Guid.NewGuid(), 2) };
    }

    private static void AssertSameRecords(PermissionRecord[] expected, System.Collections.Generic.List<PermissionRecord> actual)
    {
        // Records are compared in order as id pairs, so a reader that reorders them fails.
        Assert.Equal(expected.Select(r => (r.PermissionId, r.UserId)), actual.Select(r => (r.PermissionId, r.UserId)));
    }

    [Fact]
    public void UserTableIsReadBackAsWritten()
    {
        AString* path = NewFilePath();
        UserTable users = new UserTable();
        users.Users[1] = "ann";
        users.Users[2] = "bob";
        Module1.WriteUserTable(path, users, Version);
        // The user dictionary must come back with the same id-to-name entries.
        Assert.Equal(users.Users, Module1.ReadUserTable(path, Version).Users);
    }

    [Fact]
    public void WorksetRecordsAreReadBackAsWritten()
    {
        AString* path = NewFilePath();
        PermissionRecord[] records = TwoRecords();
        Module1.WriteWorksetRecords(path, records, Version);
        AssertSameRecords(records, Module1.ReadWorksetRecords(path, Version));
    }

    [Fact]
    public void RequestsPackIsReadBackAsWritten()
    {
        AString* path = NewFilePath();
        RequestsPack pack = new RequestsPack();
        PermissionRecord[] records = TwoRecords();
        pack.Requests.AddRange(records);
        Module1.WriteRequestsPack(path, pack, Version);
        // A reader needs no write access: a read-only file is read too.
        File.SetAttributes(new string(Module1.GetAStringChars(path)), FileAttributes.ReadOnly);
        AssertSameRecords(records, Module1.ReadRequestsPack(path, Version).Requests);
    }

    [Fact]
    public void FileOfAnotherFormatVersionIsRefused()
    {
        AString* path = NewFilePath();
        Module1.WriteWorksetRecords(path, TwoRecords(), new PermissionsFormatVersion(2));
        // The version stored in the file is checked on read, and 2 against 3 throws
        // InvalidDataException.
        Assert.Throws<InvalidDataException>(() => Module1.ReadWorksetRecords(path, Version));
    }
}
