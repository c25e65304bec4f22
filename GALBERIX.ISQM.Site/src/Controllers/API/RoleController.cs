/*
 * Serves the list of roles at GET api/Role to authenticated callers that satisfy the ReportReader
 * minimum role, by awaiting IApplicationPermissionService.GetRoles and returning its result.
 */
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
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
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class RoleController : ControllerBase {
        private IApplicationPermissionService _service;

        public RoleController(IApplicationPermissionService service) {
            _service = service;
        }

        //HttpGet
        /// <summary>
        /// Returns the available roles
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Role>))]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetRoles")]
        public async Task<ActionResult<IEnumerable<Role>>> Get() {
            // The list is passed to Ok unchanged, with no filtering or sorting at this layer.
            IEnumerable<Role> result = await _service.GetRoles();

            return Ok(result);
        }
    }
}
