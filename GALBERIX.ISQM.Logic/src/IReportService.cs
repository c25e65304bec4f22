/*
 * Declares one async builder per report kind, each taking its own request type and returning its
 * matching report model. Adding a report means adding a request type, a result type and a method
 * here. Nothing in the contract ties the calls together, so they can be made in any order.
 */
using AutoMapper;
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Domain.Report;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.StatusView;
using GALBERIX.ISQM.Domain.UserItemManagement.APIResponse;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.Extensions.Localization;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface IReportService
    {
        /// <summary>
        /// Each request object carries all the inputs for its report, and no method takes an
        /// evaluation period ID directly.
        /// </summary>
        Task<ObjectivesReport> GetObjectivesReportData(ObjectivesReportRequest objectivesReportRequest);
        Task<FindingDeficiencyReport> GetFindingDeficiencyReportData(FindingDeficiencyReportRequest findingDeficiencyReportRequest);
        Task<RequirementsReport> GetRequirementReportData(RequirementsReportRequest requirementsReportRequest);
        Task<TestStatusViewReport> GetTestStatusViewReportData(TestStatusViewReportRequest testStatusViewReportRequest);
        Task<RiskResponseMatrix> GetRiskResponseMatrixData(RiskResponseMatrixRequest riskResponseMatrixRequest);
        Task<RiskHeatMapReport> GetRiskHeatMapData(RiskHeatMapReportRequest riskHeatMapReportRequest);
        Task<ResponseReport> GetResponseReportData(ResponseReportRequest responseReportRequest);
    }    
}
