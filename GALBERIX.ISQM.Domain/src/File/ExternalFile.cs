using System;

namespace GALBERIX.ISQM.Domain.File
{
    /// <summary>
    /// A file attached to a parent item (process, finding, branding) or built for download. The
    /// stored files carry their bytes in Data; the generated exports carry them in Content.
    /// </summary>
    public class ExternalFile : BaseMetadata
    {
        public Guid ID { get; set; }
        public Guid ParentID { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string Extension { get; set; }
        public byte[] Data { get; set; }
        public byte[] Content { get; set; }
    }
}
