/*
 * Validates, stores, reads and deletes process files for a remediation, with the repository
 * handling records and the blob service handling file content. Uploads must pass an extension and
 * MIME type check before the repository receives them. Single reads load the record first and then
 * fill its Data from blob storage. Deletes are soft by default; only a hard delete looks up the
 * records and removes their blobs, before the repository deletion runs.
 */
using AutoMapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public class ProcessFileService : IProcessFileService
    {
        private readonly IProcessFileRepository _repository;
        private readonly IBlobService _blobService;
        private readonly IStringLocalizer<ProcessFileService> _localizer;
        private readonly IMapper _mapper;
        private const string TEXT_INVALID_FILE_TYPE = "TEXT_INVALID_FILE_TYPE";

        /// <summary>
        /// Approved MIME types keyed by enum member; validation checks only the values, so an .xls
        /// name sent with the xlsx MIME type still passes.
        /// </summary>
        private readonly Dictionary<ApprovedMIMETypesEnum, string> _approvedMimeTypes = new Dictionary<ApprovedMIMETypesEnum, string>()
        {
            { ApprovedMIMETypesEnum.xlsx, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ApprovedMIMETypesEnum.xls, "application/vnd.ms-excel" }
        };

        public ProcessFileService(IProcessFileRepository repository, IBlobService blobService, IStringLocalizer<ProcessFileService> localizer, IMapper mapper)
        {
            _repository = repository;
            _blobService = blobService;
            _localizer = localizer;
            _mapper = mapper;
        }



        /// <summary>
        /// Member names double as the accepted extensions in ValidateFormFile.
        /// </summary>
        private enum ApprovedMIMETypesEnum
        {
            xlsx,
            xls
        }

        private void ValidateFormFile(IFormFile fileToValidate)
        {
            string extension = Path.GetExtension(fileToValidate.FileName)?.TrimStart('.'); //Must remove the dot in the extension in order to match correctly

            // The extension must match an enum member name, ignoring case, so "XLSX" is accepted;
            // a name with no extension gives an empty string, which matches no member.
            bool embeddedIsValidExt = Enum.TryParse<ApprovedMIMETypesEnum>(extension, true, out ApprovedMIMETypesEnum _);
            // ContainsValue uses the default string comparer, so the content type must match
            // exactly, including case.
            bool mimeTypeIsValid = _approvedMimeTypes.ContainsValue(fileToValidate.ContentType);

            // Either failed check rejects the file, and the extension is passed as the localized
            // message's argument.
            if (!embeddedIsValidExt || !mimeTypeIsValid)
                throw new BadRequestException(_localizer[TEXT_INVALID_FILE_TYPE, extension]);
        }

        public async Task<ExternalFile> UploadProcessFile(Guid remediationID, IFormFile uploadedFile)
        {
            // Validation comes first, so a rejected file throws BadRequestException before
            // anything is stored.
            ValidateFormFile(uploadedFile);

            var data = await _repository.UploadProcessFile(remediationID, uploadedFile);

            return  data;
        }

        public async Task<ExternalFile> GetProcessFile(Guid id)
        {
            var existingProcessFile = await _repository.GetProcessFile(id);
            // The blob download takes the loaded record to find the content, so the repository
            // lookup must come first.
            existingProcessFile.Data = await _blobService.DownloadBlobProcessFileAsync(existingProcessFile);
            return existingProcessFile;
        }

        public async Task<IEnumerable<ExternalFile>> GetAllProcessFiles(Guid remediationID)
        {
            return await _repository.GetAllProcessFiles(remediationID);
        }

        public async Task DeleteProcessFile(Guid id, bool softDelete = true)
        {
            // A soft delete keeps the blob, so RestoreProcessFile can bring the file back.
            if (!softDelete)
            {
                var existingProcessFile = await _repository.GetProcessFile(id);

                await _blobService.DeleteProcessFileFromBlobAsync(existingProcessFile);
            }

            await _repository.DeleteProcessFile(id, softDelete);
        }

        public async Task BatchDeleteProcessFiles(IEnumerable<Guid> ids, bool softDelete)
        {
            if (!softDelete)
            {
                var existingProcessFiles = await _repository.GetProcessFiles(ids);

                // Each blob deletion is waited on in turn; a failure throws from Wait and stops
                // the loop before the repository batch delete runs.
                existingProcessFiles.ToList()
                    .ForEach(existingProcessFile => { _blobService.DeleteProcessFileFromBlobAsync(existingProcessFile).Wait(); });
            }

            await _repository.BatchDeleteProcessFiles(ids, softDelete);
        }

        public async Task RestoreProcessFile(Guid id)
        {
            await _repository.RestoreProcessFile(id);
        }
    }
}
