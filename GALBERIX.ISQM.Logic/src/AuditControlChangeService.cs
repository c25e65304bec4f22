/*
 * Reads the audit change log. GetAll pulls every matching entry from the repository and hands it
 * to the export service to become a file. GetAllPaginated returns one clamped page with a chosen
 * sort order. The search string is passed to the repository untouched in both cases.
 */
using System;
using System.Threading.Tasks;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Data.DTOModels;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for Audit Control Change Service
    /// </summary>
    public interface IAuditControlChangeService
    {
        Task<ExternalFile> GetAll(string searchParameters = null );
        Task<ReadAllChangeLogs> GetAllPaginated(int page = 0, int pageSize = 20, string searchParameters = null, ChangeLogOrderBy orderBy = ChangeLogOrderBy.LoggedDate, bool isDescending = true);

    }

    /// <summary>
    /// Service class for Audit Control Change
    /// </summary>
    public class AuditControlChangeService : IAuditControlChangeService
    {
        private readonly IExportService _exportService;
        private readonly IAuditControlChangeRepository _repository;

        /// <summary>
        /// Constructor for the Audit Control Change Service
        /// </summary>
        public AuditControlChangeService(IAuditControlChangeRepository repository, IExportService exportService)  
        {
            _repository = repository;
            _exportService = exportService;
        }

        public async Task<ExternalFile> GetAll(string searchParameters = null )
        {
            var result = await _repository.GetAll(searchParameters);

            return _exportService.ChangeLog(result);
        }

        /// <summary>
        /// The implementation declares no defaults. Callers that go through
        /// IAuditControlChangeService get the interface's defaults (page 0, size 20, LoggedDate,
        /// descending), because C# takes default values from the type used at the call.
        /// </summary>
        public Task<ReadAllChangeLogs> GetAllPaginated(int page, int pageSize, string searchParameters, ChangeLogOrderBy orderBy, bool isDescending)
        {
            // Clamping example: page -1 becomes 0, size 0 becomes 20, size 301 becomes 300.
            if (page < 0) page = 0;

            if (pageSize <= 0) pageSize = 20;

            if (pageSize > 300) pageSize = 300; //Upper limit cap

            return _repository.GetAll(page, pageSize, searchParameters, orderBy, isDescending);
        }
    }
}
