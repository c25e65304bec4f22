/*
 * Points to one linked item by its ID inside the update requests.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateRelatedItem
    {
        [Required]
        public Guid ItemID { get; set; }
    }
}
