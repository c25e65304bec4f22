/*
 * Output of the response report: applied filter text, counts, three bar-graph series and the table
 * rows.
 */
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    public class ResponseReport
    {
        public string AppliedFilters { get; set; }
        /// <summary>
        /// The total response count, shown next to the count of specific responses.
        /// </summary>
        public int TotalReponses { get; set; }
        public int SpecifiedResponses { get; set; }
        /// <summary>
        /// Each series is a list of segments for one chart.
        /// </summary>
        public IEnumerable<BarGraphSegment> CumulativeResponseBarGraphData { get; set; }
        public IEnumerable<BarGraphSegment> PreventativeVsDetectiveResponseBarGraphData { get; set; }
        public IEnumerable<BarGraphSegment> ManualVsAutomatedResponseBarGraphData { get; set; }
        public IEnumerable<ResponseReportTableRow> ReportData { get; set; }
    }
}
