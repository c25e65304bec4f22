/*
 * Declares the contract for files attached to a remediation: upload from a form file, fetch one by
 * ID or all for a remediation, delete and restore.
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
    public interface IRemediationFileService
    {
        Task<RemediationFile> UploadRemediationFile(Guid remediationID, Microsoft.AspNetCore.Http.IFormFile uploadedFile);
        Task<RemediationFile> GetRemediationFile(Guid id);
        Task<IEnumerable<RemediationFile>> GetAllRemediationFiles(Guid remediationID);
        Task DeleteRemediationFile(Guid id, bool softDelete = true);
        /// <summary>
        /// Unlike the single delete, softDelete has no default here, so every batch caller must
        /// choose it explicitly.
        /// </summary>
        Task BatchDeleteRemediationFiles(IEnumerable<Guid> ids, bool softDelete);
        Task RestoreRemediationFile(Guid id);
    }

}
