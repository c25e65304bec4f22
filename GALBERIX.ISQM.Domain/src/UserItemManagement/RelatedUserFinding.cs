/*
 * A related finding reference with a type and label, evaluation and remediation status text, and a
 * remediate flag.
 */
using System;

namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    public class RelatedUserFinding : RelatedItem
    {
        public UserFindingTypeEnum Type { get; set; }
        public string TypeLabel { get; set; }
        /// <summary>
        /// UserResponse counts an entry as remediated only when this is true.
        /// </summary>
        public bool? RemediateFinding { get; set; }
        public string Evaluation { get; set; }
        public string RemediationStatus { get; set; }
    }
}
