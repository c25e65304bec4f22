/*
 * Names one risk level, with an integer Type and audit fields, and lists the risks that refer to
 * it in either of Risk's two level roles.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public partial class RiskLevel
    {
        public RiskLevel()
        {
            // Both sets start empty so the navigations are never read as null on a freshly built
            // level.
            RiskResidualRiskLevels = new HashSet<Risk>();
            RiskRiskLevels = new HashSet<Risk>();
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }

        public virtual ICollection<Risk> RiskResidualRiskLevels { get; set; }
        public virtual ICollection<Risk> RiskRiskLevels { get; set; }
    }
}
