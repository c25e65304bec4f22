/*
 * Describes one file attached to a test: name, file type, extension, a DataUrl string, creator,
 * creation date and an IsDeleted flag, with a navigation to its Test.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public partial class TestFile
    {
        public Guid Id { get; set; }
        public Guid TestId { get; set; }
        public string Name { get; set; }
        public string FileType { get; set; }
        public string Extension { get; set; }
        public string DataUrl { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public bool IsDeleted { get; set; }

        public virtual Test Test { get; set; }
    }
}
