/*
 * Builds a per-component status summary for one evaluation period. It loads the period's
 * non-deleted components, objectives, processes, requirements, risks, responses, tests and
 * findings from one database context and maps each list to data objects. Risk-level details are
 * then filled in on each risk, and in complex mode the effect and occurrence details as well. The
 * period's relationship rows link children to parents from the bottom up: tests to responses,
 * responses to risks and requirements, risks to processes and objectives, then everything to
 * components. For each component, the reachable risks, responses and tests are gathered,
 * de-duplicated by ID and turned into ID lists plus bar-graph segments, and the results are
 * returned ordered by component number.
 */
using AutoMapper;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Report;
using GALBERIX.ISQM.Domain.StatusView;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Holds four injected dependencies; each GetStatusView call opens and disposes its own
    /// database context, so no query state is kept between calls.
    /// </summary>
    public class StatusViewRepository : IStatusViewRepository
    {
        #region dependency injection

        /// <summary>
        /// Passed to each ApplicationContext constructed in GetStatusView so the context can open
        /// its database.
        /// </summary>
        private readonly IConnectionStringService _connectionStringService;
        /// <summary>
        /// Converts loaded entity lists into the data objects the summary is built from, and, in
        /// the complex branch, the risk levels into domain risk levels.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Consulted once per GetStatusView call; its HasComplexRisks result picks which of the two
        /// risk-enrichment branches runs.
        /// </summary>
        private readonly IApplicationSettingRepository _applicationSettingRepository;
        /// <summary>
        /// Used only in the complex-risk branch, where MapComplexRiskLevels transforms the loaded
        /// risks before they are mapped again.
        /// </summary>
        private readonly IDefaultRepository _defaultRepository;

        /// <summary>
        /// StatusViewRepository
        /// </summary>
        /// <param name="connectionStringService"></param>
        /// <param name="mapper"></param>
        /// <param name="applicationSettingRepository"></param>
        /// <param name="defaultRepository"></param>
        public StatusViewRepository(IConnectionStringService connectionStringService, IMapper mapper, IApplicationSettingRepository applicationSettingRepository, IDefaultRepository defaultRepository)
        {
            // Stored without null checks; a missing dependency shows up only when GetStatusView
            // first uses it.
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _applicationSettingRepository = applicationSettingRepository;
            _defaultRepository = defaultRepository;
        }

        #endregion dependency injection

        /// <summary>
        /// GetStatusView
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <returns></returns>
        public async Task<StatusViewResponse> GetStatusView(Guid evaluationPeriodID)
        {
            // Read before the try block, so a failure here propagates without being written to the
            // trace output in the catch below.
            var useComplexRiskLevels = await _applicationSettingRepository.HasComplexRisks();

            var statusViewResponse = new StatusViewResponse();

            // Collects one summary per component in the order the components were loaded; sorting
            // by number happens only at the end.
            var statusViews = new List<StatusViewData>();

            try
            {
                // Every query below is materialized with ToList or ToListAsync before this block
                // ends, so the returned objects depend on no live query when the context is
                // disposed.
                await using (ApplicationContext context = new ApplicationContext(_connectionStringService))
                {
                    // Each entity set is filtered the same way, by the requested period and
                    // IsDeleted being false; an unknown period gives empty lists and an empty
                    // result.
                    List<DTOModels.Component> components = context.Components.Where(component => (component.EvaluationPeriodId == evaluationPeriodID) && (component.IsDeleted == false)).ToList();

                    // Each list is mapped right after loading; link properties such as Processes,
                    // Risks or Tests are assigned later from the relationship rows.
                    List<ComponentData> componentData = _mapper.Map<List<ComponentData>>(components);

                    List<DTOModels.Objective> objectives = context.Objectives.Where(objective => (objective.EvaluationPeriodId == evaluationPeriodID) && (objective.IsDeleted == false)).ToList();

                    List<ObjectiveData> objectiveData = _mapper.Map<List<ObjectiveData>>(objectives);

                    List<DTOModels.Process> processes = context.Processes.Where(process => (process.EvaluationPeriodId == evaluationPeriodID) && (process.IsDeleted == false)).ToList();

                    List<ProcessData> processData = _mapper.Map<List<ProcessData>>(processes);

                    // RequirementStandards are eagerly loaded with each requirement so they are
                    // present when the list is mapped.
                    List<DTOModels.Requirement> requirements = context.Requirements.Include(requirement => requirement.RequirementStandards).Where(requirement => (requirement.EvaluationPeriodId == evaluationPeriodID) && (requirement.IsDeleted == false)).ToList();

                    List<RequirementData> requirementData = _mapper.Map<List<RequirementData>>(requirements);

                    // Each risk's RiskLevel navigation is loaded together with the risk.
                    List<DTOModels.Risk> risks = context.Risks.Include(risk => risk.RiskLevel).Where(risk => (risk.EvaluationPeriodId == evaluationPeriodID) && (risk.IsDeleted == false)).ToList();

                    // Risk levels are not scoped to the period; all non-deleted levels act as the
                    // lookup table for both the risk level and the residual risk level of every
                    // risk.
                    List<DTOModels.RiskLevel> riskLevels = await context.RiskLevels.Where(riskLevel => riskLevel.IsDeleted == false).ToListAsync();

                    // Used as-is by the simple branch; the complex branch replaces it with a
                    // second mapping.
                    List<RiskData> riskData = _mapper.Map<List<RiskData>>(risks);
                    if (useComplexRiskLevels == true)
                    {
                        // Lookup tables for the complex branch, loaded whole and filtered only by
                        // IsDeleted, so all matching below happens in memory.
                        var significanceOfEffects = await context.SignificanceOfEffects.Where(significanceOfEffect => (significanceOfEffect.IsDeleted == false)).ToListAsync();
                        var possibilityOfOccurrences = await context.PossibilityOfOccurrences.Where(possibilityOfOccurrence => (possibilityOfOccurrence.IsDeleted == false)).ToListAsync();

                        var mappedRisks = await _defaultRepository.MapComplexRiskLevels(risks);
                        var mappedRiskLevels = _mapper.Map<IEnumerable<Domain.RiskLevel>>(riskLevels);

                        // The transformed risks replace the loaded list and are mapped again, so
                        // riskData in this branch reflects MapComplexRiskLevels rather than the
                        // raw rows.
                        risks = mappedRisks.ToList();
                        riskData = _mapper.Map<List<RiskData>>(risks);

                        riskData.ForEach(risk =>
                        {
                            // Matching is by ID first. Only when no row has the risk's
                            // SignificanceOfEffectID does it fall back to the first row whose
                            // numeric Type, as text, equals the risk's SignificanceOfEffect text;
                            // for example, a risk holding "2" picks the first row with Type 2.
                            var significanceOfEffect = significanceOfEffects.FirstOrDefault(effect => effect.Id.Equals(risk.SignificanceOfEffectID));
                            if (significanceOfEffect.IsNull())
                            {
                                significanceOfEffect = significanceOfEffects.FirstOrDefault(effect => effect.Type.ToString().Equals(risk.SignificanceOfEffect.ToString()));
                            }
                            // When neither lookup found a row, the type falls back to enum value
                            // 0.
                            var effectType = (SignificanceOfEffectTypeEnum)(significanceOfEffect.IsNull() ? 0 : significanceOfEffect.Type);
                            var riskType = risk.PossibilityOfOccurrenceType;
                            
                            if (!significanceOfEffect.IsNull() && !effectType.EnumToString().Equals(riskType.EnumToString()))
                                significanceOfEffect.Type = (int)effectType;

                            // A matched row overwrites the risk's effect ID, name and type;
                            // without a match only the type becomes Default, and the mapped ID and
                            // name are kept.
                            if (!significanceOfEffect.IsNull())
                            {
                                risk.SignificanceOfEffectID = significanceOfEffect.Id;
                                risk.SignificanceOfEffect = significanceOfEffect.Name;
                                risk.SignificanceOfEffectType = (SignificanceOfEffectTypeEnum)significanceOfEffect.Type;
                            }
                            else
                                risk.SignificanceOfEffectType = SignificanceOfEffectTypeEnum.Default;

                            // Same ID-first, type-text-fallback lookup as for the effect, this
                            // time against the occurrence table.
                            var possibilityOfOccurrence = possibilityOfOccurrences.FirstOrDefault(occurrence => occurrence.Id.Equals(risk.PossibilityOfOccurrenceID));
                            if (possibilityOfOccurrence.IsNull())
                            {
                                possibilityOfOccurrence = possibilityOfOccurrences.FirstOrDefault(occurrence => occurrence.Type.ToString().Equals(risk.PossibilityOfOccurrence.ToString()));
                            }
                            var occurenceType = (PossibilityOfOccurrenceTypeEnum)(possibilityOfOccurrence.IsNull() ? 0 : possibilityOfOccurrence.Type);
                            var riskOccurenceType = risk.PossibilityOfOccurrenceType;
                            if (!possibilityOfOccurrence.IsNull() && !occurenceType.EnumToString().Equals(riskOccurenceType.EnumToString()))
                                possibilityOfOccurrence.Type = (int)occurenceType;

                            // A matched row overwrites the occurrence ID, name and type; otherwise
                            // only the type is set to Default.
                            if (!possibilityOfOccurrence.IsNull())
                            {
                                risk.PossibilityOfOccurrenceID = possibilityOfOccurrence.Id;
                                risk.PossibilityOfOccurrence = possibilityOfOccurrence.Name;
                                risk.PossibilityOfOccurrenceType = (PossibilityOfOccurrenceTypeEnum)possibilityOfOccurrence.Type;
                            }
                            else
                                risk.PossibilityOfOccurrenceType = PossibilityOfOccurrenceTypeEnum.Default;

                            // Unlike the other lookups this uses First, so every risk's
                            // RiskLevelID must match a non-deleted risk level. Otherwise
                            // InvalidOperationException is thrown, traced by the catch below, and
                            // the whole call fails.
                            var riskLevel = mappedRiskLevels.First(level => level.ID == risk.RiskLevelID);
                            risk.RiskLevelType = riskLevel.Type;
                            risk.RiskLevel = riskLevel.Name;
                            risk.RiskLevelID = riskLevel.ID;
                            // The residual level is looked up in the raw level rows and left as
                            // mapped when no row matches.
                            var residualRiskLevel = riskLevels.FirstOrDefault(x => x.Id.Equals(risk.ResidualRiskLevelID));
                            if (!residualRiskLevel.IsNull())
                            {
                                risk.ResidualRiskLevelType = (RiskLevelTypeEnum) residualRiskLevel.Type;
                                risk.ResidualRiskLevel = residualRiskLevel.Name;
                                risk.ResidualRiskLevelID = residualRiskLevel.Id;
                            }
                        });
                    }
                    else
                    {
                        // Simple branch: both the risk level and the residual level are looked up
                        // by ID among the non-deleted levels, and any field without a match keeps
                        // the value the mapper gave it.
                        riskData.ForEach(risk =>
                        {
                            var riskLevel = riskLevels.FirstOrDefault(x => x.Id.Equals(risk.RiskLevelID));
                            if (!riskLevel.IsNull())
                            {
                                risk.RiskLevelType = (RiskLevelTypeEnum)riskLevel.Type;
                                risk.RiskLevel = riskLevel.Name;
                                risk.RiskLevelID = riskLevel.Id;
                            }
                            var residualRiskLevel = riskLevels.FirstOrDefault(x => x.Id.Equals(risk.ResidualRiskLevelID));
                            if (!residualRiskLevel.IsNull())
                            {
                                risk.ResidualRiskLevelType = (RiskLevelTypeEnum)residualRiskLevel.Type;
                                risk.ResidualRiskLevel = residualRiskLevel.Name;
                                risk.ResidualRiskLevelID = residualRiskLevel.Id;
                            }
                        });
                    }

                    List<DTOModels.Response> responses = context.Responses.Where(response => (response.EvaluationPeriodId == evaluationPeriodID) && (response.IsDeleted == false)).ToList();

                    List<ResponseData> responseData = _mapper.Map<List<ResponseData>>(responses);

                    List<DTOModels.Test> tests = context.Tests.Where(test => (test.EvaluationPeriodId == evaluationPeriodID) && (test.IsDeleted == false)).ToList();

                    List<TestData> testData = _mapper.Map<List<TestData>>(tests);

                    List<DTOModels.Finding> findings = context.Findings.Where(finding => (finding.EvaluationPeriodId == evaluationPeriodID) && (finding.IsDeleted == false)).ToList();

                    List<FindingData> findingData = _mapper.Map<List<FindingData>>(findings);

                    // Relationship rows are not filtered by IsDeleted; every row of the period
                    // counts as a parent-to-child link, and a row pointing at a deleted item
                    // simply finds no partner in the joins.
                    List<ReadItemRelationship> relatedItems = await context.ReadItemRelationships.Where(readItemRelationship => (readItemRelationship.EvaluationPeriodId == evaluationPeriodID)).ToListAsync();

                    // Links are built bottom-up because each step copies references to child
                    // objects that must already be filled in. Tests go onto responses before
                    // responses go onto risks and requirements, risks go onto processes and
                    // objectives before those go onto components.
                    responseData.ForEach(response =>
                    {
                        // The join keeps tests that are the child in any relationship row, Where
                        // keeps those whose parent is this response, and Distinct drops repeats
                        // from several rows linking the same pair. Example: rows R1→T1, R1→T1 and
                        // R2→T1 give R1 one T1, and R2 the same T1 instance.
                        response.Tests = testData.Join(relatedItems, test => test.ID, relatedItem => relatedItem.ChildId, (test, relatedItem) => new { test, relatedItem }).Where(output => response.ID == output.relatedItem.ParentId).Select(output => output.test).Distinct().ToList();
                    });

                    riskData.ForEach(risk =>
                    {
                        // Same join pattern; a response linked to several risks is shared rather
                        // than copied, so it carries the Tests list set above.
                        risk.Responses = responseData.Join(relatedItems, response => response.ID, relatedItem => relatedItem.ChildId, (response, relatedItem) => new { response, relatedItem }).Where(output => risk.ID == output.relatedItem.ParentId).Select(output => output.response).Distinct().ToList();
                    });

                    processData.ForEach(process =>
                    {
                        process.Risks = riskData.Join(relatedItems, risk => risk.ID, relatedItem => relatedItem.ChildId, (risk, relatedItem) => new { risk, relatedItem }).Where(output => process.ID == output.relatedItem.ParentId).Select(output => output.risk).Distinct().ToList();
                    });

                    objectiveData.ForEach(objective =>
                    {
                        objective.Risks = riskData.Join(relatedItems, risk => risk.ID, relatedItem => relatedItem.ChildId, (risk, relatedItem) => new { risk, relatedItem }).Where(output => objective.ID == output.relatedItem.ParentId).Select(output => output.risk).Distinct().ToList();
                    });

                    requirementData.ForEach(requirement =>
                    {
                        requirement.Responses = responseData.Join(relatedItems, response => response.ID, relatedItem => relatedItem.ChildId, (response, relatedItem) => new { response, relatedItem }).Where(output => requirement.ID == output.relatedItem.ParentId).Select(output => output.response).Distinct().ToList();
                    });

                    // Findings are linked to the component directly and are not reached through
                    // processes, objectives or requirements.
                    componentData.ForEach(component =>
                    {
                        component.Processes = processData.Join(relatedItems, process => process.ID, relatedItem => relatedItem.ChildId, (process, relatedItem) => new { process, relatedItem }).Where(output => component.ID == output.relatedItem.ParentId).Select(output => output.process).Distinct().ToList();

                        component.Objectives = objectiveData.Join(relatedItems, objective => objective.ID, relatedItem => relatedItem.ChildId, (objective, relatedItem) => new { objective, relatedItem }).Where(output => component.ID == output.relatedItem.ParentId).Select(output => output.objective).Distinct().ToList();

                        component.Requirements = requirementData.Join(relatedItems, requirement => requirement.ID, relatedItem => relatedItem.ChildId, (requirement, relatedItem) => new { requirement, relatedItem }).Where(output => component.ID == output.relatedItem.ParentId).Select(output => output.requirement).Distinct().ToList();

                        component.Findings = findingData.Join(relatedItems, requirement => requirement.ID, relatedItem => relatedItem.ChildId, (requirement, relatedItem) => new { requirement, relatedItem }).Where(output => component.ID == output.relatedItem.ParentId).Select(output => output.requirement).Distinct().ToList();

                        // Accumulators for everything reachable from the component. The same risk,
                        // response or test can be reached along several paths, so duplicates are
                        // expected until the DistinctBy calls below.
                        List<RiskData> componentRiskData = new List<RiskData>() { };

                        List<ResponseData> componentResponseData = new List<ResponseData>() { };

                        List<TestData> componentTestData = new List<TestData>() { };

                        // Findings need no walk; their list is already the component's direct
                        // links.
                        IEnumerable<FindingData> componentFindingData = component.Findings;

                        // Processes and objectives both lead through risks to responses and then
                        // to those responses' tests.
                        foreach (var process in component.Processes)
                        {
                            foreach (var risk in process.Risks)
                            {
                                componentRiskData.Add(risk);
                                foreach (var response in risk.Responses)
                                {
                                    componentResponseData.Add(response);
                                    componentTestData.AddRange(response.Tests);
                                }
                            }
                        }

                        foreach (var objective in component.Objectives)
                        {
                            foreach (var risk in objective.Risks)
                            {
                                componentRiskData.Add(risk);
                                foreach (var response in risk.Responses)
                                {
                                    componentResponseData.Add(response);
                                    componentTestData.AddRange(response.Tests);
                                }
                            }
                        }

                        // Requirements lead straight to responses, with no risk in between.
                        foreach (var requirement in component.Requirements)
                        {
                            foreach (var response in requirement.Responses)
                            {
                                componentResponseData.Add(response);
                                componentTestData.AddRange(response.Tests);
                            }
                        }

                        // Keeps the first item per ID; for example, a risk reached through two
                        // processes and one objective is added three times and survives once.
                        componentRiskData = componentRiskData.DistinctBy(x => x.ID).ToList();
                        componentResponseData = componentResponseData.DistinctBy(x => x.ID).ToList();
                        componentTestData = componentTestData.DistinctBy(x => x.ID).ToList();
                        componentFindingData = componentFindingData.DistinctBy(x => x.ID).ToList();

                        var riskLevelBarGraphData = new List<BarGraphSegment>() { };
                        // Ascending by the level enum's numeric value; OrderBy is stable, so risks
                        // sharing a level keep the order in which they were gathered.
                        List<RiskData> riskLevelData = componentRiskData.OrderBy(x => (int)x.RiskLevelType).ToList();
                        riskLevelData.ForEach(risk =>
                        {
                            // One segment per risk rather than one per level: Label carries the
                            // level name and Value the level enum's text.
                            riskLevelBarGraphData.Add(new BarGraphSegment()
                            {
                                ItemID = risk.ID,
                                Label = risk.RiskLevel,
                                Value = risk.RiskLevelType.EnumToString()
                            });
                        });      

                        // The ID selections are deferred LINQ queries over in-memory lists,
                        // evaluated when the response is read. Each finding, response and test is
                        // placed by its evaluation, type or status, and one whose value matches
                        // none of the listed cases appears in no list.
                        var statusViewData = new StatusViewData()
                        {
                            ID = component.ID,
                            Name = component.Name,
                            Number = component.Number,

                            ProcessIDs = component.Processes.Select(process => process.ID),
                            ObjectiveIDs = component.Objectives.Select(objective => objective.ID),
                            RequirementIDs = component.Requirements.Select(requirement => requirement.ID),

                            RiskBarGraphData = riskLevelBarGraphData,

                            Finding_FindingIDs = componentFindingData.Where(finding => finding.Evaluation.Equals(FindingEvaluationEnum.Finding)).Select(finding => finding.ID),
                            Finding_DeficiencyIDs = componentFindingData.Where(finding => finding.Evaluation.Equals(FindingEvaluationEnum.Deficiency)).Select(finding => finding.ID),

                            ResponseType_ControlIDs = componentResponseData.Where(response => response.ResponseType.Equals(ResponseTypeEnum.Control)).Select(response => response.ID),
                            ResponseType_PolicyIDs = componentResponseData.Where(response => response.ResponseType.Equals(ResponseTypeEnum.Policy)).Select(response => response.ID),
                            ResponseType_ProcedureIDs = componentResponseData.Where(response => response.ResponseType.Equals(ResponseTypeEnum.Procedure)).Select(response => response.ID),

                            TestStatus_ClosedIDs = componentTestData.Where(test => test.Status.Equals(TestStatusEnum.Closed)).Select(test => test.ID),
                            TestStatus_CompletedIDs = componentTestData.Where(test => test.Status.Equals(TestStatusEnum.Completed)).Select(test => test.ID),
                            TestStatus_ReviewedIDs = componentTestData.Where(test => test.Status.Equals(TestStatusEnum.Reviewed)).Select(test => test.ID),
                            TestStatus_NotStartedIDs = componentTestData.Where(test => test.Status.Equals(TestStatusEnum.NotStarted)).Select(test => test.ID),
                            TestStatus_InProgressIDs = componentTestData.Where(test => test.Status.Equals(TestStatusEnum.InProgress)).Select(test => test.ID),
                            TestStatus_ReadyForReviewIDs = componentTestData.Where(test => test.Status.Equals(TestStatusEnum.ReadyForReview)).Select(test => test.ID),
                        };

                        // Components with no links still get an entry, with empty ID lists and no
                        // bar segments.
                        statusViews.Add(statusViewData);
                    });

                    // Ordering by Number is deferred until Data is enumerated and reads the
                    // statusViews list built above.
                    statusViewResponse.Data = statusViews.OrderBy(statusViewData => statusViewData.Number);

                    // Returned from inside the using block; the context is disposed asynchronously
                    // after the result has been built.
                    return statusViewResponse;
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the trace listeners and rethrown with a bare throw,
                // which keeps the original stack trace for the caller.
                Trace.WriteLine(ex);
                throw;
            }
        }
    }
}
