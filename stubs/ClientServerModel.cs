// Stands in for the common client/server library's data contracts: resource ids and records,
// permission ids, the model's version and identity, tokens, and the server name check.
using System;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    public enum ModelDataResourceType
    {
        Unknown, BasicFileInfo, Contents, DocumentIncrementTable, ElemTable, History, Latest, PartitionTable, Partition,
        ProjectInformation, TransmissionData, Preview, ContentDocuments, Formats, ExternalResources, Thumbnail
    }

    public enum ModelDataResourceWriteAction { Create, Update }

    public class ModelDataResourceId
    {
        public ModelDataResourceId(ModelDataResourceType type, long id)
        {
            Type = type;
            Id = id;
        }

        public ModelDataResourceType Type { get; }
        public long Id { get; }

        public override bool Equals(object obj)
        {
            return obj is ModelDataResourceId other && other.Type == Type && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Type, Id);
        }
    }

    public class ModelDataResourceInfo : IComparable<ModelDataResourceInfo>
    {
        public ModelDataResourceInfo(ModelDataResourceId resourceId)
        {
            ResourceId = resourceId;
        }

        public ModelDataResourceId ResourceId { get; }

        public int CompareTo(ModelDataResourceInfo other)
        {
            int byType = ResourceId.Type.CompareTo(other.ResourceId.Type);
            return byType != 0 ? byType : ResourceId.Id.CompareTo(other.ResourceId.Id);
        }
    }

    public class ModelDataResourceMetadata { }

    public class ModelWriteDataRecord
    {
        public ModelWriteDataRecord(ModelDataResourceId resourceId, string localFilePath, string dataFileName, ModelDataResourceWriteAction action)
        {
            ResourceId = resourceId;
            LocalFilePath = localFilePath;
            DataFileName = dataFileName;
            Action = action;
        }

        public ModelDataResourceId ResourceId { get; }
        public string LocalFilePath { get; }
        public string DataFileName { get; }
        public ModelDataResourceWriteAction Action { get; }
    }

    public class ModelVersion { }
    public class ModelIdentity { }
    public class ProductReleaseVersion { }
    public class DataFormatVersion { }

    public class GUIDValue
    {
        public GUIDValue(Guid value)
        {
            Value = value;
        }

        public Guid Value { get; }
    }

    public class OriginalElementId
    {
        public OriginalElementId(long value)
        {
            Value = value;
        }

        public long Value { get; }
    }

    public class ElementPermissionId
    {
        public ElementPermissionId(GUIDValue episodeGuid, OriginalElementId elementId)
        {
            EpisodeGuid = episodeGuid;
            ElementId = elementId;
        }

        public GUIDValue EpisodeGuid { get; }
        public OriginalElementId ElementId { get; }
    }

    public class WorksetPermissionId
    {
        public WorksetPermissionId(GUIDValue guid)
        {
            Guid = guid;
        }

        public GUIDValue Guid { get; }
    }

    public class PermissionRequestId
    {
        public PermissionRequestId(GUIDValue guid)
        {
            Guid = guid;
        }

        public GUIDValue Guid { get; }
    }

    public class EpisodeGuid
    {
        public EpisodeGuid(GUIDValue guid)
        {
            Guid = guid;
        }

        public GUIDValue Guid { get; }
    }

    public class UserId
    {
        private readonly short _value;

        public UserId(short value)
        {
            _value = value;
        }

        public short asShort()
        {
            return _value;
        }
    }
}

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess
{
    public class ModelDataAccessToken { }
}

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken
{
    public class ServiceModelSessionToken { }
}

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.Utils
{
    public static class SharedUtils
    {
        public static bool isWellFormedServerName(string name)
        {
            return Uri.CheckHostName(name) is UriHostNameType.Dns or UriHostNameType.IPv4 or UriHostNameType.IPv6;
        }
    }
}
