/*
 * Report data for one risk: its inherent and residual levels, occurrence and effect, and its links
 * to responses, processes, objectives and components.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    public class RiskData
    {
        public Guid ID { get; set; }
        public Guid RiskLevelID { get; set; }
        /// <summary>
        /// This ID is non-nullable here, although ImportRisk.ResidualRiskLevelID is nullable.
        /// </summary>
        public Guid ResidualRiskLevelID { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Occurrence, effect and level are each held three ways: display text, an ID and a type
        /// enum.
        /// </summary>
        public string PossibilityOfOccurrence { get; set; }
        public Guid? PossibilityOfOccurrenceID { get; set; }
        public PossibilityOfOccurrenceTypeEnum PossibilityOfOccurrenceType { get; set; }
        public string SignificanceOfEffect { get; set; }
        public Guid? SignificanceOfEffectID { get; set; }
        public SignificanceOfEffectTypeEnum SignificanceOfEffectType { get; set; }
        public string AssessmentRationale { get; set; }
        public string RiskLevel { get; set; }
        public string ResidualRiskLevel { get; set; }
        public RiskLevelTypeEnum RiskLevelType { get; set; }
        public RiskLevelTypeEnum ResidualRiskLevelType { get; set; }
        /// <summary>
        /// Links back to ResponseData, which links to RiskData again.
        /// </summary>
        public IEnumerable<ResponseData> Responses { get; set; }
        public IEnumerable<ProcessData> Processes { get; set; }
        public IEnumerable<ObjectiveData> Objectives { get; set; }
        public IEnumerable<ComponentData> Components { get; set; }
    }
}
