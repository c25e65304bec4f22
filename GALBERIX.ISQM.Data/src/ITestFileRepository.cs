using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// an instance of this object will be used to abstract Test File data
    /// </summary>
    public interface ITestFileRepository
    {
        /// <summary>
        /// Attaches the uploaded file to the given test and returns the record for the stored copy.
        /// </summary>
        Task<TestFile> UploadTestFile(Guid testID, IFormFile uploadedFile);
        Task<TestFile> GetTestFile(Guid id);
        Task<IEnumerable<TestFile>> GetAllTestFiles(Guid testID);
        /// <summary>
        /// Soft delete is the default; pass false to remove the file record permanently.
        /// </summary>
        Task DeleteTestFile(Guid id, bool softDelete = true);
        /// <summary>
        /// Reverses a soft delete of the given test file.
        /// </summary>
        Task RestoreTestFile(Guid id);
    }
}
