/*
 * Enforces business rules for responses in an evaluation period before handing work to
 * IResponseRepository, and builds localized option lists for prevention, response and automation
 * types. Each write first asks IEvaluationPeriodRepository whether the period is frozen. Creates
 * and updates take that period from the input, while deletes and restores take it from the stored
 * record. A frozen period therefore rejects the call before any other check runs. Creates and
 * updates then require a primary owner and a name not already used in the period, while reads and
 * the identifier lookup pass straight through to the repository.
 */
namespace GALBERIX.ISQM.Logic
{
    using GALBERIX.ISQM.Core.Exceptions;
    using GALBERIX.ISQM.Core.Extensions;
    using GALBERIX.ISQM.Core.Resources;
    using GALBERIX.ISQM.Data;
    using GALBERIX.ISQM.Domain;
    using GALBERIX.ISQM.Domain.Create;
    using GALBERIX.ISQM.Domain.Update;
    using Microsoft.Extensions.Localization;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class ResponseService : IResponseService
    {
        private readonly IResponseRepository _repository;
        private readonly IEvaluationPeriodRepository _evaluationPeriodRepository;

        #region Dependency Injection

        /// <summary>
        /// Constructor for the <c>ResponseService</c> object which initializes the local repository object.
        /// </summary>
        public ResponseService(IResponseRepository repository, IStringLocalizer<ResponseService> localizer
            , IStringLocalizer<SharedTranslations> sharedLocalizer, IEvaluationPeriodRepository evaluationPeriodRepository)
        {
            this._repository = repository;
            this._localizer = localizer;
            this._sharedLocalizer = sharedLocalizer;
            this._evaluationPeriodRepository = evaluationPeriodRepository;
        }

        #endregion

        /// <summary>
        /// Localizer for this service's own messages and option labels. Shared messages such as the
        /// name-taken text come from _sharedLocalizer instead. Both are set only by the
        /// constructor.
        /// </summary>
        private IStringLocalizer<ResponseService> _localizer;
        private IStringLocalizer<SharedTranslations> _sharedLocalizer;
        /// <summary>
        /// These constants are resource keys looked up through the localizers, not the displayed
        /// text.
        /// </summary>
        private const string RELATED_ITEMS_FOUND = "RELATED_ITEMS_FOUND";
        private const string TEXT_PREVENTATIVE = "TEXT_PREVENTATIVE";
        private const string TEXT_DETECTIVE = "TEXT_DETECTIVE";
        private const string TEXT_CONTROL = "TEXT_CONTROL";
        private const string TEXT_POLICY = "TEXT_POLICY";
        private const string TEXT_PROCEDURE = "TEXT_PROCEDURE";
        private const string TEXT_MANUAL = "TEXT_MANUAL";
        private const string TEXT_AUTOMATED = "TEXT_AUTOMATED";
        private const string TEXT_MANUAL_IT_DEPENDENT = "TEXT_MANUAL_IT_DEPENDENT";
        private const string TEXT_NO_PRIMARY_OWNER = "TEXT_NO_PRIMARY_OWNER";
        private const string TEXT_NAME_TAKEN = "TEXT_NAME_TAKEN";

        /// <summary>
        /// Checks run in this order: frozen period, then at least one primary owner, then a name
        /// clash. The first failure throws and nothing is written.
        /// </summary>
        public async Task<Response> CreateResponse(NewResponse newResponse)
        {
            await this._evaluationPeriodRepository.ValidateIsNotFrozen(newResponse.EvaluationPeriodID);
            // All returns true for an empty owner list, so a response with no owners at all is
            // rejected as having no primary owner.
            if (newResponse.Owners.All(owner => !owner.IsPrimary)) { throw new UpdateConflictException(this._localizer[TEXT_NO_PRIMARY_OWNER]); }
            List<Response> trimmedExistingResponses = this._repository.GetAllResponses(newResponse.EvaluationPeriodID, true).Result.ToList();
            // String.Equals here is ordinal and case-sensitive, so "Review" and "review" count as
            // different names. The clash message is formatted with the new name.
            if (trimmedExistingResponses.Any(response => response.Name.Equals(newResponse.Name))) { throw new UpdateConflictException(this._sharedLocalizer[TEXT_NAME_TAKEN, newResponse.Name]); }
            return await this._repository.CreateResponse(newResponse);
        }

        public async Task<IEnumerable<Response>> BatchCreateResponses(IEnumerable<NewResponse> newResponses)
        {
            // The frozen check uses only the first item's period. The owner and name checks of
            // CreateResponse are not run for batch items.
            var firstResonse = newResponses.FirstOrDefault();
            await this._evaluationPeriodRepository.ValidateIsNotFrozen(firstResonse.EvaluationPeriodID);
            return await this._repository.BatchCreateResponses(newResponses);
        }

        public async Task DeleteResponse(Guid id, bool softDelete = true)
        {
            // The period to validate comes from the stored record, not the caller, so the record
            // must be loaded first.
            var item = await this._repository.GetResponse(id);
            await this._evaluationPeriodRepository.ValidateIsNotFrozen(item.EvaluationPeriodId);
            // A response with related items is refused with ConflictException and left in place,
            // whether the requested delete is soft or hard.
            if (await this._repository.HasRelatedItems(id)) { throw new ConflictException(this._localizer[RELATED_ITEMS_FOUND]); }
            await this._repository.DeleteResponse(id, softDelete);
        }

        public async Task RestoreResponse(Guid id)
        {
            // As with delete, the frozen check uses the stored record's period.
            var item = await this._repository.GetResponse(id);
            await this._evaluationPeriodRepository.ValidateIsNotFrozen(item.EvaluationPeriodId);
            await this._repository.RestoreResponse(id);
        }

        public async Task<Response> GetResponse(Guid id)
        {
            return await this._repository.GetResponse(id);
        }

        public async Task UpdateResponse(UpdateResponse updateResponse)
        {
            await this._evaluationPeriodRepository.ValidateIsNotFrozen(updateResponse.EvaluationPeriodId);
            if (updateResponse.Owners.All(owner => !owner.IsPrimary)) { throw new UpdateConflictException(this._localizer[TEXT_NO_PRIMARY_OWNER]); }
            List<Response> trimmedExistingResponses = this._repository.GetAllResponses(updateResponse.EvaluationPeriodId, true).Result.ToList();

            // The stored record is found by ID in the period's list to compare names. First throws
            // if the ID is not in that list, before anything is written.
            bool nameChanged = updateResponse.Name != trimmedExistingResponses.First(x => x.ID == updateResponse.ID).Name;
            // The clash check runs only on a rename, because the unchanged record would otherwise
            // match its own name. Example: keeping "A" passes, but renaming "A" to "B" while
            // another response is named "B" throws.
            if (nameChanged)
            {
                if (trimmedExistingResponses.Any(response => response.Name.Equals(updateResponse.Name))) { throw new UpdateConflictException(this._sharedLocalizer[TEXT_NAME_TAKEN, updateResponse.Name]); }
            }
            await this._repository.UpdateResponse(updateResponse);
        }

        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            return await this._repository.GetNextAvailableIdentifier(evaluationPeriodID);
        }

