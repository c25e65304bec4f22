/*
 * Carries one requirement as read for import; it has the same shape as ImportObjective and is
 * mapped by MappingProfiles onto a NewRequirement.
 */
using GALBERIX.ISQM.Domain.Create;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Import
{
    public class ImportRequirement
    {
        [Required]
        public string ComponentName { get; set; }
        [Required, MaxLength(200)]
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Required rejects only a null sequence; an empty Owners or Standards list passes.
        /// </summary>
        [Required]
        public IEnumerable<NewOwner> Owners { get; set; }
        [Required]
        public IEnumerable<NewStandardReference> Standards { get; set; }
        public IEnumerable<NewCitation> Citations { get; set; }
    }
}
