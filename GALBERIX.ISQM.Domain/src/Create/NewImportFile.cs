using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    /// <summary>
    /// Upload input for an import workbook of an evaluation period, with the same caps as a test
    /// file: 200 characters on the name and file type and 50 on the extension.
    /// </summary>
    public class NewImportFile
    {
        [Required]
        public Guid EvaluationPeriodID { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        public string Description { get; set; }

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
