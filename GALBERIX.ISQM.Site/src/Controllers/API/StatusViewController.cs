/*
 * Serves the status view of one evaluation period at GET api/StatusView/{evaluationPeriodID},
 * awaiting IStatusViewService.GetStatusView for that Guid and returning its StatusViewResponse.
 */
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.StatusView;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using GALBERIX.ISQM.Site.Controllers.API;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers.API {
    /// <summary>
    /// The caller must be authenticated, and an id segment that is not a Guid fails route binding
    /// and is answered with 400 before Get runs.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class StatusViewController : ControllerBase {
        private IStatusViewService _service;

        public StatusViewController(IStatusViewService service) {
            _service = service;
        }

        /// <summary>
        /// Returns the status view of the evaluation period.
        /// </summary>
        /// <param name="evaluationPeriodID">Guid</param>
        /// <returns></returns>
        [HttpGet("{evaluationPeriodID}")]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(200, Type = typeof(StatusViewResponse))]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetStatusView")]
        public async Task<ActionResult<StatusViewResponse>> Get([FromRoute] Guid evaluationPeriodID) {
            // The service result is returned in a 200 without a null check, so how a missing
            // period is reported depends on the service.
            StatusViewResponse result = await _service.GetStatusView(evaluationPeriodID);

            return Ok(result);
        }
    }
}
