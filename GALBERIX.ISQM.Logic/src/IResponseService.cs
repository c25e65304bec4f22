/*
 * Declares the response contract: create singly or in batch, read by ID or by evaluation period,
 * update, delete, restore and next identifier. It also has three lookups that return the
 * prevention, response and automation type lists.
 */
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface IResponseService
    {
        Task<Response> CreateResponse(NewResponse newResponse);
        Task<IEnumerable<Response>> BatchCreateResponses(IEnumerable<NewResponse> newResponses);
        Task DeleteResponse(Guid id, bool softDelete = true);
        Task RestoreResponse(Guid id);
        Task<Response> GetResponse(Guid id);
        Task<IEnumerable<Response>> GetAllResponses(Guid evaluationPeriodID);
        Task UpdateResponse(UpdateResponse updateResponse);
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);
        /// <summary>
        /// These three lookups take no arguments, so the lists they return do not depend on an
        /// evaluation period.
        /// </summary>
        Task<IEnumerable<PreventionType>> GetPreventionTypes();
        Task<IEnumerable<ResponseType>> GetResponseTypes();
        Task<IEnumerable<AutomationType>> GetAutomationTypes();

    }
}
