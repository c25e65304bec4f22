/*
 * Defines how export files are built. Each member returns an ExternalFile synchronously: a generic
 * table from any sequence, the change log, content and gap reports for an evaluation period,
 * report requests, and all application permissions.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Domain.Report;
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for Export Service
    /// </summary>
    public interface IExportService
    {
        /// <summary>
        /// Builds a file from any sequence of rows of type T; tableName is optional and defaults to
        /// null.
        /// </summary>
        ExternalFile BuildExportFile<T>(IEnumerable<T> dataToExport, string tableName = null);
        /// <summary>
        /// Used by AuditControlChangeService.GetAll to turn the repository's change log entries
        /// into a file.
        /// </summary>
        ExternalFile ChangeLog(IEnumerable<Data.DTOModels.ChangeLog> changeLog);
        ExternalFile EvaluationPeriodContent(Guid evaluationPeriodID, IEnumerable<ItemTypeEnum> itemsToExport);
        ExternalFile ObjectivesWithoutRisks(Guid evaluationPeriodID);
        ExternalFile RequirementsWithoutResponses(Guid evaluationPeriodID);
        ExternalFile RisksWithoutResponses(Guid evaluationPeriodID);
        ExternalFile ResponsesWithoutRisks(Guid evaluationPeriodID);
        ExternalFile ResponsesWithoutTests(Guid evaluationPeriodID);
        ExternalFile RequirementReport(RequirementsReportRequest requirementsReportRequest);
        ExternalFile TestStatusViewReport(TestStatusViewReportRequest testStatusViewReportRequest);
        ExternalFile ObjectivesReport(ObjectivesReportRequest objectivesReportRequest);
        ExternalFile RiskHeatMapReport(RiskHeatMapReportRequest riskHeatMapReportRequest);
        ExternalFile FindingDeficiencyReport(FindingDeficiencyReportRequest findingDeficiencyReportRequest);
        ExternalFile AllApplicationPermissions();
        ExternalFile ResponseReport(ResponseReportRequest responseReportRequest);
    }
}
