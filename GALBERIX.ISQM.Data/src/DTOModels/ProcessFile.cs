/*
 * Holds a file attached to a process through ProcessId, with its name, content type, extension and
 * content as a data URL, plus a creation stamp and a soft-delete flag.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class ProcessFile
    {
        public Guid Id { get; set; }
        public Guid ProcessId { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string Extension { get; set; }
        public string DataUrl { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public bool IsDeleted { get; set; }
    }
}
