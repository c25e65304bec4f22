/*
 * Builds four reports for one evaluation period, and each call opens its own ApplicationContext.
 * Every method loads the item lists it needs and fetches once the ItemRelationship rows that touch
 * those items. It then walks the links in memory with SourcesOf and TargetsOf, which keep an item
 * in list order when a relationship runs from it to the given id, or from the given id to it. The
 * request's ID lists filter through IsSelected, and FilterNames turns the same lists into the
 * optional AppliedFilters text. Totals and graph data come from the rows each report keeps.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.Report;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// The objectives, finding/deficiency, requirements and test status reports. Like the other
    /// report parts, each loads the period's undeleted items and ties them together through the
    /// item relationships: a component is the source of its processes, objectives and
    /// requirements; a process of its risks; a response of its risks, requirements and tests; a
    /// risk of its objectives; and a finding of every item it concerns.
    /// </summary>
    public partial class ReportRepository : IReportRepository
    {
        /// <summary>
        /// Resource keys looked up in _sharedLocalizer to print whether a remediation plan was
        /// executed.
        /// </summary>
        private const string TEXT_YES = "TEXT_YES";
        private const string TEXT_NO = "TEXT_NO";

        /// <summary>
        /// The working lists of one objectives report. The linking and the row building that use
        /// them are in the other part of this class.
        /// </summary>
        private sealed partial class ObjectivesReportTableScope
        {
            /// <summary>
            /// The request, item lists and relationships are set while the report is prepared. The
            /// readonly lists below start empty because each report builds a new scope.
            /// </summary>
            internal ObjectivesReportRequest objectivesReportRequest;
            internal List<DTOModels.ItemRelationship> relatedItems;
            internal List<ComponentData> componentData;
            internal List<ObjectiveData> objectiveData;
            internal List<ProcessData> processData;
            internal List<RiskData> riskData;
            internal List<ResponseData> responseData;
            internal List<TestData> testData;
            /// <summary>
            /// The rows handed one by one to AddParsedTableRow. parsedObjectivesReportData is what
            /// the report returns, and its TestID and FindingID values drive the test and finding
            /// totals.
            /// </summary>
            internal readonly List<ObjectivesReportTableRow> objectivesReportData = new List<ObjectivesReportTableRow>();
            internal readonly List<ObjectivesReportTableRow> parsedObjectivesReportData = new List<ObjectivesReportTableRow>();
            /// <summary>
            /// Risks handed to AddParsedRisk. The parsed list feeds the risk bar graph and the
            /// per-process counts.
            /// </summary>
            internal readonly List<RiskData> totalRisks = new List<RiskData>();
            internal readonly List<RiskData> parsedTotalRisks = new List<RiskData>();
            /// <summary>
            /// Responses handed to AddParsedResponse. The parsed list's count is the report's
            /// Responses figure.
            /// </summary>
            internal readonly List<ResponseData> totalResponses = new List<ResponseData>();
            internal readonly List<ResponseData> parsedTotalResponses = new List<ResponseData>();
            /// <summary>
            /// Tests collected before the report removes repeats by ID and keeps only those that
            /// appear in a returned row.
            /// </summary>
            internal readonly List<TestData> totalTests = new List<TestData>();
            internal readonly List<FindingData> totalFindings = new List<FindingData>();
            /// <summary>
            /// Risk counts keyed by component name. They are returned as they are and also turned
            /// into the component bar graph.
            /// </summary>
            internal readonly Dictionary<string, int> componentsWithRisks = new Dictionary<string, int>();
        }

        /// <summary>
        /// Gets the objectives report: one row per objective, response, test and finding chain of
        /// the selected components, objectives and standards.
        /// </summary>
        public async Task<ObjectivesReport> GetObjectivesReportData(ObjectivesReportRequest objectivesReportRequest, bool returnFilterConditions = false)
        {
            await using ApplicationContext context = new ApplicationContext(_connectionStringService);
            Guid evaluationPeriodID = objectivesReportRequest.EvaluationPeriodID;

            // Components are loaded first and then filtered as plain C# through IsSelected. Only
            // selected components are turned into rows, and the component filter text is built
            // from this narrowed list.
            List<DTOModels.Component> components = context.Components.Where(component => component.EvaluationPeriodId == evaluationPeriodID && !component.IsDeleted).ToList()
                .Where(component => IsSelected(objectivesReportRequest.ComponentIDs, component.Id)).ToList();
            // All undeleted objectives, with their standard links for the standard filter. The
            // unfiltered list also names the selected objectives in AppliedFilters.
            List<DTOModels.Objective> objectives = context.Objectives.Include(objective => objective.ObjectiveStandards).Where(objective => objective.EvaluationPeriodId == evaluationPeriodID && !objective.IsDeleted).ToList();
            // Standards are not tied to a period and are loaded only to name the selected ones.
            List<DTOModels.Standard> standards = context.Standards.ToList();
            // Findings of the evaluation not asked for are left out here, so a test keeps only the
            // findings the report shows.
            List<FindingData> findingData = _mapper.Map<List<FindingData>>(context.Findings.Where(finding => finding.EvaluationPeriodId == evaluationPeriodID && !finding.IsDeleted).ToList())
                .Where(finding => IsWantedEvaluation(finding, objectivesReportRequest.WithFindings, objectivesReportRequest.WithDeficiencies)).ToList();

            // The objective IDs are applied row by row in the scope; the standards narrow the
            // objectives here.
            ObjectivesReportTableScope scope = new ObjectivesReportTableScope
            {
                objectivesReportRequest = objectivesReportRequest,
                componentData = _mapper.Map<List<ComponentData>>(components),
                objectiveData = _mapper.Map<List<ObjectiveData>>(objectives.Where(objective => IsSelected(objectivesReportRequest.StandardIDs, objective.ObjectiveStandards.Select(standard => standard.StandardId).ToArray()))),
                processData = _mapper.Map<List<ProcessData>>(context.Processes.Where(process => process.EvaluationPeriodId == evaluationPeriodID && !process.IsDeleted).ToList()),
                riskData = await GetReportRiskData(context, evaluationPeriodID),
                responseData = _mapper.Map<List<ResponseData>>(context.Responses.Where(response => response.EvaluationPeriodId == evaluationPeriodID && !response.IsDeleted).ToList()),
                testData = _mapper.Map<List<TestData>>(context.Tests.Where(test => test.EvaluationPeriodId == evaluationPeriodID && !test.IsDeleted).ToList())
            };
            // Relationship rows for components, processes, risks, responses and tests. Objective
            // and finding IDs need not be passed, because a link from a risk to an objective is
            // caught by its risk, and a link from a finding to a test by its test.
            scope.relatedItems = GetReportRelatedItems(context, scope.componentData.Select(component => component.ID).Concat(scope.processData.Select(process => process.ID))
                .Concat(scope.riskData.Select(risk => risk.ID)).Concat(scope.responseData.Select(response => response.ID)).Concat(scope.testData.Select(test => test.ID)).ToList());

            // The order matters: each step reads the links the steps before it set.
            scope.testData.ForEach(test => test.Findings = SourcesOf(findingData, finding => finding.ID, scope.relatedItems, test.ID));
            scope.responseData.ForEach(scope.LinkResponseTests);
            scope.riskData.ForEach(scope.LinkRiskItems);
            scope.objectiveData.ForEach(scope.LinkObjectiveRisks);
            scope.componentData.ForEach(scope.AddComponentTableRows);
            scope.objectivesReportData.ForEach(scope.AddParsedTableRow);
            scope.totalRisks.ForEach(scope.AddParsedRisk);
            scope.totalResponses.ForEach(scope.AddParsedResponse);

            // DistinctBy drops repeats of a test collected through more than one chain. Only tests
            // that appear in a returned row count, so CompletedTests plus OutstandingTests equals
            // the number of distinct tests shown.
            List<TestData> reportTests = scope.totalTests.DistinctBy(test => test.ID).Where(test => scope.parsedObjectivesReportData.Any(row => row.TestID == test.ID)).ToList();
            // Counts, for each process name, how many parsed risks list that process: two risks
            // both linked to a process named Hiring give Hiring 2. Processes that share a name are
            // counted together.
            Dictionary<string, int> processesWithRisks = scope.parsedTotalRisks.SelectMany(risk => risk.Processes).GroupBy(process => process.Name).ToDictionary(group => group.Key, group => group.Count());

            // Findings counts distinct finding IDs over the returned rows, so a finding on several
            // rows counts once.
            ObjectivesReport objectivesReport = new ObjectivesReport
            {
                Responses = scope.parsedTotalResponses.Count,
                CompletedTests = reportTests.Count(IsCompleted),
                OutstandingTests = reportTests.Count(test => !IsCompleted(test)),
                Findings = scope.parsedObjectivesReportData.Where(row => row.FindingID.HasValue).Select(row => row.FindingID).Distinct().Count(),
                RiskSectionBarGraphData = GenerateRiskLevelBarGraphData(scope.parsedTotalRisks),
                ComponentBreakdownBarGraphData = scope.componentsWithRisks.Select(component => new BarGraphSegment { Label = component.Key, Value = component.Value.ToString(), ObjectType = BarGraphSegmentObjectTypeEnum.ComponentsWithRisks }).ToList(),
                ComponentActivityBreakdownBarGraphData = processesWithRisks.Select(process => new BarGraphSegment { Label = process.Key, Value = process.Value.ToString(), ObjectType = BarGraphSegmentObjectTypeEnum.ComponentActivitiesWithRisks }).ToList(),
                ReportData = scope.parsedObjectivesReportData.OrderBy(row => row.Objective).ToList(),
                ComponentsWithRisks = scope.componentsWithRisks,
                ProcessesWithRisks = processesWithRisks
            };

            // The text reads like *Components => A, B;* *Objectives => All;* *Standards => C;*,
            // with the names sorted and All for an empty or null selection.
            if (returnFilterConditions) objectivesReport.AppliedFilters = $"*Components => {FilterNames(objectivesReportRequest.ComponentIDs, components, component => component.Id, component => component.Name)};* *Objectives => {FilterNames(objectivesReportRequest.ObjectiveIDs, objectives, objective => objective.Id, objective => objective.Name)};* *Standards => {FilterNames(objectivesReportRequest.StandardIDs, standards, standard => standard.Id, standard => standard.Name)};*";

            return objectivesReport;
        }

        /// <summary>
        /// Gets the findings, deficiencies and remediation details of the period, narrowed to the
        /// findings that concern a selected component or objective and have a selected nature.
        /// </summary>
        public async Task<FindingDeficiencyReport> GetFindingDeficiencyReportData(FindingDeficiencyReportRequest findingDeficiencyReportRequest, bool returnFilterConditions = false)
        {
            await using ApplicationContext context = new ApplicationContext(_connectionStringService);
            Guid evaluationPeriodID = findingDeficiencyReportRequest.EvaluationPeriodID;

            // All undeleted findings of the period are loaded; the nature, component and objective
            // filters are applied in memory below.
            List<FindingData> findingData = _mapper.Map<List<FindingData>>(await context.Findings.Where(finding => finding.EvaluationPeriodId == evaluationPeriodID && !finding.IsDeleted).ToListAsync());
            // Only the findings' IDs are needed: a finding is the source of its links, so every
            // item it concerns is reached from these rows.
            List<DTOModels.ItemRelationship> relatedItems = GetReportRelatedItems(context, findingData.Select(finding => finding.ID).ToList());

            // The items a finding can concern, as its associated items.
            List<AssociatedItem> items = context.Components.Where(component => component.EvaluationPeriodId == evaluationPeriodID && !component.IsDeleted).Select(component => new AssociatedItem { ID = component.Id, Name = component.Name, Description = component.Description, Type = ItemTypeEnum.Component }).ToList()
                .Concat(context.Objectives.Where(objective => objective.EvaluationPeriodId == evaluationPeriodID && !objective.IsDeleted).Select(objective => new AssociatedItem { ID = objective.Id, Name = objective.Name, Description = objective.Description, Type = ItemTypeEnum.Objective }).ToList())
                .Concat(context.Risks.Where(risk => risk.EvaluationPeriodId == evaluationPeriodID && !risk.IsDeleted).Select(risk => new AssociatedItem { ID = risk.Id, Name = risk.Name, Description = risk.Description, Type = ItemTypeEnum.Risk }).ToList())
                .Concat(context.Responses.Where(response => response.EvaluationPeriodId == evaluationPeriodID && !response.IsDeleted).Select(response => new AssociatedItem { ID = response.Id, Name = response.Name, Description = response.Description, Type = ItemTypeEnum.Response }).ToList())
                .Concat(context.Tests.Where(test => test.EvaluationPeriodId == evaluationPeriodID && !test.IsDeleted).Select(test => new AssociatedItem { ID = test.Id, Name = test.Name, Description = test.Description, Type = ItemTypeEnum.Test }).ToList())
                .ToList();
            // A finding's associated items, ordered by item type and then by name. The list is
            // recomputed at every call rather than cached.
            List<AssociatedItem> AssociatedItems(FindingData finding) => TargetsOf(items, item => item.ID, relatedItems, finding.ID).OrderBy(item => item.Type).ThenBy(item => item.Name).ToList();

            IEnumerable<FindingNatureEnum> natures = findingDeficiencyReportRequest.FindingNatures;
            // With no nature selected, every finding is kept; with natures selected, a finding
            // without a nature is dropped. The component and objective lists are each matched
            // against all of a finding's associated item IDs, and both must pass. Selecting
            // component C and objective O keeps only findings linked to both, while with only C
            // selected a finding linked to C passes whatever else it concerns.
            List<FindingData> findings = findingData.Where(finding => (natures.IsNull() || !natures.Any() || (finding.Nature.HasValue && natures.Contains(finding.Nature.Value)))
                    && IsSelected(findingDeficiencyReportRequest.ComponentIDs, AssociatedItems(finding).Select(item => item.ID).ToArray())
                    && IsSelected(findingDeficiencyReportRequest.ObjectiveIDs, AssociatedItems(finding).Select(item => item.ID).ToArray()))
                .OrderBy(finding => finding.Name).ToList();
            // The first two tables split the findings by their evaluation.
            List<FindingData> onlyFindings = findings.Where(finding => finding.Evaluation == FindingEvaluationEnum.Finding).ToList();
            List<FindingData> deficiencies = findings.Where(finding => finding.Evaluation == FindingEvaluationEnum.Deficiency).ToList();
            // Only a true RemediateFinding puts a finding here, whatever its evaluation, so the
            // same finding can appear both in its own table and in the remediation table.
            List<FindingData> remediations = findings.Where(finding => finding.RemediateFinding == true).ToList();

            // In each table, EvaluationInProgress counts findings with AssessmentInProgress
            // status. The three nature counts leave out findings with no nature, so they need not
            // add up to the table total.
            FindingDeficiencyReport findingDeficiencyReport = new FindingDeficiencyReport
            {
                FindingsReport = new FindingsReport
                {
                    Findings = onlyFindings.Count,
                    EvaluationInProgress = onlyFindings.Count(finding => finding.Status == FindingStatusEnum.AssessmentInProgress),
                    QualityRisks = onlyFindings.Count(finding => finding.Nature == FindingNatureEnum.QualityRisk),
                    QualityObjectives = onlyFindings.Count(finding => finding.Nature == FindingNatureEnum.QualityObjective),
                    QualityResponses = onlyFindings.Count(finding => finding.Nature == FindingNatureEnum.QualityResponse),
                    ReportData = onlyFindings.Select(finding => new FindingsReportTableRow { Finding = finding.Name, FindingDescription = finding.Description, FindingID = finding.ID, Status = finding.Status.EnumToString().ToSentence(), NatureOfFinding = finding.Nature?.EnumToString().ToSentence(), AssociatedItems = AssociatedItems(finding) }).ToList()
                },
                DeficienciesReport = new DeficienciesReport
                {
                    Deficiencies = deficiencies.Count,
                    EvaluationInProgress = deficiencies.Count(finding => finding.Status == FindingStatusEnum.AssessmentInProgress),
                    QualityRisks = deficiencies.Count(finding => finding.Nature == FindingNatureEnum.QualityRisk),
                    QualityObjectives = deficiencies.Count(finding => finding.Nature == FindingNatureEnum.QualityObjective),
                    QualityResponses = deficiencies.Count(finding => finding.Nature == FindingNatureEnum.QualityResponse),
                    ReportData = deficiencies.Select(finding => new DeficienciesReportTableRow { Deficiency = finding.Name, DeficiencyDescription = finding.Description, FindingID = finding.ID, Status = finding.Status.EnumToString().ToSentence(), Nature = finding.Nature?.EnumToString().ToSentence(), DesignOrOperational = finding.DeficiencyType?.EnumToString(), PrimaryCausalFactor = finding.PrimaryFactors, AssociatedItems = AssociatedItems(finding) }).ToList()
                },
                RemediationDetailsReport = new RemediationDetailsReport
                {
                    RemediationDetails = remediations.Count,
                    EvaluationInProgress = remediations.Count(finding => finding.Status == FindingStatusEnum.AssessmentInProgress),
                    QualityRisks = remediations.Count(finding => finding.Nature == FindingNatureEnum.QualityRisk),
                    QualityObjectives = remediations.Count(finding => finding.Nature == FindingNatureEnum.QualityObjective),
                    QualityResponses = remediations.Count(finding => finding.Nature == FindingNatureEnum.QualityResponse),
                    // The associated items are given only where there are several.
                    ReportData = remediations.Select(finding => new RemediationDetailsReportTableRow { RemediationDetail = finding.Name, RemediationDetailDescription = finding.RemediationDescription, FindingID = finding.ID, Type = finding.Evaluation.EnumToString(), Nature = finding.Nature?.EnumToString().ToSentence(), FindingStatus = finding.Status.EnumToString().ToSentence(), ExecutedInAccordanceToPlan = finding.RemediationPlanExecuted.IsNull() ? null : finding.RemediationPlanExecuted.Value ? _sharedLocalizer[TEXT_YES] : _sharedLocalizer[TEXT_NO], RemediationOwner = finding.RemediationOwner, AssociatedItems = AssociatedItems(finding) is { Count: > 1 } associatedItems ? associatedItems : new List<AssociatedItem>() }).ToList()
                }
            };

            if (returnFilterConditions)
            {
                // Component and objective names are both looked up in the combined item list.
                // Selected IDs that match no undeleted item are left out of the text.
                findingDeficiencyReport.AppliedFilters = $"*Components => {FilterNames(findingDeficiencyReportRequest.ComponentIDs, items, item => item.ID, item => item.Name)};* *Objectives => {FilterNames(findingDeficiencyReportRequest.ObjectiveIDs, items, item => item.ID, item => item.Name)};* *Natures => {(natures.IsNull() || !natures.Any() ? "All" : natures.Select(nature => nature.EnumToString().ToSentence()).ToSeparatedValues(", "))};*";
                // Each of the three tables carries the same filter text as the whole report.
                findingDeficiencyReport.FindingsReport.AppliedFilters = findingDeficiencyReport.AppliedFilters;
                findingDeficiencyReport.DeficienciesReport.AppliedFilters = findingDeficiencyReport.AppliedFilters;
                findingDeficiencyReport.RemediationDetailsReport.AppliedFilters = findingDeficiencyReport.AppliedFilters;
            }

            return findingDeficiencyReport;
        }

        /// <summary>
        /// Gets the requirements report: one row per requirement, response, test and finding
        /// chain of the selected requirements, components and standards.
        /// </summary>
        public async Task<RequirementsReport> GetRequirementReportData(RequirementsReportRequest requirementsReportRequest, bool returnFilterConditions = false)
        {
            await using ApplicationContext context = new ApplicationContext(_connectionStringService);
            Guid evaluationPeriodID = requirementsReportRequest.EvaluationPeriodID;

            // Components are not narrowed here. The component selection is checked per requirement
            // below, and this full list also names the selected components.
            List<DTOModels.Component> components = context.Components.Where(component => component.EvaluationPeriodId == evaluationPeriodID && !component.IsDeleted).ToList();
            List<DTOModels.Requirement> requirements = context.Requirements.Include(requirement => requirement.RequirementStandards).Where(requirement => requirement.EvaluationPeriodId == evaluationPeriodID && !requirement.IsDeleted).ToList();
            List<DTOModels.Standard> standards = context.Standards.ToList();
            List<ResponseData> responseData = _mapper.Map<List<ResponseData>>(context.Responses.Where(response => response.EvaluationPeriodId == evaluationPeriodID && !response.IsDeleted).ToList());
            List<TestData> testData = _mapper.Map<List<TestData>>(context.Tests.Where(test => test.EvaluationPeriodId == evaluationPeriodID && !test.IsDeleted).ToList());
            List<FindingData> findingData = _mapper.Map<List<FindingData>>(context.Findings.Where(finding => finding.EvaluationPeriodId == evaluationPeriodID && !finding.IsDeleted).ToList())
                .Where(finding => IsWantedEvaluation(finding, requirementsReportRequest.WithFindings, requirementsReportRequest.WithDeficiencies)).ToList();
            // Relationships are fetched for requirements and tests only. This covers links from
            // components and responses to requirements, from responses to tests and from findings
            // to tests, since each has a requirement or a test at one end.
            List<DTOModels.ItemRelationship> relatedItems = GetReportRelatedItems(context, requirements.Select(requirement => requirement.Id).Concat(testData.Select(test => test.ID)).ToList());

            // A requirement stays when it is selected, carries a selected standard and is the
            // target of a link from a selected component; any empty or null list passes
            // everything. Name order here is the row order of the report.
            List<RequirementData> requirementData = _mapper.Map<List<RequirementData>>(requirements.Where(requirement => IsSelected(requirementsReportRequest.RequirementIDs, requirement.Id)
                    && IsSelected(requirementsReportRequest.StandardIDs, requirement.RequirementStandards.Select(standard => standard.StandardId).ToArray())
                    && IsSelected(requirementsReportRequest.ComponentIDs, SourcesOf(components, component => component.Id, relatedItems, requirement.Id).Select(component => component.Id).ToArray()))
                .OrderBy(requirement => requirement.Name));

            // A row ends at the deepest item there is; with findings or deficiencies asked for,
            // only the rows that reach a finding are kept.
            bool onlyWithFindings = requirementsReportRequest.WithFindings || requirementsReportRequest.WithDeficiencies;
            List<RequirementsReportTableRow> requirementsReportData = new List<RequirementsReportTableRow>();
            // Builds one row: the parts not passed stay null, and Evaluation falls back to the
            // enum's default when there is no finding.
            RequirementsReportTableRow Row(RequirementData requirement, ResponseData response = null, TestData test = null, FindingData finding = null) => new RequirementsReportTableRow
            {
                Requirement = requirement.Name,
                RequirementDescription = requirement.Description,
                RequirementID = requirement.ID,
                Response = response?.Name,
                ResponseDescription = response?.Description,
                ResponseID = response?.ID,
                SpecifiedResponse = response?.IsSpecificResponse,
                Test = test?.Name,
                TestDescription = test?.Description,
                TestID = test?.ID,
                TestStatus = test?.Status,
                Finding = finding?.Name,
                FindingDescription = finding?.Description,
                FindingID = finding?.ID,
                Evaluation = finding?.Evaluation ?? default
            };

            // For example, requirement R with response P, test T1 without findings and test T2
            // with finding F gives rows R-P-T1 and R-P-T2-F. With WithFindings or WithDeficiencies
            // set, only R-P-T2-F is kept.
            foreach (RequirementData requirement in requirementData)
            {
                // Responses are the sources of links to the requirement. With SpecifiedResponse
                // set, only specific responses count, so a requirement whose responses are all
                // general gets a bare row.
                List<ResponseData> responses = SourcesOf(responseData, response => response.ID, relatedItems, requirement.ID)
                    .Where(response => !requirementsReportRequest.SpecifiedResponse || response.IsSpecificResponse).ToList();
                // With findings or deficiencies asked for, a requirement without responses gives
                // no row at all.
                if (responses.Count.IsZero() && !onlyWithFindings) requirementsReportData.Add(Row(requirement));

                foreach (ResponseData response in responses)
                {
                    // Tests are the targets of links from the response.
                    List<TestData> tests = TargetsOf(testData, test => test.ID, relatedItems, response.ID);
                    if (tests.Count.IsZero() && !onlyWithFindings) requirementsReportData.Add(Row(requirement, response));

                    foreach (TestData test in tests)
                    {
                        // Findings are the sources of links to the test, already narrowed by
                        // IsWantedEvaluation.
                        List<FindingData> findings = SourcesOf(findingData, finding => finding.ID, relatedItems, test.ID);
                        if (findings.Count.IsZero() && !onlyWithFindings) requirementsReportData.Add(Row(requirement, response, test));
                        findings.ForEach(finding => requirementsReportData.Add(Row(requirement, response, test, finding)));
                    }
                }
            }

            // A test reached through several requirements or responses is counted once, with the
            // status from its first row. Completed or Closed counts as completed, and every other
            // status as outstanding.
            List<RequirementsReportTableRow> reportTests = requirementsReportData.Where(row => row.TestID.HasValue).DistinctBy(row => row.TestID).ToList();
            RequirementsReport requirementsReport = new RequirementsReport
            {
                Responses = requirementsReportData.Where(row => row.ResponseID.HasValue).Select(row => row.ResponseID).Distinct().Count(),
                CompletedTests = reportTests.Count(row => row.TestStatus == TestStatusEnum.Completed || row.TestStatus == TestStatusEnum.Closed),
                OutstandingTests = reportTests.Count(row => row.TestStatus != TestStatusEnum.Completed && row.TestStatus != TestStatusEnum.Closed),
                Findings = requirementsReportData.Where(row => row.FindingID.HasValue).Select(row => row.FindingID).Distinct().Count(),
                ReportData = requirementsReportData
            };

            if (returnFilterConditions) requirementsReport.AppliedFilters = $"*Components => {FilterNames(requirementsReportRequest.ComponentIDs, components, component => component.Id, component => component.Name)};* *Requirements => {FilterNames(requirementsReportRequest.RequirementIDs, requirements, requirement => requirement.Id, requirement => requirement.Name)};* *Standards => {FilterNames(requirementsReportRequest.StandardIDs, standards, standard => standard.Id, standard => standard.Name)};*";

            return requirementsReport;
        }

        /// <summary>
        /// Gets the test status view: the tests of the period that match the tester, status and
        /// past-due filters and reach a selected component, activity or objective through the
        /// risks of their response.
        /// </summary>
        public async Task<TestStatusViewReport> GetTestStatusViewReportData(TestStatusViewReportRequest testStatusViewReportRequest, bool returnFilterConditions = false)
        {
            await using ApplicationContext context = new ApplicationContext(_connectionStringService);
            Guid evaluationPeriodID = testStatusViewReportRequest.EvaluationPeriodID;

            // Tests come with their tester links, which serve both the tester filter and the Owner
            // column.
            List<DTOModels.Test> tests = context.Tests.Include(test => test.TestTesters).Where(test => test.EvaluationPeriodId == evaluationPeriodID && !test.IsDeleted).ToList();
            // Every permission row is loaded to turn tester ids into display names.
            List<DTOModels.ApplicationPermission> users = context.ApplicationPermissions.ToList();
            List<ComponentData> componentData = _mapper.Map<List<ComponentData>>(context.Components.Where(component => component.EvaluationPeriodId == evaluationPeriodID && !component.IsDeleted).ToList());
            List<ProcessData> processData = _mapper.Map<List<ProcessData>>(context.Processes.Where(process => process.EvaluationPeriodId == evaluationPeriodID && !process.IsDeleted).ToList());
            List<ObjectiveData> objectiveData = _mapper.Map<List<ObjectiveData>>(context.Objectives.Where(objective => objective.EvaluationPeriodId == evaluationPeriodID && !objective.IsDeleted).ToList());
            List<RiskData> riskData = await GetReportRiskData(context, evaluationPeriodID);
            List<ResponseData> responseData = _mapper.Map<List<ResponseData>>(context.Responses.Where(response => response.EvaluationPeriodId == evaluationPeriodID && !response.IsDeleted).ToList());
            List<FindingData> findingData = _mapper.Map<List<FindingData>>(context.Findings.Where(finding => finding.EvaluationPeriodId == evaluationPeriodID && !finding.IsDeleted).ToList());
            // Links are fetched for tests, responses, risks, processes and objectives. Component
            // links are caught through the process or objective at their other end, and finding
            // links through the test.
            List<DTOModels.ItemRelationship> relatedItems = GetReportRelatedItems(context, tests.Select(test => test.Id).Concat(responseData.Select(response => response.ID)).Concat(riskData.Select(risk => risk.ID))
                .Concat(processData.Select(process => process.ID)).Concat(objectiveData.Select(objective => objective.ID)).ToList());

            List<TestStatusViewReportTableRow> testStatusViewReportData = new List<TestStatusViewReportTableRow>();
            List<TestData> reportTests = new List<TestData>();
            List<RiskData> reportRisks = new List<RiskData>();
            List<FindingData> reportFindings = new List<FindingData>();

            // Tests are handled in name order, which is the row order of the report.
            foreach (DTOModels.Test test in tests.OrderBy(test => test.Name))
            {
                TestData testData = _mapper.Map<TestData>(test);
                // Each filter applies only when set. A tester ID needs the test to list that
                // tester, a status needs an exact match, and PastDue needs a due date before now
                // on a test that is neither Completed nor Closed.
                if ((testStatusViewReportRequest.TesterID.HasValue && !test.TestTesters.Any(tester => tester.UserId == testStatusViewReportRequest.TesterID)) ||
                    (testStatusViewReportRequest.TestStatus.HasValue && testData.Status != testStatusViewReportRequest.TestStatus) ||
                    (testStatusViewReportRequest.PastDue && !IsPastDue(testData)))
                    continue;

                // The chain goes from the test back to its responses, forward to their risks, back
                // to those risks' processes and forward to their objectives. From there it goes
                // back to the components of those processes and objectives. Distinct keeps a risk
                // object once when two responses share it.
                List<ResponseData> responses = SourcesOf(responseData, response => response.ID, relatedItems, test.Id);
                List<RiskData> risks = responses.SelectMany(response => TargetsOf(riskData, risk => risk.ID, relatedItems, response.ID)).Distinct().ToList();
                List<Guid> processIDs = risks.SelectMany(risk => SourcesOf(processData, process => process.ID, relatedItems, risk.ID)).Select(process => process.ID).ToList();
                List<Guid> objectiveIDs = risks.SelectMany(risk => TargetsOf(objectiveData, objective => objective.ID, relatedItems, risk.ID)).Select(objective => objective.ID).ToList();
                Guid[] componentIDs = processIDs.Concat(objectiveIDs).SelectMany(itemID => SourcesOf(componentData, component => component.ID, relatedItems, itemID)).Select(component => component.ID).ToArray();
                // A test linked to no response has no components, processes or objectives, so it
                // passes only when none of the three lists selects anything.
                if (!IsSelected(testStatusViewReportRequest.ComponentIDs, componentIDs) || !IsSelected(testStatusViewReportRequest.ProcessIDs, processIDs.ToArray()) || !IsSelected(testStatusViewReportRequest.ObjectiveIDs, objectiveIDs.ToArray()))
                    continue;

                // Findings are collected for the totals whether or not IncludeFindings is set.
                List<FindingData> findings = SourcesOf(findingData, finding => finding.ID, relatedItems, test.Id);
                reportTests.Add(testData);
                reportRisks.AddRange(risks);
                reportFindings.AddRange(findings);

                // The test's response is the first response linked to it; with findings asked
                // for, the test has a row for each of its findings.
                ResponseData testResponse = responses.FirstOrDefault();
                // Owner joins the testers to the permission list, so a tester with no permission
                // row is left out of the names. Dates use the current culture's short date format.
                TestStatusViewReportTableRow Row(FindingData finding) => new TestStatusViewReportTableRow
                {
                    Test = testData.Name,
                    TestDescription = testData.Description,
                    TestID = testData.ID,
                    Owner = test.TestTesters.Join(users, tester => tester.UserId, user => user.UserId, (tester, user) => user.DisplayName).ToSeparatedValues(", "),
                    Response = testResponse?.Name,
                    ResponseDescription = testResponse?.Description,
                    ResponseID = testResponse?.ID,
                    Due = testData.DueDate?.ToShortDateString(),
                    Started = testData.StartDate?.ToShortDateString(),
                    Completed = testData.CompletedDate?.ToShortDateString(),
                    Status = testData.Status.EnumToString().ToSentence(true),
                    Finding = finding?.Name,
                    FindingDescription = finding?.Description,
                    FindingID = finding?.ID
                };

                // Without IncludeFindings, or when the test has no findings, the test gets a
                // single row with empty finding columns.
                if (testStatusViewReportRequest.IncludeFindings && !findings.Count.IsZero()) testStatusViewReportData.AddRange(findings.Select(Row));
                else testStatusViewReportData.Add(Row(null));
            }

            // A finding linked to several tests is counted once.
            reportFindings = reportFindings.DistinctBy(finding => finding.ID).ToList();
            TestStatusViewReport testStatusViewReport = new TestStatusViewReport
            {
                Tests = reportTests.Count,
                PastDue = reportTests.Count(IsPastDue),
                Findings = reportFindings.Count(finding => finding.Evaluation == FindingEvaluationEnum.Finding),
                Deficiencies = reportFindings.Count(finding => finding.Evaluation == FindingEvaluationEnum.Deficiency),
                RiskLevelBarGraphData = GenerateRiskLevelBarGraphData(reportRisks.DistinctBy(risk => risk.ID)),
                ReportData = testStatusViewReportData
            };

            // A tester ID with no permission row prints nothing after Tester =>, because a null
            // name interpolates as empty. The PastDue flag does not appear in this text.
            if (returnFilterConditions) testStatusViewReport.AppliedFilters = $"*Components => {FilterNames(testStatusViewReportRequest.ComponentIDs, componentData, component => component.ID, component => component.Name)};* *Component Activities => {FilterNames(testStatusViewReportRequest.ProcessIDs, processData, process => process.ID, process => process.Name)};* *Objectives => {FilterNames(testStatusViewReportRequest.ObjectiveIDs, objectiveData, objective => objective.ID, objective => objective.Name)};* *Tester => {(testStatusViewReportRequest.TesterID.HasValue ? users.FirstOrDefault(user => user.UserId == testStatusViewReportRequest.TesterID)?.DisplayName : "All")};* *Status => {(testStatusViewReportRequest.TestStatus.HasValue ? testStatusViewReportRequest.TestStatus.Value.EnumToString().ToSentence(true) : "All")};*";

            return testStatusViewReport;
        }

        /// <summary>
        /// The period's risks with their level name and type. With complex risk levels the level
        /// is the one mapped from the risk's occurrence and effect.
        /// </summary>
        private async Task<List<RiskData>> GetReportRiskData(ApplicationContext context, Guid evaluationPeriodID)
        {
            // RiskLevel is included because every risk's level type is read below.
            IEnumerable<DTOModels.Risk> risks = await context.Risks.Include(risk => risk.RiskLevel).Where(risk => risk.EvaluationPeriodId == evaluationPeriodID && !risk.IsDeleted).ToListAsync();
            // With complex risks switched on, the risks are replaced by what MapComplexRiskLevels
            // returns, and each of those must also carry a RiskLevel.
            if (await _applicationSettingRepository.HasComplexRisks()) risks = await _defaultRepository.MapComplexRiskLevels(risks);

            return risks.Select(risk =>
            {
                RiskData riskData = _mapper.Map<RiskData>(risk);
                // The level's stored Type becomes RiskLevelTypeEnum, which the risk bar graphs
                // sort by and print as each segment's value.
                riskData.RiskLevelType = (RiskLevelTypeEnum)risk.RiskLevel.Type;
                return riskData;
            }).ToList();
        }

        /// <summary>
        /// Every relationship with one of the given items at either end.
        /// </summary>
        private static List<DTOModels.ItemRelationship> GetReportRelatedItems(ApplicationContext context, List<Guid> itemIDs)
            => context.ItemRelationships.Where(relatedItem => itemIDs.Contains(relatedItem.SourceId) || itemIDs.Contains(relatedItem.TargetId)).ToList();

        /// <summary>
        /// The items a relationship runs to from sourceID.
        /// </summary>
        private static List<T> TargetsOf<T>(IEnumerable<T> items, Func<T, Guid> itemID, List<DTOModels.ItemRelationship> relatedItems, Guid sourceID)
            => items.Where(item => relatedItems.Any(relatedItem => relatedItem.SourceId == sourceID && relatedItem.TargetId == itemID(item))).ToList();

        /// <summary>
        /// The items a relationship runs from to targetID.
        /// </summary>
        private static List<T> SourcesOf<T>(IEnumerable<T> items, Func<T, Guid> itemID, List<DTOModels.ItemRelationship> relatedItems, Guid targetID)
            => items.Where(item => relatedItems.Any(relatedItem => relatedItem.TargetId == targetID && relatedItem.SourceId == itemID(item))).ToList();

        /// <summary>
        /// An empty or missing selection selects everything; otherwise one of the item's IDs must
        /// be selected.
        /// </summary>
        private static bool IsSelected(IEnumerable<Guid> selectedIDs, params Guid[] itemIDs)
            => selectedIDs.IsNull() || !selectedIDs.Any() || selectedIDs.Any(selectedID => itemIDs.Contains(selectedID));

        /// <summary>
        /// The names of the selected items in name order, or "All" when nothing is selected.
        /// </summary>
        private static string FilterNames<T>(IEnumerable<Guid> selectedIDs, IEnumerable<T> items, Func<T, Guid> itemID, Func<T, string> itemName)
            => selectedIDs.IsNull() || !selectedIDs.Any() ? "All" : items.Where(item => selectedIDs.Contains(itemID(item))).Select(itemName).OrderBy(name => name).ToSeparatedValues(", ");

        /// <summary>
        /// With only one of the two flags set, only findings of that evaluation are wanted; with
        /// both or neither, every finding is.
        /// </summary>
        private static bool IsWantedEvaluation(FindingData finding, bool withFindings, bool withDeficiencies)
            => withFindings == withDeficiencies || finding.Evaluation == (withFindings ? FindingEvaluationEnum.Finding : FindingEvaluationEnum.Deficiency);

        /// <summary>
        /// Completed and Closed both count as done, for the completed test totals and for the
        /// past-due check.
        /// </summary>
        private static bool IsCompleted(TestData test) => test.Status == TestStatusEnum.Completed || test.Status == TestStatusEnum.Closed;

        /// <summary>
        /// A test with no due date is never past due, since a lifted comparison with null is false.
        /// The due date is compared with the current UTC time.
        /// </summary>
        private static bool IsPastDue(TestData test) => test.DueDate < DateTime.UtcNow && !IsCompleted(test);

        /// <summary>
        /// One segment per risk, in risk level order, as the heat map draws its bar.
        /// </summary>
        private static IEnumerable<BarGraphSegment> GenerateRiskLevelBarGraphData(IEnumerable<RiskData> risks)
            => risks.OrderBy(risk => risk.RiskLevelType).Select(risk => new BarGraphSegment { Label = risk.RiskLevel, Value = risk.RiskLevelType.EnumToString(), ObjectType = BarGraphSegmentObjectTypeEnum.RiskLevel }).ToList();
    }
}
