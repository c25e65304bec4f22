/*
 * Declares the asynchronous contract for test data, covering single and batch creation, reads by
 * ID or by evaluation period, updates, deletion with restore, and admin-content queries, plus two
 * Owner lists per period.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.AdminContentSearch;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// an instance of this object will be used to abstract all Test data access
    /// </summary>
    public interface ITestRepository
    {
        Task<Test> CreateTest(NewTest newTest);

        Task<IEnumerable<Test>> BatchCreateTests(IEnumerable<NewTest> newTests);

        /// <summary>
        /// Omitting softDelete passes true, since the default comes from this declaration when the
        /// call goes through the interface.
        /// </summary>
        Task DeleteTest(Guid id, bool softDelete = true);

        Task RestoreTest(Guid id);

        Task<Test> GetTest(Guid id);

        Task<IEnumerable<Test>> GetAllTests(Guid evaluationPeriodID, bool isTrimmed = false);

        Task<List<Owner>> GetAllTestOwners(Guid evaluationPeriodID);

        /// <summary>
        /// Returns the same Owner type as GetAllTestOwners but through a separate method, so
        /// testers and test owners are fetched as distinct lists for the same period.
        /// </summary>
        Task<List<Owner>> GetAllTesters(Guid evaluationPeriodID);

        Task UpdateTest(UpdateTest test);
        Task<IEnumerable<ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString);
        Task<IEnumerable<RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID);
        Task<IEnumerable<RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID);
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);
        Task<bool> HasRelatedItems(Guid id);
    }
}
