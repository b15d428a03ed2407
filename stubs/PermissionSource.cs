// Stands in for the common client/server library's permission sources: the user table, the
// permission records and requests, and the files they are written to and read from as JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Autodesk.Revit.RS.Common.ClientServer.PermissionSource
{
    public class PermissionsFormatVersion
    {
        public PermissionsFormatVersion(int number)
        {
            Number = number;
        }

        public int Number { get; }
    }

    public enum SourceOption { Read, Write }

    public class UserTable
    {
        public SortedDictionary<short, string> Users { get; } = new SortedDictionary<short, string>();
    }

    public class PermissionRecord
    {
        public PermissionRecord(Guid permissionId, short userId)
        {
            PermissionId = permissionId;
            UserId = userId;
        }

        public Guid PermissionId { get; }
        public short UserId { get; }
    }

    public class RequestsPack
    {
        public List<PermissionRecord> Requests { get; } = new List<PermissionRecord>();
    }
}

namespace Autodesk.Revit.RS.Common.ClientServer.PermissionSource.FileSource
{
    // A permission file holds its format version and its content.
    public class PermissionFileSource
    {
        private FileStream _stream;
        private PermissionsFormatVersion _version;

        public void openPermissionSource(string path, PermissionsFormatVersion version, SourceOption option, bool readOnly)
        {
            _version = version;
            _stream = option == SourceOption.Write
                ? new FileStream(path, FileMode.Create, FileAccess.Write)
                : new FileStream(path, FileMode.Open, readOnly ? FileAccess.Read : FileAccess.ReadWrite);
        }

        public void closePermissionSource()
        {
            _stream?.Dispose();
            _stream = null;
        }

        protected void WriteContent<T>(T content)
        {
            JsonSerializer.Serialize(_stream, new FileContent<T> { Version = _version.Number, Content = content });
        }

        protected T ReadContent<T>()
        {
            FileContent<T> file = JsonSerializer.Deserialize<FileContent<T>>(_stream);
            if (file.Version != _version.Number)
                throw new InvalidDataException($"The permission file has format version {file.Version}, not {_version.Number}.");
            return file.Content;
        }

        private class FileContent<T>
        {
            public int Version { get; set; }
            public T Content { get; set; }
        }
    }

    public class UserFileSource : PermissionFileSource
    {
        public void writeUserTable(UserTable userTable)
        {
            WriteContent(userTable.Users);
        }

        public void readUserTable(ref UserTable userTable)
        {
            foreach (KeyValuePair<short, string> user in ReadContent<SortedDictionary<short, string>>())
                userTable.Users[user.Key] = user.Value;
        }
    }

    public class WorksetPermissionFileSource : PermissionFileSource
    {
        public void writeAllRecords(ICollection<PermissionRecord> records)
        {
            WriteContent(records);
        }

        public void readAll(List<PermissionRecord> records)
        {
            records.AddRange(ReadContent<List<PermissionRecord>>());
        }
    }

    public class RequestFileSource : PermissionFileSource
    {
        public void writeAll(RequestsPack requestsPack)
        {
            WriteContent(requestsPack.Requests);
        }

        public void readAll(RequestsPack requestsPack)
        {
            requestsPack.Requests.AddRange(ReadContent<List<PermissionRecord>>());
        }
    }
}
