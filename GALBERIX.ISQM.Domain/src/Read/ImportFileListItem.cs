/*
 * A row in the import file list: the file's ID and name, plus creator details that may be absent.
 */
using System;

namespace GALBERIX.ISQM.Domain.Read
{
    public class ImportFileListItem
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The creator ID and date are nullable, so a row can have no creator.
        /// </summary>
        public Guid? CreatedById { get; set; }
        public string CreatedByDisplayName { get; set; }
        public DateTime? CreatedDate { get; set; }
    }
}
