using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// Objective API Controller.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class ObjectiveController : ControllerBase
    {
        /// <summary>
        /// The service is the only dependency; every action forwards straight to it, so lookups,
        /// not-found handling and role checks beyond the attributes all live there.
        /// </summary>
        private IObjectiveService _service;

        /// <summary>
        /// ObjectiveController constructor.
        /// </summary>
        /// <param name="service">ObjectiveService instance.</param>
        public ObjectiveController(IObjectiveService service)
        {
            // The injected service is stored as given; no null check is made here, so a missing
            // registration fails on the first action call rather than at construction.
            _service = service;
        }

        #region GET

        /// <summary>
        /// Get Objective by passing ID.
        /// </summary>
        /// <param name="id">The Guid object which is the Objective ID</param>
        /// <response code="200">Success - Returns the the Objective Object</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="404">NotFound</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response> 
        [MinimumRole(Roles.Reader)]
        [HttpGet]
        [Route("{id}")]
        [SwaggerOperation(OperationId = "GetObjective")]
        [ProducesResponseType(typeof(Objective), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult<Objective>> GetByID([FromRoute] Guid id)
        {
            // The result is returned with 200 whatever it holds; any 404 has to come from the
            // service throwing, since nothing here tests for a missing Objective.
            var result = await _service.GetObjective(id);
            return Ok(result);
        }

        /// <summary>
        ///  Gets Objective next available identifier.
        /// </summary>
        /// <param name="evaluationPeriodID">The Guid object which is the Evaluation Period.</param>
        /// <response code="201">ObjectiveID: The next available identifier for Objective</response>
        /// <response code="400">Bad Request</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response>   
        [MinimumRole(Roles.ItemOwner)]
        [HttpGet]
        [Route("nextavailableidentifier")]
        [SwaggerOperation(OperationId = "GetNextAvailableIdentifier")]
        [ProducesResponseType(typeof(string), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            // Although the documented success code is 201, Ok always sends 200; clients should not
            // rely on 201 here.
            var result = await _service.GetNextAvailableIdentifier(evaluationPeriodID);
            // The identifier is only read, not reserved, so two callers asking before either
            // creates can receive the same value.
            return Ok(result);
        }

        /// <summary>
        ///  Get All Objectives.
        /// </summary>
        /// <param name="evaluationPeriodID">The Guid object which is the Evaluation Period.</param>
        /// <response code="200">Success - Returns the list of Objectives.</response>
        /// <response code="400">Bad Request</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response>   
        [MinimumRole(Roles.ReportReader)]
        [HttpGet]
        [Route("getall")]
        [SwaggerOperation(OperationId = "GetAll")]
        [ProducesResponseType(typeof(IEnumerable<Objective>), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> GetAllObjectives(Guid evaluationPeriodID)
        {
            // The evaluation period comes from the query string; if it is omitted it binds to
            // Guid.Empty, and what that returns is up to the service.
            var result = await _service.GetAllObjectives(evaluationPeriodID);
            return Ok(result);
        }

        /// <summary>
        /// Get All Objectives By Components.
        /// </summary>
        /// <param name="getAllObjectivesByComponents">The GetAllObjectivesByComponents Request Object.</param>
        /// <response code="200">Success - Returns the list of Objectives.</response>
        /// <response code="400">Bad Request</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response> 
        [MinimumRole(Roles.ReportReader)]
        [HttpPost]
        [Route("GetAllObjectivesByComponents")]
        [SwaggerOperation(OperationId = "GetAllObjectivesByComponents")]
        [ProducesResponseType(typeof(IEnumerable<Objective>), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> GetAllObjectivesByComponents(GetAllObjectivesByComponents getAllObjectivesByComponents)
        {
            // This is a read that uses POST so the component filter can travel in the request
            // body; it needs only the ReportReader role, like the plain list.
            var result = await _service.GetAllObjectivesByComponents(getAllObjectivesByComponents);
            return Ok(result);
        }

        #endregion

        #region POST, PUT, DELETE

        /// <summary>
        /// Create a new Objective.
        /// </summary>
        /// <param name="newObjective">The NewObjective object.</param>
        /// <response code="201">Created new Objective</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response>
        [MinimumRole(Roles.ItemOwner)]
        [HttpPost]
        [SwaggerOperation(OperationId = "CreateObjective")]
        [ProducesResponseType(typeof(Objective), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> Create([FromBody] NewObjective newObjective)
        {
            // CreatedAtAction builds the Location header from GetByID's route, so the route value
            // must be named to match its "id" parameter; the anonymous object passes result.ID
            // under the name "ID", which route matching accepts regardless of case.
            var result = await _service.CreateObjective(newObjective);
            // The 201 response carries both the new Objective and its Location, so the route
            // template on GetByID and this call must change together.
            return CreatedAtAction(nameof(GetByID), new { result.ID }, result);
        }

        /// <summary>
        /// Updates Objective.
        /// </summary>
        /// <param name="updatedObjective">The UpdateObjective object.</param>
        /// <response code="204">Success - Updated Objective</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="409">Conflict - The document being updated has been modified before being sent to the server.</response>
        /// <response code="404">NotFound</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response> 
        [RequiredRole]
        [HttpPut]
        [SwaggerOperation(OperationId = "UpdateObjective")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> Update([FromBody] UpdateObjective updatedObjective)
        {
            // Version conflicts (409) and not-found (404) are signalled only by exceptions from
            // the service; on return the update is taken as done and 204 is sent.
            await _service.UpdateObjective(updatedObjective);
            return NoContent();
        }

        /// <summary>
        /// Delete Objective with the defined ID.
        /// </summary>
        /// <param name="id">The Guid object which is the Objective ID</param>
        /// <param name="softDelete">Delete Flag</param>
        /// <response code="204">Success - Deleted Objective</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="404">NotFound</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response> 
        [RequiredRole]
        [HttpDelete]
        [SwaggerOperation(OperationId = "DeleteObjective")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("{id}/{softDelete}")]
        public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true)
        {
            // softDelete is a required route segment, so the default of true never applies through
            // this route; callers must always send true or false in the path.
            await _service.DeleteObjective(id, softDelete);
            return NoContent();
        }

        /// <summary>
        /// Restore Objective.
        /// </summary>
        /// <param name="id">The Guid object which is the Objective ID.</param>
        /// <response code="204">Success - Restored Objective</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="404">NotFound</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response> 
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpPut]
        [SwaggerOperation(OperationId = "RestoreObjective")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("restore/{id}")]
        public async Task<ActionResult> RestoreObjective([FromRoute] Guid id)
        {
            // Restoring needs the SystemAdministrator role, higher than deleting, which uses RequiredRole
            // instead of a minimum role.
            await _service.RestoreObjective(id);
            return NoContent();
        }


        #endregion
    }
}
