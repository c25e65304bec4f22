using AutoMapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// The one application setting row. The branding image is kept in blob storage under its own
    /// ID; the setting holds the address it is served from, ending in that ID.
    /// </summary>
    public class ApplicationSettingRepository : IApplicationSettingRepository
    {
        #region DI CTOR
        private const string BRANDING_IMAGE_URL = "/api/ApplicationSettings/GetBrandingImage/";

        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        private readonly IBlobService _blobService;

        public ApplicationSettingRepository(IConnectionStringService connectionStringService,
                          IMapper mapper,
                          IIdentityService identityService,
                          IAuditControlChangeRepository auditControlChangeRepository,
                          IBlobService blobService)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _auditControlChangeRepository = auditControlChangeRepository;
            _blobService = blobService;
        }
        #endregion

        #region Private Methods
        private static Guid? GetBrandingImageID(DTOModels.ApplicationSetting setting)
        {
            return Guid.TryParse(setting.BrandingImageDataUrl?.Split('/').Last(), out Guid id) ? id : null;
        }

        /// <summary>
        /// Loads the setting, applies the change and saves it in a transaction, then logs the update.
        /// </summary>
        private async Task<DTOModels.ApplicationSetting> UpdateSetting(Action<DTOModels.ApplicationSetting> change)
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                await using (var transaction = await context.Database.BeginTransactionAsync())
                {
                    var existing = await context.ApplicationSettings.FirstAsync();
                    var existingUnmodified = _mapper.Map<DTOModels.ApplicationSetting>(existing);

                    change(existing);
                    existing.LastModifiedById = await _identityService.GetMyUserID();
                    existing.LastModifiedDate = DateTime.Now.ToUniversalTime();

                    context.ApplicationSettings.Update(existing);
                    await context.SaveChangesAsync();
                    await transaction.CommitAsync();

                    await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Update, existing, existingUnmodified);

                    return existingUnmodified;
                }
            }
        }
        #endregion

        #region Public Methods
        public async Task<ApplicationSetting> GetApplicationSetting()
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                return _mapper.Map<ApplicationSetting>(await context.ApplicationSettings.FirstAsync());
            }
        }

        /// <summary>
        /// The branding image has its own upload and restore, so it is not taken from the update.
        /// </summary>
        public async Task UpdateApplicationSetting(ApplicationSetting updated)
        {
            await UpdateSetting(existing =>
            {
                existing.UseComplexRisks = updated.UseComplexRisks;
                existing.AppUrl = updated.AppUrl;
                existing.PrimaryColor = updated.PrimaryColor;
            });
        }

        /// <summary>
        /// The new image replaces the previous one, whose blob is then removed.
        /// </summary>
        public async Task<ExternalFile> UploadBrandingImage(IFormFile brandingImage)
        {
            var brandingImageID = Guid.NewGuid();
            await _blobService.UploadBrandingImageToBlobAsync(brandingImageID, brandingImage);

            var previous = await UpdateSetting(existing => existing.BrandingImageDataUrl = BRANDING_IMAGE_URL + brandingImageID);

            var previousImageID = GetBrandingImageID(previous);
            if (previousImageID.HasValue)
                await _blobService.DeleteBrandingImageFromBlobAsync(previousImageID.Value);

            return new ExternalFile
            {
                ID = brandingImageID,
                Name = Path.GetFileNameWithoutExtension(brandingImage.FileName),
                Extension = Path.GetExtension(brandingImage.FileName),
                ContentType = brandingImage.ContentType
            };
        }

        public async Task<bool> HasComplexRisks()
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                return (await context.ApplicationSettings.FirstAsync()).UseComplexRisks;
            }
        }

        public async Task ToggleComplexRisks()
        {
            await UpdateSetting(existing => existing.UseComplexRisks = !existing.UseComplexRisks);
        }

        /// <summary>
        /// Drops the uploaded image and the primary colour, so the default branding shows again.
        /// </summary>
        public async Task RestoreDefaultBranding()
        {
            var previous = await UpdateSetting(existing =>
            {
                existing.BrandingImageDataUrl = null;
                existing.PrimaryColor = null;
            });

            var previousImageID = GetBrandingImageID(previous);
            if (previousImageID.HasValue)
                await _blobService.DeleteBrandingImageFromBlobAsync(previousImageID.Value);
        }

        /// <summary>
        /// Only the image the setting currently points to is found.
        /// </summary>
        public async Task<ExternalFile> GetBrandingImage(Guid id)
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                var existing = await context.ApplicationSettings.FirstAsync();

                if (GetBrandingImageID(existing) != id) throw new NotFoundException();

                return new ExternalFile { ID = id };
            }
        }
        #endregion
    }
}
