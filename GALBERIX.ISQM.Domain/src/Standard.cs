/*
 * A named standard with its ID and a list of citation strings, plus inherited metadata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain
{
    public class Standard : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Starts as an empty list, so it is not null until null is assigned.
        /// </summary>
        public List<string> Citations { get; set; } = new List<string>();
    }
}
