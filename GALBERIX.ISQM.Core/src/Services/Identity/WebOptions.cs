/*
 * Settings object that IdentityService receives through IOptions; carries one Graph API URL
 * string.
 */
namespace GALBERIX.ISQM.Core.Services.Identity
{
    public class WebOptions
    {
        public string GraphApiUrl { get; set; }
    }
}
