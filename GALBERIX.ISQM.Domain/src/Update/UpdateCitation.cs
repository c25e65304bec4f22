/*
 * Carries a citation's ID, its parent standard's ID and its name, with no inherited metadata.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateCitation 
    {
        [Required]
        public Guid ID { get; set; }
        [Required]
        public Guid StandardID { get; set; }

        [Required]
        public string Name { get; set; }
    }
}
