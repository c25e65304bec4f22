/*
 * A named risk level with a required enum type, plus audit fields from BaseMetadata.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Risk Level
    /// </summary>
    public class RiskLevel : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public RiskLevelTypeEnum Type { get; set; }
    }
}
