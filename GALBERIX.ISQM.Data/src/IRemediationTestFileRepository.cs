/*
 * Declares upload, read, listing, delete and restore for remediation test files keyed by a finding
 * id.
 */
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public interface IRemediationTestFileRepository
    {
        Task<ExternalFile> UploadRemediationTestFile(Guid findingID, IFormFile uploadedFile);

        Task<ExternalFile> GetRemediationTestFile(Guid id);

        Task<IEnumerable<ExternalFile>> GetAllRemediationTestFiles(Guid findingID);

        /// <summary>
        /// softDelete defaults to true.
        /// </summary>
        Task DeleteRemediationTestFile(Guid id, bool softDelete = true);

        Task RestoreRemediationTestFile(Guid id);
    }
}