        public async Task<IEnumerable<Response>> GetAllResponses(Guid evaluationPeriodID)
        {
            return await this._repository.GetAllResponses(evaluationPeriodID);
        }

        public Task<IEnumerable<PreventionType>> GetPreventionTypes()
        {
            // The list is rebuilt on every call so labels follow the current UI culture.
            // Task.FromResult wraps it because no I/O is involved.
            var x = new List<PreventionType>
            {
                new PreventionType { Label = this._localizer[TEXT_DETECTIVE], Type = PreventionTypeEnum.Detective },
                new PreventionType { Label = this._localizer[TEXT_PREVENTATIVE], Type = PreventionTypeEnum.Preventative }
            };
            return Task.FromResult<IEnumerable<PreventionType>>(x);
        }

        public Task<IEnumerable<ResponseType>> GetResponseTypes()
        {
            // The entries come back in this order: Policy, Procedure, Control.
            var x = new List<ResponseType>
            {
                new ResponseType { Label = this._localizer[TEXT_POLICY], Type = ResponseTypeEnum.Policy },
                new ResponseType { Label = this._localizer[TEXT_PROCEDURE], Type = ResponseTypeEnum.Procedure },
                new ResponseType { Label = this._localizer[TEXT_CONTROL], Type = ResponseTypeEnum.Control }
            };
            return Task.FromResult<IEnumerable<ResponseType>>(x);
        }

        public Task<IEnumerable<AutomationType>> GetAutomationTypes()
        {
            var x = new List<AutomationType>
            {
                new AutomationType { Label = this._localizer[TEXT_MANUAL], Type = AutomationTypeEnum.Manual },
                new AutomationType { Label = this._localizer[TEXT_AUTOMATED], Type = AutomationTypeEnum.Automated },
                new AutomationType { Label = this._localizer[TEXT_MANUAL_IT_DEPENDENT], Type = AutomationTypeEnum.ManualITDependent }
            };
            return Task.FromResult<IEnumerable<AutomationType>>(x);
        }
    }
}
