/*
 * Records one change to an entity, keyed by EntityKey and EntityType, with its previous and
 * current values as strings, the change type, and who logged it and when.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class ChangeLog
    {
        public Guid Id { get; set; }
        public Guid EntityKey { get; set; }
        public string CurrentValue { get; set; }
        public string ChangeType { get; set; }
        public string EntityType { get; set; }
        public string PreviousValue { get; set; }
        public string LoggedBy { get; set; }
        public Guid? LoggedById { get; set; }
        public DateTime? LoggedDate { get; set; }
    }
}
