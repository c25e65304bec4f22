/*
 * Declares upload, read, listing, delete and restore for files attached to a process.
 */
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public interface IProcessFileRepository
    {
        Task<ExternalFile> UploadProcessFile(Guid processID, IFormFile uploadedFile);

        Task<ExternalFile> GetProcessFile(Guid id);

        Task<IEnumerable<ExternalFile>> GetProcessFiles(IEnumerable<Guid> ids);

        Task<IEnumerable<ExternalFile>> GetAllProcessFiles(Guid processID);

        /// <summary>
        /// softDelete defaults to true here but has no default in BatchDeleteProcessFiles.
        /// </summary>
        Task DeleteProcessFile(Guid id, bool softDelete = true);

        Task BatchDeleteProcessFiles(IEnumerable<Guid> ids, bool softDelete);

        Task RestoreProcessFile(Guid id);
    }
}
