using System;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Flattened objective, response, test and finding row. Every ID is nullable, so a row may stop
    /// at any level, for example an objective with no response.
    /// </summary>
    public class ObjectivesReportTableRow
    {
        // Title of the objective
        public string Objective { get; set; }

        // Description of the objective
        public string ObjectiveDescription { get; set; }

        // Identifier of the objective
        public Guid? ObjectiveID { get; set; }

        // Title of the response
        public string Response { get; set; }

        // Description of the response
        public string ResponseDescription { get; set; }

        // Identifier of the response
        public Guid? ResponseID { get; set; }

        // Title of the test
        public string Test { get; set; }

        // Description of the test
        public string TestDescription { get; set; }

        // Identifier of the test
        public Guid? TestID { get; set; }

        // Status of the test
        public string TestStatus { get; set; }

        // Title of the finding
        public string Finding { get; set; }

        // Description of the finding
        public string FindingDescription { get; set; }

        // Identifier of the finding
        public Guid? FindingID { get; set; }

        // Identifier of the risk
        public Guid? RiskID { get; set; }
    }
}
