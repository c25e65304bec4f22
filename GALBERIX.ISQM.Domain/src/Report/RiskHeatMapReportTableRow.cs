/*
 * One risk row of the heat map table. Occurrence and effect are kept as enums, and the level type
 * is carried as text.
 */
using System;

namespace GALBERIX.ISQM.Domain.Report
{
    public class RiskHeatMapReportTableRow
    {
        public Guid RiskID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid RiskLevelID { get; set; }
        public string RiskLevel { get; set; }
        public string PossibilityOfOccurrence { get; set; }
        public Guid? PossibilityOfOccurrenceID { get; set; }
        public PossibilityOfOccurrenceTypeEnum PossibilityOfOccurrenceType { get; set; }
        public string SignificanceOfEffect { get; set; }
        public Guid? SignificanceOfEffectID { get; set; }
        public SignificanceOfEffectTypeEnum SignificanceOfEffectType { get; set; }
        /// <summary>
        /// A string here, while RiskData uses RiskLevelTypeEnum.
        /// </summary>
        public string RiskLevelType { get; set; }
        public string AssessmentRationale { get; set; }
    }
}
