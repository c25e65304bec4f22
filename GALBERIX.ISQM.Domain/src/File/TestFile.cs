using System;

namespace GALBERIX.ISQM.Domain.File
{
    /// <summary>
    /// A file attached to a test; the content is read from blob storage into Data.
    /// </summary>
    public class TestFile : BaseMetadata
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string FileType { get; set; }
        public string Extension { get; set; }
        public byte[] Data { get; set; }
    }
}
