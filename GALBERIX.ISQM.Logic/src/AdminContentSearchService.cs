/*
 * Answers an admin content search across eight item kinds (component, process, objective,
 * requirement, risk, response, test, finding) within one evaluation period, by sending each
 * request to the repository for that kind. Each lookup method switches on ItemTypeEnum and awaits
 * one repository call in the matching arm, with two exceptions. GetAllOwnersForAllItemTypes
 * queries all eight repositories one after another and merges the owners. GetRelatedItems also
 * builds the filter labels that go with the returned items. The only shared state is the injected
 * repositories and localizers, set once in the constructor, so calls need no particular order; an
 * ItemTypeEnum value outside the eight handled kinds raises NotFoundException with a localized
 * message.
 */
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.AdminContentSearch;
using GALBERIX.ISQM.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using GALBERIX.ISQM.Core.Resources;
using GALBERIX.ISQM.Core.Extensions;
using System.Linq;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Holds no mutable state after construction, so one instance can serve many requests as long
    /// as the injected repositories allow it.
    /// </summary>
    public class AdminContentSearchService : IAdminContentSearchService
    {
        /// <summary>
        /// One repository per item kind; every switch below picks exactly one of these per call,
        /// except the all-owners merge, which uses all of them.
        /// </summary>
        private readonly IComponentRepository _componentRepository;
        private readonly IObjectiveRepository _objectiveRepository;
        private readonly IRequirementRepository _requirementRepository;
        private readonly IProcessRepository _processRepository;
        private readonly IRiskRepository _riskRepository;
        private readonly IResponseRepository _responseRepository;
        private readonly ITestRepository _testRepository;
        private readonly IFindingRepository _findingRepository;
        /// <summary>
        /// Localizes this service's own messages, here only the not-found text used by every
        /// default arm.
        /// </summary>
        private readonly IStringLocalizer<AdminContentSearchService> _localizer;
        /// <summary>
        /// Localizes the item kind labels shared with other code; the TEXT_ keys below are looked
        /// up through this localizer, not through _localizer.
        /// </summary>
        private readonly IStringLocalizer<SharedTranslations> _sharedLocalizer;
        /// <summary>
        /// Resource key, not display text: it is passed to the localizer indexer, which returns the
        /// translated string for the current culture.
        /// </summary>
        private readonly string TEXT_ITEM_NOT_FOUND = "TEXT_ITEM_NOT_FOUND";

        /// <summary>
        /// Label keys for the eight kinds, reused by GetAvailableSearchItemTypes and by every
        /// filter list in GetRelatedItems, so renaming a key changes both places.
        /// </summary>
        private readonly string TEXT_COMPONENT = "TEXT_COMPONENT";
        private readonly string TEXT_PROCESS = "TEXT_PROCESS";
        private readonly string TEXT_OBJECTIVE = "TEXT_OBJECTIVE";
        private readonly string TEXT_REQUIREMENT = "TEXT_REQUIREMENT";
        private readonly string TEXT_RISK = "TEXT_RISK";
        private readonly string TEXT_RESPONSE = "TEXT_RESPONSE";
        private readonly string TEXT_TEST = "TEXT_TEST";
        private readonly string TEXT_FINDING = "TEXT_FINDING";

        /// <summary>
        /// Parameter order differs from field order; dependency injection resolves by type, so only
        /// hand-written construction must follow this signature. Nothing is null-checked, so a
        /// missing dependency shows up only when a method first uses it.
        /// </summary>
        public AdminContentSearchService(IComponentRepository componentRepository, IObjectiveRepository objectiveRepository, IRequirementRepository requirementRepository, IProcessRepository processRepository, IStringLocalizer<AdminContentSearchService> localizer, IStringLocalizer<SharedTranslations> sharedLocalizer, IRiskRepository riskRepository, IResponseRepository responseRepository, ITestRepository testRepository, IFindingRepository findingRepository)
        {
            _componentRepository = componentRepository;
            _objectiveRepository = objectiveRepository;
            _requirementRepository = requirementRepository;
            _processRepository = processRepository;
            _localizer = localizer;
            _sharedLocalizer = sharedLocalizer;
            _riskRepository = riskRepository;
            _responseRepository = responseRepository;
            _testRepository = testRepository;
            _findingRepository = findingRepository;
        }

        /// <summary>
        /// Builds the fixed list of searchable kinds with localized labels; the list order is the
        /// order callers receive, with Process second here although it is fourth in the switches
        /// below.
        /// </summary>
        public Task<IEnumerable<ItemType>> GetAvailableSearchItemTypes()
        {
            // Only the Process label is turned into a string and passed through ToSentence(true);
            // the others are assigned straight from the localizer. GetRelatedItems does not apply
            // ToSentence, so the Process label can read differently there.
            IEnumerable<ItemType> result = new List<ItemType>
            {
                new ItemType { Label = _sharedLocalizer[TEXT_COMPONENT], Type = ItemTypeEnum.Component },
                new ItemType { Label = _sharedLocalizer[TEXT_PROCESS].ToString().ToSentence(true), Type = ItemTypeEnum.Process },
                new ItemType { Label = _sharedLocalizer[TEXT_OBJECTIVE], Type = ItemTypeEnum.Objective },
                new ItemType { Label = _sharedLocalizer[TEXT_REQUIREMENT], Type = ItemTypeEnum.Requirement },
                new ItemType { Label = _sharedLocalizer[TEXT_RISK], Type = ItemTypeEnum.Risk },
                new ItemType { Label = _sharedLocalizer[TEXT_RESPONSE], Type = ItemTypeEnum.Response },
                new ItemType { Label = _sharedLocalizer[TEXT_TEST], Type = ItemTypeEnum.Test },
                new ItemType { Label = _sharedLocalizer[TEXT_FINDING], Type = ItemTypeEnum.Finding }
            };

            // Nothing here awaits I/O, so a completed task is returned instead of marking the
            // method async.
            return Task.FromResult(result);
        }

        /// <summary>
        /// Forwards searchString unchanged, with no trimming or null check, so what an empty or
        /// null search matches is decided by each repository's GetAdminContentListItems.
        /// </summary>
        public async Task<IEnumerable<ListItem>> GetListItems(Guid evaluationPeriodID, ItemTypeEnum itemType, string searchString)
        {
            // A value such as (ItemTypeEnum)99, or any enum member not listed, falls to the
            // discard arm and throws instead of returning an empty list.
            return itemType switch
            {
                ItemTypeEnum.Component => await _componentRepository.GetAdminContentListItems(evaluationPeriodID, searchString),
                ItemTypeEnum.Objective => await _objectiveRepository.GetAdminContentListItems(evaluationPeriodID, searchString),
                ItemTypeEnum.Requirement => await _requirementRepository.GetAdminContentListItems(evaluationPeriodID, searchString),
                ItemTypeEnum.Process => await _processRepository.GetAdminContentListItems(evaluationPeriodID, searchString),
                ItemTypeEnum.Risk => await _riskRepository.GetAdminContentListItems(evaluationPeriodID, searchString),
                ItemTypeEnum.Response => await _responseRepository.GetAdminContentListItems(evaluationPeriodID, searchString),
                ItemTypeEnum.Test => await _testRepository.GetAdminContentListItems(evaluationPeriodID, searchString),
                ItemTypeEnum.Finding => await _findingRepository.GetAdminContentListItems(evaluationPeriodID, searchString),
                _ => throw new NotFoundException(_localizer[TEXT_ITEM_NOT_FOUND]),
            };
        }

        /// <summary>
        /// Loads every item of one kind in the period, passing the same literal false as the second
        /// argument to every repository. Each arm's result is converted to
        /// IEnumerable&lt;object&gt; through covariance, which works only while the element types
        /// are reference types, so callers must know the kind to cast the items back.
        /// </summary>
        public async Task<IEnumerable<object>> GetAllItemsByType(Guid evaluationPeriodID, ItemTypeEnum itemType)
        {
            return itemType switch
            {
                ItemTypeEnum.Component => await _componentRepository.GetAllComponents(evaluationPeriodID, false),
                ItemTypeEnum.Objective => await _objectiveRepository.GetAllObjectives(evaluationPeriodID, false),
                ItemTypeEnum.Requirement => await _requirementRepository.GetAllRequirements(evaluationPeriodID, false),
                ItemTypeEnum.Process => await _processRepository.GetAllProcesses(evaluationPeriodID, false),
                ItemTypeEnum.Risk => await _riskRepository.GetAllRisks(evaluationPeriodID, false),
                ItemTypeEnum.Response => await _responseRepository.GetAllResponses(evaluationPeriodID, false),
                ItemTypeEnum.Test => await _testRepository.GetAllTests(evaluationPeriodID, false),
                ItemTypeEnum.Finding => await _findingRepository.GetAllFindings(evaluationPeriodID, false),
                _ => throw new NotFoundException(_localizer[TEXT_ITEM_NOT_FOUND]),
            };
        }

        /// <summary>
        /// Returns the owners for one kind; the result is typed as object, although the all-kinds
        /// method below shows each repository call yielding List&lt;Owner&gt;.
        /// </summary>
        public async Task<IEnumerable<object>> GetAllOwnersByItemType(Guid evaluationPeriodID, ItemTypeEnum itemType)
        {
            return itemType switch
            {
                ItemTypeEnum.Component => await _componentRepository.GetAllComponentOwners(evaluationPeriodID),
                ItemTypeEnum.Objective => await _objectiveRepository.GetAllObjectiveOwners(evaluationPeriodID),
                ItemTypeEnum.Requirement => await _requirementRepository.GetAllRequirementOwners(evaluationPeriodID),
                ItemTypeEnum.Process => await _processRepository.GetAllProcessOwners(evaluationPeriodID),
                ItemTypeEnum.Risk => await _riskRepository.GetAllRiskOwners(evaluationPeriodID),
                ItemTypeEnum.Response => await _responseRepository.GetAllResponseOwners(evaluationPeriodID),
                ItemTypeEnum.Test => await _testRepository.GetAllTestOwners(evaluationPeriodID),
                ItemTypeEnum.Finding => await _findingRepository.GetAllFindingOwners(evaluationPeriodID),
                _ => throw new NotFoundException(_localizer[TEXT_ITEM_NOT_FOUND]),
            };
        }

        /// <summary>
        /// Gathers owners from all eight kinds and returns one de-duplicated list sorted by
        /// DisplayName. The eight queries are awaited one after another, so the call takes about as
        /// long as all of them added together, and an exception from any repository ends the whole
        /// method with no partial result.
        /// </summary>
        public async Task<IEnumerable<object>> GetAllOwnersForAllItemTypes(Guid evaluationPeriodID)
        {
            // Accumulator for all kinds; it starts empty, so if every repository returns null or
            // an empty list the method returns an empty list rather than null.
            List<Owner> ownerList = new List<Owner>();

            // Each repository returns its own list, which is only read here and never modified.
            List<Owner> componentOwners = await _componentRepository.GetAllComponentOwners(evaluationPeriodID);
            // The null test is the one that matters, because AddRange throws ArgumentNullException
            // on null; the Count test only skips a call that would add nothing. The same pattern
            // repeats for each kind below.
            if (componentOwners != null && componentOwners.Count > 0) ownerList.AddRange(componentOwners);

            List<Owner> objectiveOwners = await _objectiveRepository.GetAllObjectiveOwners(evaluationPeriodID);
            if (objectiveOwners != null && objectiveOwners.Count > 0) ownerList.AddRange(objectiveOwners);

            List<Owner> requirementOwners = await _requirementRepository.GetAllRequirementOwners(evaluationPeriodID);
            if (requirementOwners != null && requirementOwners.Count > 0) ownerList.AddRange(requirementOwners);

            List<Owner> processOwners = await _processRepository.GetAllProcessOwners(evaluationPeriodID);
            if (processOwners != null && processOwners.Count > 0) ownerList.AddRange(processOwners);

            List<Owner> riskOwners = await _riskRepository.GetAllRiskOwners(evaluationPeriodID);
            if (riskOwners != null && riskOwners.Count > 0) ownerList.AddRange(riskOwners);

            List<Owner> responseOwners = await _responseRepository.GetAllResponseOwners(evaluationPeriodID);
            if (responseOwners != null && responseOwners.Count > 0) ownerList.AddRange(responseOwners);

            List<Owner> testOwners = await _testRepository.GetAllTestOwners(evaluationPeriodID);
            if (testOwners != null && testOwners.Count > 0) ownerList.AddRange(testOwners);

            List<Owner> findingOwners = await _findingRepository.GetAllFindingOwners(evaluationPeriodID);
            if (findingOwners != null && findingOwners.Count > 0) ownerList.AddRange(findingOwners);

            // Distinct compares with Owner's Equals and GetHashCode, so an owner returned by two
            // repositories collapses to one entry only if those methods treat the two objects as
            // equal. Example: component owners [Ann, Bob] and risk owners [Bob, Cy] give Ann, Bob,
            // Cy when the two Bobs compare equal, and Ann, Bob, Bob, Cy when they do not. OrderBy
            // is stable and places a null DisplayName first.
            return ownerList.Distinct().OrderBy(o => o.DisplayName).ToList();
        }

        /// <summary>
        /// With no item chosen, lists every item of the kind in the period. With an item chosen,
        /// lists the items linked to it. In both cases primaryOwnerID and ownerID are passed
        /// through unchanged, and Filters tells the caller which kinds appear.
        /// </summary>
        public async Task<RelatedItemResult> GetRelatedItems(Guid evaluationPeriodID, ItemTypeEnum itemType, Guid? itemID, Guid? primaryOwnerID, Guid? ownerID)
        {
            // Starts empty; every handled case sets both Filters and RelatedItems before the
            // break, and the default case throws, so a returned result always has both set by this
            // method.
            RelatedItemResult result = new RelatedItemResult();

            switch (itemType)
            {
                case ItemTypeEnum.Component:
                    // Nullable<Guid>.Equals(Guid.Empty) is true only when itemID holds the empty
                    // Guid, so an empty Guid counts as no item. A null itemID must be caught by
                    // IsNull, because the else branch reads itemID.Value, which throws when no
                    // value is present. The same test opens every case below.
                    if (itemID.IsNull() || itemID.Equals(Guid.Empty))
                    {
                        // With no item chosen, the only filter offered is the item's own kind.
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_COMPONENT], Type = ItemTypeEnum.Component }
                        };
                        // Uses the evaluation period to scope the listing; the related-items
                        // branch below uses the item ID alone.
                        result.RelatedItems = await _componentRepository.GetAllAdminContentItems(evaluationPeriodID, primaryOwnerID, ownerID);
                    }
                    else
                    {
                        // The kinds offered as filters are fixed per kind in this method and are
                        // not derived from what GetAdminContentRelatedItems returns, so a relation
                        // added in a repository also needs its label added to the matching list
                        // here.
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_COMPONENT], Type = ItemTypeEnum.Component },
                            new ItemType { Label = _sharedLocalizer[TEXT_PROCESS], Type = ItemTypeEnum.Process },
                            new ItemType { Label = _sharedLocalizer[TEXT_OBJECTIVE], Type = ItemTypeEnum.Objective },
                            new ItemType { Label = _sharedLocalizer[TEXT_REQUIREMENT], Type = ItemTypeEnum.Requirement }
                        };
                        // itemID.Value is known to hold a non-empty Guid here because the check
                        // above sent null and empty values to the listing branch.
                        result.RelatedItems = await _componentRepository.GetAdminContentRelatedItems(itemID.Value, primaryOwnerID, ownerID);
                    }
                    break;
                case ItemTypeEnum.Objective:
                    if (itemID.IsNull() || itemID.Equals(Guid.Empty))
                    {
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_OBJECTIVE], Type = ItemTypeEnum.Objective }
                        };
                        result.RelatedItems = await _objectiveRepository.GetAllAdminContentItems(evaluationPeriodID, primaryOwnerID, ownerID);
                    }
                    else
                    {
                        // For an objective, the offered filters are component, objective, risk and
                        // finding; the objective's own kind is second rather than first.
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_COMPONENT], Type = ItemTypeEnum.Component },
                            new ItemType { Label = _sharedLocalizer[TEXT_OBJECTIVE], Type = ItemTypeEnum.Objective },
                            new ItemType { Label = _sharedLocalizer[TEXT_RISK], Type = ItemTypeEnum.Risk },
                            new ItemType { Label = _sharedLocalizer[TEXT_FINDING], Type = ItemTypeEnum.Finding }
                        };
                        result.RelatedItems = await _objectiveRepository.GetAdminContentRelatedItems(itemID.Value, primaryOwnerID, ownerID);
                    }
                    break;
                case ItemTypeEnum.Process:
                    if (itemID.IsNull() || itemID.Equals(Guid.Empty))
                    {
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_PROCESS], Type = ItemTypeEnum.Process }
                        };
                        result.RelatedItems = await _processRepository.GetAllAdminContentItems(evaluationPeriodID, primaryOwnerID, ownerID);
                    }
                    else
                    {
                        // For a process, the offered filters are component, process and risk;
                        // objective and requirement are not offered.
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_COMPONENT], Type = ItemTypeEnum.Component },
                            new ItemType { Label = _sharedLocalizer[TEXT_PROCESS], Type = ItemTypeEnum.Process },
                            new ItemType { Label = _sharedLocalizer[TEXT_RISK], Type = ItemTypeEnum.Risk }
                        };
                        result.RelatedItems = await _processRepository.GetAdminContentRelatedItems(itemID.Value, primaryOwnerID, ownerID);
                    }
                    break;
                case ItemTypeEnum.Requirement:
                    if (itemID.IsNull() || itemID.Equals(Guid.Empty))
                    {
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_REQUIREMENT], Type = ItemTypeEnum.Requirement }
                        };
                        result.RelatedItems = await _requirementRepository.GetAllAdminContentItems(evaluationPeriodID, primaryOwnerID, ownerID);
                    }
                    else
                    {
                        // For a requirement, the offered filters are component, requirement,
                        // response and finding.
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_COMPONENT], Type = ItemTypeEnum.Component },
                            new ItemType { Label = _sharedLocalizer[TEXT_REQUIREMENT], Type = ItemTypeEnum.Requirement },
                            new ItemType { Label = _sharedLocalizer[TEXT_RESPONSE], Type = ItemTypeEnum.Response },
                            new ItemType { Label = _sharedLocalizer[TEXT_FINDING], Type = ItemTypeEnum.Finding }
                        };
                        result.RelatedItems = await _requirementRepository.GetAdminContentRelatedItems(itemID.Value, primaryOwnerID, ownerID);
                    }
                    break;
                case ItemTypeEnum.Risk:
                    if (itemID.IsNull() || itemID.Equals(Guid.Empty))
                    {
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_RISK], Type = ItemTypeEnum.Risk }
                        };
                        result.RelatedItems = await _riskRepository.GetAllAdminContentItems(evaluationPeriodID, primaryOwnerID, ownerID);
                    }
                    else
                    {
                        // For a risk, the risk's own kind comes first, followed by response,
                        // objective, process and finding, five filters in all.
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_RISK], Type = ItemTypeEnum.Risk },
                            new ItemType { Label = _sharedLocalizer[TEXT_RESPONSE], Type = ItemTypeEnum.Response },
                            new ItemType { Label = _sharedLocalizer[TEXT_OBJECTIVE], Type = ItemTypeEnum.Objective },
                            new ItemType { Label = _sharedLocalizer[TEXT_PROCESS], Type = ItemTypeEnum.Process },
                            new ItemType { Label = _sharedLocalizer[TEXT_FINDING], Type = ItemTypeEnum.Finding }
                        };
                        result.RelatedItems = await _riskRepository.GetAdminContentRelatedItems(itemID.Value, primaryOwnerID, ownerID);
                    }
                    break;
                case ItemTypeEnum.Response:
                    if (itemID.IsNull() || itemID.Equals(Guid.Empty))
                    {
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_RESPONSE], Type = ItemTypeEnum.Response }
                        };
                        result.RelatedItems = await _responseRepository.GetAllAdminContentItems(evaluationPeriodID, primaryOwnerID, ownerID);
                    }
                    else
                    {
                        // For a response, the offered filters are response, risk, requirement,
                        // test and finding.
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_RESPONSE], Type = ItemTypeEnum.Response },
                            new ItemType { Label = _sharedLocalizer[TEXT_RISK], Type = ItemTypeEnum.Risk },
                            new ItemType { Label = _sharedLocalizer[TEXT_REQUIREMENT], Type = ItemTypeEnum.Requirement },
                            new ItemType { Label = _sharedLocalizer[TEXT_TEST], Type = ItemTypeEnum.Test },
                            new ItemType { Label = _sharedLocalizer[TEXT_FINDING], Type = ItemTypeEnum.Finding }
                        };
                        result.RelatedItems = await _responseRepository.GetAdminContentRelatedItems(itemID.Value, primaryOwnerID, ownerID);
                    }
                    break;
                case ItemTypeEnum.Test:
                    if (itemID.IsNull() || itemID.Equals(Guid.Empty))
                    {
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_TEST], Type = ItemTypeEnum.Test }
                        };
                        result.RelatedItems = await _testRepository.GetAllAdminContentItems(evaluationPeriodID, primaryOwnerID, ownerID);
                    }
                    else
                    {
                        // For a test, the offered filters are test, response and finding, the
                        // shortest related list after process.
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_TEST], Type = ItemTypeEnum.Test },
                            new ItemType { Label = _sharedLocalizer[TEXT_RESPONSE], Type = ItemTypeEnum.Response },
                            new ItemType { Label = _sharedLocalizer[TEXT_FINDING], Type = ItemTypeEnum.Finding }
                        };
                        result.RelatedItems = await _testRepository.GetAdminContentRelatedItems(itemID.Value, primaryOwnerID, ownerID);
                    }
                    break;
                case ItemTypeEnum.Finding:
                    if (itemID.IsNull() || itemID.Equals(Guid.Empty))
                    {
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_FINDING], Type = ItemTypeEnum.Finding }
                        };
                        result.RelatedItems = await _findingRepository.GetAllAdminContentItems(evaluationPeriodID, primaryOwnerID, ownerID);
                    }
                    else
                    {
                        // For a finding, six filters are offered, with the finding's own kind
                        // last; component and process are not among them.
                        result.Filters = new List<ItemType>
                        {
                            new ItemType { Label = _sharedLocalizer[TEXT_TEST], Type = ItemTypeEnum.Test },
                            new ItemType { Label = _sharedLocalizer[TEXT_RESPONSE], Type = ItemTypeEnum.Response },
                            new ItemType { Label = _sharedLocalizer[TEXT_REQUIREMENT], Type = ItemTypeEnum.Requirement },
                            new ItemType { Label = _sharedLocalizer[TEXT_RISK], Type = ItemTypeEnum.Risk },
                            new ItemType { Label = _sharedLocalizer[TEXT_OBJECTIVE], Type = ItemTypeEnum.Objective },
                            new ItemType { Label = _sharedLocalizer[TEXT_FINDING], Type = ItemTypeEnum.Finding }
                        };
                        result.RelatedItems = await _findingRepository.GetAdminContentRelatedItems(itemID.Value, primaryOwnerID, ownerID);
                    }
                    break;
                default:
                    // Throws before anything is returned, so the partly built result is discarded
                    // and callers get the same NotFoundException as from the other lookup methods.
                    throw new NotFoundException(_localizer[TEXT_ITEM_NOT_FOUND]);
            }

            // Returns whatever the selected repository produced; if that repository returns null,
            // RelatedItems is passed on as null.
            return result;
        }
    }
}
