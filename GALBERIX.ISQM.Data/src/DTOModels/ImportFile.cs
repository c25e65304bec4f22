using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    /// <summary>
    /// An import file uploaded for an evaluation period; the content itself is kept in blob storage.
    /// </summary>
    public class ImportFile
    {
        public Guid Id { get; set; }
        public Guid EvaluationPeriodId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string FileType { get; set; }
        public string Extension { get; set; }
        public string DataUrl { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public bool IsDeleted { get; set; }
    }
}
