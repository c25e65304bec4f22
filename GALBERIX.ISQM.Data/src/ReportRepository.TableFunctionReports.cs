/*
 * Reads four report datasets, each from a SQL Server table-valued function, and wraps the returned
 * rows in a new report object. Every method takes the same path: it opens a connection from the
 * "Default" configuration value, builds a SELECT over the function with named placeholders, and
 * lets Dapper bind an anonymous object's properties to those placeholders. Dapper then maps each
 * result column onto a details type by name, and the materialized list is stored on the report.
 * The methods share no state, and each call creates and disposes its own connection, so they can
 * be called in any order or concurrently.
 */
using AutoMapper;
using Dapper;
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.Report;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
namespace GALBERIX.ISQM.Data
{
    public partial class ReportRepository : IReportRepository
    {
        public async Task<ObjectivesReport> GetObjectivesReportData(ObjectivesReportRequest objectivesReportRequest, bool returnFilterConditions = false)
        {
            string sql = string.Empty;
            // The connection is never opened explicitly; Dapper opens a closed connection for the
            // query and closes it afterwards, and the using block disposes it even if the query
            // throws.
            using (SqlConnection connection = new SqlConnection(this.Configuration.GetSection("Default").Value))
            {
                ObjectivesReport objectivesReport = new ObjectivesReport();
                // The function receives its arguments by position, so the placeholder order must
                // follow the function's parameter list, while the anonymous object below binds by
                // name and its property order does not matter.
                sql += "SELECT * FROM [dbo].[fnGetObjectivesReportData](@engagementYear,@engagementId,@sectionOrStatements,@fromDate,@toDate,@display,@selectedValue)";
                // Columns are matched to ObjectivesReportDetails properties by name: unmatched
                // columns are ignored and unmatched properties keep their defaults. Null request
                // values are sent as SQL NULL, and the Reports property feeds the @display
                // placeholder.
                objectivesReport.ObjectivesDetails = (await connection.QueryAsync<ObjectivesReportDetails>(sql, new
                {
                    engagementYear = objectivesReportRequest.EngagementYear,
                    engagementId = objectivesReportRequest.EngagementID,
                    sectionOrStatements = objectivesReportRequest.SectionOrStatements,
                    fromDate = objectivesReportRequest.FromDate,
                    toDate = objectivesReportRequest.ToDate,
                    display = objectivesReportRequest.Reports,
                    selectedValue = objectivesReportRequest.SelectedValue
                })).AsQueryable().ToList();
                return objectivesReport;
            }
        }
        public async Task<FindingDeficiencyReport> GetFindingDeficiencyReportData(FindingDeficiencyReportRequest findingDeficiencyReportRequest, bool returnFilterConditions = false)
        {
            string sql = string.Empty;
            using (SqlConnection connection = new SqlConnection(this.Configuration.GetSection("Default").Value))
            {
                FindingDeficiencyReport findingDeficiencyReport = new FindingDeficiencyReport();
                // This call passes five arguments and, unlike the objectives and requirements
                // queries, no engagement id, so rows are selected by year, the selected value, the
                // date range and the display choice.
                sql += "SELECT * FROM [dbo].fnGetFindingOrDeficiencyReportData(@engagementYear,@selectedValue,@fromDate,@toDate,@display)";
                // Each row is mapped by column name onto
                // GetFindingOrDeficiencyReportDataAndRevIsolation, and the list is empty when the
                // function returns no rows.
                findingDeficiencyReport.FindingOrDeficiencyDetails = (await connection.QueryAsync<GetFindingOrDeficiencyReportDataAndRevIsolation>(sql, new
                {
                    engagementYear = findingDeficiencyReportRequest.EngagementYear,
                    selectedValue = findingDeficiencyReportRequest.SelectedValue,
                    fromDate = findingDeficiencyReportRequest.FromDate,
                    toDate = findingDeficiencyReportRequest.ToDate,
                    display = findingDeficiencyReportRequest.Reports,
                })).AsQueryable().ToList();
                return findingDeficiencyReport;
            }
        }
        public async Task<RequirementsReport> GetRequirementReportData(RequirementsReportRequest requirementsReportRequest, bool returnFilterConditions = false)
        {
            string sql = string.Empty;
            using (SqlConnection connection = new SqlConnection(this.Configuration.GetSection("Default").Value))
            {
                RequirementsReport requirementsReport = new RequirementsReport();
                // Sixteen placeholders are built from two concatenated literals, and the comma
                // ending the first literal is what separates @requirementPopulationSetId from
                // @resources.
                sql += "SELECT * FROM [dbo].[fnGetRequirementsReportData](@engagementYear,@engagementId,@qualityComponent,@requirementResponseOwner,@requirementPopulationSetId," +
                    "@resources,@networkFirmName,@service,@requirementType,@bestPractice,@resourceType,@cycleId,@display,@fromDate,@toDate,@caseSensitive)";

                // Several parameter names differ from the request properties that fill them:
                // requirementResponseOwner takes RequirementResponsiveOwner,
                // requirementPopulationSetId takes StatusID, resources takes Resource and cycleId
                // takes Cycle. Renaming a placeholder without its matching property leaves that
                // placeholder unbound and makes the query fail.
                requirementsReport.RequirementsDetails = (await connection.QueryAsync<RequirementsReportDetails>(sql, new
                {

                    engagementYear = requirementsReportRequest.EngagementYear,
                    engagementId = requirementsReportRequest.EngagementID,
                    qualityComponent = requirementsReportRequest.QualityComponent,
                    requirementResponseOwner = requirementsReportRequest.RequirementResponsiveOwner,
                    requirementPopulationSetId = requirementsReportRequest.StatusID,
                    resources = requirementsReportRequest.Resource,
                    networkFirmName = requirementsReportRequest.NetworkFirmName,
                    service = requirementsReportRequest.Service,
                    requirementType = requirementsReportRequest.RequirementType,
                    bestPractice = requirementsReportRequest.BestPractice,
                    resourceType = requirementsReportRequest.ResourceType,
                    cycleId = requirementsReportRequest.Cycle,
                    display = requirementsReportRequest.Reports,
                    fromDate = requirementsReportRequest.FromDate,
                    toDate = requirementsReportRequest.ToDate,
                    caseSensitive = requirementsReportRequest.CaseSensitive
                })).AsQueryable().ToList();
                return requirementsReport;
            }
        }

