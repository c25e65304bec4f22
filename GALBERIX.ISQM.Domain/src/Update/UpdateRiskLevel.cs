/*
 * Carries an edit to a risk level: its ID, a name that must not be null or blank, and its type.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateRiskLevel : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public RiskLevelTypeEnum Type { get; set; }
    }
}
