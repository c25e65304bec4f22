using AutoMapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Resources;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Service for remediation test files, attached by finding ID and stored as ExternalFile
    /// records with blob-backed content.
    /// </summary>
    public class RemediationTestFileService : IRemediationTestFileService
    {
        private readonly IRemediationTestFileRepository _repository;
        private readonly IBlobService _blobService;
        private readonly IStringLocalizer<SharedTranslations> _localizer;
        private const string TEXT_INVALID_FILE_TYPE = "TEXT_INVALID_FILE_TYPE";

        /// <summary>
        /// This is to save the approved mime types for standard evaluation excel files such as AnalysisObjectivesResponses.xlsx
        /// </summary>
        private enum ApprovedMIMETypesEnum
        {
            /// <summary>
            /// Member names must equal the lowercase extensions, because ValidateFormFile parses
            /// the extension text into this enum.
            /// </summary>
            xlsx,
            xls
        }

        private readonly Dictionary<ApprovedMIMETypesEnum, string> _approvedMimeTypes = new Dictionary<ApprovedMIMETypesEnum, string>
        {
            { ApprovedMIMETypesEnum.xlsx, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ApprovedMIMETypesEnum.xls, "application/vnd.ms-excel" }
        };

        public RemediationTestFileService(IRemediationTestFileRepository repository,
                               IBlobService blobService,
                               IStringLocalizer<SharedTranslations> localizer)
        {
            _repository = repository;
            _blobService = blobService;
            _localizer = localizer;
        }
       
        /// <summary>
        /// This function is to make sure that we can only upload approved excel files types such as the standard evaluation files
        /// </summary>
        /// <param name="fileToValidate">file object of document to validate</param>
        private void ValidateFormFile(IFormFile fileToValidate)
        {
            // First see that the file.FileName is a valid extension (enumeration) and if not that one return the bad request
            string fileExtension = Path.GetExtension(fileToValidate.FileName)?.Remove(0, 1);
            // An extension-less name gives an empty string here, which TryParse rejects. Numeric
            // text such as "0" is accepted by TryParse.
            bool isValidFileExtensionType = System.Enum.TryParse(fileExtension, true, out ApprovedMIMETypesEnum _);
            bool isValidContentType = _approvedMimeTypes.ContainsValue(fileToValidate.ContentType);

            // If it isn't a valid file extension type or content type do not allow it
            if (!isValidFileExtensionType || !isValidContentType)
            {
                // The message comes from the shared translations, unlike RemediationFileService,
                // which uses its own localizer.
                throw new BadRequestException(_localizer[TEXT_INVALID_FILE_TYPE, fileExtension]);
            }
        }

        /// <summary>
        /// Upload a RemediationTestFile
        /// </summary>
        /// <param name="findingID">The ID of the finding to upload it to</param>
        /// <param name="uploadedFile">The file being uploaded</param>
        /// <returns>The remediationTestFile that was created</returns>
        public async Task<ExternalFile> UploadRemediationTestFile(Guid findingID, IFormFile uploadedFile)
        {           
            // The file passes through ValidateFormFile before it goes to the repository.
            ValidateFormFile(uploadedFile);
            return await _repository.UploadRemediationTestFile(findingID, uploadedFile);
        }

        /// <summary>
        /// Get RemediationTestFile by given Id
        /// </summary>
        /// <param name="id">Id of the RemediationTestFile to get.</param>
        /// <returns>The RemediationTestFile with the given Id.</returns>
        public async Task<ExternalFile> GetRemediationTestFile(Guid id)
        {
            // Unlike GetRemediationFile, the blob content is not downloaded here; the result holds
            // only what the repository returns.
            return await _repository.GetRemediationTestFile(id);
        }

        /// <summary>
        /// Get all RemediationTestFiles
        /// </summary>
        /// <returns>A list of all remediationTest files related to given Finding ID</returns>
        public async Task<IEnumerable<ExternalFile>> GetAllRemediationTestFiles(Guid findingID)
        {
            return await _repository.GetAllRemediationTestFiles(findingID);
        }

        /// <summary>
        /// Delete a RemediationTestFile
        /// </summary>
        /// <param name="id">The id of the RemediationTestFile to delete</param>
        /// <param name="softDelete">If the file should be soft deleted or not</param>
        /// <returns>The deleted RemediationTestFile</returns>
        public async Task DeleteRemediationTestFile(Guid id, bool softDelete = true)
        {
            // If we are hard deleting the file, then we need to delete it from blob storage as well
            if (!softDelete) await _blobService.DeleteRemediationTestFileFromBlobAsync(id);
            // The blob is deleted by ID before the database row, so a failed blob delete leaves
            // the record untouched.
            await _repository.DeleteRemediationTestFile(id, softDelete);
        }

        /// <summary>
        /// Restores a soft-deleted RemediationTestFile
        /// </summary>
        /// <param name="id">The id of the RemediationTestFile to restore</param>
        public async Task RestoreRemediationTestFile(Guid id)
        {
            await _repository.RestoreRemediationTestFile(id);
        }
    }
}
