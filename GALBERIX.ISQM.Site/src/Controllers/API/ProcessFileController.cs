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
    ///ProcessFile API Controller.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class ProcessFileController : ControllerBase
    {
        /// <summary>
        /// Readonly here, unlike the other controllers, so the service cannot be replaced after
        /// construction.
        /// </summary>
        private readonly IProcessFileService _service;

        /// <summary>
        /// The service is injected once per controller instance and used by every action below.
        /// </summary>
        public ProcessFileController(IProcessFileService service)
        {
            _service = service;
        }

        #region POST

        /// <summary>
        /// Create a new ProcessFile.
        /// </summary>
        /// <param name="processID">The ProcessID.</param>
        /// <param name="uploadedFile">The uploadedFile.</param>
        /// <response code="204">Upload was sucessful and FormFile was saved.</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response> 
        [MinimumRole(Roles.ItemOwner)]
        [HttpPost]
        [SwaggerOperation(OperationId = "UploadProcessFile")]
        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("upload/{processID}")]
        public async Task<ActionResult<ExternalFile>> Upload([FromRoute] Guid processID, IFormFile uploadedFile)
        {
            // A request without a form file named uploadedFile binds to null; this check stops it
            // before the service is called.
            if (uploadedFile.IsNull())
            {
                // The thrown exception carries no message, so which status code the client sees
                // depends on the application's exception handling.
                throw new FileNotFoundException();
            }
            // Ok would be more natural for ActionResult<ExternalFile>, but the upload returns 204
            // with no body, so the stored file's details are not sent back.
            await _service.UploadProcessFile(processID, uploadedFile);
            return NoContent();
        }

        #endregion

        #region GET

        /// <summary>
        /// Returns the File by ID.
        /// </summary>
        /// <param name="processFileID">The FileID to be downloaded.</param>
        /// <response code="200">Success - Returns the File content</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="404">NotFound</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response> 
        [MinimumRole(Roles.Reader)]
        [HttpGet]
        [SwaggerOperation(OperationId = "GetProcessFile")]
        [ProducesResponseType(typeof(FileContentResult), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("{processFileID}")]
        public async Task<FileContentResult> GetByID([FromRoute] Guid processFileID)
        {
            var result = await _service.GetProcessFile(processFileID);
            // The download name joins Name and Extension directly, so Extension is expected to
            // include its leading dot; for Name "report" and Extension ".pdf" the file is offered
            // as "report.pdf".
            return File(result.Data, result.ContentType, $"{result.Name}{result.Extension}");
        }

        /// <summary>
        ///  Get all Process's File.
        /// </summary>
        /// <param name="processID">The Process for the File.</param>
        /// <response code="200">Success - Returns the list of Files for the Process</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response>   
        [MinimumRole(Roles.Reader)]
        [HttpGet]
        [Route("All/{processID}")]
        [SwaggerOperation(OperationId = "GetFiles")]
        [ProducesResponseType(typeof(IEnumerable<ExternalFile>), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        public async Task<ActionResult<IEnumerable<ExternalFile>>> GetAll([FromRoute] Guid processID)
        {
            // The list is returned as given by the service, which decides whether soft-deleted
            // files are included.
            var result = await _service.GetAllProcessFiles(processID);
            return Ok(result);
        }

        #endregion

        #region DELETE

        /// <summary>
        /// Delete ProcessFile with the defined ID.
        /// </summary>
        /// <param name="id">The Guid object which is the ProcessFile ID</param>
        /// <param name="softDelete">Delete Flag</param>
        /// <response code="204">Success - Deleted ProcessFile</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="404">NotFound</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response> 
        [RequiredRole]
        [HttpDelete]
        [SwaggerOperation(OperationId = "DeleteProcessFile")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("{id}/{softDelete}")]
        public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true)
        {
            // softDelete is a required path segment here, so its default of true is never applied
            // by routing.
            await _service.DeleteProcessFile(id, softDelete);
            return NoContent();
        }

        /// <summary>
        /// Delete ProcessFiles with the defined IDs.
        /// </summary>
        /// <param name="ids">The Guid object which is the ProcessFile IDs</param>
        /// <param name="softDelete">Should the items be deleted or Inactivated.</param>
        /// <response code="204">Success - Deleted ProcessFiles</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="404">NotFound</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response> 
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpDelete]
        [SwaggerOperation(OperationId = "BatchDeleteProcessFile")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("BatchDelete/{softDelete}")]
        public async Task<ActionResult> BatchDelete([FromBody] IEnumerable<Guid> ids, [FromRoute] bool softDelete = true)
        {
            // The ids come from the JSON body of a DELETE request; some clients and proxies drop
            // bodies on DELETE, and an empty or missing list is passed on for the service to
            // handle.
            await _service.BatchDeleteProcessFiles(ids, softDelete);
            return NoContent();
        }


        /// <summary>
        /// Restore ProcessFile.
        /// </summary>
        /// <param name="id">The Guid object which is the ProcessFile ID.</param>
        /// <response code="204">Success - Restored ProcessFile</response>
        /// <response code="400">Bad Request - Data Validation failed or the request data was altered by system during transit.</response>
        /// <response code="404">NotFound</response>
        /// <response code="500">Internal server error - An exception has been thrown.</response> 
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpPut]
        [SwaggerOperation(OperationId = "RestoreProcessFile")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("Restore/{id}")]
        public async Task<ActionResult> Restore([FromRoute] Guid id)
        {
            // Restore is limited to SystemAdministrator, matching batch delete but stricter than the single
            // delete.
            await _service.RestoreProcessFile(id);
            return NoContent();
        }
        #endregion
    }
}
