using GALBERIX.ISQM.Core;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Export
{
    /// <summary>
    /// An overview of the responses, with totals and bar graph data.
    /// </summary>
    public class ExportResponseReport
    {
        public string AppliedFilters { get; set; }
        /// <summary>
        /// The spelling of this property is its serialized name, so renaming it changes the export
        /// shape.
        /// </summary>
        public int TotalReponses { get; set; }
        public int SpecifiedResponses { get; set; }

        /// <summary>
        /// Each graph is a sequence of segments; the totals above are held separately from these
        /// segments.
        /// </summary>
        public IEnumerable<BarGraphSegment> CumulativeResponseBarGraphData { get; set; }
        public IEnumerable<BarGraphSegment> PreventativeVsDetectiveResponseBarGraphData { get; set; }
        public IEnumerable<BarGraphSegment> ManualVsAutomatedResponseBarGraphData { get; set; }
    }

    /// <summary>
    /// One table line per response, in the same text form as the response export.
    /// </summary>
    public class ExportResponseReportTableRow
    {
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Description { get; set; }
        public string ResponseType { get; set; }
        public string ResponseDetails { get; set; }
        /// <summary>
        /// Kept as a boolean, so the export layer decides how it displays.
        /// </summary>
        public bool IsSpecificResponse { get; set; }
        public string Frequency { get; set; }
        public string InformationProducedBySystem { get; set; }
        public string InformationSystem { get; set; }
        public string AutomationType { get; set; }
        public string PreventionType { get; set; }
    }
}
