/*
 * Declares reading and updating the application setting, uploading, fetching and restoring the
 * branding image, and checking or toggling the complex-risk option.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface IApplicationSettingService
    {
        Task<ApplicationSetting> GetApplicationSetting();
        Task UpdateApplicationSetting(ApplicationSetting update);
        Task<ExternalFile> UploadBrandingImage(IFormFile brandingImage);
        Task<bool> HasComplexRisks();
        Task ToggleComplexRisks();
        Task RestoreDefaultBranding();
        Task<ExternalFile> GetBrandingImage(Guid id);
    }
}
