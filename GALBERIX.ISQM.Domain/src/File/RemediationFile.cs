using System;

namespace GALBERIX.ISQM.Domain.File
{
    /// <summary>
    /// A file attached to a finding's remediation; the content is read from blob storage into Data.
    /// </summary>
    public class RemediationFile : BaseMetadata
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string Extension { get; set; }
        public byte[] Data { get; set; }
    }
}
