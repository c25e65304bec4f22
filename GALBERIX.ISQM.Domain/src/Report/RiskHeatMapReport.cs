/*
 * Output of the risk heat map: applied filter text, a total, one bar-graph series and the table
 * rows.
 */
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    public class RiskHeatMapReport
    {
        public string AppliedFilters { get; set; }
        public int Total { get; set; }
        public IEnumerable<BarGraphSegment> BarGraphData { get; set; }
        public IEnumerable<RiskHeatMapReportTableRow> ReportData { get; set; }
    }
}
