using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    /// <summary>
    /// A reviewer named on a new finding. Only that reviewer may set Approved.
    /// </summary>
    public class NewFindingReviewer
    {
        [Required]
        public Guid UserId { get; set; }

        public bool Approved { get; set; }
    }
}
