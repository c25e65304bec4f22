using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.Report;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Supplies the data behind each report. Every report takes its own request type, and apart
    /// from the risk response matrix each one leaves out the applied filter conditions unless
    /// returnFilterConditions is set to true.
    /// </summary>
    public interface IReportRepository
    {
        #region Risk Response Matrix
        /// <summary>
        /// Gets the data for the Risk Response Matrix Report
        /// </summary>
        /// <param name="riskResponseMatrixRequest">The request data for the risk response matrix</param>
        /// <returns>The risk response matrix report data and related information</returns>
        Task<RiskResponseMatrix> GetRiskResponseMatrixData(RiskResponseMatrixRequest riskResponseMatrixRequest);
        #endregion

        #region Objectives Report
        /// <summary>
        /// Gets the data for the objectives report
        /// </summary>
        /// <param name="objectivesReportRequest">The request data for the objectives report</param>
        /// <param name="returnFilterConditions">whether or not to return the applied filter conditions</param>
        /// <returns>The objectives report data and related information</returns>
        Task<ObjectivesReport> GetObjectivesReportData(ObjectivesReportRequest objectivesReportRequest, bool returnFilterConditions = false);
        #endregion



        #region Finding Deficiency Report
        /// <summary>
        /// Get's the Finding/Deficiency Report data
        /// </summary>
        /// <param name="findingDeficiencyReportRequest">the finding request data</param>
        /// <param name="returnFilterConditions">whether or not to return the applied filter conditions</param>
        /// <returns>The Finding/Deficiency Report data</returns>
        Task<FindingDeficiencyReport> GetFindingDeficiencyReportData(FindingDeficiencyReportRequest findingDeficiencyReportRequest, bool returnFilterConditions = false);
        #endregion


        /// <summary>
        /// Get's the Requirement Report data
        /// </summary>
        /// <param name="requirementsReportRequest">the requirement report request data</param>
        /// <param name="returnFilterConditions">whether or not to return the applied filter conditions</param>
        Task<RequirementsReport> GetRequirementReportData(RequirementsReportRequest requirementsReportRequest, bool returnFilterConditions = false);

        /// <summary>
        /// <para>Title: Test Status View</para>
        /// <para>Description: Get's risk test status data for a related ISQM component and/or it's objective/process.</para>
        /// </summary>
        /// <param name="testStatusViewReportRequest">The request data for the test status view report.</param>
        /// <param name="returnFilterConditions">Whether or not to return the applied filter conditions.</param>
        /// <returns>The test status view report data.</returns>
        Task<TestStatusViewReport> GetTestStatusViewReportData(TestStatusViewReportRequest testStatusViewReportRequest, bool returnFilterConditions = false);

        /// <summary>
        /// Get's the Risk Heat Map Report data
        /// </summary>
        /// <param name="riskHeatMapReportRequest">The risk heat map request data</param>
        /// <param name="returnFilterConditions">whether or not to return the applied filter conditions</param>
        /// <returns>The Risk Heat Map Report data</returns>
        Task<RiskHeatMapReport> GetRiskHeatMapData(RiskHeatMapReportRequest riskHeatMapReportRequest, bool returnFilterConditions = false);

        /// <summary>
        /// Get's the Responses Report
        /// </summary>
        /// <param name="responseReportRequest">the responses request data</param>
        /// <param name="returnFilterConditions">whether or not to return the applied filter conditions</param>
        /// <returns>the responses report data</returns>
        Task<ResponseReport> GetResponseReportData(ResponseReportRequest responseReportRequest, bool returnFilterConditions = false);
    }
}
