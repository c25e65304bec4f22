using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.StatusView;
using GALBERIX.ISQM.Domain.UserItemManagement.APIResponse;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// an instance of this object will be used to abstract all User Items data access
    /// </summary>
    public interface IUserItemRepository
    {
        /// <summary>
        /// Every query in this interface takes the same request shape, so one GetUserItems value
        /// can be reused across the item types a user holds.
        /// </summary>
        Task<UserComponents> GetUserComponents(GetUserItems request);

        Task<UserComponentActivities> GetUserComponentActivities(GetUserItems request);

        Task<UserObjectives> GetUserObjectives(GetUserItems request);

        Task<UserRequirements> GetUserRequirements(GetUserItems request);

        Task<UserRisks> GetUserRisks(GetUserItems request);

        Task<UserResponses> GetUserResponses(GetUserItems request);

        Task<UserTests> GetUserTests(GetUserItems request);

        /// <summary>
        /// Findings use the same request as the other item types even though their repository is
        /// not among these interfaces.
        /// </summary>
        Task<UserFindings> GetUserFindings(GetUserItems request);
    }
}
