namespace GALBERIX.ISQM.Domain.Export
{
    /// <summary>
    /// Test counts with past-due, finding and deficiency totals.
    /// </summary>
    public class ExportTestStatusViewReport
    {
        public int Tests { get; set; }
        public int PastDue { get; set; }
        public int Findings { get; set; }
        public int Deficiencies { get; set; }

        public string AppliedFilters { get; set; }
    }
}
