/*
 * Declares upload, read, paged listing and deletion of import files per evaluation period, plus
 * logging and reading of import errors.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Domain.Read;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public interface IImportFileRepository
    {
        /// <summary>
        /// fileDescription is optional and defaults to null.
        /// </summary>
        Task<ImportFile> UploadFile(Guid evaluationPeriodID, IFormFile uploadedFile, string fileDescription = null);

        Task<ImportFile> GetFile(Guid id);

        /// <summary>
        /// Unlike the evaluation-period paging, every paging argument here is required.
        /// </summary>
        Task<ReadAllImportFiles> GetAllFiles(Guid evaluationPeriodID, int page, int pageSize, string searchParameters, ImportFileOrderBy importFileOrderBy, bool isDescending);

        Task<IEnumerable<ImportFile>> GetAllFileNames(Guid evaluationPeriodID);

        Task DeleteFile(Guid id);

        /// <summary>
        /// Logs the error lines against a file name rather than a file id.
        /// </summary>
        Task LogImportFileErrors(IEnumerable<string> errorLog, string fileName);

        Task<IEnumerable<ImportError>> GetAllImportFileErrors();
    }
}
