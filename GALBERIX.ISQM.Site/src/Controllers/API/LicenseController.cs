using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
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
    /// Licence key activation. The licence check in Startup lets this path through; the key is kept only when the
    /// licence server accepts it (LicenseService).
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class LicenseController : ControllerBase
    {
        private readonly ILicenseService _service;

        /// <summary>
        /// The service is injected once per controller instance.
        /// </summary>
        public LicenseController(ILicenseService service)
        {
            _service = service;
        }

        /// <summary>
        /// Submits a licence key for activation and returns the service's answer ("Activated" or the refusal).
        /// </summary>
        /// <param name="licenseKey">The licence key.</param>
        [MinimumRole(Roles.ApplicationAdministrator)]
        [HttpPost("activate/{licenseKey}")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "ActivateLicense")]
        public async Task<ActionResult<string>> Activate([FromRoute] Guid licenseKey)
        {
            var result = await _service.Activate(licenseKey);
            return Ok(result);
        }
    }
}
