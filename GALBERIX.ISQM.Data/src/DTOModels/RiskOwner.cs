using System;

namespace GALBERIX.ISQM.Data.DTOModels
{
    /// <summary>
    /// The Risk Owner table within the database. Will have many Risk Owners, which link a singular Risk with a User (singular)
    /// </summary>
    public partial class RiskOwner
    {
        /// <summary>
        /// PK, FK to Risk
        /// </summary>
        public Guid RiskId { get; set; }

        /// <summary>
        /// PK, FK to User
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Whether this owner is the primary owner of the Risk
        /// </summary>
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Navigation property to Risk
        /// </summary>
        public virtual Risk Risk { get; set; }
    }
}
