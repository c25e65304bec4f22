/*
 * Reads and writes the application setting, stores branding images and switches complex risk
 * levels on or off, all through the setting repository. The update and upload calls carry the
 * AuthorizeRoleByAppPerm attribute. Uploads return a URL that names the GetBrandingImage endpoint
 * rather than the stored location.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{

    public partial class ApplicationSettingService : IApplicationSettingService
    {
        private readonly IApplicationSettingRepository _repository;
        private readonly IConfiguration _configuration;

        public ApplicationSettingService(
            IApplicationSettingRepository repository,
            IConfiguration configuration)
        {
            _repository = repository;
            _configuration = configuration;
        }

        public async Task<ApplicationSetting> GetApplicationSetting()
        {
            return await _repository.GetApplicationSetting();
        }

        [Logic.Attributes.AuthorizeRoleByAppPerm(Domain.Validations.ApplicationPermissionValidationConstants.RoleRequiredForModifyAppPerm)]
        public Task UpdateApplicationSetting(ApplicationSetting update)
        {
            return _repository.UpdateApplicationSetting(update);
        }

        [Logic.Attributes.AuthorizeRoleByAppPerm(Domain.Validations.ApplicationPermissionValidationConstants.RoleRequiredForModifyAppPerm)]
        public async Task<ExternalFile> UploadBrandingImage(IFormFile brandingImage)
        {
            // The whole upload is buffered in memory so it can be handed to the repository as a
            // byte array.
            using var memoryStream = new MemoryStream();
            await brandingImage.CopyToAsync(memoryStream);
            byte[] data = memoryStream.ToArray();

            var file = await _repository.UploadBrandingImage(new ExternalFile
            {
                FileName = brandingImage.FileName,
                ContentType = brandingImage.ContentType,
                Data = data,
            });

            // The last URL segment is swapped for the endpoint name, so a stored URL a/b/files/42
            // comes back as a/b/files/GetBrandingImage. The returned object carries no Data, only
            // name, URL and content type.
            string[] urlParts = file.URL.Split("/");
            urlParts[urlParts.Length - 1] = "GetBrandingImage";

            return new ExternalFile
            {
                FileName = brandingImage.FileName,
                URL = string.Join("/", urlParts),
                ContentType = brandingImage.ContentType
            };
        }

        public async Task<ExternalFile> GetBrandingImage(Guid id)
        {
            return await _repository.GetBrandingImage(id);
        }

        public async Task<bool> HasComplexRisks()
        {
            return await _repository.HasComplexRisks();
        }

        public async Task ToggleComplexRisks()
        {
            // The flag is read before toggling. When complex risks are off, the complex risk
            // levels are added first so they already exist once the flag turns on. When they are
            // on, only the toggle runs.
            var hasComplexRisks = await _repository.HasComplexRisks();

            if (!hasComplexRisks)
            {
                // Add complex risk levels
                await _repository.AddComplexRiskLevels();
            }

            await _repository.ToggleComplexRisks();
        }
    }
}
