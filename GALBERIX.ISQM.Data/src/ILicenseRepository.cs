/*
 * Reads a license key, which may be null, and saves one, reporting the outcome as a bool.
 */
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public interface ILicenseRepository
    {
        Task<Guid?> GetLicenseKey();

        Task<bool> SaveLicenseKey(Guid licenseKey);
    }
}
