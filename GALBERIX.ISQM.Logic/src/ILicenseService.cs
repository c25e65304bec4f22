using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for License Service
    /// </summary>
    public interface ILicenseService
    {
        Task<string> Validate();
        /// <summary>
        /// Activation takes the license key as a Guid, while Validate takes no input.
        /// </summary>
        Task<string> Activate(Guid licenseKey);
    }
}
