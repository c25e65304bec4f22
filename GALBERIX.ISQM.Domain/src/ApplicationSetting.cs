/*
 * Carries application-wide settings: a required complex-risks switch, an app URL, a primary color
 * and a branding image data URL.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class ApplicationSetting : BaseMetadata
    {
        public Guid Id { get; set; }

        [Required]
        public bool UseComplexRisks { get; set; }

        public string AppUrl { get; set; }

        public string PrimaryColor { get; set; }

        public string BrandingImageDataUrl { get; set; }
    }
}
