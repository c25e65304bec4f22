/*
 * Exposes application permission records, role and user lookups and at-mention suggestions over
 * HTTP. Each action forwards its route, query or body values to the injected
 * IApplicationPermissionService and wraps the awaited result in a status response. The controller
 * keeps no state beyond that service, so all paging, lookup-failure and conflict rules live in the
 * service and the attached filters. Most actions require the SystemAdministrator minimum role, the
 * two user searches require ItemOwner, and the suggestion action has only the class-level
 * Authorize.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using System.Collections.Generic;
using Swashbuckle.AspNetCore.Annotations;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Comment;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class ApplicationPermissionController : ControllerBase
    {
        private readonly IApplicationPermissionService _service;

        /// <summary>
        /// The service comes from dependency injection. Each action's
        /// ServiceFilter(typeof(ModelValidationAttribute)) also resolves that filter from the
        /// container, so the filter type must be registered there or requests to these actions
        /// fail.
        /// </summary>
        public ApplicationPermissionController(IApplicationPermissionService service)
        {
            _service = service;
        }

        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [HttpGet]
        [MinimumRole(Roles.SystemAdministrator)]
        [SwaggerOperation(OperationId = "GetApplicationPermissions")]
        [ProducesResponseType(typeof(ReadAllApplicationPermissions), 200)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult<ReadAllApplicationPermissions>> GetAll(int page = 0, int pageSize = 20, bool getSoftDeleted = false)
        {
            // Paging values pass through untouched, so a request with no query string asks the
            // service for page 0 with 20 items and soft-deleted records excluded; any range checks
            // on page or pageSize are the service's.
            var result = await _service.GetAllApplicationPermissions(page, pageSize, getSoftDeleted);
            return Ok(result);
        }

        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ProducesResponseType(404)]
        [HttpGet("{id}")]
        [MinimumRole(Roles.SystemAdministrator)]
        [SwaggerOperation(OperationId = "GetApplicationPermission")]
        [ProducesResponseType(typeof(ApplicationPermission), 200)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult<ApplicationPermission>> GetByID(Guid id)
        {
            // The id is bound from the route, and under ApiController a segment that is not a
            // valid Guid is rejected with 400 before this call runs.
            var result = await _service.GetApplicationPermission(id);
            return Ok(result);
        }

        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ProducesResponseType(404)]
        [HttpGet("/api/roles")]
        [MinimumRole(Roles.SystemAdministrator)]
        [SwaggerOperation(OperationId = "GetApplicationRoles")]
        [ProducesResponseType(typeof(IEnumerable<Role>), 200)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult<IEnumerable<Role>>> GetRoles()
        {
            // The leading slash makes the route template absolute, so this action answers at
            // /api/roles rather than under api/ApplicationPermission; the two user searches below
            // use the same form.
            var result = await _service.GetRoles();
            return Ok(result);
        }

        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [HttpGet("/api/usersearch")]
        [MinimumRole(Roles.ItemOwner)]
        [SwaggerOperation(OperationId = "SearchUser")]
        [ProducesResponseType(typeof(IEnumerable<User>), 200)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult<IEnumerable<User>>> UserSearch([FromQuery] string email)
        {
            // The email query value is passed on unchanged; how it is matched against users is
            // left to the service.
            var result = await _service.UserSearch(email);
            return Ok(result);
        }

        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [HttpGet("/api/appusersearch")]
        [MinimumRole(Roles.ItemOwner)]
        [SwaggerOperation(OperationId = "SearchAppUser")]
        [ProducesResponseType(typeof(IEnumerable<User>), 200)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult<IEnumerable<User>>> AppUserSearch([FromQuery] string email)
        {
            // Same shape as UserSearch but forwarded to the service's separate AppUserSearch
            // query.
            var result = await _service.AppUserSearch(email);
            return Ok(result);
        }

        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [HttpPost]
        [MinimumRole(Roles.SystemAdministrator)]
        [SwaggerOperation(OperationId = "CreateApplicationPermission")]
        [ProducesResponseType(typeof(ApplicationPermission), 201)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> Create([FromBody] NewApplicationPermission newPermission)
        {
            var result = await _service.CreateApplicationPermission(newPermission);
            // CreatedAtAction builds the Location header from the action named GetByID and the new
            // record's ID, so renaming GetByID or returning a result without its ID set would
            // break that link; the created record is also sent as the 201 body.
            return CreatedAtAction("GetByID", new { id = result.ID }, result);
        }

        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        [HttpPut]
        [MinimumRole(Roles.SystemAdministrator)]
        [SwaggerOperation(OperationId = "UpdateApplicationPermission")]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> Update([FromBody] UpdateApplicationPermission updated)
        {
            // The route carries no id, so which record is changed comes entirely from the request
            // body.
            await _service.UpdateApplicationPermission(updated);
            return NoContent();
        }

        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [HttpDelete("{id}")]
        [MinimumRole(Roles.SystemAdministrator)]
        [SwaggerOperation(OperationId = "DeleteApplicationPermission")]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> Delete(Guid id)
        {
            // The second argument is fixed to true, so callers of this endpoint cannot choose its
            // value.
            await _service.DeleteApplicationPermission(id, true);
            return NoContent();
        }

        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [HttpPut("restore/{id}")]
        [MinimumRole(Roles.SystemAdministrator)]
        [SwaggerOperation(OperationId = "RestoreApplicationPermission")]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> RestoreApplicationPermission(Guid id)
        {
            await _service.RestoreApplicationPermission(id);
            return NoContent();
        }

        [ServiceFilter(typeof(ModelValidationAttribute))]
        [ProducesResponseType(500)]
        [SwaggerOperation(OperationId = "GetAtMentionSuggestions")]
        [ProducesResponseType(typeof(IEnumerable<AtMentionSuggestion>), 200)]
        [HttpGet("AtMentionSuggestions")]
        public async Task<IEnumerable<AtMentionSuggestion>> GetAtMentionSuggestions()
        {
            // Returning the collection directly rather than an ActionResult sends it with status
            // 200. No role attribute is present, so only the class-level Authorize and the
            // validation filter stand in front of this call.
            return await _service.GetAtMentionSuggestions();
        }
    }
}
