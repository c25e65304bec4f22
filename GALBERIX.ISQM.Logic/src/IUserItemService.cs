/*
 * Declares eight per-type queries that all take the same GetUserItems request and each return a
 * wrapper for one item kind, from components through findings.
 */
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.UserItemManagement.APIResponse;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Web;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface IUserItemService
    {
        /// <summary>
        /// Because they share one request type, a caller can build the filter once and reuse it for
        /// every query.
        /// </summary>
        Task<UserComponents> GetUserComponents(GetUserItems request);
        Task<UserComponentActivities> GetUserComponentActivities(GetUserItems request);
        Task<UserObjectives> GetUserObjectives(GetUserItems request);
        Task<UserRequirements> GetUserRequirements(GetUserItems request);
        Task<UserRisks> GetUserRisks(GetUserItems request);
        Task<UserResponses> GetUserResponses(GetUserItems request);
        Task<UserTests> GetUserTests(GetUserItems request);
        Task<UserFindings> GetUserFindings(GetUserItems request);
    }

}
