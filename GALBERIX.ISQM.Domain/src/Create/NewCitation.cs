/*
 * Input for creating a citation: a name under a required standard ID, plus an ID of its own.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewCitation
    {
        [Required]
        public Guid StandardID { get; set; }
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// ID has no validation attribute, so callers may leave it out.
        /// </summary>
        public Guid ID { get; set; }
    }
}
