using System.Collections.Generic;
using System.Linq;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Objectives report. The summary counts are supplied, apart from Risks.
    /// </summary>
    public class ObjectivesReport
    {
        // The applied filters for the report data
        public string AppliedFilters { get; set; }

        // Number of responses
        public int Responses { get; set; }

        // Number of complete tests
        public int CompletedTests { get; set; }

        // Number of outstanding tests
        public int OutstandingTests { get; set; }

        // Number of findings
        public int Findings { get; set; }

        // Number of risks
        public int Risks => RiskSectionBarGraphData.Count();

        // Bar graph data for risks
        public IEnumerable<BarGraphSegment> RiskSectionBarGraphData { get; set; }

        // Bar graph data for component breakdown
        public IEnumerable<BarGraphSegment> ComponentBreakdownBarGraphData { get; set; }

        // Bar graph data for component activity breakdown
        public IEnumerable<BarGraphSegment> ComponentActivityBreakdownBarGraphData { get; set; }

        // Report Data
        public IEnumerable<ObjectivesReportTableRow> ReportData { get; set; }

        // List of components with number of risks
        public Dictionary<string, int> ComponentsWithRisks { get; set; }

        // List of processes with number of risks
        public Dictionary<string, int> ProcessesWithRisks { get; set; }
    }
}
