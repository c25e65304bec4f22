/*
 * Declares the risk contract with the same create, batch create, read, update, delete, restore and
 * next-identifier shape as the requirement and response services.
 */
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface IRiskService
    {        
        Task<Risk> CreateRisk(NewRisk newRisk);
        Task<IEnumerable<Risk>> BatchCreateRisks(IEnumerable<NewRisk> newRisks);
        Task DeleteRisk(Guid id, bool softDelete = true);
        Task RestoreRisk(Guid id);
        Task<Risk> GetRisk(Guid id);
        Task<IEnumerable<Risk>> GetAllRisks(Guid evaluationPeriodID);        
        Task UpdateRisk(UpdateRisk updateRisk);
        /// <summary>
        /// Scoped by evaluation period ID, like the identifier methods of the other services.
        /// </summary>
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);
    }        

}
