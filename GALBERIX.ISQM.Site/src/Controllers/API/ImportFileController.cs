using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// The item import workbooks of the Upload items page (an admin page, hence SystemAdministrator throughout).
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class ImportFileController : ControllerBase
    {
        private readonly IImportFileService _service;

        /// <summary>
        /// The service is injected once per controller instance and used by every action below.
        /// </summary>
        public ImportFileController(IImportFileService service)
        {
            _service = service;
        }

        /// <summary>
        /// Imports the items of an uploaded workbook into the evaluation period and keeps the file.
        /// </summary>
        /// <param name="evaluationPeriodID">The evaluation period to import into.</param>
        /// <param name="uploadedFile">The workbook.</param>
        /// <param name="fileDescription">The file's description.</param>
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpPost]
        [SwaggerOperation(OperationId = "UploadImportFile")]
        [ProducesResponseType(typeof(ImportFile), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("upload/{evaluationPeriodID}")]
        public async Task<ActionResult<ImportFile>> Upload([FromRoute] Guid evaluationPeriodID, IFormFile uploadedFile, [FromForm] string fileDescription = null)
        {
            var result = await _service.UploadFile(evaluationPeriodID, uploadedFile, fileDescription);
            return Ok(result);
        }

        /// <summary>
        /// Returns an imported file by its ID.
        /// </summary>
        /// <param name="id">The import file ID.</param>
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpGet]
        [SwaggerOperation(OperationId = "GetImportFile")]
        [ProducesResponseType(typeof(FileContentResult), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("{id}")]
        public async Task<FileContentResult> GetByID([FromRoute] Guid id)
        {
            var result = await _service.GetFile(GetFileType.Imported, id);
            return File(result.Data, result.FileType, $"{result.Name}{result.Extension}");
        }

        /// <summary>
        /// One page of the evaluation period's import files.
        /// </summary>
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpGet]
        [SwaggerOperation(OperationId = "GetImportFiles")]
        [ProducesResponseType(typeof(ReadAllImportFiles), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("All/{evaluationPeriodID}")]
        public async Task<ActionResult<ReadAllImportFiles>> GetAll([FromRoute] Guid evaluationPeriodID, int page = 0, int pageSize = 20, string searchParameters = null, ImportFileOrderBy orderBy = ImportFileOrderBy.CreatedDate, bool isDescending = true)
        {
            var result = await _service.GetAllFiles(evaluationPeriodID, page, pageSize, searchParameters, orderBy, isDescending);
            return Ok(result);
        }

        /// <summary>
        /// Deletes an import file and its blob.
        /// </summary>
        /// <param name="id">The import file ID.</param>
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpDelete]
        [SwaggerOperation(OperationId = "DeleteImportFile")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("{id}")]
        public async Task<ActionResult> Delete([FromRoute] Guid id)
        {
            await _service.DeleteFile(id);
            return NoContent();
        }

        /// <summary>
        /// The logged import errors as one workbook.
        /// </summary>
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpGet]
        [SwaggerOperation(OperationId = "GetImportFileErrors")]
        [ProducesResponseType(typeof(FileContentResult), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Route("Errors")]
        public async Task<ActionResult<ExternalFile>> GetAllImportFileErrors()
        {
            ExternalFile exportFile = await _service.GetAllImportFileErrors();
            return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
        }
    }
}
