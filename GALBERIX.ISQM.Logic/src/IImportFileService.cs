/*
 * Defines import file handling: upload into an evaluation period with an optional description,
 * fetch by file type and optional ID, page through files with search and ordering, delete, and log
 * or export import errors.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Domain.Read;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for Import File Service
    /// </summary>
    public interface IImportFileService
    {
        Task<ImportFile> UploadFile(Guid evaluationPeriodID, IFormFile uploadedFile, string fileDescription = null);
        Task<ImportFile> GetFile(GetFileType fileType, Guid? id = null);
        Task<ReadAllImportFiles> GetAllFiles(Guid evaluationPeriodID, int page, int pageSize, string searchParameters, ImportFileOrderBy orderBy, bool isDescending);
        Task DeleteFile(Guid id);
        Task LogImportFileErrors(IEnumerable<string> errorLog, string fileName);
        Task<ExternalFile> GetAllImportFileErrors();
    }
}
