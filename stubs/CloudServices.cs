// Stands in for the host's cloud management service, which grants model access, and for the
// host's interface of local document metadata. Access is granted only by a caller's own Grant.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Collaborate
{
    public static class SynchronousManagementClientAccess
    {
        private static readonly HashSet<(Guid, Guid)> Granted = new HashSet<(Guid, Guid)>();

        public static void Grant(Guid projectId, Guid modelId)
        {
            lock (Granted)
                Granted.Add((projectId, modelId));
        }

        public static bool HasModelAccess(Guid projectId, Guid modelId)
        {
            if (projectId == Guid.Empty || modelId == Guid.Empty)
                throw new ArgumentException("A project and a model id are required.");
            lock (Granted)
                return Granted.Contains((projectId, modelId));
        }
    }
}

namespace Autodesk.Revit.CloudWorksharing.ModelData
{
    public interface ILocalDocumentMetadataAccessor
    {
        Guid LatestEpisodeGuid { get; }
        int LatestVersionNumber { get; }
        string LatestVersionUrn { get; }
        string Region { get; }
        Guid ProjectGuid { get; }
        Guid CentralModelGuid { get; }
        Guid LocalModelGuid { get; }
    }
}
