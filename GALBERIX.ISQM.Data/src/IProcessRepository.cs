/*
 * Declares data access for processes, covering single and batch create, delete and restore, reads
 * by period or by component, owner lists, admin-content search rows and the next free identifier
 * for a period.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.AdminContentSearch;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.Update;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public interface IProcessRepository
    {
        Task<Process> CreateProcess(NewProcess newProcess);
        /// <summary>
        /// Batch form of CreateProcess that returns the created processes as a sequence.
        /// </summary>
        Task<IEnumerable<Process>> BatchCreateProcesses(IEnumerable<NewProcess> newProcesses);
        Task DeleteProcess(Guid id, bool softDelete = true);
        Task RestoreProcess(Guid id);
        Task<Process> GetProcess(Guid id);
        /// <summary>
        /// isTrimmed defaults to false.
        /// </summary>
        Task<IEnumerable<Process>> GetAllProcesses(Guid evaluationPeriodID, bool isTrimmed = false);
        /// <summary>
        /// Takes its component filter as a GetAllProcessesByComponents request object.
        /// </summary>
        Task<IEnumerable<Process>> GetAllProcessesByComponents(GetAllProcessesByComponents getAllProcessesByComponents);
        Task<List<Owner>> GetAllProcessOwners(Guid evaluationPeriodID);
        
        Task UpdateProcess(UpdateProcess process);

        Task<IEnumerable<ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString);
        /// <summary>
        /// Both owner filters are nullable Guids, so either may be left unset.
        /// </summary>
        Task<IEnumerable<RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID);
        Task<IEnumerable<RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID);
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);

        Task<bool> HasRelatedItems(Guid id);
    }
}
