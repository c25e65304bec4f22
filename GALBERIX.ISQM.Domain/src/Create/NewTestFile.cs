/*
 * Input to attach a file to a test. It has the same shape as NewRemediationFile, except the target
 * is TestID and the type field is FileType.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewTestFile
    {
        [Required]
        public Guid TestID { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        [Required]
        [MaxLength(200)]
        public string FileType { get; set; }

        [Required]
        [MaxLength(50)]
        public string Extension { get; set; }

        [Required]
        public string DataURL { get; set; }
    }
}
