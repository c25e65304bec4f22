/*
 * Text form of a process for export. It gives the component name, description, narrative, owners
 * and related risk names as strings, with audit fields and a link to the item's detail page.
 */
using System;

namespace GALBERIX.ISQM.Domain.Export
{
    public class ExportProcess
    {
        public Guid ID { get; set; }
        public string Identifier { get; set; }
        public string ComponentName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Narrative { get; set; }
        public string Owners { get; set; }
        public string RelatedRiskNames { get; set; }

        public string CreatedBy { get; set; }
        /// <summary>
        /// Nullable, so an exported process can leave this date empty.
        /// </summary>
        public DateTime? CreatedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public string LinkToItemDetailPage { get; set; }
    }
}
