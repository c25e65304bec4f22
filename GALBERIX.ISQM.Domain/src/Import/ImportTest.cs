/*
 * Carries one test as read for import, validated by data annotations and mapped by MappingProfiles
 * onto a NewTest.
 */
using GALBERIX.ISQM.Domain.Create;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Import
{
    public class ImportTest
    {
        public string ResponseName { get; set; }
        public string RemediationName { get; set; }
        [Required, MaxLength(200)]
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// All three dates are optional and may be null.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        /// <summary>
        /// SelfMonitored is a non-nullable bool, so Required always passes and an omitted value
        /// reads as false.
        /// </summary>
        [Required]
        public bool SelfMonitored { get; set; }
        /// <summary>
        /// Required rejects a null Reviewers or Testers list, but an empty one passes.
        /// </summary>
        [Required]
        public IEnumerable<NewUser> Reviewers { get; set; }
        [Required]
        public IEnumerable<NewUser> Testers { get; set; }
    }
}
