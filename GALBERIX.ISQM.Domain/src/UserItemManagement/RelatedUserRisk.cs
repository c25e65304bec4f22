/*
 * A related risk reference with its risk level type and label.
 */
using System;

namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    public class RelatedUserRisk : RelatedItem
    {
        public RiskLevelTypeEnum Type { get; set; }
        public string TypeLabel { get; set; }
    }
}
