/*
 * Exposes HTTP endpoints under api/RemediationTestFile to upload, download, list, delete and
 * restore remediation test files belonging to a finding. Every action forwards to the injected
 * IRemediationTestFileService and only turns its result into an HTTP response. Authentication is
 * required for the whole class; reads need Reader, upload needs ItemOwner, restore needs
 * SystemAdministrator, and single delete uses RequiredRole. Unlike the remediation file endpoints,
 * there is no batch delete here, and files are handled as ExternalFile records.
 */
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// Remediation Test File Controller
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class RemediationTestFileController : ControllerBase
    {
        /// <summary>
        /// Set once from dependency injection; the only state this controller holds.
        /// </summary>
        private readonly IRemediationTestFileService _service;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="service"></param>
        public RemediationTestFileController(IRemediationTestFileService service)
        {
            _service = service;
        }

        /// <summary>
        /// Upload RemediationTest file.
        /// </summary>
        /// <param name="findingID">The Finding ID.</param>
        /// <param name="uploadedFile">The uploaded file.</param>
        /// <returns></returns>
        [HttpPost]
        [MinimumRole(Roles.ItemOwner)]
        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UploadRemediationTestFile")]
        public async Task<ActionResult<ExternalFile>> Upload(Guid findingID, IFormFile uploadedFile)
        {
            // findingID is read from the query string and uploadedFile from the multipart form by
            // ApiController inference; a file that IsNull reports as absent stops the request with
            // FileNotFoundException before the service runs.
            if (uploadedFile.IsNull())
            {
                throw new FileNotFoundException();
            }

            await _service.UploadRemediationTestFile(findingID, uploadedFile);

            // Whatever the upload produces is not returned; success is a bodiless 204.
            return NoContent();
        }

        /// <summary>
        /// Gets the RemediationTestFile by ID
        /// </summary>
        /// <param name="remediationTestFileID"></param>
        /// <returns></returns>
        [HttpGet("{remediationTestFileID}")]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(FileContentResult), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetRemediationTestFile")]
        public async Task<FileContentResult> GetByID([FromRoute] Guid remediationTestFileID)
        {
            ExternalFile file = await _service.GetRemediationTestFile(remediationTestFileID);
            // The bytes come from the Content property, and the download name is Name plus
            // Extension with no separator inserted, so "test" and ".xlsx" give "test.xlsx".
            return File(file.Content, file.ContentType, file.Name + file.Extension);
        }

        /// <summary>
        /// Retrieves all RemmediationTest file
        /// </summary>
        /// <param name="findingID"></param>
        /// <returns></returns>
        [HttpGet("All/{findingID}")]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(IEnumerable<ExternalFile>), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetFiles")]
        public async Task<ActionResult<IEnumerable<ExternalFile>>> GetAll([FromRoute] Guid findingID)
        {
            // The two-segment All/{findingID} route cannot collide with the one-segment GetByID
            // route.
            IEnumerable<ExternalFile> remediationTestFiles = await _service.GetAllRemediationTestFiles(findingID);
            return Ok(remediationTestFiles);
        }

        /// <summary>
        /// Deletes a RemediationTestFile by ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="softDelete"></param>
        /// <returns></returns>
        [HttpDelete("{id}/{softDelete}")]
        [RequiredRole]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeleteRemediationTestFile")]
        public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true)
        {
            // softDelete is a required route segment, so its C# default of true never fills in for
            // a missing URL part; the value passes to the service unchanged.
            await _service.DeleteRemediationTestFile(id, softDelete);
            return NoContent();
        }

        /// <summary>
        /// Restores record that has been soft-deleted
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPut("Restore/{id}")]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "RestoreRemediationTestFile")]
        public async Task<ActionResult> Restore([FromRoute] Guid id)
        {
            // SystemAdministrator role is required here, a higher level than the ItemOwner role needed to upload.
            await _service.RestoreRemediationTestFile(id);
            // A bodiless 204 signals success; any failure reaches the caller only as an exception
            // from the service.
            return NoContent();
        }
    }
}
