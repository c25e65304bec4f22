/*
 * Declares the contract for files attached to tests: upload from a form file against a test ID,
 * fetch one by file ID or all for a test, delete and restore.
 */
using AutoMapper;
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain.File;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface ITestFileService
    {
        Task<TestFile> UploadTestFile(Guid testID, Microsoft.AspNetCore.Http.IFormFile uploadedFile);
        Task<TestFile> GetTestFile(Guid id);
        Task<IEnumerable<TestFile>> GetAllTestFiles(Guid testID);
        Task DeleteTestFile(Guid id, bool softDelete = true);
        Task RestoreTestFile(Guid id);
    }
}
