using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// The item hierarchy (components down to tests) of an evaluation period.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class HierarchyController : ControllerBase
    {
        private readonly IHierarchyService _service;

        /// <summary>
        /// The service is injected once per controller instance.
        /// </summary>
        public HierarchyController(IHierarchyService service)
        {
            _service = service;
        }

        /// <summary>
        /// The hierarchy of the current evaluation period.
        /// </summary>
        [MinimumRole(Roles.ReportReader)]
        [HttpGet]
        [ProducesResponseType(typeof(ReadHierarchy), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetCurrentHierarchy")]
        public async Task<ActionResult<ReadHierarchy>> GetCurrent()
        {
            var result = await _service.GetHierarchy();
            return Ok(result);
        }

        /// <summary>
        /// The hierarchy of the given evaluation period.
        /// </summary>
        /// <param name="evaluationPeriodID">The evaluation period ID.</param>
        [MinimumRole(Roles.ReportReader)]
        [HttpGet("{evaluationPeriodID}")]
        [ProducesResponseType(typeof(ReadHierarchy), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetHierarchy")]
        public async Task<ActionResult<ReadHierarchy>> GetByEvaluationPeriod([FromRoute] Guid evaluationPeriodID)
        {
            var result = await _service.GetHierarchy(evaluationPeriodID);
            return Ok(result);
        }
    }
}
