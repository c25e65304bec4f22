/*
 * Counts of tests, past-due tests, findings and deficiencies, with filter text and the row layout
 * for a test status view.
 */
namespace GALBERIX.ISQM.Domain.Export
{
    public class ExportTestStatusViewReport
    {
        public int Tests { get; set; }
        public int PastDue { get; set; }
        public int Findings { get; set; }
        public int Deficiencies { get; set; }

        public string AppliedFilters { get; set; }
    }

    /// <summary>
    /// One row per test, response and finding combination, in text form.
    /// </summary>
    public class ExportTestStatusViewReportTableRow
    {
        public string Test { get; set; }
        public string Owner { get; set; }
        public string Response { get; set; }
        public string Due { get; set; }
        public string Started { get; set; }
        public string Completed { get; set; }
        public string Status { get; set; }
        public string Finding { get; set; }
    }
}
