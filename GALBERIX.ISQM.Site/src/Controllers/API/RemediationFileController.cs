/*
 * Exposes HTTP endpoints under api/RemediationFile to upload, download, list, delete, batch delete
 * and restore remediation files linked to a finding. Each action hands its work to the injected
 * IRemediationFileService and only shapes the HTTP response, so storage and deletion rules live
 * behind that service. The class-level Authorize attribute requires an authenticated user, and
 * each action adds a role gate: Reader for reads, ItemOwner for upload, SystemAdministrator for
 * batch delete and restore, and RequiredRole for single delete.
 */
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using GALBERIX.ISQM.Site.Controllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Swashbuckle.AspNetCore.Annotations;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// Remediation File Controller
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class RemediationFileController : ControllerBase
    {
        /// <summary>
        /// Supplied by dependency injection and set once in the constructor; every action delegates
        /// to it.
        /// </summary>
        private readonly IRemediationFileService _service;

        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="service"></param>
		public RemediationFileController(IRemediationFileService service)
        {
            _service = service;
        }

        /// <summary>
		/// Upload Remediation file.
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
        [SwaggerOperation(OperationId = "UploadRemediationFile")]
        public async Task<ActionResult<RemediationFile>> Upload(Guid findingID, IFormFile uploadedFile)
        {
            // findingID has no binding attribute, so ApiController inference reads it from the
            // query string and uploadedFile from the multipart form. When IsNull reports no file,
            // FileNotFoundException ends the request before the service is called.
            if (uploadedFile.IsNull())
            {
                throw new FileNotFoundException();
            }

            // The service's result is not read; the caller gets 204 with no body and must use
            // GetAll to see the stored file.
            await _service.UploadRemediationFile(findingID, uploadedFile);

            return NoContent();
        }

        /// <summary>
        /// Gets the Remediation File by ID
        /// </summary>
        /// <param name="remediationFileID"></param>
        /// <returns></returns>
        [HttpGet("{remediationFileID}")]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(FileContentResult), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetRemediationFile")]
        public async Task<FileContentResult> GetByID([FromRoute] Guid remediationFileID)
        {
            RemediationFile file = await _service.GetRemediationFile(remediationFileID);
            // The download name is Name and Extension joined with nothing inserted, so "report"
            // and ".pdf" give "report.pdf"; no dot is added, so the extension must carry its own.
            return File(file.Data, file.ContentType, file.Name + file.Extension);
        }

        /// <summary>
        /// Retrieves all remediation files
        /// </summary>
        /// <param name="findingID"></param>
        /// <returns></returns>
        [HttpGet("All/{findingID}")]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(IEnumerable<RemediationFile>), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetFiles")]
        public async Task<ActionResult<IEnumerable<RemediationFile>>> GetAll([FromRoute] Guid findingID)
        {
            // All/{findingID} has two segments, so it never clashes with GetByID's single-segment
            // route; the service's collection is returned unchanged with 200.
            IEnumerable<RemediationFile> remediationFiles = await _service.GetAllRemediationFiles(findingID);
            return Ok(remediationFiles);
        }

        /// <summary>
		/// Deletes a Remediation File by ID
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
        [SwaggerOperation(OperationId = "DeleteRemediationFile")]
        public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true)
        {
            // Both segments are in the route template, so a request must state softDelete to
            // match; the C# default of true does not make it optional in the URL. The flag goes to
            // the service unchanged.
            await _service.DeleteRemediationFile(id, softDelete);
            return NoContent();
        }

        /// <summary>
        /// Batch deletes a collection of Remediation Files by ID
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="softDelete"></param>
        /// <returns></returns>
        [HttpDelete("BatchDelete/{softDelete}")]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "BatchDeleteRemediationFile")]
        public async Task<ActionResult> BatchDelete([FromBody] IEnumerable<Guid> ids, [FromRoute] bool softDelete = true)
        {
            // IDs come from the body and softDelete from the URL; no empty or duplicate check is
            // made here, so the list reaches the service exactly as sent.
            await _service.BatchDeleteRemediationFiles(ids, softDelete);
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
        [SwaggerOperation(OperationId = "RestoreRemediationFile")]
        public async Task<ActionResult> Restore([FromRoute] Guid id)
        {
            // Restore applies only to records removed with softDelete set to true. SystemAdministrator role is
            // required here, the same level as batch delete.
            await _service.RestoreRemediationFile(id);
            return NoContent();
        }
    }
}
