/*
 * Input for attaching a file to a parent item. It gives the file's name, content type and
 * extension, each with a length limit, and its data as the string DataURL.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewExternalFile
    {
        [Required]
        public Guid ParentID { get; set; }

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
        /// Unlike the other strings here, DataURL has no MaxLength.
        /// </summary>
        [Required]
        public string DataURL { get; set; }
    }
}
