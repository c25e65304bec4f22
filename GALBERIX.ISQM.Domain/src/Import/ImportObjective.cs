/*
 * Carries one objective as read for import: data annotations validate it, and MappingProfiles maps
 * it onto a NewObjective, which maps onward to an Objective.
 */
using GALBERIX.ISQM.Domain.Create;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Import
{
    public class ImportObjective
    {
        /// <summary>
        /// Required rejects null, empty and whitespace-only strings.
        /// </summary>
        [Required]
        public string ComponentName { get; set; }
        [Required, MaxLength(200)]
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Required on a collection only rejects null, so an empty owner or standards list still
        /// passes.
        /// </summary>
        [Required]
        public IEnumerable<NewOwner> Owners { get; set; }
        [Required]
        public IEnumerable<NewStandardReference> Standards { get; set; }
        public IEnumerable<NewCitation> Citations { get; set; }
    }
}
