using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// There is one setting record, so Get and Update take no id. ToggleComplexRisks takes no value
    /// and flips the current one: two calls return it to where it started. To set a known state,
    /// read HasComplexRisks first. The branding upload writes both a database record and a blob.
    /// GetBrandingImage is keyed by the ExternalFile id.
    /// </summary>
    public interface IApplicationSettingRepository
    {
        /// <summary>
        /// Retrieve the Isqm application setting
        /// </summary>
        /// <returns>Isqm application setting</returns>
        public Task<ApplicationSetting> GetApplicationSetting();

        /// <summary>
        /// Update the existing Isqm application setting
        /// </summary>
        /// <param name="updated">the Isqm application setting to be updated</param>
        /// <returns></returns>
        public Task UpdateApplicationSetting(ApplicationSetting updated);

        /// <summary>
        /// Upload Branding Image info to repository db and Image to blob
        /// </summary>
        /// <param name="brandingImage"></param>
        public Task<ExternalFile> UploadBrandingImage(IFormFile brandingImage);

        /// <summary>
        /// Get complex risk setting value
        /// </summary>
        /// <returns></returns>
        public Task<bool> HasComplexRisks();

        /// <summary>
        /// Toggle the complex risk setting value for on or off
        /// </summary>
        /// <returns></returns>
        public Task ToggleComplexRisks();

        /// <summary>
        /// Restore the branding logo back to default
        /// </summary>
        /// <returns></returns>
        public Task RestoreDefaultBranding();

        /// <summary>
        /// Download Branding Image from blob
        /// </summary>
        /// <param name="id">External File Id</param>
        /// <returns>External File</returns>
        public Task<ExternalFile> GetBrandingImage(Guid id);
    }
}
