using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.Report;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// PDF and Excel Reports Service
    /// </summary>
    public class ReportService : IReportService
    {
        /// <summary>
        /// Every report method delegates to this repository; the service adds no filtering of its
        /// own.
        /// </summary>
        private readonly IReportRepository _repository;

        /// <summary>
        /// Report Service constructor
        /// </summary>
        /// <param name="repository">repository<see cref="ReportService"/></param>
        public ReportService(IReportRepository repository)
        {
            _repository = repository;
        }



        /// <summary>
        /// Call the Getting Data For Finding Deficiency Report 
        /// </summary>
        /// <param name="findingDeficiencyReportRequest"><see cref="FindingDeficiencyReportRequest"/></param>
        public async Task<FindingDeficiencyReport> GetFindingDeficiencyReportData(FindingDeficiencyReportRequest findingDeficiencyReportRequest)
        {
            // Each call passes false as the repository's second argument. The risk response matrix
            // call is the only one that passes no such argument.
            return await _repository.GetFindingDeficiencyReportData(findingDeficiencyReportRequest, false);
        }

        /// <summary>
        /// Call the Requirement Repository to generate the Requirement Report Data
        /// </summary>
        /// <param name="requirementsReportRequest"><see cref="RequirementsReportRequest"/></param>
        public async Task<RequirementsReport> GetRequirementReportData(RequirementsReportRequest requirementsReportRequest)
        {
            return await _repository.GetRequirementReportData(requirementsReportRequest, false);
        }

        /// <summary>
        /// Call the Repository to generate the Test Status View Report Data
        /// </summary>
        /// <param name="testStatusViewReportRequest"><see cref="TestStatusViewReportRequest"/></param>
        /// <returns>The Test Status View Report</returns>
        public async Task<TestStatusViewReport> GetTestStatusViewReportData(TestStatusViewReportRequest testStatusViewReportRequest)
        {
            return await _repository.GetTestStatusViewReportData(testStatusViewReportRequest, false);
        }

        /// <summary>
        /// Call the Repository to generate the Risk Response Matrix Report Data
        /// </summary>
        /// <param name="riskResponseMatrixRequest"><see cref="RiskResponseMatrixRequest"/></param>
        public async Task<GALBERIX.ISQM.Domain.Report.RiskResponseMatrix> GetRiskResponseMatrixData(RiskResponseMatrixRequest riskResponseMatrixRequest)
        {
            // The return type is fully qualified because GALBERIX.ISQM.Domain.Export is also
            // imported and may hold a type with the same name.
            return await _repository.GetRiskResponseMatrixData(riskResponseMatrixRequest);
        }
        /// <summary>
        /// Call the Repository to generate the Risk Heat Map Report Data
        /// </summary>
        /// <param name="riskHeatMapReportRequest"><see cref="RiskHeatMapReportRequest"/></param>
        public async Task<RiskHeatMapReport> GetRiskHeatMapData(RiskHeatMapReportRequest riskHeatMapReportRequest)
        {
            // Passes false like the other report calls.
            return await _repository.GetRiskHeatMapData(riskHeatMapReportRequest, false);
        }

        /// <summary>
        /// Call the Repository to generate the Objectives Report Data
        /// </summary>
        /// <param name="objectivesReportRequest"><see cref="ObjectivesReportRequest"/> The request of the Objective Report.</param>
        /// <returns>The Objectives Report</returns>
        public async Task<ObjectivesReport> GetObjectivesReportData(ObjectivesReportRequest objectivesReportRequest)
        {
            return await _repository.GetObjectivesReportData(objectivesReportRequest, false);
        }

        /// <summary>
        /// Call the Repository to generate the Responses Report Data
        /// </summary>
        /// <param name="responseReportRequest"><see cref="ResponseReportRequest"/> The request of the Response Report.</param>
        public async Task<ResponseReport> GetResponseReportData(ResponseReportRequest responseReportRequest)
        {
            return await _repository.GetResponseReportData(responseReportRequest, false);
        }
    }
}
