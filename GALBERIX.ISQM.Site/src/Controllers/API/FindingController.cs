/*
 * Exposes finding endpoints under api/Finding for reading, creating, updating, deleting and
 * restoring findings. It also serves the lookup lists and the owners and reviewers of an
 * evaluation period. Each action awaits exactly one IFindingService call and wraps its result in
 * an HTTP response. The class-level Authorize attribute requires an authenticated caller for every
 * action. Each action adds its own role attribute and the ModelValidationAttribute filter, which
 * ServiceFilter resolves from dependency injection.
 */
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers.API {
    /// <summary>
    /// The CRUD operations for findings and their lookup lists; all finding logic lives behind the service.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class FindingController : ControllerBase {
        /// <summary>
        /// Set only in the constructor, and every action of the instance uses it.
        /// </summary>
        private IFindingService _service;

        /// <summary>
        /// The service arrives through dependency injection.
        /// </summary>
        public FindingController(IFindingService service) {
            // ASP.NET Core creates controllers per request, so the container supplies the
            // registered IFindingService for each request.
            _service = service;
        }

        /// <summary>
        /// Gets a finding by its identifier
        /// </summary>
        /// <param name="id">Guid</param>
        [HttpGet("{id}")]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(200, Type = typeof(Finding))]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetFinding")]
        public async Task<ActionResult<Finding>> GetByID([FromRoute] Guid id) {
            // A non-GUID id fails binding, and ApiController answers 400 before the service is
            // called. The service result goes out unchanged with status 200.
            Finding result = await _service.GetFinding(id);

            return Ok(result);
        }

        /// <summary>
        /// Creates a new finding
        /// </summary>
        /// <param name="newFinding">NewFinding</param>
        [HttpPost]
        [MinimumRole(Roles.ItemOwner)]
        [ProducesResponseType(201, Type = typeof(Finding))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "CreateFinding")]
        public async Task<ActionResult> Create([FromBody] NewFinding newFinding) {
            // NewFinding is read from the JSON body, and ApiController returns 400 before this
            // line when the model state is invalid.
            Finding result = await _service.CreateFinding(newFinding);

            // Answers 201 with the created finding as body and a Location header built from
            // GetByID's route and the new ID, for example api/Finding/{ID}.
            return CreatedAtAction(nameof(GetByID), new { id = result.ID }, result);
        }

        /// <summary>
        /// Updates a finding, identified inside the body
        /// </summary>
        /// <param name="updatedFinding">UpdateFinding</param>
        [HttpPut]
        [RequiredRole]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UpdateFinding")]
        public async Task<ActionResult> Update([FromBody] UpdateFinding updatedFinding) {
            // The finding's ID travels inside UpdateFinding, so the route has no ID segment.
            await _service.UpdateFinding(updatedFinding);

            return NoContent();
        }

        /// <summary>
        /// Deletes a finding, softly or for good
        /// </summary>
        /// <param name="id">Guid</param>
        /// <param name="softDelete">bool</param>
        [HttpDelete("{id}/{softDelete}")]
        [RequiredRole]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeleteFinding")]
        public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true) {
            // Both route segments are required, for example DELETE api/Finding/{id}/false. The
            // true default therefore only matters when the method is called from code, and the
            // flag goes to the service as given.
            await _service.DeleteFinding(id, softDelete);

            // 204 is returned only after the service call completes, and an exception from the
            // service skips it.
            return NoContent();
        }

        /// <summary>
        /// Restores a soft-deleted finding
        /// </summary>
        /// <param name="id">Guid</param>
        [HttpPut("restore/{id}")]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "RestoreFinding")]
        public async Task<ActionResult> RestoreFinding([FromRoute] Guid id) {
            // Uses PUT on api/Finding/restore/{id}, so it does not clash with Update's bare PUT
            // route.
            await _service.RestoreFinding(id);

            return NoContent();
        }

        /// <summary>
        /// Gets the next available identifier for a finding in the evaluation period
        /// </summary>
        /// <param name="evaluationPeriodID">Guid</param>
        [HttpGet("nextavailableidentifier")]
        [MinimumRole(Roles.ItemOwner)]
        [ProducesResponseType(201, Type = typeof(string))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetNextAvailableIdentifier")]
        public async Task<ActionResult> GetNextAvailableIdentifier(Guid evaluationPeriodID) {
            // evaluationPeriodID has no route segment, so it binds from the query string, as in
            // api/Finding/nextavailableidentifier?evaluationPeriodID=... The literal segment is
            // matched ahead of GetByID's {id} route.
            string result = await _service.GetNextAvailableIdentifier(evaluationPeriodID);

            return Ok(result);
        }

        /// <summary>
        /// Gets all findings of the evaluation period
        /// </summary>
        /// <param name="evaluationPeriodID">Guid</param>
        [HttpGet("getall")]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Finding>))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAll")]
        public async Task<ActionResult> GetAllFindings(Guid evaluationPeriodID) {
            // Also bound from the query string, and the literal getall segment wins over {id} in
            // routing.
            IEnumerable<Finding> result = await _service.GetAllFindings(evaluationPeriodID);

            return Ok(result);
        }

        /// <summary>
        /// Gets all findings of a component
        /// </summary>
        /// <param name="componentID">Guid</param>
        [HttpGet("GetAllComponentFindings/{componentID}")]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Finding>))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllComponentFindings")]
        public async Task<ActionResult> GetAllComponentFindings([FromRoute] Guid componentID) {
            // componentID comes from the route instead, as in
            // api/Finding/GetAllComponentFindings/{componentID}.
            IEnumerable<Finding> result = await _service.GetAllComponentFindings(componentID);

            return Ok(result);
        }

        /// <summary>
        /// Gets the finding status types
        /// </summary>
        [HttpGet("StatusTypes")]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(200, Type = typeof(IEnumerable<FindingStatus>))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetFindingStatusTypes")]
        public async Task<ActionResult<IEnumerable<FindingStatus>>> GetStatusTypes() {
            // The lookup actions take no parameters, and each of the four returns the service's
            // list with status 200.
            IEnumerable<FindingStatus> result = await _service.GetStatusTypes();

            return Ok(result);
        }

        /// <summary>
        /// Gets the finding nature types
        /// </summary>
        [HttpGet("NatureTypes")]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(200, Type = typeof(IEnumerable<FindingNature>))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetFindingNatureTypes")]
        public async Task<ActionResult<IEnumerable<FindingNature>>> GetNatureTypes() {
            IEnumerable<FindingNature> result = await _service.GetNatureTypes();

            return Ok(result);
        }

        /// <summary>
        /// Gets the finding evaluation types
        /// </summary>
        [HttpGet("EvaluationTypes")]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(200, Type = typeof(IEnumerable<FindingEvaluation>))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetFindingEvaluationTypes")]
        public async Task<ActionResult<IEnumerable<FindingEvaluation>>> GetEvaluationTypes() {
            // The typed ActionResult lets Swagger describe the FindingEvaluation list, as with the
            // other three lookups.
            IEnumerable<FindingEvaluation> result = await _service.GetEvaluationTypes();

            return Ok(result);
        }

        /// <summary>
        /// Gets the finding deficiency types
        /// </summary>
        [HttpGet("DeficiencyTypes")]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(200, Type = typeof(IEnumerable<FindingDeficiencyType>))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetFindingDeficiencyTypes")]
        public async Task<ActionResult<IEnumerable<FindingDeficiencyType>>> GetDeficiencyTypes() {
            IEnumerable<FindingDeficiencyType> result = await _service.GetDeficiencyTypes();

            return Ok(result);
        }

        /// <summary>
        /// Gets the owners and reviewers of the evaluation period's findings
        /// </summary>
        /// <param name="evaluationPeriodID">Guid</param>
        [HttpGet("GetAllFindingOwnersAndReviewers/{evaluationPeriodID}")]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Owner>))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllFindingOwnersAndReviewers")]
        public async Task<ActionResult<IEnumerable<Owner>>> GetAllFindingOwnersAndReviewers([FromRoute] Guid evaluationPeriodID) {
            // Scoped by the evaluation period in the route. Owners and reviewers come back
            // together as one list of Owner records.
            IEnumerable<Owner> result = await _service.GetAllFindingOwnersAndReviewers(evaluationPeriodID);

            return Ok(result);
        }
    }
}
