/*
 * Exposes response records over HTTP under api/Response: get one by Guid, create, update, delete
 * with a soft-delete flag, restore, list all for an evaluation period, get the next free
 * identifier for a period, and read three lookup lists. Each action awaits one call on the
 * injected IResponseService with its bound input and wraps the result in a status code, so lookup,
 * persistence and not-found handling all sit behind that interface. Requests must be authenticated
 * and go through the role attribute on each action and the model validation filter resolved from
 * dependency injection.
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
    /// With ApiController, input that fails binding or validation is answered with 400 before the
    /// action body runs, and simple parameters without a source attribute, such as
    /// evaluationPeriodID below, bind from the query string.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class ResponseController : ControllerBase {
        /// <summary>
        /// Set once by the constructor from dependency injection and only read after that; no other
        /// state is shared between actions.
        /// </summary>
        private IResponseService _service;

        public ResponseController(IResponseService service) {
            _service = service;
        }

        #region ~/Responses
        #region HttpGets
        /// <summary>
        /// This API is making a call to get a response by its identifier
        /// </summary>
        /// <param name="id">Guid</param>
        /// <returns></returns>
        [HttpGet("{id}")]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(200, Type = typeof(Response))]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetResponse")]
        public async Task<ActionResult<Response>> GetByID([FromRoute] Guid id) {
            // There is no null check here: whatever the service returns goes to Ok, so this method
            // never produces the declared 404 itself.
            Response result = await _service.GetResponse(id);

            return Ok(result);
        }
        #endregion

        #region HttpPosts
        /// <summary>
        /// This API is making a call to create a new response
        /// </summary>
        /// <param name="newResponse"></param>
        /// <returns>ActionResult of Response</returns>
        [HttpPost]
        [MinimumRole(Roles.ItemOwner)]
        [ProducesResponseType(201, Type = typeof(Response))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "CreateResponse")]
        public async Task<ActionResult> Create([FromBody] NewResponse newResponse) {
            Response result = await _service.CreateResponse(newResponse);

            // Answers 201 with a Location header built from the GetByID route and the new ID, for
            // example api/Response/{new ID}, and the created response as the body; result.ID is
            // read, so the service must return a non-null result.
            return CreatedAtAction(nameof(GetByID), new { id = result.ID }, result);
        }
        #endregion

        #region HttpPuts
        /// <summary>
        /// This API is making a call to update a response
        /// </summary>
        /// <param name="updatedResponse">UpdateResponse</param>
        /// <returns>ActionResult</returns>
        [HttpPut]
        [RequiredRole]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UpdateResponse")]
        public async Task<ActionResult> Update([FromBody] UpdateResponse updatedResponse) {
            // The record to change is identified inside the body, not by the route; on success the
            // client gets an empty 204, and any 404 or 409 can only arise outside this method.
            await _service.UpdateResponse(updatedResponse);

            return NoContent();
        }
        #endregion

        #region HttpDeletes
        /// <summary>
        /// This API is making a call to delete a response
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
        [SwaggerOperation(OperationId = "DeleteResponse")]
        public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true) {
            // Both segments are required by the route, for example DELETE api/Response/{id}/false
            // passes false to the service; a segment that is not a valid bool fails binding and is
            // answered with 400.
            await _service.DeleteResponse(id, softDelete);

            return NoContent();
        }
        #endregion

        #region HttpPuts
        /// <summary>
        /// The literal restore segment keeps this PUT apart from the template-less PUT used by
        /// Update.
        /// </summary>
        [HttpPut("restore/{id}")]
        [RequiredRole]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "RestoreResponse")]
        public async Task<ActionResult> RestoreResponse([FromRoute] Guid id) {
            await _service.RestoreResponse(id);

            return NoContent();
        }
        #endregion

        /// <summary>
        /// calls the service to get the next available identifier for a response.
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
            // evaluationPeriodID comes from the query string, for example GET
            // api/Response/nextavailableidentifier?evaluationPeriodID={guid}, and the identifier
            // string is returned in an Ok result.
            string result = await _service.GetNextAvailableIdentifier(evaluationPeriodID);

            return Ok(result);
        }

        /// <summary>
        /// This API is making a call to get all responses associated with the evaluation period
        /// </summary>
        /// <param name="evaluationPeriodID">Guid</param>
        /// <returns></returns>
        [HttpGet]
        [Route("getall")]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Response>))]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAll")]
        public async Task<ActionResult> GetAllResponses(Guid evaluationPeriodID) {
            // Attribute routing ranks the literal getall segment above the unconstrained {id}
            // template, so GET api/Response/getall reaches this action, not GetByID.
            IEnumerable<Response> result = await _service.GetAllResponses(evaluationPeriodID);

            return Ok(result);
        }

        #region Lookups
        /// <summary>
        /// The three lookup actions take no input and return the service's list unchanged at
        /// api/Response/PreventionTypes, ResponseTypes and AutomationTypes, all with the same
        /// ReportReader minimum role as getall.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.ReportReader)]
        [Route("PreventionTypes")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<PreventionType>))]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetPreventionTypes")]
        public async Task<ActionResult<IEnumerable<PreventionType>>> GetPreventionTypes() {
            IEnumerable<PreventionType> result = await _service.GetPreventionTypes();

            return Ok(result);
        }

        [HttpGet]
        [MinimumRole(Roles.ReportReader)]
        [Route("ResponseTypes")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<ResponseType>))]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetResponseTypes")]
        public async Task<ActionResult<IEnumerable<ResponseType>>> GetResponseTypes() {
            IEnumerable<ResponseType> result = await _service.GetResponseTypes();

            return Ok(result);
        }

        [HttpGet]
        [MinimumRole(Roles.ReportReader)]
        [Route("AutomationTypes")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<AutomationType>))]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAutomationTypes")]
        public async Task<ActionResult<IEnumerable<AutomationType>>> GetAutomationTypes() {
            IEnumerable<AutomationType> result = await _service.GetAutomationTypes();

            return Ok(result);
        }
        #endregion
        #endregion
    }
}
