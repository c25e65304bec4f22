/*
 * Input for a significance-of-effect option: a required name and a type.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewSignificanceOfEffect
    {
        [Required]
        public string Name { get; set; }

        [Required]
        public SignificanceOfEffectTypeEnum Type { get; set; }
    }
}
