/*
 * Lists the items assigned to a user: components, component activities, objectives, requirements,
 * risks, responses, tests and findings. Each getter first fills in the request's UserID with the
 * signed-in user when it is blank. It then passes the request to the matching repository query, so
 * a request without a user reads the caller's own items.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.UserItemManagement.APIResponse;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Service class for the items assigned to a user
    /// </summary>
    public class UserItemService : IUserItemService
    {
        private readonly IUserItemRepository _repository;
        /// <summary>
        /// Used only to find the signed-in user when a request leaves UserID blank.
        /// </summary>
        private readonly IUserService _userService;

        public UserItemService(IUserItemRepository repository, IUserService userService)
        {
            _repository = repository;
            _userService = userService;
        }

        public async Task<UserComponents> GetUserComponents(GetUserItems request)
        {
            // Runs before the query so the request already carries a user ID when the repository
            // receives it.
            await EnsureRequestUserID(request);
            return await _repository.GetUserComponents(request);
        }

        public async Task<UserComponentActivities> GetUserComponentActivities(GetUserItems request)
        {
            await EnsureRequestUserID(request);
            return await _repository.GetUserComponentActivities(request);
        }

        public async Task<UserObjectives> GetUserObjectives(GetUserItems request)
        {
            await EnsureRequestUserID(request);
            return await _repository.GetUserObjectives(request);
        }

        public async Task<UserRequirements> GetUserRequirements(GetUserItems request)
        {
            await EnsureRequestUserID(request);
            return await _repository.GetUserRequirements(request);
        }

        public async Task<UserRisks> GetUserRisks(GetUserItems request)
        {
            await EnsureRequestUserID(request);
            return await _repository.GetUserRisks(request);
        }

        public async Task<UserResponses> GetUserResponses(GetUserItems request)
        {
            await EnsureRequestUserID(request);
            return await _repository.GetUserResponses(request);
        }

        public async Task<UserTests> GetUserTests(GetUserItems request)
        {
            await EnsureRequestUserID(request);
            return await _repository.GetUserTests(request);
        }

        public async Task<UserFindings> GetUserFindings(GetUserItems request)
        {
            await EnsureRequestUserID(request);
            return await _repository.GetUserFindings(request);
        }

        /// <summary>
        /// Falls back to the current user when the request names no user
        /// </summary>
        private async Task EnsureRequestUserID(GetUserItems request)
        {
            // The request is changed in place, so the caller's object keeps the filled-in UserID
            // afterwards. A non-blank UserID is left as given, and a null current user makes the
            // assignment throw NullReferenceException.
            if (GenericExtensions.IsNullOrWhiteSpace(request.UserID))
            {
                var currentUser = await _userService.GetCurrentUser();
                request.UserID = currentUser.UserID;
            }
        }
    }
}
