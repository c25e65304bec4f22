/*
 * Exposes evaluation periods over HTTP under api/EvaluationPeriod, turning each request into one
 * awaited call on an injected IEvaluationPeriodService and wrapping the result in a status code.
 * The reads (the short list, the paged search, the single item and the current ID) need the
 * ReportReader minimum role. Every write (create, update, freeze, unfreeze, roll forward, delete
 * and restore) needs SystemAdministrator. Each action also passes through the
 * ModelValidationAttribute service filter, which is resolved from dependency injection. The
 * controller keeps no state beyond the service reference, so rules about the order of calls, such
 * as freezing or rolling forward, belong to the service.
 */
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Read;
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
    /// The REST end point for the EvaluationPeriod entities
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class EvaluationPeriodController : ControllerBase
    {
        /// <summary>
        /// The only dependency, shared by every action; all persistence and business rules sit
        /// behind it.
        /// </summary>
        private IEvaluationPeriodService _service;

        /// <summary>
        ///Initializes a new instance of the <see cref="EvaluationPeriodController"/> class.
        /// </summary>
        public EvaluationPeriodController(IEvaluationPeriodService service)
        {
            // Supplied by the dependency injection container when the framework builds the
            // controller for a request.
            this._service = service;
        }
        //GetEvaluationPeriodList Route
        /// <summary>Api for EvaluationPeriodList</summary>
        [MinimumRole(Roles.ReportReader)]
        [HttpGet]
        [ProducesResponseType(typeof(List<EvaluationPeriodListItem>), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllEvaluationPeriodList")]
        [Route("List")]
        public async Task<ActionResult<IEnumerable<EvaluationPeriodListItem>>> GetAllEvaluationPeriodList(bool isDescending = true, bool includeFrozen = true)
        {
            // Both flags default to true, so a bare GET api/EvaluationPeriod/List returns a
            // descending list that includes frozen periods.
            IEnumerable<EvaluationPeriodListItem> list = await _service.GetAllEvaluationPeriodList(isDescending, includeFrozen);

            return Ok(list);
        }
        //GetAll Route
        /// <summary>Api for GetAllEvaluationPeriods</summary>
        [MinimumRole(Roles.ReportReader)]
        [HttpGet]
        [ProducesResponseType(typeof(ReadAllEvaluationPeriods), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetEvaluationPeriods")]        
        public async Task<ActionResult<ReadAllEvaluationPeriods>> GetAll(int page = 0, int pageSize = 20, string searchParameters = null, EvaluationPeriodOrderBy orderBy = EvaluationPeriodOrderBy.Description, bool isDescending = true)
        {
            // With no Route attribute this answers GET api/EvaluationPeriod itself; page starts at
            // 0 and pageSize at 20 unless the query string overrides them, and ordering defaults
            // to Description, descending.
            ReadAllEvaluationPeriods list = await _service.GetAllEvaluationPeriods(page, pageSize, searchParameters, orderBy, isDescending);

            // The service's paged wrapper is returned unchanged rather than as a bare list.
            return Ok(list);
        }
        //GetByID Route
        /// <summary>Api for GetEvaluationPeriod</summary>
        [MinimumRole(Roles.ReportReader)]
        [HttpGet]
        [ProducesResponseType(typeof(EvaluationPeriod), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetEvaluationPeriod")]
        [Route("{id}")]
        public async Task<ActionResult<EvaluationPeriod>> GetByID([FromRoute] Guid id)
        {
            // The id comes from the URL segment; a value that does not parse as a Guid fails model
            // binding, so the body never runs.
            EvaluationPeriod applicabilityAssessment = await _service.GetEvaluationPeriod(id);

            // Whatever the service returns is passed straight to Ok, with no separate not-found
            // branch in this method.
            return Ok(applicabilityAssessment);
        }
        //Create Route
        /// <summary>Api for CreateEvaluationPeriod</summary>
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpPost]
        [ProducesResponseType(typeof(EvaluationPeriod), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "CreateEvaluationPeriod")]
        public async Task<ActionResult> Create([FromBody] NewEvaluationPeriod newPeriod)
        {
            // The request body is a NewEvaluationPeriod, a different shape from the
            // EvaluationPeriod sent back.
            EvaluationPeriod entity = await _service.CreateEvaluationPeriod(newPeriod);

            // Answers 201 with a Location header built from GetByID and the new entity's ID, for
            // example api/EvaluationPeriod/{new guid}, and puts the created entity in the body.
            return CreatedAtAction(nameof(GetByID), new { id = entity.ID }, entity);
        }
        //Update Route
        /// <summary>Api for UpdateEvaluationPeriod</summary>
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpPut]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UpdateEvaluationPeriod")]
        public async Task<ActionResult> Update([FromBody] EvaluationPeriod updatedPeriod)
        {
            // PUT with no route segment: the whole EvaluationPeriod, including whatever identifies
            // it, arrives in the body, not in the URL.
            await _service.UpdateEvaluationPeriod(updatedPeriod);
            // Success carries no body; the caller has to call GetByID again to see the stored
            // state.
            return NoContent();
        }
        //Freeze Route
        /// <summary>Api for FreezeEvaluationPeriod</summary>
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpPut]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "FreezeEvaluationPeriod")]
        [Route("Freeze/{id}")]
        public async Task<ActionResult> FreezeEvaluationPeriod([FromRoute] Guid id)
        {
            // Only the id is sent; the service decides what freezing changes.
            await _service.FreezeEvaluationPeriod(id);
            // Freeze and UnFreeze both answer 204 with no body, so a client cannot read the
            // resulting state from the reply.
            return NoContent();
        }
        //UnFreeze Route
        /// <summary>Api for UnFreezeEvaluationPeriod</summary>
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpPut]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UnFreezeEvaluationPeriod")]
        [Route("UnFreeze/{id}")]
        public async Task<ActionResult> UnFreezeEvaluationPeriod([FromRoute] Guid id)
        {
            // Mirrors FreezeEvaluationPeriod on the UnFreeze/{id} route.
            await _service.UnFreezeEvaluationPeriod(id);
            // Empty 204 on success, like the other state-changing actions.
            return NoContent();
        }
        //RollForward Route
        /// <summary>Api for RollForward</summary>
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpPut]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "RollForward")]
        [Route("RollForward/{fromId}/{toId}")]
        public async Task<ActionResult> RollEvaluationPeriodForward([FromRoute] Guid fromId, [FromRoute] Guid toId)
        {
            // The order of the two segments matters: the first route value binds to fromId (the
            // source period) and the second to toId, as in RollForward/{source}/{target}.
            await _service.RollEvaluationPeriodForward(fromId, toId);
            // Returns 204 once the service call finishes without throwing.
            return NoContent();
        }
        //Delete Route
        /// <summary>Api for DeleteEvaluationPeriod</summary>
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpDelete]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeleteEvaluationPeriod")]
        [Route("{id}/{softDelete}")]
        public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true)
        {
            // Both route segments must be present, for example DELETE
            // api/EvaluationPeriod/{guid}/false; softDelete is passed to the service as given.
            await _service.DeleteEvaluationPeriod(id, softDelete);
            // The same 204 is returned whether the delete is soft or hard.
            return NoContent();
        }
        //Restore Route
        /// <summary>Api for RestoreEvaluationPeriod</summary>
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpPut]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "RestoreEvaluationPeriod")]
        [Route("restore/{id}")]
        public async Task<ActionResult> RestoreEvaluationPeriod([FromRoute] Guid id)
        {
            // Uses a lowercase restore/{id} route and the PUT verb, and only passes the id through
            // to the service.
            await _service.RestoreEvaluationPeriod(id);
            // An empty 204 reply, as with the other state-changing actions.
            return NoContent();
        }
        //GetCurrentEvaluationPeriodId
        /// <summary>
        /// Get the ID of the current Evaluation Period
        /// </summary>
        [MinimumRole(Roles.ReportReader)]
        [HttpGet]
        [ProducesResponseType(typeof(Guid), 201)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetCurrentEvaluationPeriodId")]
        [Route("currentevaluationperiod")]
        public async Task<ActionResult> GetCurrentEvaluationPeriodId()
        {
            // Takes no input; the service alone decides which period counts as current.
            Guid currentId = await _service.GetCurrentEvaluationPeriodId();
            // The Guid is serialized as a JSON string in a 200 response.
            return Ok(currentId);
        }
    }
}
