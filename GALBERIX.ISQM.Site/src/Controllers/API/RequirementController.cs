/*
 * Exposes create, read, update, delete and restore operations for requirements under
 * api/Requirement, plus lookups by evaluation period and by component. Each action forwards its
 * route, query or body input to one IRequirementService method and turns the outcome into an HTTP
 * result: 200 with data, 201 with a Location header on create, or 204 for writes. Every action
 * runs ModelValidationAttribute through ServiceFilter, and role checks come from MinimumRole or
 * RequiredRole attributes. The injected service is the only shared state.
 */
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
using System.Net;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// Every action needs an authenticated caller, and the role rules differ per action: Reader,
    /// ItemOwner, RequiredRole, or the default Roles value.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class RequirementController : ControllerBase
    {
        /// <summary>
        /// Assigned only in the constructor. Every action awaits exactly one call on it.
        /// </summary>
        private IRequirementService _service;

        /// <summary>
        /// Injected by the container, so IRequirementService must be registered for the controller
        /// to be created.
        /// </summary>
        public RequirementController(IRequirementService service)
        {
            _service = service;
        }

        /// <summary>
        /// Maps GET api/Requirement/{id}. A segment that does not parse as a Guid leaves a
        /// model-state error, which ApiController answers with 400 before the action body runs.
        /// </summary>
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(Domain.Requirement), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetRequirement")]
        // You must be at least a Reader to consider getting a Requirement
        [MinimumRole(Roles.Reader)]
        public async Task<ActionResult<Requirement>> GetByID([FromRoute] Guid id)
        {
            // The local named Requirement holds whatever the service returns, and nothing here
            // checks that value before it is sent back.
            var Requirement = await this._service.GetRequirement(id);

            return Ok(Requirement);
        }

        /// <summary>
        /// Maps POST api/Requirement, with a NewRequirement read from the JSON body.
        /// </summary>
        [HttpPost()]
        [ProducesResponseType(typeof(Requirement), (int)HttpStatusCode.Created)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "CreateRequirement")]
        // You must be at least an ItemOwner to consider create a Requirement
        [MinimumRole(Roles.ItemOwner)]
        public async Task<ActionResult> Create([FromBody] NewRequirement newRequirement)
        {
            // The service creates the record and returns it, including the ID that the Location
            // header needs next.
            var Requirement = await this._service.CreateRequirement(newRequirement);

            // Builds a 201 response whose Location points back at GetByID. The anonymous property
            // ID fills the id route value because route-value names match without regard to case.
            // For example, a created requirement with ID g yields Location api/Requirement/g, and
            // the created object is sent as the body.
            return CreatedAtAction(nameof(GetByID), new { Requirement.ID }, Requirement);
        }

        /// <summary>
        /// PUT api/Requirement carries no id in the URL, so the body alone identifies the target
        /// requirement. Access is governed by RequiredRole rather than by a minimum role.
        /// </summary>
        [HttpPut]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.Conflict)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UpdateRequirement")]
        [RequiredRole]
        public async Task<ActionResult> Update([FromBody] UpdateRequirement updatedRequirement)
        {
            // The update is awaited before answering, so an exception from the service surfaces
            // instead of a 204.
            await this._service.UpdateRequirement(updatedRequirement);
            return NoContent();
        }

        /// <summary>
        /// Both id and softDelete are route segments. For example, DELETE
        /// api/Requirement/{guid}/false passes softDelete as false, while text other than true or
        /// false (in any case) fails binding and yields 400.
        /// </summary>
        [HttpDelete("{id}/{softDelete}")]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeleteRequirement")]
        [RequiredRole]
        public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true)
        {
            // The softDelete flag is passed through untouched, and the service decides what each
            // value does.
            await _service.DeleteRequirement(id, softDelete);
            return NoContent();
        }

        /// <summary>
        /// Maps PUT api/Requirement/restore/{id}. MinimumRole gets default(Roles), the enum's zero
        /// value, instead of a named role as in the other actions.
        /// </summary>
        [HttpPut]
        [Route("restore/{id}")]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "RestoreRequirement")]
        [MinimumRole(default(Roles))]
        public async Task<ActionResult> RestoreRequirement([FromRoute] Guid id)
        {
            // Restores by id alone, and 204 is returned once the service call completes without
            // throwing.
            await _service.RestoreRequirement(id);
            return NoContent();
        }

        /// <summary>
        /// Maps GET api/Requirement/nextavailableidentifier. evaluationPeriodID is not in the route
        /// template, so ApiController binds this simple type from the query string, as in
        /// ?evaluationPeriodID={guid}.
        /// </summary>
        [HttpGet]
        [Route("nextavailableidentifier")]
        [ProducesResponseType(typeof(string), (int)HttpStatusCode.Created)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetNextAvailableIdentifier")]
        // You must be at least an ItemOwner to consider retrieving the next available identifier
        [MinimumRole(Roles.ItemOwner)]
        public async Task<ActionResult> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            // The service works out the identifier for the given evaluation period, and this
            // action only returns it through Ok.
            var result = await this._service.GetNextAvailableIdentifier(evaluationPeriodID);

            return Ok(result);
        }

        /// <summary>
        /// Maps GET api/Requirement/getall, with evaluationPeriodID read from the query string the
        /// same way as in nextavailableidentifier.
        /// </summary>
        [HttpGet]
        [Route("getall")]
        [ProducesResponseType(typeof(IEnumerable<Requirement>), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAll")]
        // You must be at least a ReportReader to get the Requirements
        [MinimumRole(Roles.ReportReader)]
        public async Task<ActionResult> GetAllRequirements(Guid evaluationPeriodID)
        {
            // All requirements for the period come back in one response, and no paging parameters
            // are accepted.
            var result = await this._service.GetAllRequirements(evaluationPeriodID);

            return Ok(result);
        }

        /// <summary>
        /// Used to get requirements based on a variable number of component and requirement result combos
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(IEnumerable<Requirement>), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllRequirementsByComponents")]
        [Route("GetAllRequirementsByComponents")]
        // You must be at least a ReportReader to consider getting requirements
        [MinimumRole(Roles.ReportReader)]
        public async Task<ActionResult<IEnumerable<Requirement>>> GetAllRequirementsByComponents(GetAllRequirementsByComponents getAllRequirementsByComponents)
        {

            // The parameter is a complex type, so ApiController binds it from the JSON body
            // without an explicit FromBody. The route is POST
            // api/Requirement/GetAllRequirementsByComponents.
            var result = await this._service.GetAllRequirementsByComponents(getAllRequirementsByComponents);

            // Ok returns the service's collection as the 200 body.
            return Ok(result);
        }
    }
}
