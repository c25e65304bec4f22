/*
 * One page of import file rows with the page number and the total count.
 */
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Read
{
    public class ReadAllImportFiles
    {
        public IEnumerable<ImportFileListItem> ImportFiles { get; set; }
        public int Page { get; set; }
        public int TotalImportFiles { get; set; }
    }
}
