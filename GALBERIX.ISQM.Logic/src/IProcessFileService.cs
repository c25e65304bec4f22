/*
 * Declares the operations on process files kept per remediation: upload, fetch one or all, delete
 * and restore. A single delete defaults to soft, while a batch delete must state which it is.
 */
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface IProcessFileService
    {
        Task<ExternalFile> UploadProcessFile(Guid remediationID, IFormFile uploadedFile);
        Task<ExternalFile> GetProcessFile(Guid id);
        Task<IEnumerable<ExternalFile>> GetAllProcessFiles(Guid remediationID);
        Task DeleteProcessFile(Guid id, bool softDelete = true);
        Task BatchDeleteProcessFiles(IEnumerable<Guid> ids, bool softDelete);
        Task RestoreProcessFile(Guid id);
    }
}
