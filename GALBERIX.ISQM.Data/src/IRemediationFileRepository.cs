/*
 * Declares upload, read, listing, delete and restore for remediation files attached to a finding.
 */
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public interface IRemediationFileRepository
    {
        Task<RemediationFile> UploadRemediationFile(Guid findingID, IFormFile uploadedFile);

        Task<RemediationFile> GetRemediationFile(Guid id);

        Task<IEnumerable<RemediationFile>> GetRemediationFiles(IEnumerable<Guid> ids);

        Task<IEnumerable<RemediationFile>> GetAllRemediationFiles(Guid findingID);

        /// <summary>
        /// softDelete defaults to true here but must be given explicitly in
        /// BatchDeleteRemediationFiles.
        /// </summary>
        Task DeleteRemediationFile(Guid id, bool softDelete = true);

        Task BatchDeleteRemediationFiles(IEnumerable<Guid> ids, bool softDelete);

        Task RestoreRemediationFile(Guid id);
    }
}
