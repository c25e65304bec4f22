/*
 * Logs one import error with the file name, an ordinal, the description, and who created it and
 * when.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class ImportError
    {
        public Guid Id { get; set; }
        public int Ordinal { get; set; }
        public string FileName { get; set; }
        public string ErrorDescription { get; set; }
        public Guid CreatedById { get; set; }
        public string CreatedByName { get; set; }
        public DateTime? CreatedDate { get; set; }
    }
}
