/*
 * Refers to an existing standard by its ID inside create inputs.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewStandardReference
    {
        [Required]
        public Guid ID { get; set; }
    }
}
