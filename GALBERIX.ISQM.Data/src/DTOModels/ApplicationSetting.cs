/*
 * Holds one row of application-wide settings: whether complex risks are used, the app URL, primary
 * colour, a branding image as a data URL, and audit stamps.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class ApplicationSetting
    {
        public Guid Id { get; set; }
        public bool UseComplexRisks { get; set; }
        public string AppUrl { get; set; }
        public string PrimaryColor { get; set; }
        public string BrandingImageDataUrl { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
    }
}
