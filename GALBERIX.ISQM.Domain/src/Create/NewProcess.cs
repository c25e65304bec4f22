/*
 * Input to create a process under a component in an evaluation period, with name, identifier, free
 * text and owners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewProcess
    {
        [Required]
        public Guid ComponentID { get; set; }

        [Required]
        public Guid EvaluationPeriodID { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        /// <summary>
        /// The identifier is capped at 50 characters, tighter than the 200 allowed for Name.
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string Identifier { get; set; }

        public string Description { get; set; }
        public string Narrative { get; set; }

        [Required]
        public IEnumerable<NewOwner> Owners { get; set; }
    }
}
