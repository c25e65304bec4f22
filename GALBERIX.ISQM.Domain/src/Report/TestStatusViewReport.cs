/*
 * Output of the test status view: applied filters, counts of tests, past-due tests, findings and
 * deficiencies, a risk-level bar series and table rows.
 */
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    public class TestStatusViewReport
    {
        public string AppliedFilters { get; set; }
        public int Tests { get; set; }
        /// <summary>
        /// These counts are plain ints set alongside ReportData; no member links them to the rows.
        /// </summary>
        public int PastDue { get; set; }
        public IEnumerable<BarGraphSegment> RiskLevelBarGraphData { get; set; }
        public int Findings { get; set; }
        public int Deficiencies { get; set; }
        public IEnumerable<TestStatusViewReportTableRow> ReportData { get; set; }
    }
}
