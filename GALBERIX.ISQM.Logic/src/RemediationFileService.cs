using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using AutoMapper;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Service for remediation evidence files. File content lives in blob storage and metadata in
    /// the repository, so hard deletes must clear both.
    /// </summary>
    public class RemediationFileService : IRemediationFileService
    {
        private readonly IRemediationFileRepository _repository;
        private readonly IBlobService _blobService;
        private readonly IStringLocalizer<RemediationFileService> _localizer;
        private readonly IMapper _mapper;
        private readonly string TEXT_INVALID_FILE_TYPE = "TEXT_INVALID_FILE_TYPE";

        /// <summary>
        /// This is to save the approved mime types for standard evaluation excel files such as AnalysisObjectivesResponses.xlsx
        /// </summary>
        private enum ApprovedMIMETypesEnum
        {
            /// <summary>
            /// Member names double as file extensions for Enum.TryParse, so they must stay exactly
            /// the lowercase extension text.
            /// </summary>
            xlsx,
            xls
        }

        private readonly Dictionary<ApprovedMIMETypesEnum, string> _approvedMimeTypes = new Dictionary<ApprovedMIMETypesEnum, string>
        {
            { ApprovedMIMETypesEnum.xlsx, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ApprovedMIMETypesEnum.xls, "application/vnd.ms-excel" }
        };

        public RemediationFileService(IRemediationFileRepository repository,
                               IBlobService blobService,
                               IStringLocalizer<RemediationFileService> localizer,
                               IMapper mapper)
        {
            _repository = repository;
            _blobService = blobService;
            _localizer = localizer;
            _mapper = mapper;
        }
       
        /// <summary>
        /// This function is to make sure that we can only upload approved excel files types such as the standard evaluation files
        /// </summary>
        /// <param name="fileToValidate">file object of document to validate</param>
        private void ValidateFormFile(IFormFile fileToValidate)
        {
            // First see that the file.FileName is a valid extension (enumeration) and if not that one return the bad request
            string fileExtension = Path.GetExtension(fileToValidate.FileName)?.Remove(0, 1);
            // Enum.TryParse also accepts numeric strings, so an extension such as "1" parses as a
            // defined member.
            bool isValidFileExtensionType = System.Enum.TryParse(fileExtension, true, out ApprovedMIMETypesEnum _);
            // The content type must match one of the two listed MIME strings exactly; both the
            // extension test and this test must pass.
            bool isValidContentType = _approvedMimeTypes.ContainsValue(fileToValidate.ContentType);

            // If it isn't a valid file extension type or content type do not allow it
            if (!isValidFileExtensionType || !isValidContentType)
            {
                throw new BadRequestException(_localizer[TEXT_INVALID_FILE_TYPE, fileExtension]);
            }
        }

        /// <summary>
        /// Upload a RemediationFile
        /// </summary>
        /// <param name="remediationID">The ID of the remediation to upload it to</param>
        /// <param name="uploadedFile">The file being uploaded</param>
        /// <returns>The remediationFile that was created</returns>
        public async Task<RemediationFile> UploadRemediationFile(Guid remediationID, IFormFile uploadedFile)
        {           
            // Upload checks the file type with ValidateFormFile before passing it to the repository.
            ValidateFormFile(uploadedFile);
            return await _repository.UploadRemediationFile(remediationID, uploadedFile);
        }

        /// <summary>
        /// Get RemediationFile by given Id
        /// </summary>
        /// <param name="id">Id of the RemediationFile to get.</param>
        /// <returns>The RemediationFile with the given Id.</returns>
        public async Task<RemediationFile> GetRemediationFile(Guid id)
        {
            RemediationFile existingRemediationFile = await _repository.GetRemediationFile(id);
            // The metadata record is fetched first because the blob download needs that record to
            // locate the content.
            existingRemediationFile.Data = await _blobService.DownloadBlobRemediationFileAsync(existingRemediationFile);
            return existingRemediationFile;
        }

        /// <summary>
        /// Get all RemediationFiles
        /// </summary>
        /// <returns>A list of all remediation files related to remediation ID</returns>
        public async Task<IEnumerable<RemediationFile>> GetAllRemediationFiles(Guid remediationID)
        {
            return await _repository.GetAllRemediationFiles(remediationID);
        }

        /// <summary>
        /// Delete a RemediationFile
        /// </summary>
        /// <param name="id">The id of the RemediationFile to delete</param>
        /// <param name="softDelete">If the file should be soft deleted or not</param>
        /// <returns>The deleted RemediationFile</returns>
        public async Task DeleteRemediationFile(Guid id, bool softDelete = true)
        {
            // If we are hard deleting the file, then we need to delete it from blob storage as well
            if (!softDelete)
            {
                // The record is read before deletion because the blob delete needs its link data,
                // which is gone once the database row is hard-deleted.
                RemediationFile existingRemediationFile = await _repository.GetRemediationFile(id);
                // Have to delete blob first because once the file is deleted from the database we won't have the is_link
                await _blobService.DeleteRemediationFileFromBlobAsync(existingRemediationFile);
            }
            await _repository.DeleteRemediationFile(id, softDelete);
        }

        /// <summary>
        /// Delete RemediationFiles
        /// </summary>
        /// <param name="ids">The IDs of the RemediationFiles to delete</param>
        /// <param name="softDelete">If the files should be soft deleted or not</param>
        /// <returns>The deleted RemediationFiles</returns>
        public async Task BatchDeleteRemediationFiles(IEnumerable<Guid> ids, bool softDelete)
        {
            // If we are hard deleting the file, then we need to delete it from blob storage as well
            if (!softDelete)
            {
                // Only hard deletes touch blob storage; soft-deleted files keep their blobs so
                // they can be restored.
                IEnumerable<RemediationFile> existingRemediationFiles = await _repository.GetRemediationFiles(ids);
                
                // Have to delete blob first because once the file is deleted from the database we won't have the is_link
                existingRemediationFiles.ToList().ForEach(existingRemediationFile => {
                    // Blobs are deleted one at a time, blocking on each. If one fails, the
                    // exception stops the loop, so earlier blobs are already gone while the
                    // database rows remain.
                    _blobService.DeleteRemediationFileFromBlobAsync(existingRemediationFile).Wait(); 
                });
            }
            // The database delete runs only after every blob delete has finished.
            await _repository.BatchDeleteRemediationFiles(ids, softDelete);
        }

        /// <summary>
        /// Restores a soft-deleted RemediationFile
        /// </summary>
        /// <param name="id">The id of the RemediationFile to restore</param>
        public async Task RestoreRemediationFile(Guid id)
        {
            await _repository.RestoreRemediationFile(id);
        }
    }
}
