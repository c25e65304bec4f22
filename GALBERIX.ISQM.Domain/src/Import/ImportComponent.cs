using GALBERIX.ISQM.Domain.Create;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Import
{
    /// <summary>
    /// Import row for a component, mapped to a NewComponent like the other import rows.
    /// </summary>
    public class ImportComponent
    {
        [Required, MaxLength(200)]
        public string Name { get; set; }
        public string Description { get; set; }
        [Required]
        public IEnumerable<NewOwner> Owners { get; set; }
    }
}
