/*
 * Describes one error from a file import: an ordinal, the error text, who created it and when, and
 * the file name; all five fields are marked Required.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class ImportError
    {
        [Required]
        public int Ordinal { get; set; }

        [Required]
        public string ErrorDescription { get; set; }

        [Required]
        public string CreatedByName { get; set; }

        [Required]
        public DateTime CreatedDate { get; set; }

        [Required]
        public string FileName { get; set; }
    }
}
