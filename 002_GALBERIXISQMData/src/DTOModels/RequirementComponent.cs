using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    /// <summary>
    /// A component a requirement is related to.
    /// </summary>
    public class RequirementComponent
    {
        public Guid RequirementId { get; set; }
        public Guid ComponentId { get; set; }
    }
}
