/*
 * Carries one process as read for import, validated by data annotations and mapped by
 * MappingProfiles onto a NewProcess.
 */
using GALBERIX.ISQM.Domain.Create;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Import
{
    public class ImportProcess
    {
        [Required]
        public string ComponentName { get; set; }
        /// <summary>
        /// MaxLength(200) fails validation for names over 200 characters.
        /// </summary>
        [Required, MaxLength(200)]
        public string Name { get; set; }
        public string Description { get; set; }
        public string Narrative { get; set; }
        [Required]
        public IEnumerable<NewOwner> Owners { get; set; }
    }
}
