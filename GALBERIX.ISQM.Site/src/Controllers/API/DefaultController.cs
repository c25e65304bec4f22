/*
 * Exposes a JSON HTTP API under api/Default for standards, risk levels, possibility-of-occurrence
 * and significance-of-effect entries, and complex risk-level maps, and hands every operation to
 * one injected IDefaultService. Each action awaits exactly one service call and turns its
 * completion into a status: 200 with the service result for reads, 201 with a Location link to the
 * matching get-by-id action for creates, and 204 for updates, batch updates, deletes and the swap.
 * The action bodies hold no state beyond the service reference and do no validation or error
 * handling; those concerns sit only in model binding and the attributes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// Every action first requires an authenticated user; MinimumRole then narrows access per
    /// action. Reads of standards need Reader, other reads need ReportReader, and every write needs
    /// SystemAdministrator.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class DefaultController : ControllerBase
    {
        /// <summary>
        /// The single dependency every action forwards to. It is set once in the constructor and
        /// never reassigned.
        /// </summary>
        private readonly IDefaultService _service;

        /// <summary>
        /// The service comes from dependency injection, and activation fails if it is not
        /// registered. A null passed in directly is not rejected here and would only fail on the
        /// first action call.
        /// </summary>
        public DefaultController(IDefaultService service)
        {
            _service = service;
        }

        #region Get Single

        /// <summary>
        /// Matches GET api/Default/standard/{id}. The id segment has no route constraint, so a
        /// non-Guid value such as abc still selects this action but fails binding, and
        /// [ApiController] then answers 400 before the body runs.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(Standard), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetStandard")]
        [Route("standard/{id}")]
        public async Task<ActionResult<Standard>> GetStandardByID([FromRoute] Guid id)
        {
            var result = await _service.GetStandard(id);
            // The result is wrapped in a 200 response without being inspected. With the default
            // ASP.NET Core output formatters, a null result is sent as 204 instead.
            return Ok(result);
        }

        /// <summary>
        /// Collection read at GET api/Default/standard. It differs from the single read only by the
        /// missing id segment, so the two routes coexist without ambiguity.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(IEnumerable<Standard>), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllStandards")]
        [Route("standard")]
        public async Task<ActionResult<Standard>> GetAllStandards()
        {
            var result = await _service.GetAllStandards();
            // Whatever sequence the service returns is serialized as a JSON array. An empty
            // sequence yields 200 with [], while a null one follows the same 204 rule as a null
            // single result.
            return Ok(result);
        }

        #endregion

        #region Post

        /// <summary>
        /// POST api/Default/standard shares its path with the collection read, and only the HTTP
        /// verb selects this action.
        /// </summary>
        [HttpPost]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(typeof(Standard), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "CreateStandard")]
        [Route("standard")]
        public async Task<ActionResult> CreateStandard([FromBody] NewStandard newStandard)
        {
            // The body arrives already bound as NewStandard. By default [ApiController] rejects an
            // empty or unbindable body with 400 before this call.
            var result = await _service.CreateStandard(newStandard);

            // Builds a 201 whose body is the created object and whose Location header points at
            // GetStandardByID in this controller with id = result.ID, for example
            // api/Default/standard/{new guid}. A null result from the service would throw on
            // result.ID and fail the request.
            return CreatedAtAction(nameof(GetStandardByID), new { id = result.ID }, result);
        }

        #endregion

        #region Put

        /// <summary>
        /// PUT api/Default/standard carries the target's identity inside the body, not in the
        /// route, so the same path serves every update.
        /// </summary>
        [HttpPut]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UpdateStandard")]
        [Route("standard")]
        public async Task<ActionResult> UpdateStandard([FromBody] UpdateStandard updatedStandard)
        {
            // No value is read back, so completion of the awaited call is the only success signal.
            // An exception from the service leaves this action without producing the 204.
            await _service.UpdateStandard(updatedStandard);

            return NoContent();
        }

        #endregion

        #region Delete

        /// <summary>
        /// The template makes softDelete a required path segment. Bool binding accepts true or
        /// false in any letter case, for example DELETE api/Default/standard/{guid}/false, and
        /// other text such as yes fails binding and returns 400.
        /// </summary>
        [HttpDelete]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeleteStandard")]
        [Route("standard/{id}/{softDelete}")]
        public async Task<ActionResult> DeleteStandard([FromRoute] Guid id, [FromRoute] bool softDelete = true)
        {
            // Both values go to the service unchanged, and the action reports 204 as soon as the
            // call completes.
            await _service.DeleteStandard(id, softDelete);

            return NoContent();
        }

        #endregion

        #region Get Single

        /// <summary>
        /// These risk-level reads need ReportReader, while the standard reads above need Reader.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(typeof(RiskLevel), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetRiskLevel")]
        [Route("risklevel/{id}")]
        public async Task<ActionResult<RiskLevel>> GetRiskLevelByID([FromRoute]Guid id)
        {
            var result = await _service.GetRiskLevel(id);
            return Ok(result); 
        }

        /// <summary>
        /// The route shape mirrors the standard endpoints: risklevel for the collection and
        /// risklevel/{id} for a single item, with the same null and empty-sequence outcomes.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(typeof(IEnumerable<RiskLevel>), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllRiskLevels")]
        [Route("risklevel")]
        public async Task<ActionResult<RiskLevel>> GetAllRiskLevels()
        {
            var result = await _service.GetAllRiskLevels();
            return Ok(result); 
        }

        #endregion

        #region Post

        /// <summary>
        /// Create for risk levels follows the same 201 pattern as standards, with its Location link
        /// generated from GetRiskLevelByID.
        /// </summary>
        [HttpPost]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(typeof(RiskLevel), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "CreateRiskLevel")]
        [Route("risklevel")]
        public async Task<ActionResult> CreateRiskLevel([FromBody] NewRiskLevel newRiskLevel)
        {
            var result = await _service.CreateRiskLevel(newRiskLevel);

            // nameof keeps the target action in step if it is renamed. The anonymous member must
            // still be named id to fill the {id} segment of risklevel/{id}, otherwise link
            // generation fails at runtime.
            return CreatedAtAction(nameof(GetRiskLevelByID), new { id = result.ID }, result);
        }

        #endregion

        #region Put

        /// <summary>
        /// Single-item update at PUT api/Default/risklevel, keyed by the id inside the body.
        /// </summary>
        [HttpPut]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UpdateRiskLevel")]
        [Route("risklevel")]
        public async Task<ActionResult> UpdateRiskLevel([FromBody] UpdateRiskLevel updatedRiskLevel)
        {
            await _service.UpdateRiskLevel(updatedRiskLevel);

            return NoContent();
        }

        /// <summary>
        /// This batch route sits directly under api/Default rather than under risklevel, as in PUT
        /// api/Default/BatchUpdateRiskLevels. Routing ignores case, so batchupdaterisklevels
        /// matches too.
        /// </summary>
        [HttpPut]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "BatchUpdateRiskLevels")]
        [Route("BatchUpdateRiskLevels")]
        public async Task<ActionResult> BatchUpdateRiskLevels([FromBody] IEnumerable<UpdateRiskLevel> updatedRiskLevels)
        {
            // The whole collection goes to the service in one call, so item order, partial failure
            // and empty-list handling belong to that method. A JSON array with zero elements binds
            // to an empty sequence and still reaches it.
            await _service.BatchUpdateRiskLevels(updatedRiskLevels);

            return NoContent();
        }

        #endregion

        #region Delete

        /// <summary>
        /// Takes the same required id and softDelete segments as the standard delete, under
        /// risklevel.
        /// </summary>
        [HttpDelete]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeleteRiskLevel")]
        [Route("risklevel/{id}/{softDelete}")]
        public async Task<ActionResult> DeleteRiskLevel([FromRoute] Guid id, [FromRoute] bool softDelete = true)
        {
            await _service.DeleteRiskLevel(id, softDelete);

            return NoContent();
        }

        #endregion

        #region Update RiskLevel Types

        /// <summary>
        /// A PUT with both Guids in the route and no body, for example PUT
        /// api/Default/SwapRiskLevelType/{guidA}/{guidB}. If either segment fails Guid binding, the
        /// request gets 400.
        /// </summary>
        [HttpPut]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "SwapRiskLevelType")]
        [Route("SwapRiskLevelType/{swapFrom}/{swapTo}")]
        public async Task<ActionResult> SwapRiskLevelType([FromRoute] Guid swapFrom, [FromRoute] Guid swapTo)
        {
            // The arguments keep their route order, so exchanging the two segments in a request
            // calls the service with swapFrom and swapTo reversed.
            await _service.SwapRiskLevelType(swapFrom, swapTo);

            return NoContent();
        }

        #endregion

        #region ComplexRiskLevelMap

        #region GetRiskLevel

        /// <summary>
        /// Binding matches route values to parameters by name without regard to case, so the
        /// PascalCase template segments still fill the camelCase parameters. In the URL the
        /// possibility id comes first and the significance id second.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(typeof(ComplexRiskLevelMap), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "MapComplexRiskLevel")]
        [Route("MapComplexRiskLevel/{PossibilityOfOccurrenceId}/{SignificanceOfEffectId}")]
        public async Task<ActionResult<RiskLevel>> MapComplexRiskLevel([FromRoute] Guid possibilityOfOccurrenceId, [FromRoute] Guid significanceOfEffectId)
        {
            // The pair is forwarded as possibility then significance. The service result is
            // returned with 200 as it is, under the same null rule as the other reads.
            var result = await _service.MapComplexRiskLevel(possibilityOfOccurrenceId, significanceOfEffectId);
            return Ok(result);
        }

        #endregion

        #region GetAllCompleteRiskLevelMaps

        /// <summary>
        /// Collection of all maps at GET api/Default/ComplexRiskLevelMap, the same path the
        /// single-map update uses with PUT.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(typeof(IEnumerable<ComplexRiskLevelMap>), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllComplexRiskLevelMaps")]
        [Route ("ComplexRiskLevelMap")]
        public async Task<ActionResult<IEnumerable<ComplexRiskLevelMap>>> GetAllComplexRiskLevelMaps()
        {
            var result = await _service.GetAllComplexRiskLevelMaps();
            return Ok(result);
        }

        #endregion

        #region Put

        /// <summary>
        /// Map changes arrive only as updates: singly here, or in bulk through
        /// BatchUpdateComplexRiskLevelMaps.
        /// </summary>
        [HttpPut]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UpdateComplexRiskLevelMap")]
        [Route("ComplexRiskLevelMap")]
        public async Task<ActionResult> UpdateComplexRiskLevelMap([FromBody] UpdateComplexRiskLevelMap updatedComplexRiskLevelMap)
        {
            await _service.UpdateComplexRiskLevelMap(updatedComplexRiskLevelMap);

            return NoContent();
        }

        /// <summary>
        /// A batch route directly under api/Default, parallel to the risk-level batch route.
        /// </summary>
        [HttpPut]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "BatchUpdateComplexRiskLevelMaps")]
        [Route("BatchUpdateComplexRiskLevelMaps")]
        public async Task<ActionResult> BatchUpdateComplexRiskLevelMaps([FromBody] IEnumerable<UpdateComplexRiskLevelMap> updatedComplexRiskLevelMaps)
        {
            // The plural action forwards the entire collection to the service method
            // BatchUpdateComplexRiskLevelMap in one call. Items are not split or checked here.
            await _service.BatchUpdateComplexRiskLevelMap(updatedComplexRiskLevelMaps);

            return NoContent();
        }

        #endregion

        #endregion

        #region PossiblilityOfOccurrence

        #region Get Single

        /// <summary>
        /// Path segments for this entity use the PascalCase name PossibilityOfOccurrence. Matching
        /// ignores case, so possibilityofoccurrence/{id} reaches the same action.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(typeof(PossibilityOfOccurrence), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetPossibilityOfOccurrence")]
        [Route("PossibilityOfOccurrence/{id}")]
        public async Task<ActionResult<PossibilityOfOccurrence>> GetPossibilityOfOccurrenceByID([FromRoute]Guid id)
        {
            var result = await _service.GetPossibilityOfOccurrence(id);
            return Ok(result);
        }

        /// <summary>
        /// The collection read returns the service's sequence as a JSON array, or [] when it is
        /// empty.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(typeof(IEnumerable<PossibilityOfOccurrence>), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllPossibilityOfOccurrences")]
        [Route("PossibilityOfOccurrence")]
        public async Task<ActionResult<PossibilityOfOccurrence>> GetAllPossibilityOfOccurrences()
        {
            var result = await _service.GetAllPossibilityOfOccurrences();
            return Ok(result);
        }

        #endregion

        #region Post

        /// <summary>
        /// Create at POST api/Default/PossibilityOfOccurrence. By default, a body that fails to
        /// bind to NewPossibilityOfOccurrence is answered with 400 before the service is called.
        /// </summary>
        [HttpPost]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(typeof(PossibilityOfOccurrence), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "CreatePossibilityOfOccurrence")]
        [Route("PossibilityOfOccurrence")]
        public async Task<ActionResult> CreatePossibilityOfOccurrence([FromBody]NewPossibilityOfOccurrence newPossibilityOfOccurrence)
        {
            var result = await _service.CreatePossibilityOfOccurrence(newPossibilityOfOccurrence);
            // Returns 201 with a Location built from GetPossibilityOfOccurrenceByID and id =
            // result.ID. A null result would throw before the response is built.
            return CreatedAtAction(nameof(GetPossibilityOfOccurrenceByID), new { id = result.ID }, result);
        }

        #endregion

        #region Put

        /// <summary>
        /// Update keyed by the id in the body, the same shape as the other single-item PUTs.
        /// </summary>
        [HttpPut]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UpdatePossibilityOfOccurrence")]
        [Route("PossibilityOfOccurrence")]
        public async Task<ActionResult> UpdatePossibilityOfOccurrence([FromBody] UpdatePossibilityOfOccurrence updatedPossibilityOfOccurrence)
        {
            await _service.UpdatePossibilityOfOccurrence(updatedPossibilityOfOccurrence);

            return NoContent();
        }

        /// <summary>
        /// PUT api/Default/BatchUpdatePossibilityOfOccurrences takes a JSON array of update
        /// objects.
        /// </summary>
        [HttpPut]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "BatchUpdatePossibilityOfOccurrences")]
        [Route("BatchUpdatePossibilityOfOccurrences")]
        public async Task<ActionResult> BatchUpdatePossibilityOfOccurrences([FromBody] IEnumerable<UpdatePossibilityOfOccurrence> updatedPossibilityOfOccurrences)
        {
            // The collection is forwarded whole. 204 is returned only after the service call
            // completes without throwing.
            await _service.BatchUpdatePossibilityOfOccurrences(updatedPossibilityOfOccurrences);

            return NoContent();
        }

        #endregion

        #region Delete

        /// <summary>
        /// Both id and softDelete are required in the path, for example DELETE
        /// api/Default/PossibilityOfOccurrence/{guid}/true.
        /// </summary>
        [HttpDelete]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeletePossibilityOfOccurrence")]
        [Route("PossibilityOfOccurrence/{id}/{softDelete}")]
        public async Task<ActionResult> DeletePossibilityOfOccurrence([FromRoute] Guid id, [FromRoute] bool softDelete = true)
        {
            await _service.DeletePossibilityOfOccurrence(id, softDelete);

            return NoContent();
        }

        #endregion

        #endregion

        #region SignificanceOfEffect

        #region Get Single

        /// <summary>
        /// The SignificanceOfEffect endpoints repeat the PossibilityOfOccurrence pattern under
        /// their own path segment, with the same role on reads and writes.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(typeof(SignificanceOfEffect), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetSignificanceOfEffect")]
        [Route("SignificanceOfEffect/{id}")]
        public async Task<ActionResult<SignificanceOfEffect>> GetSignificanceOfEffectByID([FromRoute]Guid id)
        {
            var result = await _service.GetSignificanceOfEffect(id);
            return Ok(result);
        }

        /// <summary>
        /// Collection read with the same empty and null outcomes as the other list reads.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(typeof(IEnumerable<SignificanceOfEffect>), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllSignificanceOfEffects")]
        [Route("SignificanceOfEffect")]
        public async Task<ActionResult<SignificanceOfEffect>> GetAllSignificanceOfEffects()
        {
            var result = await _service.GetAllSignificanceOfEffects();
            return Ok(result);
        }

        #endregion

        #region Post

        /// <summary>
        /// Create returns 201, linked to GetSignificanceOfEffectByID through the id route value.
        /// </summary>
        [HttpPost]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(typeof(SignificanceOfEffect), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "CreateSignificanceOfEffect")]
        [Route("SignificanceOfEffect")]
        public async Task<ActionResult> CreateSignificanceOfEffect([FromBody]NewSignificanceOfEffect newSignificanceOfEffect)
        {
            var result = await _service.CreateSignificanceOfEffect(newSignificanceOfEffect);
            return CreatedAtAction(nameof(GetSignificanceOfEffectByID), new { id = result.ID }, result);
        }

        #endregion

        #region Put

        /// <summary>
        /// Single update at PUT api/Default/SignificanceOfEffect, with identity taken from the
        /// body.
        /// </summary>
        [HttpPut]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UpdateSignificanceOfEffect")]
        [Route("SignificanceOfEffect")]
        public async Task<ActionResult> UpdateSignificanceOfEffect([FromBody] UpdateSignificanceOfEffect updatedSignificanceOfEffect)
        {
            await _service.UpdateSignificanceOfEffect(updatedSignificanceOfEffect);

            return NoContent();
        }

        /// <summary>
        /// Batch update under its own top-level route. An empty array still reaches the service.
        /// </summary>
        [HttpPut]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "BatchUpdateSignificanceOfEffects")]
        [Route("BatchUpdateSignificanceOfEffects")]
        public async Task<ActionResult> BatchUpdateSignificanceOfEffects([FromBody] IEnumerable<UpdateSignificanceOfEffect> updatedSignificanceOfEffects)
        {
            await _service.BatchUpdateSignificanceOfEffects(updatedSignificanceOfEffects);

            return NoContent();
        }

        #endregion

        #region Delete

        /// <summary>
        /// The softDelete segment is passed through unchanged alongside the id, and 204 follows
        /// completion of the service call.
        /// </summary>
        [HttpDelete]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeleteSignificanceOfEffect")]
        [Route("SignificanceOfEffect/{id}/{softDelete}")]
        public async Task<ActionResult> DeleteSignificanceOfEffect([FromRoute] Guid id, [FromRoute] bool softDelete = true)
        {
            await _service.DeleteSignificanceOfEffect(id, softDelete);

            return NoContent();
        }

        #endregion

        #endregion
    }
}
