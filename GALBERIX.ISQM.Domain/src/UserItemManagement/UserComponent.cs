using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    /// <summary>
    /// Represents a list of Components for the User Dash Boards
    /// </summary>
    public class UserComponent
    {
        /// <summary>
        /// A dashboard row for one component.
        /// </summary>
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }

        public int Number { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// These are counts of related items, not the items themselves. They have to be filled in
        /// when the row is built.
        /// </summary>
        public int RequirementsCount { get; set; }
        
        public int ObjectivesCount { get; set; }
        
        public int ComponentActivitiesCount { get; set; }
    }
}
