/*
 * A named significance-of-effect entry with an ID and an enum type, plus inherited metadata.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain
{
    public class SignificanceOfEffect : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }


        [Required]
        public SignificanceOfEffectTypeEnum Type { get; set; }
    }
}
