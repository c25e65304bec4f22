/*
 * Gathers one evaluation period's ID, description and dates with lists of exported components,
 * processes, objectives, requirements, risks, responses, tests, findings and item relationships. A
 * whole period can then be passed around as one object.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Export
{
    public class ExportEvaluationPeriod
    {
        public Guid ID { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Each collection holds one export type, and ExportItemRelationships is kept as a separate
        /// list beside them.
        /// </summary>
        public IEnumerable<ExportComponent> ExportComponents { get; set; }
        public IEnumerable<ExportProcess> ExportProcesses { get; set; }
        public IEnumerable<ExportObjective> ExportObjectives { get; set; }
        public IEnumerable<ExportRequirement> ExportRequirements { get; set; }
        public IEnumerable<ExportRisk> ExportRisks { get; set; }
        public IEnumerable<ExportResponse> ExportResponses { get; set; }
        public IEnumerable<ExportTest> ExportTests { get; set; }
        public IEnumerable<ExportFinding> ExportFindings { get; set; }
        public IEnumerable<ExportItemRelationship> ExportItemRelationships { get; set; }
    }
}
