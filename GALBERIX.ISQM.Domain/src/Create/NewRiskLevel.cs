/*
 * Input for a risk level option: a required name and a level type.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewRiskLevel
    {
        [Required]
        public string Name { get; set; }

        [Required]
        public RiskLevelTypeEnum Type { get; set; }
    }
}
