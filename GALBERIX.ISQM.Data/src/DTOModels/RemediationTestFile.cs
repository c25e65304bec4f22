/*
 * Holds a remediation test file attached to a Finding, with its name, content type, extension and
 * content as a data URL, plus a creation stamp and a soft-delete flag.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class RemediationTestFile
    {
        public Guid Id { get; set; }
        public Guid FindingId { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string Extension { get; set; }
        public string DataUrl { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public bool IsDeleted { get; set; }

        public virtual Finding Finding { get; set; }
    }
}
