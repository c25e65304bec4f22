using System;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Flattened requirement, response, test and finding row. RequirementID is always present, and
    /// the deeper IDs are null where the chain stops.
    /// </summary>
    public class RequirementsReportTableRow
    {
        // Title of the requirement
        public string Requirement { get; set; }

        // Description of the requirement
        public string RequirementDescription { get; set; }

        // Identifier of the requirement
        public Guid RequirementID { get; set; }

        // Title of the response
        public string Response { get; set; }

        // Description of the response
        public string ResponseDescription { get; set; }

        // Identifier of the response
        public Guid? ResponseID { get; set; }

        // Flag indicating specified response
        public bool? SpecifiedResponse { get; set; }

        // Title of the test
        public string Test { get; set; }

        // Description of the test
        public string TestDescription { get; set; }

        // Identifier of the test
        public Guid? TestID { get; set; }

        // Status of the test
        public TestStatusEnum? TestStatus { get; set; }

        // Title of the finding
        public string Finding { get; set; }

        // Description of the finding
        public string FindingDescription { get; set; }

        // Identifier of the finding
        public Guid? FindingID { get; set; }

        // Evaluation of the finding. Either Finding or Deficiency
        public FindingEvaluationEnum Evaluation { get; set; }
    }
}
