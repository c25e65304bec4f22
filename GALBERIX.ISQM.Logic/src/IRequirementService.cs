/*
 * Declares the requirement contract: create singly or in batch, read one or all within an
 * evaluation period, update, delete, restore, and read by component.
 */
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface IRequirementService
    {        
        Task<Requirement> CreateRequirement(NewRequirement newRequirement);
        Task<IEnumerable<Requirement>> BatchCreateRequirements(IEnumerable<NewRequirement> newRequirements);
        Task DeleteRequirement(Guid id, bool softDelete = true);
        Task RestoreRequirement(Guid id);
        Task<Requirement> GetRequirement(Guid id);
        Task<IEnumerable<Requirement>> GetAllRequirements(Guid evaluationPeriodID);
        Task UpdateRequirement(UpdateRequirement updateRequirement);
        /// <summary>
        /// Keyed by evaluation period ID, so the identifier it yields depends on that period rather
        /// than being global.
        /// </summary>
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);
        /// <summary>
        /// The component filters come in one request object rather than as separate parameters.
        /// </summary>
        Task<IEnumerable<Requirement>> GetAllRequirementsByComponents(GetAllRequirementsByComponents getAllRequirementsByComponents);
    }

}
