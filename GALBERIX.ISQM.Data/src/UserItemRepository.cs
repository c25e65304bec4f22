/*
 * Builds the per-user dashboard lists for one evaluation period: components, component activities,
 * objectives, requirements, risks, responses, tests and findings. Each public method opens its own
 * ApplicationContext and loads the period's non-deleted rows. Most methods then filter in memory
 * to the items the user owns, tests or reviews whose name holds the search text. They map those
 * items with AutoMapper and walk ItemRelationships in either direction to attach related items and
 * bar-graph segments. In every method that loads risks, the default repository rewrites risk
 * levels first when the complex-risks setting is on, and the two private resolvers turn stored
 * test and finding states into dashboard statuses. Every public method writes errors to Trace and
 * rethrows them.
 */
using AutoMapper;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Report;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.UserItemManagement;
using GALBERIX.ISQM.Domain.UserItemManagement.APIResponse;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Only queries the database: no method here saves changes, and each public method works on its
    /// own context, so calls share no loaded entities.
    /// </summary>
    public class UserItemRepository : IUserItemRepository
    {
        #region Declaration

        /// <summary>
        /// Supplies the connection for every new ApplicationContext. Each public method builds and
        /// disposes its own context, so a repository instance keeps no open connection or tracked
        /// entity between calls.
        /// </summary>
        private readonly IConnectionStringService _connectionStringService;
        /// <summary>
        /// Queried once per public call through HasComplexRisks. The answer decides whether loaded
        /// risks pass through the default repository's level mapping before their RiskLevel is
        /// read.
        /// </summary>
        private readonly IApplicationSettingRepository _applicationSettingRepository;
        /// <summary>
        /// Turns loaded entities into the dashboard shapes such as UserComponent, RiskData,
        /// TestData and UserFinding. All later relationship matching compares the IDs these mapped
        /// objects carry, so every step after mapping depends on the mapper keeping entity IDs.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Used only for MapComplexRiskLevels. Its result replaces the loaded risk list whenever
        /// complex risks are on.
        /// </summary>
        private readonly IDefaultRepository _defaultRepository;

        #endregion Declaration

        #region Constructor
                
        /// <summary>
        /// Stores the injected services as given and opens nothing. Database work starts only
        /// inside the public methods.
        /// </summary>
        public UserItemRepository(IConnectionStringService connectionStringService, IApplicationSettingRepository applicationSettingRepository, IMapper mapper, IDefaultRepository defaultRepository)
        {
            _connectionStringService = connectionStringService;
            _applicationSettingRepository = applicationSettingRepository;
            _mapper = mapper;
            _defaultRepository = defaultRepository;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Maps a stored test to the status shown on dashboards. NotStarted becomes PastDue once its
        /// due date has passed, and otherwise stays NotStarted. InProgress, Reviewed and
        /// ReadyForReview become PastDue once overdue, and otherwise InProgress. Completed and
        /// Closed count as Completed whatever the due date. Any status not listed falls through
        /// to NotStarted.
        /// </summary>
        private UserTestStatusEnum ResolveUserTestStatus(TestData testData)
        {
            UserTestStatusEnum return_value = UserTestStatusEnum.NotStarted;

            switch (testData.Status)
            {
                case TestStatusEnum.NotStarted:
                    // A missing due date never makes a test PastDue. The due date is converted to UTC
                    // before comparing, so a test due yesterday in any time zone is already PastDue
                    // today.
                    if (!testData.DueDate.IsNull() && testData.DueDate.ToDateTime().ToUniversalTime() < DateTime.UtcNow)
                        return UserTestStatusEnum.PastDue;

                    break;

                case TestStatusEnum.InProgress:
                case TestStatusEnum.Reviewed:
                case TestStatusEnum.ReadyForReview:
                    // The overdue check runs before InProgress is assigned, so an overdue test in
                    // progress shows as PastDue rather than InProgress.
                    if (!testData.DueDate.IsNull() && testData.DueDate.ToDateTime().ToUniversalTime() < DateTime.UtcNow)
                        return UserTestStatusEnum.PastDue;

                    return_value = UserTestStatusEnum.InProgress;

                    break;

                // These two statuses skip the due-date check entirely, so a completed test is
                // never reported as PastDue.
                case TestStatusEnum.Completed:
                case TestStatusEnum.Closed:
                    return_value = UserTestStatusEnum.Completed;
                    break;
            }

            // Reached by a NotStarted test that is not overdue, by the three in-progress statuses
            // when not overdue, by Completed and Closed, and by any other stored status, which
            // keeps the NotStarted default.
            return return_value;
        }

        /// <summary>
        /// Works out a finding's dashboard type. The checks run in order and each later match
        /// overwrites the earlier one, so the last rule that holds wins. A Deficiency that is also
        /// completed with its remediation plan executed ends up Remediated. A completed finding
        /// without an executed plan ends up Completed, and only an uncompleted Deficiency stays
        /// OpenDeficiency.
        /// </summary>
        private UserFindingTypeEnum ResolveUserFindingStatus(FindingData findingData)
        {
            // A finding that is neither a Deficiency nor Completed keeps this default. Example:
            // Evaluation Deficiency, Status Completed, RemediationPlanExecuted null. The first
            // check sets OpenDeficiency, the second overwrites it with Completed and the third
            // fails, so the result is Completed.
            UserFindingTypeEnum return_value = UserFindingTypeEnum.OpenFinding;

            if (findingData.Evaluation.Equals(FindingEvaluationEnum.Deficiency))
                return_value = UserFindingTypeEnum.OpenDeficiency;

            if (findingData.Status.Equals(FindingStatusEnum.Completed))
                return_value = UserFindingTypeEnum.Completed;

            // Only a RemediationPlanExecuted value equal to true counts, so any other value leaves
            // a completed finding as Completed.
            if (findingData.Status.Equals(FindingStatusEnum.Completed) && findingData.RemediationPlanExecuted == true)
                return_value = UserFindingTypeEnum.Remediated;

            return return_value;
        }
                
        /// <summary>
        /// Returns every non-deleted component of the evaluation period whose name holds the search
        /// text, without filtering by user. Each component gets counts of the non-deleted
        /// requirements, objectives and component activities it is linked to as source.
        /// </summary>
        public async Task<UserComponents> GetUserComponents(GetUserItems request)
        {
            // await using disposes the context when the method exits, including when the catch
            // below rethrows.
            await using var context = new ApplicationContext(_connectionStringService);
            var returnValue = new UserComponents();

            try
            {
                // Gets the Components of the evaluation period
                List<DTOModels.Component> existingComponents = await context.Components
                    .Where(component => component.EvaluationPeriodId == request.EvaluationPeriodID && !component.IsDeleted)
                    .ToListAsync();

                // The search filter runs in memory on the loaded list, so string.Contains is
                // ordinal and case-sensitive, and a blank or whitespace-only search keeps every
                // component. Mapping happens here, before the relationship query, because that
                // query reads the mapped IDs.
                var userComponents = _mapper.Map<List<UserComponent>>(existingComponents.Where(component => request.SearchConditions.IsNullOrWhiteSpace() || component.Name.Contains(request.SearchConditions)).ToList());

                // Gets the relationships in which the Components are the source and the target is not deleted
                List<ItemRelationship> userItemRelationships = await context.ItemRelationships.Where(itemRelationship => userComponents.Select(userComponent => userComponent.ID).Contains(itemRelationship.SourceId)
                    && (context.Requirements.Any(requirement => requirement.Id == itemRelationship.TargetId && !requirement.IsDeleted) || context.Objectives.Any(objective => objective.Id == itemRelationship.TargetId && !objective.IsDeleted) || context.Processes.Any(process => process.Id == itemRelationship.TargetId && !process.IsDeleted)))
                    .ToListAsync();

                // Removes repeated rows by relationship Id before counting, so one link adds at
                // most one to a count.
                userItemRelationships = userItemRelationships.DistinctBy(itemRelationship => itemRelationship.Id).ToList();

                userComponents.ForEach(userComponent =>
                {
                    // Only rows with this component as source exist in the list, because links
                    // where the component is the target were never fetched.
                    List<ItemRelationship> userComponentRelationships = userItemRelationships.Where(itemRelationship => itemRelationship.SourceId.Equals(userComponent.ID)).ToList();

                    // TargetType is stored as text and compared with EnumToString of the item
                    // type. A link that passed the existence check but carries another TargetType
                    // string therefore adds to none of the three counts. Example: two requirement
                    // links and one process link give RequirementsCount 2, ObjectivesCount 0,
                    // ComponentActivitiesCount 1.
                    userComponent.RequirementsCount = userComponentRelationships.Count(itemRelationship => itemRelationship.TargetType.Equals(ItemTypeEnum.Requirement.EnumToString()));
                    userComponent.ObjectivesCount = userComponentRelationships.Count(itemRelationship => itemRelationship.TargetType.Equals(ItemTypeEnum.Objective.EnumToString()));
                    userComponent.ComponentActivitiesCount = userComponentRelationships.Count(itemRelationship => itemRelationship.TargetType.Equals(ItemTypeEnum.Process.EnumToString()));
                });

                // Components come back ordered by Number. OrderBy is deferred, so the sort runs
                // when the caller enumerates Components.
                returnValue.Components = userComponents.OrderBy(userComponent => userComponent.Number);
            }
            catch (Exception e)
            {
                // Writes the exception to Trace, then a bare throw passes it on with its original
                // stack trace.
                System.Diagnostics.Trace.WriteLine(e);

                throw;
            }

            return returnValue;
        }

        /// <summary>
        /// Lists the period's non-deleted processes that the user owns and whose name holds the
        /// search text. Each one carries the risks linked to it in either direction and the
        /// responses linked to those risks. The method also builds response-type and risk-level bar
        /// graphs per activity and over all activities.
        /// </summary>
        public async Task<UserComponentActivities> GetUserComponentActivities(GetUserItems request)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            // Awaited before the try, so a failure here reaches the caller without going through
            // the Trace line in the catch.
            bool useComplexRisks = await _applicationSettingRepository.HasComplexRisks();

            var returnValue = new UserComponentActivities();

            try
            {
                // Gets the processes owned by the user
                List<DTOModels.Process> existingProcesses = await context.Processes.Include(process => process.ProcessOwners)
                    .Where(process => process.EvaluationPeriodId == request.EvaluationPeriodID && !process.IsDeleted)
                    .ToListAsync();
                // Ownership and search are both checked in memory on the loaded list, so an
                // activity with no ProcessOwners row for this user is never returned. The name
                // search is case-sensitive here too.
                List<DTOModels.Process> processes = existingProcesses.Where(process => process.ProcessOwners.Any(processOwner => processOwner.UserId.Equals(request.UserID)) && (request.SearchConditions.IsNullOrWhiteSpace() || process.Name.Contains(request.SearchConditions))).ToList();

                var userComponentActivities = _mapper.Map<List<UserComponentActivity>>(processes);

                // Loads every risk of the period, not only the user's, because any of them may be
                // linked to one of the user's activities.
                var existingRisks = await context.Risks.Include(risk => risk.RiskLevel).Include(risk => risk.RiskOwners)
                    .Where(risk => risk.EvaluationPeriodId == request.EvaluationPeriodID && !risk.IsDeleted)
                    .ToListAsync();

                List<RiskData> existingRiskData = new List<RiskData>();

                if (useComplexRisks)
                {
                    // When complex risks are on, the mapped list replaces the loaded one before
                    // any RiskData is built, so the RiskLevel read in the loop is the mapped one.
                    IEnumerable<DTOModels.Risk> parsedExistingRisks = await _defaultRepository.MapComplexRiskLevels(existingRisks);
                    existingRisks = parsedExistingRisks.ToList();
                }

                foreach (var existingRisk in existingRisks)
                {
                    var dataToAdd = _mapper.Map<RiskData>(existingRisk);
                    // The level type comes from the risk's RiskLevel, which the Include above
                    // loads. The cast turns its stored Type into RiskLevelTypeEnum, whose order
                    // later sorts the risk-level segments.
                    dataToAdd.RiskLevelType = (RiskLevelTypeEnum)existingRisk.RiskLevel.Type;

                    existingRiskData.Add(dataToAdd);
                }

                var existingResponses = await context.Responses.Include(response => response.ResponseOwners)
                    .Where(response => response.EvaluationPeriodId == request.EvaluationPeriodID && !response.IsDeleted)
                    .ToListAsync();
                // Maps every period response up front. The loop below then picks, for each risk,
                // the responses linked to it.
                List<ResponseData> existingResponseData = _mapper.Map<IEnumerable<ResponseData>>(existingResponses).ToList();

                // Fetches links that have a user activity at either end. With no activities the ID
                // list is empty, the query returns no rows and the loop below does no work.
                List<ItemRelationship> userItemRelationships = await context.ItemRelationships.Where(itemRelationship => userComponentActivities.Select(userComponentActivity => userComponentActivity.ID).Contains(itemRelationship.TargetId) || userComponentActivities.Select(userComponentActivity => userComponentActivity.ID).Contains(itemRelationship.SourceId))
                    .ToListAsync();

                userItemRelationships = userItemRelationships.DistinctBy(itemRelationship => itemRelationship.Id).ToList();

                // A second fetch takes every link that touches any period risk. Here a response
                // reaches an activity only through a risk, and this set is what joins each risk to
                // its responses.
                List<ItemRelationship> existingRiskItemRelationships = await context.ItemRelationships.Where(itemRelationship => existingRiskData.Select(risk => risk.ID).Contains(itemRelationship.TargetId) || existingRiskData.Select(risk => risk.ID).Contains(itemRelationship.SourceId))
                    .ToListAsync();

                // Segments from all activities collect here and are reduced by ItemID only at the
                // end. A risk or response shared by several activities therefore counts once in
                // the totals.
                var allComponentActivitiesResponseTypeBarGraphData = new List<BarGraphSegment>();
                var allComponentActivitiesRiskAssessmentTypeBarGraphData = new List<BarGraphSegment>();

                userComponentActivities.ForEach((UserComponentActivity userComponentActivity) =>
                {
                    var userComponentActivitiesResponses = new List<RelatedUserResponse>();
                    var userComponentActivitiesRisks = new List<RelatedUserRisk>();

                    var userComponentActivitiesResponseTypeBarGraphData = new List<BarGraphSegment>();
                    var userRiskAssessmentTypeBarGraphData = new List<BarGraphSegment>();

                    var userComponentActivitiesRelationships = userItemRelationships.Where(itemRelationship => itemRelationship.TargetId.Equals(userComponentActivity.ID) || itemRelationship.SourceId.Equals(userComponentActivity.ID)).ToList();

                    // A risk is related when its ID sits at either end of any of this activity's
                    // links, so the direction of the link does not matter.
                    var existingRelatedRiskData = existingRiskData.Where(risk => userComponentActivitiesRelationships.Any(itemRelationship => itemRelationship.TargetId.Equals(risk.ID) || itemRelationship.SourceId.Equals(risk.ID))).ToList();

                    existingRelatedRiskData.ForEach((RiskData risk) =>
                    {
                        // Label shows the risk's level text. Value holds the enum name, which the
                        // final sorts parse back with ToEnum.
                        var riskSegment = new BarGraphSegment()
                        {
                            Label = risk.RiskLevel,
                            Value = risk.RiskLevelType.ToString(),
                            ObjectType = BarGraphSegmentObjectTypeEnum.RiskLevel,
                            ItemID = risk.ID
                        };

                        userRiskAssessmentTypeBarGraphData.Add(riskSegment);

                        var userComponentActivityRisk = new RelatedUserRisk()
                        {
                            ItemID = risk.ID,
                            Name = risk.Name,
                            Identifier = risk.Identifier,
                            Type = risk.RiskLevelType
                        };

                        // TypeLabel is the enum name turned into sentence form by ToSentence.
                        // Every TypeLabel and segment Label below is built the same way.
                        userComponentActivityRisk.TypeLabel = userComponentActivityRisk.Type.EnumToString().ToSentence();
                        userComponentActivitiesRisks.Add(userComponentActivityRisk);

                        // A response is taken only when one link joins it to this particular risk,
                        // in either direction. A response linked to the activity directly, with no
                        // risk in between, is not picked up here.
                        var existingRelatedResponsesData = existingResponseData.Where(response => existingRiskItemRelationships.Any(itemRelationship => (itemRelationship.TargetId.Equals(response.ID) && itemRelationship.SourceId.Equals(risk.ID)) || (itemRelationship.SourceId.Equals(response.ID) && itemRelationship.TargetId.Equals(risk.ID))));

                        // Responses are walked in ResponseType order. The lists built here are
                        // deduplicated and sorted again after the loop.
                        existingRelatedResponsesData.OrderBy(barGraphSegment => barGraphSegment.ResponseType).ToList().ForEach((ResponseData response) =>
                        {
                            var responseSegment = new BarGraphSegment()
                            {
                                Label = response.ResponseType.EnumToString().ToSentence(),
                                Value = response.ResponseType.EnumToString(),
                                ObjectType = BarGraphSegmentObjectTypeEnum.ResponseType,
                                ItemID = response.ID
                            };

                            userComponentActivitiesResponseTypeBarGraphData.Add(responseSegment);

                            // Adds the activity's whole response-segment list collected so far,
                            // once per response and again after the risk loop, so the totals list
                            // can hold the same segment several times. The DistinctBy on ItemID
                            // before the totals are returned leaves one segment per response.
                            allComponentActivitiesResponseTypeBarGraphData.AddRange(userComponentActivitiesResponseTypeBarGraphData);

                            var userComponentActivityResponse = new RelatedUserResponse()
                            {
                                ItemID = response.ID,
                                Name = response.Name,
                                Identifier = response.Identifier,
                                Type = response.ResponseType
                            };

                            userComponentActivityResponse.TypeLabel = userComponentActivityResponse.Type.EnumToString().ToSentence();
                            userComponentActivitiesResponses.Add(userComponentActivityResponse);
                        });
                    });

                    allComponentActivitiesResponseTypeBarGraphData.AddRange(userComponentActivitiesResponseTypeBarGraphData);

                    // Per-activity graph with one segment per response, ordered by the
                    // ResponseTypeEnum value parsed back from Value rather than alphabetically.
                    // Example: a response reached through two risks is added twice and kept once.
                    userComponentActivity.ResponseTypeBarGraphData = userComponentActivitiesResponseTypeBarGraphData
                        .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                        .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<ResponseTypeEnum>());

                    // Each related response appears once, sorted by type and then by name.
                    userComponentActivity.Responses = userComponentActivitiesResponses
                        .DistinctBy(relatedUserResponse => relatedUserResponse.ItemID)
                        .OrderBy(relatedUserResponse => relatedUserResponse.Type)
                        .ThenBy(relatedUserResponse => relatedUserResponse.Name);

                    // Risk segments join the totals once per activity. The per-activity list is
                    // then deduplicated and sorted by RiskLevelTypeEnum order.
                    allComponentActivitiesRiskAssessmentTypeBarGraphData.AddRange(userRiskAssessmentTypeBarGraphData);
                    userComponentActivity.RiskAssessmentTypeBarGraphData = userRiskAssessmentTypeBarGraphData
                        .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                        .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<RiskLevelTypeEnum>());

                    // Related risks sort by their level type and then by name. The lambda
                    // parameter names do not change what is compared.
                    userComponentActivity.Risks = userComponentActivitiesRisks
                        .DistinctBy(risk => risk.ItemID)
                        .OrderBy(relatedUserResponse => relatedUserResponse.Type)
                        .ThenBy(relatedUserResponse => relatedUserResponse.Name);
                });
                // DistinctBy keeps the first segment seen for each item, so every response and
                // every risk appears once in the totals however many activities link to it.
                returnValue.AllComponentActivityResponseTypeBarGraphData = allComponentActivitiesResponseTypeBarGraphData
                    .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                    .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<ResponseTypeEnum>());

                returnValue.AllComponentActivityRiskAssessmentTypeBarGraphData = allComponentActivitiesRiskAssessmentTypeBarGraphData
                    .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                    .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<RiskLevelTypeEnum>());

                // Activities are returned by name. Each one already holds its own graphs and
                // related lists set in the loop.
                returnValue.ComponentActivities = userComponentActivities.OrderBy(userComponentActivity => userComponentActivity.Name);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine(exception);

                throw;
            }

            return returnValue;
        }

        /// <summary>
        /// Follows the same flow as the component-activity view, but for objectives the user owns
        /// that match the search. Each objective carries the risks linked to it in either direction
        /// and the responses linked to those risks. Response-type and risk-level graphs are built
        /// per objective and over all objectives.
        /// </summary>
        public async Task<UserObjectives> GetUserObjectives(GetUserItems request)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            bool useComplexRisks = await _applicationSettingRepository.HasComplexRisks();

            var returnValue = new UserObjectives();

            try
            {
                // Gets the objectives owned by the user
                List<DTOModels.Objective> existingObjectives = await context.Objectives.Include(objective => objective.ObjectiveOwners)
                    .Where(objective => objective.EvaluationPeriodId == request.EvaluationPeriodID && !objective.IsDeleted)
                    .ToListAsync();
                // The owner and search filters run in memory. An objective is returned only when
                // at least one ObjectiveOwners row holds this user's ID.
                List<DTOModels.Objective> objectives = existingObjectives.Where(objective => objective.ObjectiveOwners.Any(objectiveOwner => objectiveOwner.UserId.Equals(request.UserID)) && (request.SearchConditions.IsNullOrWhiteSpace() || objective.Name.Contains(request.SearchConditions))).ToList();

                var userObjectives = _mapper.Map<List<UserObjective>>(objectives);

                // Loads all period risks, because any of them may be linked to one of the user's
                // objectives.
                var existingRisks = await context.Risks.Include(risk => risk.RiskLevel).Include(risk => risk.RiskOwners)
                    .Where(risk => risk.EvaluationPeriodId == request.EvaluationPeriodID && !risk.IsDeleted)
                    .ToListAsync();

                List<RiskData> existingRiskData = new List<RiskData>();

                if (useComplexRisks)
                {
                    IEnumerable<DTOModels.Risk> parsedExistingRisks = await _defaultRepository.MapComplexRiskLevels(existingRisks);
                    existingRisks = parsedExistingRisks.ToList();
                }

                foreach (var existingRisk in existingRisks)
                {
                    var dataToAdd = _mapper.Map<RiskData>(existingRisk);
                    dataToAdd.RiskLevelType = (RiskLevelTypeEnum)existingRisk.RiskLevel.Type;

                    existingRiskData.Add(dataToAdd);
                }

                var existingResponses = await context.Responses.Include(response => response.ResponseOwners)
                    .Where(response => response.EvaluationPeriodId == request.EvaluationPeriodID && !response.IsDeleted)
                    .ToListAsync();
                List<ResponseData> existingResponseData = _mapper.Map<IEnumerable<ResponseData>>(existingResponses).ToList();

                // Links with a user objective at either end. The next line reduces them to one row
                // per relationship Id.
                List<ItemRelationship> userItemRelationships = await context.ItemRelationships.Where(itemRelationship => userObjectives.Select(userObjective => userObjective.ID).Contains(itemRelationship.TargetId) || userObjectives.Select(userObjective => userObjective.ID).Contains(itemRelationship.SourceId))
                    .ToListAsync();

                userItemRelationships = userItemRelationships.DistinctBy(itemRelationship => itemRelationship.Id).ToList();

                // Every link that touches a period risk. It joins each related risk to its
                // responses inside the loop.
                List<ItemRelationship> existingRiskItemRelationships = await context.ItemRelationships.Where(itemRelationship => existingRiskData.Select(risk => risk.ID).Contains(itemRelationship.TargetId) || existingRiskData.Select(risk => risk.ID).Contains(itemRelationship.SourceId))
                    .ToListAsync();

                // Totals across all objectives. They are deduplicated by ItemID only when the
                // result is assembled.
                var allObjectiveResponseTypeBarGraphData = new List<BarGraphSegment>();
                var allObjectiveRiskAssessmentTypeBarGraphData = new List<BarGraphSegment>();

                userObjectives.ForEach((UserObjective userObjective) =>
                {
                    var userObjectiveResponses = new List<RelatedUserResponse>();
                    var userObjectiveRisks = new List<RelatedUserRisk>();

                    var userObjectiveResponseTypeBarGraphData = new List<BarGraphSegment>();
                    var userRiskAssessmentTypeBarGraphData = new List<BarGraphSegment>();

                    var userObjectiveRelationships = userItemRelationships.Where(itemRelationship => itemRelationship.TargetId.Equals(userObjective.ID) || itemRelationship.SourceId.Equals(userObjective.ID)).ToList();

                    // Example: objective O is linked to risks R1 and R2, which gives two risk
                    // segments. A response linked to both risks is added twice and kept once by
                    // the DistinctBy on ItemID below.
                    var existingRelatedRiskData = existingRiskData.Where(risk => userObjectiveRelationships.Any(itemRelationship => itemRelationship.TargetId.Equals(risk.ID) || itemRelationship.SourceId.Equals(risk.ID))).ToList();

                    existingRelatedRiskData.ForEach((RiskData risk) =>
                    {
                        var riskSegment = new BarGraphSegment()
                        {
                            Label = risk.RiskLevel,
                            Value = risk.RiskLevelType.ToString(),
                            ObjectType = BarGraphSegmentObjectTypeEnum.RiskLevel,
                            ItemID = risk.ID
                        };

                        userRiskAssessmentTypeBarGraphData.Add(riskSegment);

                        var userObjectiveRisk = new RelatedUserRisk()
                        {
                            ItemID = risk.ID,
                            Name = risk.Name,
                            Identifier = risk.Identifier,
                            Type = risk.RiskLevelType
                        };

                        userObjectiveRisk.TypeLabel = userObjectiveRisk.Type.EnumToString().ToSentence();
                        userObjectiveRisks.Add(userObjectiveRisk);

                        // The response must be joined to this risk specifically. A response linked
                        // to the objective with no risk in between is not listed.
                        var existingRelatedResponsesData = existingResponseData.Where(response => existingRiskItemRelationships.Any(itemRelationship => (itemRelationship.TargetId.Equals(response.ID) && itemRelationship.SourceId.Equals(risk.ID)) || (itemRelationship.SourceId.Equals(response.ID) && itemRelationship.TargetId.Equals(risk.ID))));

                        existingRelatedResponsesData.OrderBy(barGraphSegment => barGraphSegment.ResponseType).ToList().ForEach((ResponseData response) =>
                        {
                            var responseSegment = new BarGraphSegment()
                            {
                                Label = response.ResponseType.EnumToString().ToSentence(),
                                Value = response.ResponseType.EnumToString(),
                                ObjectType = BarGraphSegmentObjectTypeEnum.ResponseType,
                                ItemID = response.ID
                            };

                            userObjectiveResponseTypeBarGraphData.Add(responseSegment);

                            var userObjectiveResponse = new RelatedUserResponse()
                            {
                                ItemID = response.ID,
                                Name = response.Name,
                                Identifier = response.Identifier,
                                Type = response.ResponseType
                            };

                            userObjectiveResponse.TypeLabel = userObjectiveResponse.Type.EnumToString().ToSentence();
                            userObjectiveResponses.Add(userObjectiveResponse);
                        });
                    });

                    // Response segments join the totals once per objective, after all of its risks
                    // have been walked.
                    allObjectiveResponseTypeBarGraphData.AddRange(userObjectiveResponseTypeBarGraphData);

                    userObjective.ResponseTypeBarGraphData = userObjectiveResponseTypeBarGraphData
                        .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                        .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<ResponseTypeEnum>());

                    userObjective.Responses = userObjectiveResponses
                        .DistinctBy(relatedUserResponse => relatedUserResponse.ItemID)
                        .OrderBy(relatedUserResponse => relatedUserResponse.Type)
                        .ThenBy(relatedUserResponse => relatedUserResponse.Name);

                    // Risk segments join the totals before the per-objective list is deduplicated,
                    // so the totals depend on their own DistinctBy at the end.
                    allObjectiveRiskAssessmentTypeBarGraphData.AddRange(userRiskAssessmentTypeBarGraphData);
                    userObjective.RiskAssessmentTypeBarGraphData = userRiskAssessmentTypeBarGraphData
                        .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                        .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<RiskLevelTypeEnum>());

                    userObjective.Risks = userObjectiveRisks
                        .DistinctBy(userRisk => userRisk.ItemID)
                        .OrderBy(relatedUserRisk => relatedUserRisk.Type)
                        .ThenBy(relatedUserRisk => relatedUserRisk.Name);
                });
                // Each response and each risk appears once in the totals, ordered by enum value
                // rather than by label text.
                returnValue.AllObjectiveResponseTypeBarGraphData = allObjectiveResponseTypeBarGraphData
                    .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                    .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<ResponseTypeEnum>());

                returnValue.AllObjectiveRiskAssessmentTypeBarGraphData = allObjectiveRiskAssessmentTypeBarGraphData
                    .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                    .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<RiskLevelTypeEnum>());

                // Objectives are returned by name, each already carrying its graphs and related
                // lists.
                returnValue.Objectives = userObjectives.OrderBy(userObjective => userObjective.Name);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine(exception);

                throw;
            }

            return returnValue;
        }

        /// <summary>
        /// Lists requirements the user owns that match the search. Each one carries the responses
        /// linked directly to it in either direction, with a response-type graph per requirement
        /// and one over all of them.
        /// </summary>
        public async Task<UserRequirements> GetUserRequirements(GetUserItems request)
        {
            // The context is created without using. The outer finally disposes it with
            // DisposeAsync, which covers both the normal return and a rethrow from the inner
            // catch.
            var context = new ApplicationContext(_connectionStringService);

            try
            {
                // This call sits inside the outer try, so if it fails the context is still
                // disposed, but the inner catch's Trace line is skipped.
                bool useComplexRisks = await _applicationSettingRepository.HasComplexRisks();

                var returnValue = new UserRequirements();

                try
                {
                    var existingRequirements = await context.Requirements.Include(requirement => requirement.RequirementOwners)
                        .Where(requirement => requirement.EvaluationPeriodId == request.EvaluationPeriodID && !requirement.IsDeleted)
                        .ToListAsync();
                    // Owner and search checks run in memory on the loaded requirements. A
                    // requirement needs a RequirementOwners row with this user's ID.
                    var requirements = existingRequirements.Where(requirement => requirement.RequirementOwners.Any(requirementOwner => requirementOwner.UserId.Equals(request.UserID)) && (request.SearchConditions.IsNullOrWhiteSpace() || requirement.Name.Contains(request.SearchConditions))).ToList();

                    var userRequirements = _mapper.Map<List<UserRequirement>>(requirements);

                    var existingRisks = await context.Risks.Include(risk => risk.RiskLevel).Include(risk => risk.RiskOwners)
                        .Where(risk => risk.EvaluationPeriodId == request.EvaluationPeriodID && !risk.IsDeleted)
                        .ToListAsync();

                    List<RiskData> existingRiskData = new List<RiskData>();

                    if (useComplexRisks)
                    {
                        IEnumerable<DTOModels.Risk> parsedExistingRisks = await _defaultRepository.MapComplexRiskLevels(existingRisks);
                        existingRisks = parsedExistingRisks.ToList();
                    }

                    foreach (var existingRisk in existingRisks)
                    {
                        var dataToAdd = _mapper.Map<RiskData>(existingRisk);
                        dataToAdd.RiskLevelType = (RiskLevelTypeEnum)existingRisk.RiskLevel.Type;

                        existingRiskData.Add(dataToAdd);
                    }

                    var existingResponses = await context.Responses.Include(response => response.ResponseOwners)
                        .Where(response => response.EvaluationPeriodId == request.EvaluationPeriodID && !response.IsDeleted)
                        .ToListAsync();
                    var existingResponseData = _mapper.Map<IEnumerable<ResponseData>>(existingResponses).ToList();

                    // Links with a requirement at either end. After ToList, DistinctBy on Id
                    // leaves one row per link.
                    var existingItemRelationships = await context.ItemRelationships.Where(itemRelationship => userRequirements.Select(requirement => requirement.ID).Contains(itemRelationship.TargetId) || userRequirements.Select(requirement => requirement.ID).Contains(itemRelationship.SourceId))
                        .ToListAsync();
                    var userItemRelationships = existingItemRelationships.ToList();
                    userItemRelationships = userItemRelationships.DistinctBy(itemRelationship => itemRelationship.Id).ToList();

                    var allRequirementResponseTypeBarGraphData = new List<BarGraphSegment>();

                    userRequirements.ForEach((UserRequirement userRequirement) =>
                    {
                        var userRequirementResponses = new List<RelatedUserResponse>();
                        var userRequirementResponseTypeBarGraphData = new List<BarGraphSegment>();

                        var userRequirementRelationships = userItemRelationships.Where(itemRelationship => itemRelationship.TargetId.Equals(userRequirement.ID) || itemRelationship.SourceId.Equals(userRequirement.ID)).ToList();

                        // Any response at either end of a requirement link counts. No risk sits in
                        // between, unlike in the activity and objective views.
                        var existingRelatedResponsesData = existingResponseData.Where(response => userRequirementRelationships.Any(itemRelationship => itemRelationship.TargetId.Equals(response.ID) || itemRelationship.SourceId.Equals(response.ID)));

                        existingRelatedResponsesData.OrderBy(barGraphSegment => barGraphSegment.ResponseType).ToList().ForEach((ResponseData response) =>
                        {
                            var requirementSegment = new BarGraphSegment()
                            {
                                Label = response.ResponseType.EnumToString().ToSentence(),
                                Value = response.ResponseType.EnumToString(),
                                ObjectType = BarGraphSegmentObjectTypeEnum.ResponseType,
                                ItemID = response.ID
                            };

                            userRequirementResponseTypeBarGraphData.Add(requirementSegment);

                            var userRequirementResponse = new RelatedUserResponse()
                            {
                                ItemID = response.ID,
                                Name = response.Name,
                                Identifier = response.Identifier,
                                Type = response.ResponseType
                            };

                            userRequirementResponse.TypeLabel = userRequirementResponse.Type.EnumToString().ToSentence();
                            userRequirementResponses.Add(userRequirementResponse);
                        });

                        // Per-requirement segments join the totals. The final DistinctBy keeps one
                        // segment per response even when several requirements share it.
                        allRequirementResponseTypeBarGraphData.AddRange(userRequirementResponseTypeBarGraphData);

                        userRequirement.ResponseTypeBarGraphData = userRequirementResponseTypeBarGraphData
                            .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                            .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<ResponseTypeEnum>());

                        userRequirement.Responses = userRequirementResponses
                            .DistinctBy(relatedUserResponse => relatedUserResponse.ItemID)
                            .OrderBy(relatedUserResponse => relatedUserResponse.Type)
                            .ThenBy(relatedUserResponse => relatedUserResponse.Name);
                    });
                    // One segment per response across all requirements, sorted by ResponseTypeEnum
                    // order.
                    returnValue.AllRequirementResponseTypeBarGraphData = allRequirementResponseTypeBarGraphData
                        .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                        .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<ResponseTypeEnum>());

                    // Requirements are returned by name.
                    returnValue.Requirements = userRequirements.OrderBy(userRequirement => userRequirement.Name);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e);

                    throw;
                }

                // Returned from inside the outer try, so the finally runs and disposes the context
                // before the returned task completes.
                return returnValue;
            }
            finally
            {
                await context.DisposeAsync();
            }
        }

        /// <summary>
        /// Lists risks the user owns that match the search. Each one carries a risk-level segment
        /// and the responses linked to it in either direction, and the totals cover risk levels
        /// only.
        /// </summary>
        public async Task<UserRisks> GetUserRisks(GetUserItems request)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            bool useComplexRisks = await _applicationSettingRepository.HasComplexRisks();

            var returnValue = new UserRisks();

            try
            {
                // Loads all risks of the period. The user's risks are picked only after the
                // optional complex mapping.
                var existingRisks = await context.Risks.Include(risk => risk.RiskLevel).Include(risk => risk.RiskOwners)
                    .Where(risk => risk.EvaluationPeriodId == request.EvaluationPeriodID && !risk.IsDeleted)
                    .ToListAsync();

                List<RiskData> existingRiskData = new List<RiskData>();

                if (useComplexRisks)
                {
                    IEnumerable<DTOModels.Risk> parsedExistingRisks = await _defaultRepository.MapComplexRiskLevels(existingRisks);
                    existingRisks = parsedExistingRisks.ToList();
                }

                foreach (var existingRisk in existingRisks)
                {
                    var riskToAdd = _mapper.Map<RiskData>(existingRisk);
                    riskToAdd.RiskLevelType = (RiskLevelTypeEnum)existingRisk.RiskLevel.Type;

                    existingRiskData.Add(riskToAdd);
                }

                // Picks the user's risks from existingRisks after the optional complex mapping, so
                // UserRisk is mapped from the mapped levels. The owner and search checks run in
                // memory.
                var risks = existingRisks.Where(risk => risk.RiskOwners.Any(riskOwner => riskOwner.UserId.Equals(request.UserID)) && (request.SearchConditions.IsNullOrWhiteSpace() || risk.Name.Contains(request.SearchConditions))).ToList();

                var userRisks = _mapper.Map<List<UserRisk>>(risks);

                var existingResponses = await context.Responses.Include(response => response.ResponseOwners)
                    .Where(response => response.EvaluationPeriodId == request.EvaluationPeriodID && !response.IsDeleted)
                    .ToListAsync();
                List<ResponseData> existingResponseData = _mapper.Map<IEnumerable<ResponseData>>(existingResponses).ToList();

                // Fetches every link that touches a period response. Each risk's responses are
                // then matched against this set.
                var existingRiskItemRelationships = await context.ItemRelationships.Where(itemRelationship => existingResponseData.Select(response => response.ID).Contains(itemRelationship.SourceId) || existingResponseData.Select(response => response.ID).Contains(itemRelationship.TargetId))
                    .ToListAsync();

                var allRiskRiskAssessmentTypeBarGraphData = new List<BarGraphSegment>();

                userRisks.ForEach((UserRisk userRisk) =>
                {
                    var userRiskResponses = new List<RelatedUserResponse>();
                    var userRiskResponseTypeBarGraphData = new List<BarGraphSegment>();
                    var riskAssessmentTypeBarGraphData = new List<BarGraphSegment>();

                    // Each user risk contributes exactly one risk-level segment, labelled with its
                    // RiskLevelLabel and valued with the enum name.
                    var riskAssessmentTypeSegment = new BarGraphSegment()
                    {
                        Label = userRisk.RiskLevelLabel,
                        Value = userRisk.RiskLevelType.ToString(),
                        ObjectType = BarGraphSegmentObjectTypeEnum.RiskLevel,
                        ItemID = userRisk.ID
                    };

                    riskAssessmentTypeBarGraphData.Add(riskAssessmentTypeSegment);

                    // A response counts only when one link joins it to this risk, in either
                    // direction.
                    var existingRelatedResponsesData = existingResponseData.Where(response => existingRiskItemRelationships.Any(itemRelationship => (itemRelationship.TargetId.Equals(response.ID) && itemRelationship.SourceId.Equals(userRisk.ID)) || (itemRelationship.SourceId.Equals(response.ID) && itemRelationship.TargetId.Equals(userRisk.ID)))).ToList();

                    existingRelatedResponsesData.OrderBy(barGraphSegment => barGraphSegment.ResponseType).ToList().ForEach((ResponseData response) =>
                    {
                        var riskSegment = new BarGraphSegment()
                        {
                            Label = response.ResponseType.EnumToString().ToSentence(),
                            Value = response.ResponseType.EnumToString(),
                            ObjectType = BarGraphSegmentObjectTypeEnum.ResponseType,
                            ItemID = response.ID
                        };

                        userRiskResponseTypeBarGraphData.Add(riskSegment);

                        var userRiskResponse = new RelatedUserResponse()
                        {
                            ItemID = response.ID,
                            Name = response.Name,
                            Identifier = response.Identifier,
                            Type = response.ResponseType
                        };

                        userRiskResponse.TypeLabel = userRiskResponse.Type.EnumToString().ToSentence();
                        userRiskResponses.Add(userRiskResponse);
                    });

                    // Only the risk-level segment goes into the totals. Response segments stay on
                    // each risk's own graph.
                    allRiskRiskAssessmentTypeBarGraphData.AddRange(riskAssessmentTypeBarGraphData);

                    userRisk.ResponseTypeBarGraphData = userRiskResponseTypeBarGraphData
                        .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                        .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<ResponseTypeEnum>());

                    userRisk.Responses = userRiskResponses
                        .DistinctBy(relatedUserResponse => relatedUserResponse.ItemID)
                        .OrderBy(relatedUserResponse => relatedUserResponse.Type)
                        .ThenBy(relatedUserResponse => relatedUserResponse.Name);
                });

                // Totals hold one segment per risk, sorted by the RiskLevelTypeEnum parsed back
                // from Value.
                returnValue.AllRiskRiskAssessmentTypeBarGraphData = allRiskRiskAssessmentTypeBarGraphData
                    .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                    .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<RiskLevelTypeEnum>());

                // Risks are returned by name, each with its own response list and response-type
                // graph.
                returnValue.Risks = userRisks.OrderBy(userRisk => userRisk.Name);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e);

                throw;
            }

            return returnValue;
        }

        /// <summary>
        /// Lists responses the user owns that match the search. Each one carries the tests linked
        /// to it and the findings linked to those tests, with test-status and finding-type graphs
        /// per response and a response-type graph over all responses.
        /// </summary>
        public async Task<UserResponses> GetUserResponses(GetUserItems request)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            bool useComplexRisks = await _applicationSettingRepository.HasComplexRisks();

            var returnValue = new UserResponses();

            try
            {
                var existingRisks = await context.Risks.Include(risk => risk.RiskLevel).Include(risk => risk.RiskOwners)
                    .Where(risk => risk.EvaluationPeriodId == request.EvaluationPeriodID && !risk.IsDeleted)
                    .ToListAsync();

                List<RiskData> existingRiskData = new List<RiskData>();

                if (useComplexRisks)
                {
                    IEnumerable<DTOModels.Risk> parsedExistingRisks = await _defaultRepository.MapComplexRiskLevels(existingRisks);
                    existingRisks = parsedExistingRisks.ToList();
                }

                foreach (var existingRisk in existingRisks)
                {
                    var dataToAdd = _mapper.Map<RiskData>(existingRisk);
                    dataToAdd.RiskLevelType = (RiskLevelTypeEnum)existingRisk.RiskLevel.Type;

                    existingRiskData.Add(dataToAdd);
                }

                var existingResponses = await context.Responses.Include(response => response.ResponseOwners)
                    .Where(response => response.EvaluationPeriodId == request.EvaluationPeriodID && !response.IsDeleted)
                    .ToListAsync();

                List<ResponseData> existingResponseData = _mapper.Map<IEnumerable<ResponseData>>(existingResponses).ToList();

                // Ownership and search are checked on the loaded entities. existingResponseData
                // above still holds every period response.
                var responses = existingResponses.Where(response => response.ResponseOwners.Any(responseOwner => responseOwner.UserId == request.UserID) && (request.SearchConditions.IsNullOrWhiteSpace() || response.Name.Contains(request.SearchConditions))).ToList();

                var userResponses = _mapper.Map<List<UserResponse>>(responses);

                var existingTests = await context.Tests.Include(test => test.TestTesters).Include(test => test.TestReviewers)
                    .Where(test => test.EvaluationPeriodId == request.EvaluationPeriodID && !test.IsDeleted)
                    .ToListAsync();

                // TestData carries the Status and DueDate that ResolveUserTestStatus reads for
                // each related test.
                List<TestData> existingTestData = _mapper.Map<List<TestData>>(existingTests);

                var existingFindings = await context.Findings.Include(finding => finding.FindingOwners)
                    .Where(finding => finding.EvaluationPeriodId == request.EvaluationPeriodID && !finding.IsDeleted)
                    .ToListAsync();

                List<FindingData> existingFindingData = _mapper.Map<List<FindingData>>(existingFindings);

                // Links with a user response at either end, reduced next to one row per
                // relationship Id.
                List<ItemRelationship> userItemRelationships = await context.ItemRelationships.Where(itemRelationship => userResponses.Select(userResponse => userResponse.ID).Contains(itemRelationship.TargetId) || userResponses.Select(userResponse => userResponse.ID).Contains(itemRelationship.SourceId))
                    .ToListAsync();

                userItemRelationships = userItemRelationships.DistinctBy(itemRelationship => itemRelationship.Id).ToList();

                // Every link that touches a period finding. It joins each related test to its
                // findings.
                List<ItemRelationship> existingFindingItemRelationships = await context.ItemRelationships.Where(itemRelationship => existingFindingData.Select(findingData => findingData.ID).Contains(itemRelationship.TargetId) || existingFindingData.Select(findingData => findingData.ID).Contains(itemRelationship.SourceId))
                    .ToListAsync();

                var allResponseResponseTypeBarGraphData = new List<BarGraphSegment>();

                userResponses.ForEach((UserResponse userResponse) =>
                {
                    var userResponseTests = new List<RelatedUserTest>();
                    var userResponseFindings = new List<RelatedUserFinding>();
                    var userResponseTestStatusBarGraphData = new List<BarGraphSegment>();
                    var userResponseFindingStatusBarGraphData = new List<BarGraphSegment>();

                    // Each response adds one segment of its own type to the totals. The
                    // per-response graphs set below describe its tests and findings instead.
                    var responseTypeSegment = new BarGraphSegment()
                    {
                        Label = userResponse.ResponseType.EnumToString().ToSentence(),
                        Value = userResponse.ResponseType.EnumToString(),
                        ObjectType = BarGraphSegmentObjectTypeEnum.ResponseType,
                        ItemID = userResponse.ID
                    };

                    allResponseResponseTypeBarGraphData.Add(responseTypeSegment);

                    var userResponseRelationships = userItemRelationships.Where(itemRelationship => itemRelationship.TargetId.Equals(userResponse.ID) || itemRelationship.SourceId.Equals(userResponse.ID)).ToList();

                    // A test is related when its ID sits at either end of one of this response's
                    // links.
                    var existingRelatedTestsData = existingTestData.Where(test => userResponseRelationships.Any(itemRelationship => itemRelationship.TargetId.Equals(test.ID) || itemRelationship.SourceId.Equals(test.ID))).ToList();

                    // Tests are walked in stored Status order, before mapping to the dashboard
                    // status. The final Tests list is sorted by dashboard status and then by name.
                    existingRelatedTestsData.OrderBy(barGraphSegment => barGraphSegment.Status).ToList().ForEach((TestData test) =>
                    {
                        // Example: an InProgress test due yesterday resolves to PastDue, so both
                        // its segment and its list entry show PastDue.
                        UserTestStatusEnum userTestStatus = ResolveUserTestStatus(test);

                        var testStatusSegment = new BarGraphSegment()
                        {
                            Label = userTestStatus.EnumToString().ToSentence(),
                            Value = userTestStatus.EnumToString(),
                            ObjectType = BarGraphSegmentObjectTypeEnum.TestStatus,
                            ItemID = test.ID
                        };

                        userResponseTestStatusBarGraphData.Add(testStatusSegment);

                        var userResponseTest = new RelatedUserTest()
                        {
                            ItemID = test.ID,
                            Name = test.Name,
                            Identifier = test.Identifier,
                            Type = ResolveUserTestStatus(test)
                        };

                        userResponseTest.TypeLabel = userResponseTest.Type.EnumToString().ToSentence();
                        userResponseTests.Add(userResponseTest);

                        // A finding is taken only when one link joins it to this test, in either
                        // direction.
                        var existingRelatedFindingsData = existingFindingData.Where(finding => existingFindingItemRelationships.Any(itemRelationship => (itemRelationship.TargetId.Equals(test.ID) && itemRelationship.SourceId.Equals(finding.ID)) || (itemRelationship.SourceId.Equals(test.ID) && itemRelationship.TargetId.Equals(finding.ID)))).ToList();

                        existingRelatedFindingsData.ForEach((FindingData finding) =>
                        {
                            // The finding's dashboard type, used for both the segment and the list
                            // entry below.
                            UserFindingTypeEnum userFindingType = ResolveUserFindingStatus(finding);

                            var findingTypeSegment = new BarGraphSegment()
                            {
                                Label = userFindingType.EnumToString().ToSentence(),
                                Value = userFindingType.EnumToString(),
                                ObjectType = BarGraphSegmentObjectTypeEnum.UserFindingStatus,
                                ItemID = finding.ID
                            };

                            userResponseFindingStatusBarGraphData.Add(findingTypeSegment);

                            var userResponseFinding = new RelatedUserFinding()
                            {
                                ItemID = finding.ID,
                                Name = finding.Name,
                                Identifier = finding.Identifier,
                                Type = ResolveUserFindingStatus(finding),
                                RemediateFinding = finding.RemediateFinding
                            };

                            userResponseFinding.TypeLabel = userResponseFinding.Type.EnumToString().ToSentence();
                            userResponseFindings.Add(userResponseFinding);
                        });
                    });

                    // Each test appears once, sorted by dashboard status and then by name.
                    userResponse.Tests = userResponseTests
                        .DistinctBy(relatedUserTest => relatedUserTest.ItemID)
                        .OrderBy(relatedUserTest => relatedUserTest.Type)
                        .ThenBy(relatedUserTest => relatedUserTest.Name);

                    // Test-status graph with one segment per test, sorted by UserTestStatusEnum
                    // order.
                    userResponse.TestStatusBarGraphData = userResponseTestStatusBarGraphData
                        .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                        .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<UserTestStatusEnum>());

                    // Each finding appears once, sorted by dashboard type and then by name.
                    userResponse.Findings = userResponseFindings
                        .DistinctBy(relatedUserFinding => relatedUserFinding.ItemID)
                        .OrderBy(relatedUserFinding => relatedUserFinding.Type)
                        .ThenBy(relatedUserFinding => relatedUserFinding.Name);

                    // No DistinctBy or sort is applied to this list. Segments stay in collection
                    // order, and a finding reached through two of this response's tests appears
                    // once per test.
                    userResponse.FindingTypeBarGraphData = userResponseFindingStatusBarGraphData;
                });

                // Totals hold one segment per response, sorted by ResponseTypeEnum order.
                returnValue.AllResponseResponseTypeBarGraphData = allResponseResponseTypeBarGraphData
                    .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                    .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<ResponseTypeEnum>());

                // Responses are returned by name.
                returnValue.Responses = userResponses.OrderBy(userResponse => userResponse.Name);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e);

                throw;
            }

            return returnValue;
        }

        /// <summary>
        /// Lists tests where the user is a tester or a reviewer and whose name matches the search.
        /// Each test carries its dashboard status and the responses and findings linked directly to
        /// it. A test-status graph covers all the user's tests.
        /// </summary>
        public async Task<UserTests> GetUserTests(GetUserItems request)
        {
            // Disposed in the outer finally, so the inner catch's rethrow and the normal return
            // both release it.
            var context = new ApplicationContext(_connectionStringService);

            try
            {
                bool useComplexRisks = await _applicationSettingRepository.HasComplexRisks();

                var returnValue = new UserTests();

                try
                {
                    var existingRisks = await context.Risks.Include(risk => risk.RiskLevel).Include(risk => risk.RiskOwners)
                        .Where(risk => risk.EvaluationPeriodId == request.EvaluationPeriodID && !risk.IsDeleted)
                        .ToListAsync();

                    List<RiskData> existingRiskData = new List<RiskData>();

                    if (useComplexRisks)
                    {
                        IEnumerable<DTOModels.Risk> parsedExistingRisks = await _defaultRepository.MapComplexRiskLevels(existingRisks);
                        existingRisks = parsedExistingRisks.ToList();
                    }

                    foreach (var existingRisk in existingRisks)
                    {
                        var dataToAdd = _mapper.Map<RiskData>(existingRisk);
                        dataToAdd.RiskLevelType = (RiskLevelTypeEnum)existingRisk.RiskLevel.Type;

                        existingRiskData.Add(dataToAdd);
                    }

                    var existingResponses = await context.Responses.Include(response => response.ResponseOwners)
                        .Where(response => response.EvaluationPeriodId == request.EvaluationPeriodID && !response.IsDeleted)
                        .ToListAsync();

                    var existingResponseData = _mapper.Map<IEnumerable<ResponseData>>(existingResponses).ToList();

                    var existingTests = await context.Tests.Include(test => test.TestTesters).Include(test => test.TestReviewers)
                        .Where(test => test.EvaluationPeriodId == request.EvaluationPeriodID && !test.IsDeleted)
                        .ToListAsync();

                    // TestData for every period test. Each user test looks up its own entry here
                    // by ID.
                    var existingTestData = _mapper.Map<List<TestData>>(existingTests).ToList();

                    // A test passes when the user appears among its testers or its reviewers and
                    // its name holds the search text, which is checked case-sensitively in memory.
                    var tests = existingTests
                        .Where(test => (test.TestTesters.Any(testTester => testTester.UserId == request.UserID) || test.TestReviewers.Any(testReviewer => testReviewer.UserId == request.UserID)) && (request.SearchConditions.IsNullOrWhiteSpace() || test.Name.Contains(request.SearchConditions)))
                        .ToList();

                    var userTests = _mapper.Map<List<UserTest>>(tests);

                    var existingFindings = await context.Findings.Include(finding => finding.FindingOwners)
                        .Where(finding => finding.EvaluationPeriodId == request.EvaluationPeriodID && !finding.IsDeleted)
                        .ToListAsync();

                    var existingFindingData = _mapper.Map<List<FindingData>>(existingFindings);

                    var existingItemRelationships = await context.ItemRelationships.Where(itemRelationship => userTests.Select(userTest => userTest.ID).Contains(itemRelationship.TargetId) || userTests.Select(userTest => userTest.ID).Contains(itemRelationship.SourceId))
                        .ToListAsync();

                    var userItemRelationships = existingItemRelationships.ToList();
                    userItemRelationships = userItemRelationships.DistinctBy(itemRelationship => itemRelationship.Id).ToList();

                    var allTestTestTypeBarGraphData = new List<BarGraphSegment>();

                    userTests.ForEach((UserTest userTest) =>
                    {
                        var userTestResponses = new List<RelatedUserResponse>();
                        var userTestFindings = new List<RelatedUserFinding>();

                        // First throws when no entry shares the ID. userTests and existingTestData
                        // are both mapped from the same loaded tests, so a match is expected.
                        var userTestStatus = ResolveUserTestStatus(existingTestData.First(testData => testData.ID.Equals(userTest.ID)));

                        var userTestSegment = new BarGraphSegment()
                        {
                            Label = userTestStatus.EnumToString().ToSentence(),
                            Value = userTestStatus.EnumToString(),
                            ObjectType = BarGraphSegmentObjectTypeEnum.TestStatus,
                            ItemID = userTest.ID
                        };

                        allTestTestTypeBarGraphData.Add(userTestSegment);

                        var userTestRelationships = userItemRelationships.Where(itemRelationship => itemRelationship.TargetId.Equals(userTest.ID) || itemRelationship.SourceId.Equals(userTest.ID)).ToList();

                        // Responses at either end of one of this test's links are related, with no
                        // item in between.
                        var existingRelatedResponsesData = existingResponseData.Where(response => userTestRelationships.Any(itemRelationship => itemRelationship.TargetId.Equals(response.ID) || itemRelationship.SourceId.Equals(response.ID)));

                        // Orders by the number after the last '-' in the identifier, so for
                        // example X-2 comes before X-10, which a plain text sort would reverse.
                        existingRelatedResponsesData.OrderBy(responseData => responseData.Identifier.Split('-').Last().ToInt32()).ToList().ForEach((ResponseData response) =>
                        {
                            var userTestResponse = new RelatedUserResponse()
                            {
                                ItemID = response.ID,
                                Name = response.Name,
                                Identifier = response.Identifier,
                                Type = response.ResponseType
                            };

                            userTestResponse.TypeLabel = userTestResponse.Type.EnumToString().ToSentence();
                            userTestResponses.Add(userTestResponse);
                        });

                        // Findings are likewise any finding at either end of one of this test's
                        // links.
                        var existingRelatedFindingsData = existingFindingData.Where(finding => userTestRelationships.Any(itemRelationship => itemRelationship.SourceId.Equals(finding.ID) || itemRelationship.TargetId.Equals(finding.ID)));

                        existingRelatedFindingsData.ToList().ForEach((FindingData finding) =>
                        {
                            var userResponseFinding = new RelatedUserFinding()
                            {
                                ItemID = finding.ID,
                                Name = finding.Name,
                                Identifier = finding.Identifier,
                                Type = ResolveUserFindingStatus(finding),
                                RemediateFinding = finding.RemediateFinding
                            };

                            userResponseFinding.TypeLabel = userResponseFinding.Type.EnumToString().ToSentence();
                            userTestFindings.Add(userResponseFinding);
                        });

                        // Status comes from the same resolver as the test's segment, so the list
                        // entry and the graph show the same state.
                        var test = existingTestData.First(testData => testData.ID.Equals(userTest.ID));

                        userTest.Status = ResolveUserTestStatus(test);
                        userTest.Responses = userTestResponses.DistinctBy(relatedUserResponse => relatedUserResponse.ItemID)
                            .OrderBy(relatedUserResponse => relatedUserResponse.Type)
                            .ThenBy(relatedUserResponse => relatedUserResponse.Name);

                        // Adds each finding's evaluation text and remediation status, looked up by
                        // ID in the period's FindingData.
                        userTestFindings.ForEach((RelatedUserFinding relatedUserFinding) =>
                        {
                            var existingRelatedFinding = existingFindingData.First(findingData => findingData.ID.Equals(relatedUserFinding.ItemID));
                            relatedUserFinding.Evaluation = existingRelatedFinding.Evaluation.EnumToString();
                            // A null RemediateFinding gives an empty string, true gives the
                            // Remediation name and false gives the Open name.
                            relatedUserFinding.RemediationStatus = (relatedUserFinding.RemediateFinding == null ? "" : (bool)relatedUserFinding.RemediateFinding ? UserFindingIsRemediatedEnum.Remediation.EnumToString() : UserFindingIsRemediatedEnum.Open.EnumToString()) ?? "";
                        });

                        userTest.Findings = userTestFindings.DistinctBy(relatedUserFinding => relatedUserFinding.ItemID)
                            .OrderBy(relatedUserFinding => relatedUserFinding.Type)
                            .ThenBy(relatedUserFinding => relatedUserFinding.Name);
                    });
                    // Totals hold one status segment per user test, sorted by UserTestStatusEnum
                    // order.
                    returnValue.AllTestTestStatusBarGraphData = allTestTestTypeBarGraphData.DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                         .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<UserTestStatusEnum>());

                    returnValue.Tests = userTests.OrderBy(userTest => userTest.Name);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e);

                    throw;
                }

                return returnValue;
            }
            finally
            {
                await context.DisposeAsync();
            }
        }

        /// <summary>
        /// Lists findings the user owns that match the search, provided the user also has a
        /// finding-reviewer row in the period. Each finding carries its open or completed status,
        /// its remediation state and the responses reached through its tests or linked to it
        /// directly. Finding-type and test-status graphs are built over all returned findings.
        /// </summary>
        public async Task<UserFindings> GetUserFindings(GetUserItems request)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            var returnValue = new UserFindings();

            try
            {
                bool useComplexRisks = await _applicationSettingRepository.HasComplexRisks();

                var existingRisks = await context.Risks.Include(risk => risk.RiskLevel).Include(risk => risk.RiskOwners)
                    .Where(risk => risk.EvaluationPeriodId == request.EvaluationPeriodID && !risk.IsDeleted)
                    .ToListAsync();

                List<RiskData> existingRiskData = new List<RiskData>();

                if (useComplexRisks)
                {
                    IEnumerable<DTOModels.Risk> parsedExistingRisks = await _defaultRepository.MapComplexRiskLevels(existingRisks);
                    existingRisks = parsedExistingRisks.ToList();
                }

                foreach (var existingRisk in existingRisks)
                {
                    var dataToAdd = _mapper.Map<RiskData>(existingRisk);
                    dataToAdd.RiskLevelType = (RiskLevelTypeEnum)existingRisk.RiskLevel.Type;

                    existingRiskData.Add(dataToAdd);
                }

                var existingResponses = await context.Responses.Include(response => response.ResponseOwners)
                    .Where(response => response.EvaluationPeriodId == request.EvaluationPeriodID && !response.IsDeleted)
                    .ToListAsync();

                var existingResponseData = _mapper.Map<IEnumerable<ResponseData>>(existingResponses).ToList();

                var existingTests = await context.Tests.Include(test => test.TestTesters).Include(test => test.TestReviewers)
                    .Where(test => test.EvaluationPeriodId == request.EvaluationPeriodID && !test.IsDeleted)
                    .ToListAsync();

                var existingTestData = _mapper.Map<List<TestData>>(existingTests).ToList();

                var existingFindings = await context.Findings.Include(finding => finding.FindingOwners)
                    .Where(finding => finding.EvaluationPeriodId == request.EvaluationPeriodID && !finding.IsDeleted)
                    .ToListAsync();

                var existingFindingData = _mapper.Map<List<FindingData>>(existingFindings);

                // Reviewer rows for the whole period, not filtered to any one finding.
                var existingFindingReviewers = await context.FindingReviewers
                    .Where(findingReviewer => findingReviewer.EvaluationPeriodId == request.EvaluationPeriodID && !findingReviewer.IsDeleted)
                    .ToListAsync();

                // The reviewer condition checks the period-wide reviewer list rather than this
                // finding's own reviewers. Owner and search conditions are checked per finding in
                // memory.
                var filteredFindings = existingFindings
                    .Where(finding => finding.FindingOwners.Any(findingOwner => findingOwner.UserId.Equals(request.UserID)) && existingFindingReviewers
                    .Any(findingReviewer => findingReviewer.UserId.Equals(request.UserID)) && (request.SearchConditions.IsNullOrWhiteSpace() || finding.Name.Contains(request.SearchConditions)))
                    .ToList();

                var userFindings = _mapper.Map<List<UserFinding>>(filteredFindings);

                // Every link that touches any period finding. Each user finding takes its own rows
                // from this set.
                var findingRelationships = await context.ItemRelationships
                    .Where(itemRelationship => existingFindingData.Select(findingData => findingData.ID).Contains(itemRelationship.TargetId) || existingFindingData.Select(findingData => findingData.ID).Contains(itemRelationship.SourceId))
                    .ToListAsync();

                // Every link that touches any period response. It is used to reach responses
                // through a finding's tests.
                var existingResponseItemRelationships = await context.ItemRelationships
                    .Where(itemRelationship => existingResponseData.Select(responseData => responseData.ID).Contains(itemRelationship.TargetId) || existingResponseData.Select(responseData => responseData.ID).Contains(itemRelationship.SourceId))
                    .ToListAsync();

                var allFindingFindingTypeBarGraphData = new List<BarGraphSegment>();
                var allFindingTestStatusBarGraphData = new List<BarGraphSegment>();

                userFindings.ForEach((UserFinding userFinding) =>
                {
                    // Links where this finding is the source or the target.
                    var thisFindingsRelationships = findingRelationships.Where(itemRelationship => itemRelationship.SourceId == userFinding.ID || itemRelationship.TargetId == userFinding.ID).ToList();

                    var userFindingTests = new List<RelatedUserTest>();
                    var userFindingResponses = new List<RelatedUserResponse>();

                    // This is the shared FindingData entry, so the RemediateFinding rewrite below
                    // changes it for the rest of this call.
                    FindingData existingFinding = existingFindingData.First(findingData => findingData.ID.Equals(userFinding.ID));

                    if (!existingFinding.RemediateFinding.IsNull())
                    {
                        // When RemediateFinding is set, it is recomputed: it becomes true if any
                        // remediation field has a value or the remediation owner is non-blank, and
                        // false only when all of them are empty. Example: with only
                        // RemediationDescription filled the result is true, and with every field
                        // empty and no owner it is false. A null RemediateFinding stays null.
                        existingFinding.RemediateFinding = !(existingFinding.RemediationPlanExecuted.IsNull() &&
                                                     existingFinding.RemediationTestDesignEffectiveness.IsNull() &&
                                                     existingFinding.RemediationTestOperatingEffectiveness.IsNull() &&
                                                     existingFinding.RemediationDescription.IsNullOrWhiteSpace() &&
                                                     existingFinding.RemediationFailureComments.IsNull() &&
                                                     existingFinding.RemediationTestAdditionalInformation.IsNullOrWhiteSpace() &&
                                                     existingFinding.RemediationPlanChanges.IsNullOrWhiteSpace()) ||
                                                  !existingFinding.RemediationOwner.IsNullOrWhiteSpace();
                    }

                    // Follows only links where this finding is the source and the target type is
                    // Test. A link from a test to the finding is not followed here.
                    var allFindingRelatedTestRelationships = thisFindingsRelationships.Where(itemRelationship => itemRelationship.TargetType == ItemTypeEnum.Test.EnumToString() && itemRelationship.SourceId == userFinding.ID).ToList();

                    // Each user finding adds one finding-type segment to the totals, with label
                    // and value from the same resolver.
                    var findingTypeSegment = new BarGraphSegment()
                    {
                        Label = ResolveUserFindingStatus(existingFinding).EnumToString().ToSentence(),
                        Value = ResolveUserFindingStatus(existingFinding).EnumToString(),
                        ObjectType = BarGraphSegmentObjectTypeEnum.UserFindingStatus,
                        ItemID = userFinding.ID
                    };

                    allFindingFindingTypeBarGraphData.Add(findingTypeSegment);

                    allFindingRelatedTestRelationships.ForEach(existingRelatedTestRelationship =>
                    {
                        userFindingTests.Add(new RelatedUserTest()
                        {
                            ItemID = existingRelatedTestRelationship.TargetId
                        });

                        // First throws when the linked test is not among the period's non-deleted
                        // tests. The catch then traces the exception and rethrows it.
                        var userTestStatus = ResolveUserTestStatus(existingTestData.First(data => data.ID.Equals(existingRelatedTestRelationship.TargetId)));

                        var testTypeSegment = new BarGraphSegment()
                        {
                            Label = userTestStatus.EnumToString().ToSentence(),
                            Value = userTestStatus.EnumToString(),
                            ObjectType = BarGraphSegmentObjectTypeEnum.TestStatus,
                            ItemID = existingRelatedTestRelationship.TargetId
                        };

                        allFindingTestStatusBarGraphData.Add(testTypeSegment);

                        // Responses reached through this test. One link must join the response to
                        // the test, in either direction.
                        var existingRelatedResponsesData = existingResponseData.Where(response => existingResponseItemRelationships.Any(itemRelationship => (itemRelationship.TargetId.Equals(response.ID) && itemRelationship.SourceId.Equals(existingRelatedTestRelationship.TargetId)) || (itemRelationship.SourceId.Equals(response.ID) && itemRelationship.TargetId.Equals(existingRelatedTestRelationship.TargetId))));

                        existingRelatedResponsesData.OrderBy(responseData => responseData.Identifier.Split('-').Last().ToInt32()).ToList().ForEach((ResponseData responseData) =>
                        {
                            var userFindingResponse = new RelatedUserResponse()
                            {
                                ItemID = responseData.ID,
                                Name = responseData.Name,
                                Identifier = responseData.Identifier,
                                Type = responseData.ResponseType
                            };

                            userFindingResponse.TypeLabel = userFindingResponse.Type.EnumToString().ToSentence();
                            userFindingResponses.Add(userFindingResponse);
                        });
                    });

                    // Responses linked straight to the finding are added as well. A response found
                    // both this way and through a test is merged by the DistinctBy below.
                    var allFindingRelatedResponseRelationships = existingResponseData
                        .Where(response => thisFindingsRelationships.Any(itemRelationship => (itemRelationship.TargetId.Equals(response.ID) && itemRelationship.SourceId.Equals(userFinding.ID)) || (itemRelationship.SourceId.Equals(response.ID) && itemRelationship.TargetId.Equals(userFinding.ID))))
                        .ToList();

                    allFindingRelatedResponseRelationships.OrderBy(responseData => responseData.Identifier.Split('-').Last().ToInt32()).ToList().ForEach((ResponseData responseData) =>
                    {
                        var userResponseFinding = new RelatedUserResponse()
                        {
                            ItemID = responseData.ID,
                            Name = responseData.Name,
                            Identifier = responseData.Identifier,
                            Type = responseData.ResponseType
                        };

                        userResponseFinding.TypeLabel = userResponseFinding.Type.EnumToString().ToSentence();
                        userFindingResponses.Add(userResponseFinding);
                    });

                    // Only Completed maps to Completed. Every other stored status shows as
                    // Open.
                    userFinding.Status = existingFinding.Status.Equals(FindingStatusEnum.Completed) ? UserFindingStatusEnum.Completed : UserFindingStatusEnum.Open;

                    // When RemediateFinding is null, Remediation keeps whatever value it was given
                    // when the finding was mapped. Otherwise true gives Remediation and false
                    // gives Open.
                    if (!existingFinding.RemediateFinding.IsNull())
                        userFinding.Remediation = existingFinding.RemediateFinding.ToBoolean() ? UserRemediationStatusEnum.Remediation : UserRemediationStatusEnum.Open;

                    // Responses from both paths appear once each, sorted by type and then by name.
                    userFinding.Responses = userFindingResponses
                        .DistinctBy(relatedUserResponse => relatedUserResponse.ItemID)
                        .OrderBy(relatedUserResponse => relatedUserResponse.Type)
                        .ThenBy(relatedUserResponse => relatedUserResponse.Name);
                });

                // One finding-type segment per finding, sorted by UserFindingTypeEnum order.
                returnValue.AllFindingFindingTypeBarGraphData = allFindingFindingTypeBarGraphData
                    .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                    .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<UserFindingTypeEnum>());

                // Test segments from all findings, one per test, so a test shared by two findings
                // counts once.
                returnValue.AllFindingTestStatusBarGraphData = allFindingTestStatusBarGraphData
                    .DistinctBy(barGraphSegment => barGraphSegment.ItemID)
                    .OrderBy(barGraphSegment => barGraphSegment.Value.ToEnum<UserTestStatusEnum>());

                // Findings are returned once each by ID and ordered by name.
                returnValue.Findings = userFindings
                    .DistinctBy(userFinding => userFinding.ID)
                    .OrderBy(userFinding => userFinding.Name);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine(exception);

                throw;
            }

            return returnValue;
        }

        #endregion Methods
    }
}
