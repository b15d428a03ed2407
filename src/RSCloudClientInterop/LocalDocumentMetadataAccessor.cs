/*
 * Holds a fixed snapshot of a local cloud-worksharing model's metadata, set once by the
 * constructor and read back through virtual properties that fulfil ILocalDocumentMetadataAccessor.
 * No value is validated, so callers get back exactly what was passed in, including a null region
 * or URN.
 */
using System;
using Autodesk.Revit.CloudWorksharing.ModelData;

namespace RSCloudClientInterop
{
    public class LocalDocumentMetadataAccessor : ILocalDocumentMetadataAccessor
    {
        /// <summary>
        /// Arguments map one-to-one onto the fields; several share the Guid type, so swapping
        /// projectGuid and centralModelGuid would still compile but return the wrong ids.
        /// </summary>
        public LocalDocumentMetadataAccessor(Guid latestEpisodeGuid, int latestVersionNumber, string latestVersionUrn,
            string region, Guid projectGuid, Guid centralModelGuid, Guid localModelGuid)
        {
            _latestEpisodeGuid = latestEpisodeGuid;
            _latestVersionNumber = latestVersionNumber;
            _latestVersionUrn = latestVersionUrn;
            _region = region;
            _projectGuid = projectGuid;
            _centralModelGuid = centralModelGuid;
            _localModelGuid = localModelGuid;
        }

        /// <summary>
        /// Virtual, so a derived class can override any getter; the base versions just return the
        /// stored field.
        /// </summary>
        public virtual Guid LatestEpisodeGuid
        {
            get { return _latestEpisodeGuid; }
        }
        public virtual int LatestVersionNumber
        {
            get { return _latestVersionNumber; }
        }
        public virtual string LatestVersionUrn
        {
            get { return _latestVersionUrn; }
        }
        public virtual string Region
        {
            get { return _region; }
        }
        public virtual Guid ProjectGuid
        {
            get { return _projectGuid; }
        }
        public virtual Guid CentralModelGuid
        {
            get { return _centralModelGuid; }
        }
        public virtual Guid LocalModelGuid
        {
            get { return _localModelGuid; }
        }

        /// <summary>
        /// These fields are not readonly, but only the constructor writes them here.
        /// </summary>
        private Guid _latestEpisodeGuid;
        private int _latestVersionNumber;
        private string _latestVersionUrn;
        private string _region;
        private Guid _projectGuid;
        private Guid _centralModelGuid;
        private Guid _localModelGuid;
    }
}
