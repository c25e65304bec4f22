/*
 * Exposes an authorized HTTP API under the route prefix api/Export, where every action asks the
 * injected export service to build one file and streams that file back as a download. Each action
 * follows the same path: attribute filters run first (role check and model validation), the action
 * calls one synchronous service method with its route, query or body input, and the resulting
 * ExternalFile is turned into a file response. The controller holds no state beyond the service
 * reference, so requests do not depend on one another or on call order. Only
 * EvaluationPeriodContent needs the system administrator role; every other action needs the report
 * reader role.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Domain.Report;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Swashbuckle.AspNetCore.Annotations;

namespace GALBERIX.ISQM.Site.Controllers.API {
  /// <summary>
  /// API Controller for the Export icons <see cref="ControllerBase" />
  /// </summary>
  [Authorize]
  [ApiController]
  [Route("api/[controller]")]
  [Produces("application/json")]
  public class ExportController : ControllerBase {
    /// <summary>
    /// Sole dependency and the only state of the controller; every action delegates its work here,
    /// and readonly keeps it fixed after construction.
    /// </summary>
    private readonly IExportService _service;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="ExportService">Manages Routing</param>
    public ExportController(IExportService ExportService) {
      // Supplied by dependency injection; there is no null check, so a missing service would only
      // show up when an action first dereferences it.
      _service = ExportService;
    }

    /// <summary>
    /// Gets the content for the Evaluation Period
    /// </summary>
    /// <param name="evaluationPeriodID">Unique ID for the Evaluation Period</param>
    /// <param name="itemsToExport">The list of requested items to export</param>
    /// <returns>Execution Status</returns>
    [HttpPost]
    [MinimumRole(Roles.SystemAdministrator)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ServiceFilter(typeof(ModelValidationAttribute))]
    [SwaggerOperation(OperationId = "EvaluationPeriodContent")]
    [Route("EvaluationPeriodContent")]
    public async Task<ActionResult<ExternalFile>> EvaluationPeriodContent(Guid evaluationPeriodID,
      IEnumerable<ItemTypeEnum> itemsToExport) {
      // Passes both the period ID and the requested item types through unchanged, so which items
      // end up in the export is decided entirely by the service.
      ExternalFile exportFile = _service.EvaluationPeriodContent(evaluationPeriodID, itemsToExport);

      // File(content, contentType, name) builds a file result; because a download name is given,
      // ASP.NET Core adds a Content-Disposition attachment header so the browser saves the file as
      // exportFile.Name.
      return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
    }

    /// <summary>
    /// Export Report
    /// </summary>
    /// <param name="evaluationPeriodID">Unique ID for the Evaluation Period</param>
    /// <returns>Execution Status</returns>
    [HttpGet]
    [MinimumRole(Roles.ReportReader)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ServiceFilter(typeof(ModelValidationAttribute))]
    [SwaggerOperation(OperationId = "ObjectivesWithoutRisks")]
    [Route("ObjectivesWithoutRisks")]
    public async Task<ActionResult<ExternalFile>> ObjectivesWithoutRisks(Guid evaluationPeriodID) {
      // The class route and the action route combine, so this action answers GET
      // api/Export/ObjectivesWithoutRisks with the period ID taken from the request.
      ExternalFile exportFile = _service.ObjectivesWithoutRisks(evaluationPeriodID);

      // The content type comes from the service, so the response format follows whatever file the
      // service produced rather than the Produces attribute on the class.
      return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
    }

    /// <summary>
    /// Export Report
    /// </summary>
    /// <param name="evaluationPeriodID">Unique ID for the Evaluation Period</param>
    /// <returns>Execution Status</returns>
    [HttpGet]
    [MinimumRole(Roles.ReportReader)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ServiceFilter(typeof(ModelValidationAttribute))]
    [SwaggerOperation(OperationId = "RequirementsWithoutResponses")]
    [Route("RequirementsWithoutResponses")]
    public async Task<ActionResult<ExternalFile>> RequirementsWithoutResponses(Guid evaluationPeriodID) {
      // Same pattern as the other per-period reports: only the evaluation period ID is sent, and
      // the service chooses the rows and the file name.
      ExternalFile exportFile = _service.RequirementsWithoutResponses(evaluationPeriodID);

      // If the service returned null, reading exportFile.Content would throw
      // NullReferenceException here and no file would be sent.
      return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
    }

    /// <summary>
    /// Export Report
    /// </summary>
    /// <param name="evaluationPeriodID">Unique ID for the Evaluation Period</param>
    /// <returns>Execution Status</returns>
    [HttpGet]
    [MinimumRole(Roles.ReportReader)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ServiceFilter(typeof(ModelValidationAttribute))]
    [SwaggerOperation(OperationId = "RisksWithoutResponses")]
    [Route("RisksWithoutResponses")]
    public async Task<ActionResult<ExternalFile>> RisksWithoutResponses(Guid evaluationPeriodID) {
      // Reachable with the report reader role, which MinimumRole checks before this line runs; an
      // ID in the wrong format is left to model binding and the validation filter.
      ExternalFile exportFile = _service.RisksWithoutResponses(evaluationPeriodID);

      // Response headers and body come from the ExternalFile fields only, so changing the file
      // name or type means changing the service, not this action.
      return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
    }

    /// <summary>
    /// Export Report
    /// </summary>
    /// <param name="evaluationPeriodID">Unique ID for the Evaluation Period</param>
    /// <returns>Execution Status</returns>
    [HttpGet]
    [MinimumRole(Roles.ReportReader)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ServiceFilter(typeof(ModelValidationAttribute))]
    [SwaggerOperation(OperationId = "ResponsesWithoutRisks")]
    [Route("ResponsesWithoutRisks")]
    public async Task<ActionResult<ExternalFile>> ResponsesWithoutRisks(Guid evaluationPeriodID) {
      // Served at GET api/Export/ResponsesWithoutRisks and takes the same single period ID as the
      // other GET reports.
      ExternalFile exportFile = _service.ResponsesWithoutRisks(evaluationPeriodID);

      // Any exception thrown while the service builds the file propagates out of the action before
      // this result is created.
      return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
    }

    /// <summary>
    /// Export Report
    /// </summary>
    /// <param name="evaluationPeriodID">Unique ID for the Evaluation Period</param>
    /// <returns>Execution Status</returns>
    [HttpGet]
    [MinimumRole(Roles.ReportReader)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ServiceFilter(typeof(ModelValidationAttribute))]
    [SwaggerOperation(OperationId = "ResponsesWithoutTests")]
    [Route("ResponsesWithoutTests")]
    public async Task<ActionResult<ExternalFile>> ResponsesWithoutTests(Guid evaluationPeriodID) {
      // Delegates straight to the matching service method; the controller applies no filtering or
      // paging of its own.
      ExternalFile exportFile = _service.ResponsesWithoutTests(evaluationPeriodID);

      // The file result holds the service output as given, with name and type passed along without
      // change.
      return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
    }

    /// <summary>
    /// Export Report
    /// </summary>
    /// <param name="requirementsReportRequest">Requirements Report Model</param>
    /// <returns>Execution Status</returns>
    [HttpPost]
    [MinimumRole(Roles.ReportReader)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ServiceFilter(typeof(ModelValidationAttribute))]
    [SwaggerOperation(OperationId = "RequirementReport")]
    [Route("RequirementReport")]
    public async Task<ActionResult<ExternalFile>> RequirementReport(RequirementsReportRequest requirementsReportRequest) {
      // POST action whose whole filter set arrives as one request model, which the controller
      // passes on without reading any of its fields.
      ExternalFile exportFile = _service.RequirementReport(requirementsReportRequest);

      // Returns the generated requirement report as a named attachment.
      return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
    }

    /// <summary>
    /// Test Status View Report
    /// </summary>
    /// <param name="testStatusViewReportRequest">TestStatusViewReport Model</param>
    /// <returns>Execution Status</returns>
    [HttpPost]
    [MinimumRole(Roles.ReportReader)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ServiceFilter(typeof(ModelValidationAttribute))]
    [SwaggerOperation(OperationId = "TestStatusViewReport")]
    [Route("TestStatusViewReport")]
    public async Task<ActionResult<ExternalFile>> TestStatusViewReport(TestStatusViewReportRequest testStatusViewReportRequest) {
      // The request model reaches the service only after the ModelValidationAttribute filter,
      // resolved from the dependency injection container by ServiceFilter, has run.
      ExternalFile exportFile = _service.TestStatusViewReport(testStatusViewReportRequest);

      // Named attachment built from the service output, like every other action here.
      return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
    }

    /// <summary>
    /// Objectives Report
    /// </summary>
    /// <param name="objectivesReportRequest">ObjectivesReport Model</param>
    /// <returns>Execution Status</returns>
    [HttpPost]
    [MinimumRole(Roles.ReportReader)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ServiceFilter(typeof(ModelValidationAttribute))]
    [SwaggerOperation(OperationId = "ObjectivesReport")]
    [Route("ObjectivesReport")]
    public async Task<ActionResult<ExternalFile>> ObjectivesReport(ObjectivesReportRequest objectivesReportRequest) {
      // Another POST report that takes a request model; all of its report parameters are
      // interpreted by the service.
      ExternalFile exportFile = _service.ObjectivesReport(objectivesReportRequest);

      // Download name and content type come straight from the returned ExternalFile.
      return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
    }

    /// <summary>
    /// Finding Deficiency Report
    /// </summary>
    /// <param name="findingDeficiencyReportRequest">FindingDeficiencyReport Model</param>
    /// <returns>Execution Status</returns>
    [HttpPost]
    [MinimumRole(Roles.ReportReader)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ServiceFilter(typeof(ModelValidationAttribute))]
    [SwaggerOperation(OperationId = "FindingDeficiencyReport")]
    [Route("FindingDeficiencyReport")]
    public async Task<ActionResult<ExternalFile>> FindingDeficiencyReport(FindingDeficiencyReportRequest findingDeficiencyReportRequest) {
      // The finding and deficiency request is forwarded as is, so any rules about which fields are
      // required live in the model validation filter or the service.
      ExternalFile exportFile = _service.FindingDeficiencyReport(findingDeficiencyReportRequest);

      // Wraps the generated bytes in a file result so that the client receives a download.
      return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
    }

    /// <summary>
    /// Export Report
    /// </summary>
    /// <param name="riskHeatMapReportRequest">Risk Heat Map Report request</param>
    /// <returns>Execution Status</returns>
    [HttpPost]
    [MinimumRole(Roles.ReportReader)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ServiceFilter(typeof(ModelValidationAttribute))]
    [SwaggerOperation(OperationId = "RiskHeatMapReport")]
    [Route("RiskHeatMapReport")]
    public async Task<ActionResult<ExternalFile>> RiskHeatMapReport(RiskHeatMapReportRequest riskHeatMapReportRequest) {
      // Even the heat map comes back as a file, since this action only ever returns the service's
      // ExternalFile.
      ExternalFile exportFile = _service.RiskHeatMapReport(riskHeatMapReportRequest);

      // No transformation of the content happens here; the bytes are sent exactly as the service
      // built them.
      return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
    }

    /// <summary>
    /// Export Report
    /// </summary>
    /// <returns>Execution Status</returns>
    [HttpGet]
    [MinimumRole(Roles.ReportReader)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ServiceFilter(typeof(ModelValidationAttribute))]
    [SwaggerOperation(OperationId = "AllApplicationPermissions")]
    [Route("AllApplicationPermissions")]
    public async Task<ActionResult<ExternalFile>> AllApplicationPermissions() {
      // Takes no input at all: GET api/Export/AllApplicationPermissions returns one file
      // describing permissions across the application, and it still needs only the report reader
      // role.
      ExternalFile exportFile = _service.AllApplicationPermissions();

      // Same file response shape as the other exports, so clients can handle every endpoint the
      // same way.
      return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
    }

    /// <summary>
    /// Response Report
    /// </summary>
    /// <param name="responseReportRequest">responseReportRequest Model</param>
    /// <returns>Execution Status</returns>
    [HttpPost]
    [MinimumRole(Roles.ReportReader)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ServiceFilter(typeof(ModelValidationAttribute))]
    [SwaggerOperation(OperationId = "ResponseReport")]
    [Route("ResponseReport")]
    public async Task<ActionResult<ExternalFile>> ResponseReport(ResponseReportRequest responseReportRequest) {
      // Last POST report: the response report request goes straight to the service, which builds
      // the file.
      ExternalFile exportFile = _service.ResponseReport(responseReportRequest);

      // Returns the response report as a downloadable attachment named by the service.
      return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
    }
  }
}