        public async Task<TestStatusViewReport> GetTestStatusViewReportData(TestStatusViewReportRequest testStatusViewReportRequest, bool returnFilterConditions = false)
        {
            string sql = string.Empty;
            using (SqlConnection connection = new SqlConnection(this.Configuration.GetSection("Default").Value))
            {
                TestStatusViewReport testStatusViewReport = new TestStatusViewReport();
                // Seven positional arguments, ending with the case-sensitivity flag taken from the
                // request.
                sql += "SELECT * FROM [dbo].[fnGetTestStatusViewReportData](@engagementYear,@engagementId,@conclusion,@testStatusId,@testOwnerId,@qualityComponents, @caseSensitive)";

                // testStatusId is filled from StatusID and testOwnerId from TestOwnerID, so these
                // property names must stay paired with the placeholders above when either side
                // changes.
                testStatusViewReport.TestStatusViewDetails = (await connection.QueryAsync<TestStatusViewReportDetails>(sql, new
                {
                    engagementYear = testStatusViewReportRequest.EngagementYear,
                    engagementId = testStatusViewReportRequest.EngagementID,
                    conclusion = testStatusViewReportRequest.Conclusion,
                    testStatusId = testStatusViewReportRequest.StatusID,
                    testOwnerId = testStatusViewReportRequest.TestOwnerID,
                    qualityComponents = testStatusViewReportRequest.QualityComponents,
                    caseSensitive = testStatusViewReportRequest.CaseSensitive,
                })).AsQueryable().ToList();
                return testStatusViewReport;
            }
        }
    }
}
