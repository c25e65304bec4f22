/*
 * Represents a named citation that belongs to one Standard through StandardId and links to
 * objectives and requirements through ObjectiveCitation and RequirementCitation join rows.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class Citation
    {
        /// <summary>
        /// Both join collections start empty rather than null, so callers can add links straight
        /// away.
        /// </summary>
        public Citation()
        {
            ObjectiveCitations = new HashSet<ObjectiveCitation>();
            RequirementCitations = new HashSet<RequirementCitation>();
        }

        public Guid Id { get; set; }
        public Guid StandardId { get; set; }
        public string Name { get; set; }

        public virtual Standard Standard { get; set; }
        public virtual ICollection<ObjectiveCitation> ObjectiveCitations { get; set; }
        public virtual ICollection<RequirementCitation> RequirementCitations { get; set; }
    }
}
