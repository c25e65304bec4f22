using System;

namespace GALBERIX.ISQM.Domain.File
{
    /// <summary>
    /// An uploaded import workbook of an evaluation period. Uploads are stored in blob storage
    /// under their ID; templates and instructions under Name plus Extension.
    /// </summary>
    public class ImportFile : BaseMetadata
    {
        public Guid ID { get; set; }
        public Guid EvaluationPeriodID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string FileType { get; set; }
        public string Extension { get; set; }
        public byte[] Data { get; set; }
    }
}
