/*
 * Serves report data over HTTP under api/Report. Seven POST actions each take one request object
 * from the body, run ModelValidationAttribute through ServiceFilter, carry
 * MinimumRole(Roles.ReportReader), and await a single matching IReportService method whose result
 * goes back through Ok. GetAllReports is a GET that answers directly without calling the service.
 * The injected service is the only state the actions share, and no action depends on another
 * having run first.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Net;
using System.Threading.Tasks;
using GALBERIX.ISQM.Domain.Report;
using Swashbuckle.AspNetCore.Annotations;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Site.Attributes;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Domain;
using Microsoft.AspNetCore.Authorization;
using GALBERIX.ISQM.Core;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// Authorize requires an authenticated user before any action runs. ApiController infers
    /// FromBody for the complex request parameters below and rejects invalid model state with an
    /// automatic 400 response.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]

    [Produces("application/json")]
    public class ReportController : ControllerBase
    {
        /// <summary>
        /// Set once in the constructor and never reassigned. Each POST action awaits exactly one
        /// method on it.
        /// </summary>
        private IReportService _service;

        /// <summary>
        /// The container supplies the service, so IReportService must be registered or activation
        /// of this controller fails.
        /// </summary>
        public ReportController(IReportService service)
        {
            _service = service;
        }

        /// <summary>
        /// The class route plus this route gives GET api/Report/GetAllReports. The SwaggerOperation
        /// id names the operation in the generated OpenAPI document.
        /// </summary>
        [HttpGet]
        [SwaggerOperation(OperationId = "GetAllReports")]
        [Route("GetAllReports")]
        // You must be at least a ReportReader to get the reports
        [MinimumRole(Roles.ReportReader)]
        public async Task<IActionResult> GetAllReports()
        {
            return Ok("Excelsior");
        }

        /// <summary>
        /// Route resolves to POST api/Report/ObjectivesReport. ServiceFilter resolves
        /// ModelValidationAttribute from the container per request, so that type must be registered
        /// as a service or the request fails when the filter is created.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(TestData), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "ObjectivesReport")]
        [Route("ObjectivesReport")]
        // You must be at least a ReportReader to get this report
        [MinimumRole(Roles.ReportReader)]
        public async Task<ActionResult<ObjectivesReport>> ObjectivesReport(ObjectivesReportRequest objectivesReportRequest)
        {

            // Exceptions thrown by the service are not caught here, so they propagate out of the
            // action.
            var result = await this._service.GetObjectivesReportData(objectivesReportRequest);

            // Ok wraps the result in a 200 response serialized as JSON, as Produces declares. With
            // the default formatters, a null result is sent as 204 instead.
            return Ok(result);
        }

        /// <summary>
        /// Uses the same validate, authorize and delegate pipeline as ObjectivesReport, at POST
        /// api/Report/FindingDeficiencyReport.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(ComponentData), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "FindingDeficiencyReport")]
        [Route("FindingDeficiencyReport")]
        // You must be at least a ReportReader to get this report
        [MinimumRole(Roles.ReportReader)]
        public async Task<ActionResult<FindingDeficiencyReport>> FindingDeficiencyReport(FindingDeficiencyReportRequest findingDeficiencyReportRequest)
        {

            // The request reaches the service only after model validation has passed, and the
            // service result is returned unchanged.
            var result = await this._service.GetFindingDeficiencyReportData(findingDeficiencyReportRequest);

            return Ok(result);
        }

        /// <summary>
        /// Maps POST api/Report/RequirementReport. The URL comes from the Route string, so renaming
        /// the method leaves it unchanged, but renaming the route breaks existing callers.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(RequirementsReport), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "RequirementReport")]
        [Route("RequirementReport")]
        // You must be at least a ReportReader to get this report
        [MinimumRole(Roles.ReportReader)]
        public async Task<ActionResult<RequirementsReport>> RequirementReport(RequirementsReportRequest requirementsReportRequest)
        {
            var result = await this._service.GetRequirementReportData(requirementsReportRequest);

            return Ok(result);
        }

        /// <summary>
        /// Maps POST api/Report/TestStatusViewReport, validated and role-gated like the other
        /// report actions.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(TestStatusViewReport), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "TestStatusViewReport")]
        [Route("TestStatusViewReport")]
        // You must be at least a ReportReader to get this report
        [MinimumRole(Roles.ReportReader)]
        public async Task<ActionResult<TestStatusViewReport>> TestStatusViewReport(TestStatusViewReportRequest testStatusViewReportRequest)
        {
            var result = await this._service.GetTestStatusViewReportData(testStatusViewReportRequest);

            return Ok(result);
        }

        /// <summary>
        /// Maps POST api/Report/RiskResponseMatrixData. The route and Swagger id carry the Data
        /// suffix, while the returned type is RiskResponseMatrix.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(RiskResponseMatrix), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "RiskResponseMatrixData")]
        [Route("RiskResponseMatrixData")]
        // You must be at least a ReportReader to get this report
        [MinimumRole(Roles.ReportReader)]
        public async Task<ActionResult<RiskResponseMatrix>> RiskResponseMatrixData(RiskResponseMatrixRequest riskResponseMatrixRequest)
        {

            var result = await this._service.GetRiskResponseMatrixData(riskResponseMatrixRequest);

            return Ok(result);
        }

        /// <summary>
        /// Maps POST api/Report/RiskHeatMapData, following the same validate, authorize and
        /// delegate sequence.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(RiskHeatMapReport), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "RiskHeatMapData")]
        [Route("RiskHeatMapData")]
        // You must be at least a ReportReader to get this report
        [MinimumRole(Roles.ReportReader)]
        public async Task<ActionResult<RiskHeatMapReport>> RiskHeatMapData(RiskHeatMapReportRequest riskHeatMapReportRequest)
        {

            var result = await this._service.GetRiskHeatMapData(riskHeatMapReportRequest);

            return Ok(result);
        }

        /// <summary>
        /// Maps POST api/Report/ResponseReport. The body is bound to ResponseReportRequest and
        /// passed on without changes.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(ResponseReport), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "ResponseReport")]
        [Route("ResponseReport")]
        // You must be at least a ReportReader to get this report
        [MinimumRole(Roles.ReportReader)]
        public async Task<ActionResult<RiskHeatMapReport>> ResponseReport(ResponseReportRequest responseReportRequest)
        {

            // Whatever GetResponseReportData returns is handed to Ok as it is, and the action does
            // no mapping or filtering of its own.
            var result = await this._service.GetResponseReportData(responseReportRequest);

            return Ok(result);
        }
    }
}
