/*
 * Gives system administrators the change log in two forms. One is a whole export file built by the
 * service from an optional search string, and the other is a paged, sorted set of entries. Both
 * actions pass their query values straight to IAuditControlChangeService.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using ChangeLog = GALBERIX.ISQM.Domain.ChangeLog;
using Swashbuckle.AspNetCore.Annotations;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class AuditControlChangeController : ControllerBase
    {
        private IAuditControlChangeService _service;
        public AuditControlChangeController(IAuditControlChangeService service)
        {
            _service = service;
        }

        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [HttpGet]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType(typeof(IEnumerable<ChangeLog>), 200)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllLogsDownload")]
        public async Task<ActionResult<IEnumerable<ChangeLog>>> GetAll(string searchParameters = null)
        {
            // The response is a file download built from the export's Content, ContentType and
            // Name rather than JSON.
            var exportFile  = await _service.GetAll(searchParameters);
            return File(exportFile.Content, exportFile.ContentType, exportFile.Name);
        }

        [ServiceFilter(typeof(ModelValidationAttribute))]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(typeof(ReadAllChangeLogs), 200)]
        [HttpGet("data")]
        [MinimumRole(Roles.SystemAdministrator)]
        [SwaggerOperation(OperationId = "GetAllLogs")]
        public async Task<ReadAllChangeLogs> GetAllPaginated(int page = 0, int pageSize = 20, string searchParameters = null, ChangeLogOrderBy orderBy = ChangeLogOrderBy.LoggedDate, bool isDescending = true)
        {
            // With no query values this asks for page 0 of 20 entries ordered by LoggedDate
            // descending, so the newest logged entries come first; searchParameters stays null
            // unless given.
            return await _service.GetAllPaginated(page, pageSize, searchParameters, orderBy, isDescending);
        }
    }
}
