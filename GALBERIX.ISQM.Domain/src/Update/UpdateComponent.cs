/*
 * Update payload for a component in an evaluation period: its number, a name of at most 200
 * characters, an optional description and its owners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    /// <summary>
    /// Database Table Model for Component
    /// </summary>
    public class UpdateComponent : BaseMetadata  
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public Guid EvaluationPeriodID { get; set; }

        [Required]
        public int Number { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        /// <summary>
        /// Required only rejects null here, so an empty owner list still passes validation.
        /// </summary>
        [Required]
        public IEnumerable<UpdateOwner> Owners { get; set; }
        public string Description { get; set; }
    }
}
