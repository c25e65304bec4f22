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
    /// Process API Controller.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class ProcessController : ControllerBase
    {
        /// <summary>
        /// All Process actions delegate to this service, which must raise the exceptions that
        /// become 404 and 409 since no action checks results itself.
        /// </summary>
        private IProcessService _service;

        /// <summary>
        /// ProcessController constructor.
        /// </summary>
        /// <param name="service">ProcessService instance.</param>
        public ProcessController(IProcessService service)
        {
            // Stored without a null check; a missing registration surfaces on first use.
            _service = service;
        }

        #region GET

        /// <summary>
        /// Get Process by passing ID.
        /// </summary>
        /// <param name="id">The Guid object which is the Process ID</param>
        /// <response code="200">Success - Returns the the Process Object</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="404">NotFound</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response>   
        [MinimumRole(Roles.Reader)]
        [HttpGet]
        [Route("{id}")]
        [SwaggerOperation(OperationId = "GetProcess")]
        [ProducesResponseType(typeof(Process), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult<Process>> GetByID([FromRoute] Guid id)
        {
            // Ok is returned whatever the service gives back, so a missing Process must be
            // reported by the service throwing, not by a null here.
            var result = await _service.GetProcess(id);
            return Ok(result);
        }

        /// <summary>
        ///  Gets Process next available identifier.
        /// </summary>
        /// <param name="evaluationPeriodID">The Guid object which is the Evaluation Period.</param>
        /// <response code="201">ProcessID: The Process identifier for Process</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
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
            // Ok sends 200 even though 201 is the documented code, and the identifier is not
            // reserved, so concurrent callers may get the same one.
            var result = await _service.GetNextAvailableIdentifier(evaluationPeriodID);
            return Ok(result);
        }

        /// <summary>
        /// Get All Processes.
        /// </summary>
        /// <param name="evaluationPeriodID">The Guid object which is the Evaluation Period.</param>
        /// <response code="200">Success - Returns the list of Processes.</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response>  
        [MinimumRole(Roles.ReportReader)]
        [HttpGet]
        [Route("getall")]
        [SwaggerOperation(OperationId = "GetAll")]
        [ProducesResponseType(typeof(IEnumerable<Process>), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> GetAllProcesses(Guid evaluationPeriodID)
        {
            // The evaluation period is bound from the query string and becomes Guid.Empty if
            // absent; filtering on that value is left to the service.
            var result = await _service.GetAllProcesses(evaluationPeriodID);
            return Ok(result);
        }

        /// <summary>
        /// Get All Processes By Component(s).
        /// </summary>
        /// <param name="getAllProcessesByComponents">The GetAllProcessesByComponents Request Object.</param>
        /// <response code="200">Success - Returns the list of Processes.</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response>  
        [MinimumRole(Roles.ReportReader)]
        [HttpPost]
        [Route("GetAllProcessesByComponents")]
        [SwaggerOperation(OperationId = "GetAllProcessesByComponents")]
        [ProducesResponseType(typeof(IEnumerable<Process>), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult<IEnumerable<Process>>> GetAllProcessesByComponents(GetAllProcessesByComponents getAllProcessesByComponents)
        {
            // POST is used only to carry the component filter in the body; nothing is written, and
            // ReportReader is enough to call it.
            var result = await _service.GetAllProcessesByComponents(getAllProcessesByComponents);
            return Ok(result);
        }

        #endregion

        #region POST, PUT, DELETE

        /// <summary>
        /// Create a new Process.
        /// </summary>
        /// <param name="newProcess">The NewProcess Request Body.</param>
        /// <response code="201">Created new Process</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response>   
        [MinimumRole(Roles.ItemOwner)]
        [HttpPost]
        [SwaggerOperation(OperationId = "CreateProcess")]
        [ProducesResponseType(typeof(Process), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> Create([FromBody] NewProcess newProcess)
        {
            // The created Process is returned with a Location built from GetByID's route, so route
            // names there and the "ID" value here must stay in step.
            var result = await _service.CreateProcess(newProcess);
            return CreatedAtAction(nameof(GetByID), new { result.ID }, result);
        }

        /// <summary>
        /// Updates Process.
        /// </summary>
        /// <param name="updatedProcess">The Updated Process Body.</param>
        /// <response code="204">Success - Updated Process</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="409">Conflict - The document being updated has been modified before being sent to the server.</response>
        /// <response code="404">NotFound</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response> 
        [RequiredRole]
        [HttpPut]
        [SwaggerOperation(OperationId = "UpdateProcess")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> Update([FromBody] UpdateProcess updatedProcess)
        {
            // A stale version (409) or absent Process (404) reaches the client only as exceptions
            // from the service; normal return always means 204.
            await _service.UpdateProcess(updatedProcess);
            return NoContent();
        }

        /// <summary>
        /// Delete Process with the defined ID.
        /// </summary>
        /// <param name="id">The Guid object which is the Process ID.</param>
        /// <param name="softDelete">Delete Flag</param>
        /// <response code="204">Success - Deleted Process</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="404">NotFound</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response> 
        [RequiredRole]
        [HttpDelete]
        [SwaggerOperation(OperationId = "DeleteProcess")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("{id}/{softDelete}")]
        public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true)
        {
            // softDelete is part of the route template and therefore always supplied, so the
            // parameter default is never used by this route.
            await _service.DeleteProcess(id, softDelete);
            return NoContent();
        }

        /// <summary>
        /// Restore Process.
        /// </summary>
        /// <param name="id">The Guid object which is the Process ID.</param>
        /// <response code="204">Success - Restored Process</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="404">NotFound</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response> 
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpPut]
        [SwaggerOperation(OperationId = "RestoreProcess")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("restore/{id}")]
        public async Task<ActionResult> RestoreProcess([FromRoute] Guid id)
        {
            // Restore requires SystemAdministrator, a stricter role than the RequiredRole gate on delete.
            await _service.RestoreProcess(id);
            return NoContent();
        }

        #endregion
    }
}
