/*
 * Handles files attached to a test. Uploads are checked for an approved Excel extension and
 * content type before the repository stores them. Reads fill the file's bytes through
 * IBlobService, and deletes remove the blob only on a hard delete. Record data goes through
 * ITestFileRepository, while blob content goes through IBlobService.
 */
namespace GALBERIX.ISQM.Logic
{
    using AutoMapper;
    using GALBERIX.ISQM.Core.Exceptions;
    using GALBERIX.ISQM.Core.Resources;
    using GALBERIX.ISQM.Data;
    using GALBERIX.ISQM.Domain.File;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.Localization;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.IO;

    public class TestFileService : ITestFileService
    {
        private readonly ITestFileRepository _repository;
        private readonly IBlobService _blobService;
        private readonly IStringLocalizer<TestFileService> _localizer;
        private readonly IMapper _mapper;
        private const string TEXT_INVALID_FILE_TYPE = "TEXT_INVALID_FILE_TYPE";

        #region Dependency Injection

        public TestFileService(ITestFileRepository repository
            , IBlobService blobService
            , IStringLocalizer<TestFileService> localizer
            , IMapper mapper)
        {
            this._repository = repository;
            this._blobService = blobService;
            this._localizer = localizer;
            this._mapper = mapper;
        }

        #endregion

        /// <summary>
        /// The member names double as the allowed file extensions, which ValidateFormFile matches
        /// case-insensitively.
        /// </summary>
        private enum ApprovedMIMETypesEnum
        {
            xlsx,
            xls,     // Excel 97-2003
        }
        /// <summary>
        /// Allowed Content-Type values. ContainsValue compares them with the default ordinal,
        /// case-sensitive string comparer.
        /// </summary>
        private readonly Dictionary<ApprovedMIMETypesEnum, string> _approvedMimeTypes = new Dictionary<ApprovedMIMETypesEnum, string>
        {
            { ApprovedMIMETypesEnum.xlsx, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ApprovedMIMETypesEnum.xls, "application/vnd.ms-excel" },
        };

        private void ValidateFormFile(IFormFile fileToValidate)
        {
            // A file name with no extension yields an empty string, which fails the parse below. A
            // name like "a.XLSX" passes, because the parse ignores case.
            var fileExtension = Path.GetExtension(fileToValidate.FileName)?.TrimStart('.');
            bool validFileType = Enum.TryParse(fileExtension, true, out ApprovedMIMETypesEnum _);
            // The extension and MIME checks are independent, so "a.xlsx" sent as
            // application/vnd.ms-excel still passes.
            bool validMimeType = _approvedMimeTypes.ContainsValue(fileToValidate.ContentType);

            // The message is formatted with the extension as parsed, which may be empty.
            if (!validFileType || !validMimeType) { throw new BadRequestException(this._localizer[TEXT_INVALID_FILE_TYPE, fileExtension]); }
        }

        public async Task<TestFile> UploadTestFile(Guid testID, IFormFile uploadedFile)
        {
            ValidateFormFile(uploadedFile);
            return await _repository.UploadTestFile(testID, uploadedFile);
        }

        public async Task<TestFile> GetTestFile(Guid id)
        {
            var existingTestFile = await _repository.GetTestFile(id);
            // Data is set from the blob service, which is given the stored record.
            existingTestFile.Data = await _blobService.DownloadBlobTestFileAsync(existingTestFile);
            return existingTestFile;
        }

        public async Task<IEnumerable<TestFile>> GetAllTestFiles(Guid testID)
        {
            return await _repository.GetAllTestFiles(testID);
        }

        public async Task DeleteTestFile(Guid id, bool softDelete = true)
        {
            var existingTestFile = await _repository.GetTestFile(id);
            // A soft delete leaves the blob in place. A hard delete removes the blob before the
            // record, so a failing blob delete leaves the record as it was.
            if (!softDelete) { await _blobService.DeleteTestFileFromBlobAsync(existingTestFile); }
            await this._repository.DeleteTestFile(id, softDelete);
        }

        public async Task RestoreTestFile(Guid id)
        {
            // Restore changes only the repository record; the blob service is not called.
            await _repository.RestoreTestFile(id);
        }
    }
}
