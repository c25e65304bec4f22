/*
 * Names one evaluator by user ID, together with a display name supplied alongside it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewEvaluator
    {
        [Required]
        public Guid UserID { get; set; }

        [Required]
        public string UserDisplayName { get; set; }
    }
}
