/*
 * One display row of the response report. Type, automation and prevention are text here, not the
 * enums used in ResponseData.
 */
using System;

namespace GALBERIX.ISQM.Domain.Report
{
    public class ResponseReportTableRow
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// A string; ResponseData holds this as ResponseTypeEnum.
        /// </summary>
        public string ResponseType { get; set; }
        public string ResponseDetails { get; set; }
        public bool IsSpecificResponse { get; set; }
        public string Frequency { get; set; }
        public string InformationProducedBySystem { get; set; }
        public string InformationSystem { get; set; }
        public string AutomationType { get; set; }
        public string PreventionType { get; set; }
    }
}
