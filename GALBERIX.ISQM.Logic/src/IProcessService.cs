/*
 * Declares the process operations of the logic layer. They cover creating one or many processes
 * and reading by ID, by evaluation period or by components. They also cover updating, soft or hard
 * deletion with restore, and proposing the next free identifier within an evaluation period.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.Update;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for Process Service
    /// </summary>
    public interface IProcessService
    {
        Task<Process> CreateProcess(NewProcess newProcess);
        Task<IEnumerable<Process>> BatchCreateProcesses(IEnumerable<NewProcess> newProcesses);
        /// <summary>
        /// Omitting softDelete asks for a soft delete, and RestoreProcess takes the same ID.
        /// </summary>
        Task DeleteProcess(Guid id, bool softDelete = true);
        Task RestoreProcess(Guid id);
        Task<Process> GetProcess(Guid id);
        Task<IEnumerable<Process>> GetAllProcesses(Guid evaluationPeriodID);
        Task<IEnumerable<Process>> GetAllProcessesByComponents(GetAllProcessesByComponents getAllProcessesByComponents);
        Task UpdateProcess(UpdateProcess updateProcess);
        /// <summary>
        /// The identifier is proposed per evaluation period, so the same value can come back for
        /// different periods.
        /// </summary>
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);
    }
}
