using System;

namespace GALBERIX.ISQM.Domain.Export
{
    /// <summary>
    /// One user's access record flattened for export, with the role as text.
    /// </summary>
    public class ExportApplicationPermission
    {
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Role { get; set; }
        public DateTime? LastLoginDate { get; set; }
    }
}
