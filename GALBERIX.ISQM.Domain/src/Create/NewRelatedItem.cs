/*
 * Wraps one item ID for the related-item lists in create inputs.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewRelatedItem
    {
        [Required]
        public Guid ItemID { get; set; }
    }
}
