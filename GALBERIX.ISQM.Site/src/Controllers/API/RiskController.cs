/*
 * Exposes risk records over HTTP under api/Risk with the same set of actions as the response
 * controller: get by Guid, create, update, delete with a soft-delete flag, restore, next free
 * identifier and list for an evaluation period. Each action awaits a single IRiskService call and
 * maps it to a status code, so all data rules and not-found handling sit behind that interface.
 * Authentication, per-action role attributes and the model validation filter apply to every
 * action.
 */
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using GALBERIX.ISQM.Site.Controllers.API;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers.API {
    /// <summary>
    /// Invalid or unbindable input is answered with 400 before an action runs, and parameters
    /// without a source attribute bind from the query string.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class RiskController : ControllerBase {
        /// <summary>
        /// Assigned only in the constructor from dependency injection and only read afterwards.
        /// </summary>
        private IRiskService _service;

        public RiskController(IRiskService service) {
            _service = service;
        }

        #region ~/Risks
        #region HttpGets
        /// <summary>
        /// This API is making a call to get a risk by its identifier
        /// </summary>
        /// <param name="id">Guid</param>
        /// <returns></returns>
        [HttpGet("{id}")]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(200, Type = typeof(Risk))]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetRisk")]
        public async Task<ActionResult<Risk>> GetByID([FromRoute] Guid id) {
            // The service result goes straight to Ok with no null check, so the declared 404 is
            // not produced by this method itself.
            Risk result = await _service.GetRisk(id);

            return Ok(result);
        }
        #endregion

        #region HttpPosts
        /// <summary>
        /// This API is making a call to create a new risk
        /// </summary>
        /// <param name="newRisk"></param>
        /// <returns>ActionResult of Risk</returns>
        [HttpPost]
        [MinimumRole(Roles.ItemOwner)]
        [ProducesResponseType(201, Type = typeof(Risk))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "CreateRisk")]
        public async Task<ActionResult> Create([FromBody] NewRisk newRisk) {
            Risk result = await _service.CreateRisk(newRisk);

            // Answers 201 whose Location header points at GetByID for the new ID, for example
            // api/Risk/{new ID}; result.ID is read, so a null result from the service would fail
            // here.
            return CreatedAtAction(nameof(GetByID), new { id = result.ID }, result);
        }
        #endregion

        #region HttpPuts
        /// <summary>
        /// This API is making a call to update a risk
        /// </summary>
        /// <param name="updatedRisk">UpdateRisk</param>
        /// <returns>ActionResult</returns>
        [HttpPut]
        [RequiredRole]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UpdateRisk")]
        public async Task<ActionResult> Update([FromBody] UpdateRisk updatedRisk) {
            // The risk to change is identified inside the body; on success the client gets an
            // empty 204.
            await _service.UpdateRisk(updatedRisk);

            return NoContent();
        }
        #endregion

        #region HttpDeletes
        /// <summary>
        /// This API is making a call to delete a risk
        /// </summary>
        /// <param name="id">Guid</param>
        /// <param name="softDelete">bool</param>
        /// <returns>ActionResult</returns>
        [HttpDelete("{id}/{softDelete}")]
        [RequiredRole]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeleteRisk")]
        public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true) {
            // The route requires both segments, for example DELETE api/Risk/{id}/true; a segment
            // that is not a bool fails binding and returns 400.
            await _service.DeleteRisk(id, softDelete);

            return NoContent();
        }
        #endregion

        #region HttpPuts
        /// <summary>
        /// The literal restore segment separates this PUT from the template-less update PUT.
        /// </summary>
        [HttpPut("restore/{id}")]
        [RequiredRole]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "RestoreRisk")]
        public async Task<ActionResult> RestoreRisk([FromRoute] Guid id) {
            await _service.RestoreRisk(id);

            return NoContent();
        }
        #endregion

        /// <summary>
        /// calls the service to get the next available identifier for a risk.
        /// </summary>
        /// <param name="evaluationPeriodID">GUID</param>
        /// <returns></returns>
        [HttpGet]
        [Route("nextavailableidentifier")]
        [MinimumRole(Roles.ItemOwner)]
        [ProducesResponseType(201, Type = typeof(string))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetNextAvailableIdentifier")]
        public async Task<ActionResult> GetNextAvailableIdentifier(Guid evaluationPeriodID) {
            // evaluationPeriodID binds from the query string, for example
            // api/Risk/nextavailableidentifier?evaluationPeriodID={guid}.
            string result = await _service.GetNextAvailableIdentifier(evaluationPeriodID);

            return Ok(result);
        }

        /// <summary>
        /// This API is making a call to get all risks associated with the evaluation period
        /// </summary>
        /// <param name="evaluationPeriodID">Guid</param>
        /// <returns></returns>
        [HttpGet]
        [Route("getall")]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Risk>))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAll")]
        public async Task<ActionResult> GetAllRisks(Guid evaluationPeriodID) {
            // The literal getall segment outranks the unconstrained {id} template, so
            // api/Risk/getall reaches this action, not GetByID.
            IEnumerable<Risk> result = await _service.GetAllRisks(evaluationPeriodID);

            return Ok(result);
        }
        #endregion
    }
}
