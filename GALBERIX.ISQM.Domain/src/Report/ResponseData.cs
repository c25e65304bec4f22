/*
 * Report data for one response: enum-typed classifications plus the risks, tests and findings
 * linked to it.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    public class ResponseData
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Description { get; set; }
        public bool IsSpecificResponse { get; set; }
        /// <summary>
        /// These are enums here, while ResponseReportTableRow holds the same fields as strings.
        /// </summary>
        public ResponseTypeEnum ResponseType { get; set; }
        public string ResponseDetails { get; set; }
        public string Frequency { get; set; }
        public string InformationProducedBySystem { get; set; }
        public string InformationSystem { get; set; }
        public AutomationTypeEnum? AutomationType { get; set; }
        public PreventionTypeEnum? PreventionType { get; set; }
        /// <summary>
        /// RiskData.Responses and TestData.Responses point back at this type, so a graph filled in
        /// both directions can contain cycles.
        /// </summary>
        public IEnumerable<RiskData> Risks { get; set; }
        public IEnumerable<TestData> Tests { get; set; }
        public IEnumerable<FindingData> Findings { get; set; }
    }
}
