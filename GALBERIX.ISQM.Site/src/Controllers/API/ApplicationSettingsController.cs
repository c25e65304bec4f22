/*
 * Serves the application settings and branding image over HTTP, handing each request to the
 * injected IApplicationSettingService and turning its outcome into a status response. The
 * complex-risk flag, the settings record and the branding image all live behind that service. Read
 * actions need ReportReader, ToggleComplexRisks needs SystemAdministrator, the branding changes
 * need ApplicationAdministrator, and Update uses RequiredRole with no role argument. Three routes
 * start with a slash, so they sit at the site root rather than under api/ApplicationSettings.
 */
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using System;
using GALBERIX.ISQM.Domain;
using System.IO;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Site.Attributes;
using Swashbuckle.AspNetCore.Annotations;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class ApplicationSettingsController : ControllerBase
    {
        private readonly IApplicationSettingService _applicationSetting;

        public ApplicationSettingsController(IApplicationSettingService applicationSetting)
        {
            _applicationSetting = applicationSetting;
        }

        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [HttpGet("/HasComplexRisks")]
        [MinimumRole(Roles.ReportReader)]
        [SwaggerOperation(OperationId = "HasComplexRisks")]
        [ProducesResponseType(typeof(bool), 200)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult<bool>> HasComplexRisks()
        {
            // The flag comes back as a bare JSON true or false with status 200.
            bool result = await _applicationSetting.HasComplexRisks();
            return Ok(result);
        }

        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [HttpPut("/ToggleComplexRisks")]
        [MinimumRole(Roles.SystemAdministrator)]
        [SwaggerOperation(OperationId = "ToggleComplexRisks")]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> ToggleComplexRisks()
        {
            // No value is sent, so what the flag becomes is decided inside the service; callers
            // that want the resulting value must read it again through HasComplexRisks.
            await _applicationSetting.ToggleComplexRisks();
            return NoContent();
        }

        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ProducesResponseType(404)]
        [HttpPut]
        [RequiredRole]
        [SwaggerOperation(OperationId = "UpdateApplicationSetting")]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> Update([FromBody] GALBERIX.ISQM.Domain.ApplicationSetting updated)
        {
            // The whole settings object is taken from the body and the route carries no id, so the
            // body alone determines what the service updates.
            await _applicationSetting.UpdateApplicationSetting(updated);
            return NoContent();
        }

        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [HttpGet("/GetApplicationSettings")]
        [MinimumRole(Roles.ReportReader)]
        [SwaggerOperation(OperationId = "GetApplicationSettings")]
        [ProducesResponseType(typeof(GALBERIX.ISQM.Domain.ApplicationSetting), 200)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult<GALBERIX.ISQM.Domain.ApplicationSetting>> GetApplicationSetting()
        {
            var appSetting = await _applicationSetting.GetApplicationSetting();
            // Returning the object directly relies on the implicit conversion of ActionResult<T>,
            // which wraps it as a 200 response.
            return appSetting;
        }

        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        [HttpPost("UploadBrandingImage")]
        [MinimumRole(Roles.ApplicationAdministrator)]
        [SwaggerOperation(OperationId = "UploadBrandingImage")]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult<ExternalFile>> UploadBrandingImage(IFormFile brandingImage)
        {
            // A missing form file becomes a FileNotFoundException before the service is called;
            // the status the client sees depends on how the pipeline handles that exception.
            if (brandingImage.IsNull())
                throw new FileNotFoundException();

            await _applicationSetting.UploadBrandingImage(brandingImage);
            return NoContent();
        }

        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        [ProducesResponseType(204)]
        [HttpGet("GetBrandingImage/{id}")]
        [MinimumRole(Roles.ReportReader)]
        [SwaggerOperation(OperationId = "GetBrandingImage")]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<FileContentResult> GetBrandingImage(Guid id)
        {
            var brandingImage = await _applicationSetting.GetBrandingImage(id);

            // The download name joins Name and Extension with no separator, so Extension must hold
            // its own dot: Name "logo" with Extension ".png" gives "logo.png", while "png" would
            // give "logopng". Passing a file name sends the bytes as an attachment with the stored
            // content type.
            return File(brandingImage.Data, brandingImage.ContentType, brandingImage.Name + brandingImage.Extension);
        }

        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        [HttpPut("RestoreDefaultBranding")]
        [MinimumRole(Roles.ApplicationAdministrator)]
        [SwaggerOperation(OperationId = "RestoreDefaultBranding")]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult> RestoreDefaultBranding()
        {
            // Takes no input; what counts as the default branding is defined in the service.
            await _applicationSetting.RestoreDefaultBranding();
            return NoContent();
        }
    }
}
