using GALBERIX.ISQM.Core;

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
        /// The count of each bar graph segment, one column each, as the other report summaries
        /// show their counts.
        /// </summary>
        public int Policy { get; set; }
        public int Procedure { get; set; }
        public int Control { get; set; }
        public int Preventative { get; set; }
        public int Detective { get; set; }
        public int Manual { get; set; }
        public int Automated { get; set; }
        public int ManualITDependent { get; set; }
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
        public string IsSpecificResponse { get; set; }
        public string Frequency { get; set; }
        public string InformationProducedBySystem { get; set; }
        public string InformationSystem { get; set; }
        public string AutomationType { get; set; }
        public string PreventionType { get; set; }
    }
}
