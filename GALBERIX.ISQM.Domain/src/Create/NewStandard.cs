/*
 * Input to create a standard, holding only its required name.
 */
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewStandard
    {
        [Required]
        public string Name { get; set; }
    }
}
