/*
 * Reads and writes the application's licence key through a fresh ApplicationContext per call, and
 * records each save with IAuditControlChangeRepository once the write has committed.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Domain;
using Microsoft.EntityFrameworkCore;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// The single stored licence key: one License row at most, written only by SaveLicenseKey.
    /// </summary>
    public class LicenseRepository : ILicenseRepository
    {
        private readonly IConnectionStringService _connectionStringService;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;

        public LicenseRepository(IConnectionStringService connectionStringService, IAuditControlChangeRepository auditControlChangeRepository)
        {
            _connectionStringService = connectionStringService;
            _auditControlChangeRepository = auditControlChangeRepository;
        }

        public async Task<Guid?> GetLicenseKey()
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // The cast to Guid? makes an empty table give null rather than Guid.Empty.
            return await context.Licenses.Select(license => (Guid?)license.LicenseKey).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Stores the key in the one License row, adding the row when there is none.
        /// </summary>
        public async Task<bool> SaveLicenseKey(Guid licenseKey)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            DTOModels.License existing, existingUnmodified;
            try
            {
                existing = await context.Licenses.FirstOrDefaultAsync();
                // This detached copy of the old values is taken before the key changes, and the
                // audit entry compares against it. A null copy marks that the row is being
                // created.
                existingUnmodified = existing.IsNull() ? null : new DTOModels.License { Id = existing.Id, LicenseKey = existing.LicenseKey };
                if (existing.IsNull())
                    await context.Licenses.AddAsync(existing = new DTOModels.License { Id = Guid.NewGuid(), LicenseKey = licenseKey });
                else
                    existing.LicenseKey = licenseKey;

                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                await transaction.RollbackAsync();
                return false;
            }

            // The audit call sits outside the try, so an exception from it propagates instead of
            // becoming false, even though the key is already committed.
            await _auditControlChangeRepository.LogEntityChange(existingUnmodified.IsNull() ? AuditChangeTypeEnum.Create : AuditChangeTypeEnum.Update, existing, existingUnmodified);
            return true;
        }
    }
}
