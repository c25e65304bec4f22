/*
 * Handles application-wide settings and the branding image, passing most calls straight to the
 * settings repository. Uploaded branding images must have both an approved file extension and an
 * approved content type before the repository stores them. Reading a branding image takes its
 * metadata from the repository, sets the name and type to a PNG logo, and loads the bytes from
 * blob storage.
 */
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public class ApplicationSettingService : IApplicationSettingService
    {
        private const string TEXT_INVALID_FILE_TYPE = "TEXT_INVALID_FILE_TYPE";
        private const string FILE_NOT_AVAILABLE = "FILE_NOT_AVAILABLE";

        private readonly IApplicationSettingRepository _repository;
        private readonly IStringLocalizer<ApplicationSettingService> _localizer;
        private readonly IBlobService _blobService;

        /// <summary>
        /// Values are the accepted upload content types, and the png entry also supplies the
        /// content type returned by GetBrandingImage.
        /// </summary>
        private readonly Dictionary<ApprovedMIMETypesEnum, string> _approvedMimeTypes = new Dictionary<ApprovedMIMETypesEnum, string>
        {
            { ApprovedMIMETypesEnum.png, "image/png" },
            { ApprovedMIMETypesEnum.jpg, "image/jpg" },
            { ApprovedMIMETypesEnum.jpeg, "image/jpeg" },
        };

        /// <summary>
        /// Member names double as the accepted file extensions, matched case-insensitively in
        /// ValidateFormFile.
        /// </summary>
        private enum ApprovedMIMETypesEnum
        {
            png,
            jpg,
            jpeg
        }

        public ApplicationSettingService(IApplicationSettingRepository repository, IBlobService blobService, IStringLocalizer<ApplicationSettingService> localizer)
        {
            _localizer = localizer;
            _repository = repository;
            _blobService = blobService;
        }

        public async Task UpdateApplicationSetting(ApplicationSetting update)
        {
            await _repository.UpdateApplicationSetting(update);
        }

        public async Task<bool> HasComplexRisks()
        {
            return await _repository.HasComplexRisks();
        }

        public async Task<ApplicationSetting> GetApplicationSetting()
        {
            return await _repository.GetApplicationSetting();
        }

        public async Task ToggleComplexRisks()
        {
            await _repository.ToggleComplexRisks();
        }

        public async Task<ExternalFile> UploadBrandingImage(IFormFile brandingImage)
        {
            // A null file skips validation and is handed to the repository as is.
            if (!brandingImage.IsNull())
            {
                ValidateFormFile(brandingImage);
            }

            return await _repository.UploadBrandingImage(brandingImage);
        }

        private void ValidateFormFile(IFormFile fileToValidate)
        {
            // The extension and content type are checked separately: "logo.PNG" with "image/png"
            // passes, "logo.gif" fails on the extension, and a name without an extension gives an
            // empty string that never parses. Any approved extension paired with any approved
            // content type passes, so "logo.png" sent as "image/jpeg" is accepted.
            var extensionCheck = Enum.TryParse(Path.GetExtension(fileToValidate.FileName)?.TrimStart('.'), true, out ApprovedMIMETypesEnum extension);
            var mimeCheck = _approvedMimeTypes.ContainsValue(fileToValidate.ContentType);

            if (!extensionCheck || !mimeCheck)
                throw new BadRequestException(_localizer[TEXT_INVALID_FILE_TYPE]);
        }

        public async Task RestoreDefaultBranding()
        {
            await _repository.RestoreDefaultBranding();
        }

        public async Task<ExternalFile> GetBrandingImage(Guid id)
        {
            var foundFile = await _repository.GetBrandingImage(id.ToGuid());

            // Name, content type and extension are overwritten with PNG values whatever was
            // stored.
            foundFile.Name = "Logo";
            foundFile.ContentType = _approvedMimeTypes[ApprovedMIMETypesEnum.png];
            foundFile.Extension = ".png";

            try
            {
                foundFile.Data = await _blobService.DownloadBrandingImageFromBlobAsync(foundFile.ID); // Get the image data from blob storage
            }
            catch (Exception)
            {
                throw new NotFoundException(_localizer[FILE_NOT_AVAILABLE]);
            }

            return foundFile;
        }
    }
}
