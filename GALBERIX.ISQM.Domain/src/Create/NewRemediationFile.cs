/*
 * Input to attach a file to a finding: name, content type, extension and the content as a data
 * URL.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewRemediationFile
    {
        [Required]
        public Guid FindingID { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        [Required]
        [MaxLength(200)]
        public string ContentType { get; set; }

        [Required]
        [MaxLength(50)]
        public string Extension { get; set; }

        /// <summary>
        /// Has no MaxLength, unlike the other strings in this class.
        /// </summary>
        [Required]
        public string DataURL { get; set; }
    }
}
