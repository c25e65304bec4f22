/*
 * Declares the contract for remediation test files, which are returned as ExternalFile and grouped
 * by finding ID rather than by a remediation ID.
 */
using AutoMapper;
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Domain.Request;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface IRemediationTestFileService
    {
        Task<ExternalFile> UploadRemediationTestFile(Guid findingID, Microsoft.AspNetCore.Http.IFormFile uploadedFile);
        Task<ExternalFile> GetRemediationTestFile(Guid id);
        Task<IEnumerable<ExternalFile>> GetAllRemediationTestFiles(Guid findingID);
        /// <summary>
        /// Callers using this interface type get softDelete true unless they pass false, whatever
        /// default an implementation declares.
        /// </summary>
        Task DeleteRemediationTestFile(Guid id, bool softDelete = true);
        Task RestoreRemediationTestFile(Guid id);
    }
}
