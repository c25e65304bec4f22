/*
 * Builds two flat report tables for one engagement from its components, objectives, processes,
 * risks, requirements, responses, tests and findings. Both methods load the engagement's entities
 * and relationship edges through the repository's own getters. They filter those lists in memory
 * by the request, map them into report data objects, and link the objects by scanning the edges
 * for matching SourceId and TargetId pairs. The Test Status View walks component → objective →
 * process → risk → requirement → response → test → finding, tallies counts on each component and
 * emits one row per full path. The Requirements report walks requirement → response → test →
 * finding and emits rows at the deepest level each branch reaches; both drop rows that
 * IsIdenticalTo reports as duplicates.
 */
using Microsoft.EntityFrameworkCore;
using GALBERIX.ISQM.Common;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data.Extensions;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.Logging;
using GALBERIX.ISQM.Domain.Report;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DTO = GALBERIX.ISQM.Data.DTOModels;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// This class defines the report repository methods that can access the database.
    /// </summary>
    public partial class ReportRepository : IReportRepository
    {
        #region Test Status View Report

        /// <summary>
        /// Gets the information that the Test Status View report requires.
        /// </summary>
        /// <param name="testStatusViewReportRequest">The Test Status View report request.</param>
        /// <returns>The Test Status View report data.</returns>
        public List<TestStatusViewReportTableRow> GetTestStatusViewReport(TestStatusViewReportRequest testStatusViewReportRequest)
        {
            // The *Data lists receive the mapped report objects built below, while the total*
            // lists gather items met during the hierarchy walk further down.
            List<TestStatusViewReportTableRow> testStatusViewReportData = new List<TestStatusViewReportTableRow>();
            List<FindingData> findingData = new List<FindingData>();
            // Every link in this method is found by scanning these edges: the parent item is the
            // SourceId and the linked item is the TargetId, so the direction of each lookup
            // decides which items attach.
            List<DTO.ItemRelationship> relatedItems = this.GetRelatedItemsForReport(testStatusViewReportRequest.EngagementID);
            List<TestData> testData = new List<TestData>();
            List<ResponseData> responseData = new List<ResponseData>();
            List<RiskData> riskData = new List<RiskData>();
            List<RequirementData> requirementData = new List<RequirementData>();
            List<ComponentData> componentData = new List<ComponentData>();
            List<ObjectiveData> objectiveData = new List<ObjectiveData>();
            List<ProcessData> processData = new List<ProcessData>();
            List<TestData> totalTests = new List<TestData>();
            List<RiskData> totalRisks = new List<RiskData>();
            List<FindingData> totalFindings = new List<FindingData>();
            List<FindingData> totalDeficiencies = new List<FindingData>();

            // All eight entity sets for the engagement are loaded in full, and the request's
            // filters are then applied to these in-memory lists.
            List<DTO.Process> processes = this.GetProcesses(testStatusViewReportRequest.EngagementID);
            List<DTO.Risk> risks = this.GetRisks(testStatusViewReportRequest.EngagementID);
            List<DTO.Test> tests = this.GetTests(testStatusViewReportRequest.EngagementID);
            List<DTO.Finding> findings = this.GetFindings(testStatusViewReportRequest.EngagementID);
            List<DTO.Response> responses = this.GetResponses(testStatusViewReportRequest.EngagementID);
            List<DTO.Component> components = this.GetComponents(testStatusViewReportRequest.EngagementID);
            List<DTO.Objective> objectives = this.GetObjectives(testStatusViewReportRequest.EngagementID);
            List<DTO.Requirement> requirements = this.GetRequirements(testStatusViewReportRequest.EngagementID);

            // Filters apply only when FilterOn is set. Tests are narrowed by status and tester,
            // and components, objectives and processes by ID. Risks, requirements, responses and
            // findings are not narrowed here, but they reach rows only through the narrowed items.
            if (testStatusViewReportRequest.FilterOn)
            {
                if (testStatusViewReportRequest?.TestStatus != null)
                {
                    // Test.Status holds the enum's integer value, so the requested TestStatus is
                    // cast to int before comparing; a request for Completed keeps only tests whose
                    // stored Status equals (int)TestStatusEnum.Completed.
                    tests = tests.Where((DTO.Test test) => test.Status.Equals((int)testStatusViewReportRequest.TestStatus)).ToList();
                }

                if (testStatusViewReportRequest?.TesterID != null)
                {
                    // A test stays when any of its TestTesters has the requested user ID, so tests
                    // with no testers are dropped whenever TesterID is given.
                    tests = tests.Where((DTO.Test test) => test.TestTesters.Any((DTO.TestTester tester) => tester.UserId.Equals(testStatusViewReportRequest.TesterID))).ToList();
                }

                // An empty ID list means no restriction, so components are narrowed only when at
                // least one ID was sent; the same rule holds for objectives and processes below.
                if (testStatusViewReportRequest.ComponentIDs.Any())
                {
                    components = components.Where((DTO.Component component) => testStatusViewReportRequest.ComponentIDs.Any((Guid componentID) => componentID.Equals(component.Id))).ToList();
                }

                if (testStatusViewReportRequest.ObjectiveIDs.Any())
                {
                    objectives = objectives.Where((DTO.Objective objective) => testStatusViewReportRequest.ObjectiveIDs.Any((Guid objectiveID) => objectiveID.Equals(objective.Id))).ToList();
                }

                if (testStatusViewReportRequest.ProcessIDs.Any())
                {
                    processes = processes.Where((DTO.Process process) => testStatusViewReportRequest.ProcessIDs.Any((Guid processID) => processID.Equals(process.Id))).ToList();
                }
            }

            // Edge timestamps are converted to local time in place on the loaded edge objects,
            // matching the ToLocalTime conversion applied to each mapped item below.
            relatedItems.ForEach((DTO.ItemRelationship relatedItem) =>
            {
                relatedItem.CreateDate = relatedItem.CreateDate.ToLocalTime();
                relatedItem.ModifyDate = relatedItem.ModifyDate.ToLocalTime();
            });

            // Components, objectives and processes are copied into report objects with create and
            // modify times in local time. These objects are shared by reference, so child lists
            // attached to one later are seen wherever the same instance appears.
            components.ForEach((DTO.Component component) =>
            {
                ComponentData data = new ComponentData
                {
                    ID = component.Id,
                    Name = component.Name,
                    Description = component.Description,
                    CreatedDate = component.CreateDate.ToLocalTime(),
                    CreatedBy = component.CreateUser,
                    ModifiedDate = component.ModifyDate.ToLocalTime(),
                    ModifiedBy = component.ModifyUser
                };

                componentData.Add(data);
            });

            objectives.ForEach((DTO.Objective objective) =>
            {
                ObjectiveData objectiveDataItem = new ObjectiveData
                {
                    ID = objective.Id,
                    Name = objective.Name,
                    Description = objective.Description,
                    CreatedDate = objective.CreateDate.ToLocalTime(),
                    CreatedBy = objective.CreateUser,
                    ModifiedDate = objective.ModifyDate.ToLocalTime(),
                    ModifiedBy = objective.ModifyUser
                };

                objectiveData.Add(objectiveDataItem);
            });

            processes.ForEach((DTO.Process process) =>
            {
                ProcessData processDataItem = new ProcessData
                {
                    ID = process.Id,
                    Name = process.Name,
                    Description = process.Description,
                    CreatedDate = process.CreateDate.ToLocalTime(),
                    CreatedBy = process.CreateUser,
                    ModifiedDate = process.ModifyDate.ToLocalTime(),
                    ModifiedBy = process.ModifyUser
                };

                processData.Add(processDataItem);
            });

            // The inner search looks for an edge whose TargetId equals the GUID hashed from the
            // Component and Objective type strings and the engagement ID. Its TargetId is that
            // same GUID, or null when nothing matches. The outer search then takes the first edge
            // whose SourceId is that GUID, and that edge's TargetId selects which risk levels are
            // loaded.
            DTO.ItemRelationship sourceInputs = relatedItems.FirstOrDefault((DTO.ItemRelationship item) => item.SourceId.Equals(relatedItems.FirstOrDefault((DTO.ItemRelationship relatedItem) => relatedItem.TargetId.Equals(Hash.GenerateGuid($"{ItemTypeEnum.Component.EnumToString()}|{ItemTypeEnum.Objective.EnumToString()}|{testStatusViewReportRequest.EngagementID}")))?.TargetId));
            // These levels serve both the risk-level and residual-level lookups made for every
            // risk below.
            List<DTO.RiskLevel> riskLevels = this.GetRiskLevels(sourceInputs.TargetId);
            risks.ForEach((DTO.Risk risk) =>
            {
                RiskData riskDataItem = new RiskData
                {
                    ID = risk.Id,
                    Number = risk.Number,
                    ParentID = relatedItems.FirstOrDefault((DTO.ItemRelationship relatedItem) => relatedItem.TargetId.Equals(risk.Id))?.SourceId,
                    Name = risk.Name,
                    Description = risk.Description,
                    CreatedDate = risk.CreateDate.ToLocalTime(),
                    CreatedBy = risk.CreateUser,
                    ModifiedDate = risk.ModifyDate.ToLocalTime(),
                    ModifiedBy = risk.ModifyUser,
                    RiskLevelID = risk.RiskLevelId,
                    ResidualRiskLevelID = risk.ResidualRiskLevelId
                };

                // A risk whose RiskLevelId matches no loaded level is typed Standard; otherwise
                // the level's integer Type is cast to RiskLevelTypeEnum, which later indexes the
                // component's RiskLevelCounts.
                DTO.RiskLevel riskLevel = riskLevels.FirstOrDefault((DTO.RiskLevel x) => x.Id.Equals(risk.RiskLevelId));
                riskDataItem.RiskLevelType = riskLevel.IsNull() ? RiskLevelTypeEnum.Standard : (RiskLevelTypeEnum)riskLevel.Type;

                DTO.RiskLevel residualLevel = riskLevels.FirstOrDefault((DTO.RiskLevel x) => x.Id.Equals(risk.ResidualRiskLevelId));

                // Residual fields are overwritten only when the residual level is found; otherwise
                // ResidualRiskLevelID keeps the raw value copied from the risk, and the residual
                // type and name keep whatever RiskData starts with.
                if (!residualLevel.IsNull())
                {
                    riskDataItem.ResidualRiskLevelType = (RiskLevelTypeEnum)residualLevel.Type;
                    riskDataItem.ResidualRiskLevel = residualLevel.Name;
                    riskDataItem.ResidualRiskLevelID = residualLevel.Id;
                }

                riskData.Add(riskDataItem);
            });

            // Findings keep their Evaluation, which later indexes FindingTypeCounts and picks out
            // deficiencies.
            findings.ForEach((DTO.Finding finding) =>
            {
                FindingData findingDataItem = new FindingData
                {
                    ID = finding.Id,
                    Name = finding.Name,
                    Description = finding.Description,
                    CreatedDate = finding.CreateDate.ToLocalTime(),
                    CreatedBy = finding.CreateUser,
                    ModifiedDate = finding.ModifyDate.ToLocalTime(),
                    ModifiedBy = finding.ModifyUser,
                    Evaluation = finding.Evaluation
                };

                findingData.Add(findingDataItem);
            });

            tests.ForEach((DTO.Test test) =>
            {
                // Due and status dates are copied as stored, unlike the create and modify times,
                // which are converted to local time.
                TestData testDataItem = new TestData
                {
                    ID = test.Id,
                    Name = test.Name,
                    Description = test.Description,
                    CreatedDate = test.CreateDate.ToLocalTime(),
                    CreatedBy = test.CreateUser,
                    ModifiedDate = test.ModifyDate.ToLocalTime(),
                    ModifiedBy = test.ModifyUser,
                    Status = (TestStatusEnum)test.Status,
                    DateDue = test.DueDate,
                    Date = test.StatusDate,
                    Resource = test.StatusResource
                };

                testData.Add(testDataItem);
            });

            // This must run after findingData is filled, because the join reads that list.
            testData.ForEach((TestData test) =>
            {
                // Findings attach to a test through finding → test edges, with the finding as
                // SourceId and the test as TargetId. Distinct collapses repeats that arise when
                // several edges join the same finding to the same test, because each such pair
                // yields the same FindingData instance.
                test.Findings = findingData
                    .Join(
                        relatedItems,
                        finding => finding.ID,
                        relatedItem => relatedItem.SourceId,
                        (finding, relatedItem) => new { finding, relatedItem })
                    .Where((output) => test.ID == output.relatedItem.TargetId)
                    .Select((output) => output.finding)
                    .Distinct()
                    .ToList();
            });

            // Responses keep SampleSize, which later decides their bucket in ResponseTypeCounts.
            responses.ForEach((DTO.Response response) =>
            {
                ResponseData responseDataItem = new ResponseData
                {
                    ID = response.Id,
                    Name = response.Name,
                    Description = response.Description,
                    CreatedDate = response.CreateDate.ToLocalTime(),
                    CreatedBy = response.CreateUser,
                    ModifiedDate = response.ModifyDate.ToLocalTime(),
                    ModifiedBy = response.ModifyUser,
                    SampleSize = response.SampleSize
                };

                responseData.Add(responseDataItem);
            });

            responseData.ForEach((ResponseData response) =>
            {
                // Tests attach to a response through response → test edges, with the response as
                // SourceId and the test as TargetId. For example, two edges from response R to
                // test T join twice, and Distinct leaves T once.
                response.Tests = testData
                    .Join(
                        relatedItems,
                        test => test.ID,
                        relatedItem => relatedItem.TargetId,
                        (test, relatedItem) => new { test, relatedItem })
                    .Where((output) => response.ID == output.relatedItem.SourceId)
                    .Select((output) => output.test)
                    .Distinct()
                    .ToList();
            });

            // Requirements are mapped unfiltered; only those linked under a kept risk can reach a
            // row.
            requirements.ForEach((DTO.Requirement requirement) =>
            {
                RequirementData requirementDataItem = new RequirementData
                {
                    ID = requirement.Id,
                    Name = requirement.Name,
                    Description = requirement.Description,
                    CreatedDate = requirement.CreateDate.ToLocalTime(),
                    CreatedBy = requirement.CreateUser,
                    ModifiedDate = requirement.ModifyDate.ToLocalTime(),
                    ModifiedBy = requirement.ModifyUser
                };

                requirementData.Add(requirementDataItem);
            });
            // Responses attach to a requirement through response → requirement edges, the opposite
            // direction to the test links above; responseData must already hold its Tests when
            // this runs.
            requirementData.ForEach((RequirementData requirement) =>
            {
                requirement.Responses = responseData
                    .Join(
                        relatedItems,
                        response => response.ID,
                        relatedItem => relatedItem.SourceId,
                        (response, relatedItem) => new { response, relatedItem })
                    .Where((output) => requirement.ID == output.relatedItem.TargetId)
                    .Select((output) => output.response)
                    .Distinct()
                    .ToList();
            });

            // Rows are collected here, and each new row is checked against the rows already kept
            // before it is added.
            List<TestStatusViewReportTableRow> parsedTestStatusViewReportData = new List<TestStatusViewReportTableRow>();
            int totalPastDue = 0;
            // Each component is handled in two passes. The first sets the child lists down the
            // hierarchy, and the second walks them to count and build rows; the second starts only
            // after the first has finished for this component.
            componentData.ForEach((ComponentData component) =>
            {
                // Component links use component → child edges, with the component as SourceId and
                // the objective, process, risk or requirement as TargetId.
                component.Objectives = objectiveData.Where((ObjectiveData data) => relatedItems.Any((DTO.ItemRelationship relatedItem) => relatedItem.SourceId.Equals(component.ID) && relatedItem.TargetId.Equals(data.ID))).ToList();
                component.Processes = processData.Where((ProcessData data) => relatedItems.Any((DTO.ItemRelationship relatedItem) => relatedItem.SourceId.Equals(component.ID) && relatedItem.TargetId.Equals(data.ID))).ToList();
                component.Risks = riskData.Where((RiskData data) => relatedItems.Any((DTO.ItemRelationship relatedItem) => relatedItem.SourceId.Equals(component.ID) && relatedItem.TargetId.Equals(data.ID))).ToList();
                component.Requirements = requirementData.Where((RequirementData data) => relatedItems.Any((DTO.ItemRelationship relatedItem) => relatedItem.SourceId.Equals(component.ID) && relatedItem.TargetId.Equals(data.ID))).ToList();
                // These are the IDs of the processes left after the request's process filter; an
                // objective's processes are limited to them.
                List<Guid> processIDs = processes.Select((DTO.Process process) => process.Id).ToList();

                foreach (ObjectiveData objective in component.Objectives)
                {
                    // Objective → process edges count only for processes whose ID is in
                    // processIDs, while objective → risk edges are followed without that check.
                    objective.Processes = processData.Where((ProcessData data) => relatedItems.Any((DTO.ItemRelationship relatedItem) => relatedItem.SourceId.Equals(objective.ID) && relatedItem.TargetId.Equals(data.ID) && processIDs.Any((Guid processID) => processID.Equals(data.ID)))).ToList();
                    objective.Risks = riskData.Where((RiskData data) => relatedItems.Any((DTO.ItemRelationship relatedItem) => relatedItem.SourceId.Equals(objective.ID) && relatedItem.TargetId.Equals(data.ID))).ToList();
                    // When filtering is on and ProcessIDs is non-empty, the objective's processes
                    // are narrowed again to those IDs, whether or not ObjectiveIDs is set; with an
                    // empty ProcessIDs list they stay as linked.
                    if (testStatusViewReportRequest.FilterOn)
                    {
                        if (testStatusViewReportRequest.ObjectiveIDs.Any())
                        {
                            if (testStatusViewReportRequest.ProcessIDs.Any())
                            {
                                objective.Processes = objective.Processes.Where((ProcessData p) => testStatusViewReportRequest.ProcessIDs.Contains(p.ID)).ToList();
                            }
                        }
                        else if (testStatusViewReportRequest.ProcessIDs.Any())
                        {
                            objective.Processes = objective.Processes.Where((ProcessData p) => testStatusViewReportRequest.ProcessIDs.Contains(p.ID)).ToList();
                        }
                    }

                    foreach (ProcessData process in objective.Processes)
                    {
                        // These are process → risk edges. A ProcessData reached through two
                        // objectives is reassigned each time by the same query, so its list does
                        // not depend on which objective reaches it.
                        process.Risks = riskData.Where((RiskData data) => relatedItems.Any((DTO.ItemRelationship relatedItem) => relatedItem.SourceId.Equals(process.ID) && relatedItem.TargetId.Equals(data.ID))).ToList();

                        foreach (RiskData risk in process.Risks)
                        {
                            // These are risk → requirement edges, with the risk as SourceId; a
                            // RiskData reached through several processes gets the same list each
                            // time.
                            risk.Requirements = requirementData.Where((RequirementData data) => relatedItems.Any((DTO.ItemRelationship relatedItem) => relatedItem.SourceId.Equals(risk.ID) && relatedItem.TargetId.Equals(data.ID))).ToList();

                            foreach (RequirementData requirement in risk.Requirements)
                            {
                                // Responses here come from response → requirement edges. This
                                // replaces the join result made earlier for the same
                                // RequirementData instance.
                                requirement.Responses = responseData.Where((ResponseData data) => relatedItems.Any((DTO.ItemRelationship relatedItem) => relatedItem.SourceId.Equals(data.ID) && relatedItem.TargetId.Equals(requirement.ID))).ToList();

                                foreach (ResponseData response in requirement.Responses)
                                {
                                    // Filtering testData with Any lists each matching test once,
                                    // however many response → test edges join it to this response.
                                    response.Tests = testData.Where((TestData data) => relatedItems.Any((DTO.ItemRelationship relatedItem) => relatedItem.SourceId.Equals(response.ID) && relatedItem.TargetId.Equals(data.ID))).ToList();
                                }
                            }
                        }
                    }
                }

                // The second pass visits every full path from the component down to its tests, so
                // an item reached along several paths counts once per path in the component's
                // arrays. totalRisks, totalTests and totalFindings keep one entry per ID.
                foreach (ObjectiveData objective in component.Objectives)
                {
                    foreach (ProcessData process in objective.Processes)
                    {
                        foreach (RiskData risk in process.Risks)
                        {
                            // RiskLevelCounts is indexed by the enum's integer value, so its
                            // length must exceed the largest RiskLevelTypeEnum value present. A
                            // risk under two processes adds to its slot twice.
                            component.RiskLevelCounts[(int)risk.RiskLevelType]++;

                            if (!totalRisks.Any((RiskData riskItem) => riskItem.ID.Equals(risk.ID)))
                            {
                                totalRisks.Add(risk);
                            }

                            foreach (RequirementData requirement in risk.Requirements)
                            {
                                foreach (ResponseData response in requirement.Responses)
                                {
                                    // Responses fall into two buckets by sample size: slot 0 for a
                                    // SampleSize of at most 1, and slot 1 for anything larger. For
                                    // example, a SampleSize of 25 adds to slot 1.
                                    component.ResponseTypeCounts[response.SampleSize <= 1 ? 0 : 1]++;

                                    // A response with no tests adds one to TestStatusCounts slot
                                    // 0, so responses without tests still appear in the status
                                    // counts.
                                    if (!response.Tests.Any())
                                    {
                                        component.TestStatusCounts[0]++;
                                    }

                                    foreach (TestData test in response.Tests)
                                    {
                                        // A test counts as PastDue when it is not Deleted, its due
                                        // date is earlier than the current UTC time and it has no
                                        // status date; otherwise its stored status is used. A
                                        // Completed test due yesterday with no status date counts
                                        // as PastDue, but with a status date it stays Completed.
                                        TestStatusEnum statusCount = test.Status != TestStatusEnum.Deleted &&
                                                          test.DateDue < DateTimeOffset.UtcNow &&
                                                          test.Date == null ? TestStatusEnum.PastDue : test.Status;

                                        // TestStatusCounts is indexed by the integer value of the
                                        // computed status, not the stored one.
                                        component.TestStatusCounts[(int)statusCount]++;

                                        if (statusCount.Equals(TestStatusEnum.PastDue))
                                        {
                                            totalPastDue++;
                                        }

                                        // The first time a test is met, the computed status is
                                        // written back onto the shared TestData before it joins
                                        // totalTests. Later paths recompute PastDue from that
                                        // value, since a PastDue test with the same dates still
                                        // meets the same conditions.
                                        if (!totalTests.Any((TestData testItem) => testItem.ID.Equals(test.ID)))
                                        {
                                            test.Status = statusCount;
                                            totalTests.Add(test);
                                        }

                                        // Rows are built only here, one per finding of a test, so
                                        // paths whose tests have no findings, and responses with
                                        // no tests, add to the counts but produce no row.
                                        foreach (FindingData finding in test.Findings)
                                        {
                                            // This separate copy of the finding feeds
                                            // totalDeficiencies, which, unlike totalFindings, gets
                                            // one entry per path with no ID check.
                                            FindingData findingDataItem = new FindingData
                                            {
                                                ID = finding.ID,
                                                Name = finding.Name,
                                                Description = finding.Description,
                                                CreatedDate = finding.CreatedDate,
                                                CreatedBy = finding.CreatedBy,
                                                ModifiedDate = finding.ModifiedDate,
                                                ModifiedBy = finding.ModifiedBy,
                                                Evaluation = finding.Evaluation
                                            };

                                            // FindingTypeCounts is indexed by the integer value of
                                            // the finding's Evaluation and is bumped once per
                                            // path.
                                            component.FindingTypeCounts[(int)finding.Evaluation]++;

                                            if (!totalFindings.Any((FindingData findingItem) => findingItem.ID.Equals(finding.ID)))
                                            {
                                                totalFindings.Add(finding);
                                            }

                                            if (finding.Evaluation == FindingEvaluationEnum.Deficiency)
                                            {
                                                totalDeficiencies.Add(findingDataItem);
                                            }

                                            // The row flattens the whole path from component to
                                            // finding, and TestStatus carries the computed status
                                            // rather than the stored one.
                                            TestStatusViewReportTableRow tableRow = new TestStatusViewReportTableRow
                                            {
                                                ComponentID = component.ID,
                                                Component = component.Name,
                                                ComponentDescription = component.Description,
                                                ComponentCreateDateTime = component.CreatedDate,
                                                ComponentCreateUser = component.CreatedBy,
                                                ComponentModifyDateTime = component.ModifiedDate,
                                                ComponentModifyUser = component.ModifiedBy,
                                                ObjectiveID = objective.ID,
                                                Objective = objective.Name,
                                                ObjectiveDescription = objective.Description,
                                                ObjectiveCreateDateTime = objective.CreatedDate,
                                                ObjectiveCreateUser = objective.CreatedBy,
                                                ObjectiveModifyDateTime = objective.ModifiedDate,
                                                ObjectiveModifyUser = objective.ModifiedBy,
                                                ProcessID = process.ID,
                                                Process = process.Name,
                                                ProcessDescription = process.Description,
                                                ProcessCreateDateTime = process.CreatedDate,
                                                ProcessCreateUser = process.CreatedBy,
                                                ProcessModifyDateTime = process.ModifiedDate,
                                                ProcessModifyUser = process.ModifiedBy,
                                                RiskID = risk.ID,
                                                Risk = risk.Name,
                                                RiskDescription = risk.Description,
                                                RiskCreateDateTime = risk.CreatedDate,
                                                RiskCreateUser = risk.CreatedBy,
                                                RiskModifyDateTime = risk.ModifiedDate,
                                                RiskModifyUser = risk.ModifiedBy,
                                                RiskLevelID = risk.RiskLevelID,
                                                RiskLevelType = risk.RiskLevelType,
                                                ResidualRiskLevelID = risk.ResidualRiskLevelID,
                                                ResidualRiskLevelType = risk.ResidualRiskLevelType,
                                                RequirementID = requirement.ID,
                                                Requirement = requirement.Name,
                                                RequirementDescription = requirement.Description,
                                                RequirementCreateDateTime = requirement.CreatedDate,
                                                RequirementCreateUser = requirement.CreatedBy,
                                                RequirementModifyDateTime = requirement.ModifiedDate,
                                                RequirementModifyUser = requirement.ModifiedBy,
                                                ResponseID = response.ID,
                                                Response = response.Name,
                                                ResponseDescription = response.Description,
                                                ResponseCreateDateTime = response.CreatedDate,
                                                ResponseCreateUser = response.CreatedBy,
                                                ResponseModifyDateTime = response.ModifiedDate,
                                                ResponseModifyUser = response.ModifiedBy,
                                                SampleSize = response.SampleSize,
                                                TestID = test.ID,
                                                Test = test.Name,
                                                TestDescription = test.Description,
                                                TestCreateDateTime = test.CreatedDate,
                                                TestCreateUser = test.CreatedBy,
                                                TestModifyDateTime = test.ModifiedDate,
                                                TestModifyUser = test.ModifiedBy,
                                                TestStatus = statusCount,
                                                TestStatusDate = test.Date,
                                                TestStatusResource = test.Resource,
                                                FindingID = finding.ID,
                                                Finding = finding.Name,
                                                FindingDescription = finding.Description,
                                                FindingCreateDateTime = finding.CreatedDate,
                                                FindingCreateUser = finding.CreatedBy,
                                                FindingModifyDateTime = finding.ModifiedDate,
                                                FindingModifyUser = finding.ModifiedBy,
                                                Evaluation = finding.Evaluation
                                            };

                                            // IsIdenticalTo decides what counts as a duplicate.
                                            // Each new row is compared with every kept row, so a
                                            // path met again through shared items adds no second
                                            // row.
                                            if (!parsedTestStatusViewReportData.Any((TestStatusViewReportTableRow parsedTableRow) => parsedTableRow.IsIdenticalTo(tableRow)))
                                            {
                                                parsedTestStatusViewReportData.Add(tableRow);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            );
            // The returned table holds only the deduplicated rows, in the order they were first
            // met across components.
            testStatusViewReportData.AddRange(parsedTestStatusViewReportData);

            List<BarGraphSegment> riskLevelBarGraphData = new List<BarGraphSegment>();
            riskLevels.Where((DTO.RiskLevel riskLevel) => !((RiskLevelTypeEnum)riskLevel.Type).Equals(RiskLevelTypeEnum.MissingLevel)).ToList().ForEach((DTO.RiskLevel riskLevel) =>
            {
                BarGraphSegment graphSegment = new BarGraphSegment
                {
                    Category = riskLevel.Name,
                    Amount = totalRisks.Count((RiskData risk) => risk.RiskLevelID.Equals(riskLevel.Id))
                };

                riskLevelBarGraphData.Add(graphSegment);
            });

            return testStatusViewReportData;
        }
        #endregion

        #region Requirements Report
        /// <summary>
        /// Gets all the Requirements Report data from the database.
        /// </summary>
        /// <param name="requirementsReportRequest">The requirement report request.</param>
        /// <returns>The requirements report to return.</returns>
        public List<RequirementsReportTableRow> GetRequirementsReport(RequirementsReportRequest requirementsReportRequest)
        {
            // Rows are appended here in build order and may repeat; the final pass removes the
            // repeats.
            List<RequirementsReportTableRow> requirementsReportData = new List<RequirementsReportTableRow>();
            List<FindingData> findingData = new List<FindingData>();
            // These are the engagement's stored edges; edges built from component collections are
            // appended to this list below.
            List<DTO.ItemRelationship> relatedItems = this.GetRelatedItemsForReport(requirementsReportRequest.EngagementID);
            List<TestData> testData = new List<TestData>();
            List<ResponseData> responseData = new List<ResponseData>();
            List<RequirementData> requirementData = new List<RequirementData>();
            List<ResponseData> totalResponses = new List<ResponseData>();
            List<TestData> totalCompletedTests = new List<TestData>();
            List<TestData> totalOutstandingTests = new List<TestData>();
            List<FindingData> totalFindings = new List<FindingData>();

            // Only five entity sets are loaded, because objectives, processes and risks play no
            // part in this report.
            List<DTO.Response> responses = this.GetResponses(requirementsReportRequest.EngagementID);
            List<DTO.Requirement> requirements = this.GetRequirements(requirementsReportRequest.EngagementID);
            List<DTO.Test> tests = this.GetTests(requirementsReportRequest.EngagementID);
            List<DTO.Finding> findings = this.GetFindings(requirementsReportRequest.EngagementID);
            List<DTO.Component> components = this.GetComponents(requirementsReportRequest.EngagementID);

            // Filters have a fixed priority. Explicit RequirementIDs win and the other lists are
            // ignored; otherwise ComponentIDs narrows the components, and only when both are empty
            // does StandardIDs narrow the requirements. With all three empty nothing is filtered.
            if (requirementsReportRequest.RequirementIDs.Any())
            {
                requirements = requirements.Where((DTO.Requirement requirement) => requirementsReportRequest.RequirementIDs.Any((Guid requirementID) => requirementID.Equals(requirement.Id))).ToList();
            }
            else
            {
                if (requirementsReportRequest.ComponentIDs.Any())
                {
                    components = components.Where((DTO.Component component) => requirementsReportRequest.ComponentIDs.Any((Guid componentID) => componentID.Equals(component.Id))).ToList();
                }
                else if (requirementsReportRequest.StandardIDs.Any())
                {
                    // A requirement is kept when any of its RequirementStandards carries one of
                    // the requested standard IDs. The All check stops a second add, so a
                    // requirement tied to standards A and B, requested with [A, B], appears once.
                    List<DTO.Requirement> filteredRequirements = new List<DTO.Requirement>();
                    requirements.ForEach((DTO.Requirement requirement) =>
                    {
                        requirementsReportRequest.StandardIDs.ToList().ForEach((Guid standardID) =>
                        {
                            if (requirement.RequirementStandards.Any((DTO.RequirementStandard requirementStandard) => requirementStandard.StandardId.Equals(standardID)) && filteredRequirements.All((DTO.Requirement filteredRequirement) => !filteredRequirement.Id.Equals(requirement.Id)))
                            {
                                filteredRequirements.Add(requirement);
                            }
                        });
                    });

                    requirements = filteredRequirements;
                }
            }

            // Component → requirement edges are built from each component's ComponentRequirements,
            // with the component as SourceId, so that links held in those collections are found by
            // the same edge scans as the stored links.
            List<DTO.ItemRelationship> componentRequirementRelationships = components.SelectMany((DTO.Component component) => component.ComponentRequirements, (component, requirement) => new DTO.ItemRelationship
            {
                SourceId = component.Id,
                SourceType = ItemTypeEnum.Component.EnumToString(),
                TargetId = requirement.RequirementId
            }).ToList();

            // Component → objective edges are built the same way from ComponentObjectives.
            List<DTO.ItemRelationship> componentObjectiveRelationships = components.SelectMany((DTO.Component component) => component.ComponentObjectives, (component, objective) => new DTO.ItemRelationship
            {
                SourceId = component.Id,
                SourceType = ItemTypeEnum.Component.EnumToString(),
                TargetId = objective.ObjectiveId
            }).ToList();

            List<DTO.ItemRelationship> itemRelationships = componentRequirementRelationships.Concat(componentObjectiveRelationships).ToList();
            itemRelationships.ForEach((DTO.ItemRelationship itemRelationship) =>
            {
                // Each built edge gets an ID from Hash.GenerateGuid over the string
                // "SourceType|SourceId|TargetId".
                itemRelationship.Id = Hash.GenerateGuid($"{itemRelationship.SourceType}|{itemRelationship.SourceId}|{itemRelationship.TargetId}", true);
            });

            // Appending makes the built edges visible to every later lookup, including the
            // component check on each requirement below. When ComponentIDs narrowed the
            // components, only the kept components contribute edges.
            relatedItems = relatedItems.Concat(itemRelationships).ToList();

            List<ComponentData> componentData = new List<ComponentData>();
            // Components and requirements are mapped with create and modify dates converted to
            // local time.
            components.ForEach((DTO.Component component) =>
            {
                ComponentData data = new ComponentData
                {
                    ID = component.Id,
                    Name = component.Name,
                    Description = component.Description,
                    CreatedDate = component.CreateDate.ToLocalTime(),
                    CreatedBy = component.CreateUser,
                    ModifiedDate = component.ModifyDate.ToLocalTime(),
                    ModifiedBy = component.ModifyUser
                };

                componentData.Add(data);
            });

            requirements.ForEach((DTO.Requirement requirement) =>
            {
                RequirementData data = new RequirementData
                {
                    ID = requirement.Id,
                    Name = requirement.Name,
                    Description = requirement.Description,
                    CreatedDate = requirement.CreateDate.ToLocalTime(),
                    CreatedBy = requirement.CreateUser,
                    ModifiedDate = requirement.ModifyDate.ToLocalTime(),
                    ModifiedBy = requirement.ModifyUser
                };

                requirementData.Add(data);
            });

            componentRequirementRelationships = componentRequirementRelationships.Where((DTO.ItemRelationship itemRelationship) => componentData.Any((ComponentData data) => data.ID.Equals(itemRelationship.SourceId))).ToList();
            componentRequirementRelationships = componentRequirementRelationships.Where((DTO.ItemRelationship itemRelationship) => requirementData.Any((RequirementData data) => data.ID.Equals(itemRelationship.TargetId))).ToList();
            componentData = componentData.Where((ComponentData data) => componentRequirementRelationships.Any((DTO.ItemRelationship itemRelationship) => itemRelationship.SourceId.Equals(data.ID))).ToList();

            findings.ForEach((DTO.Finding finding) =>
            {
                FindingData data = new FindingData
                {
                    ID = finding.Id,
                    Name = finding.Name,
                    Description = finding.Description,
                    CreatedDate = finding.CreateDate.ToLocalTime(),
                    CreatedBy = finding.CreateUser,
                    ModifiedDate = finding.ModifyDate.ToLocalTime(),
                    ModifiedBy = finding.ModifyUser,
                    Evaluation = finding.Evaluation
                };

                findingData.Add(data);
            });

            // Tests are mapped as in the Test Status View, with due and status dates left as
            // stored.
            tests.ForEach((DTO.Test test) =>
            {
                TestData data = new TestData
                {
                    ID = test.Id,
                    Name = test.Name,
                    Description = test.Description,
                    CreatedDate = test.CreateDate.ToLocalTime(),
                    CreatedBy = test.CreateUser,
                    ModifiedDate = test.ModifyDate.ToLocalTime(),
                    ModifiedBy = test.ModifyUser,
                    Status = (TestStatusEnum)test.Status,
                    DateDue = test.DueDate,
                    Date = test.StatusDate,
                    Resource = test.StatusResource
                };

                testData.Add(data);
            });

            // Findings attach through finding → test edges as before, and Distinct removes repeats
            // of one pair.
            testData.ForEach((TestData test) =>
            {
                test.Findings = findingData
                    .Join(
                        relatedItems,
                        finding => finding.ID,
                        relatedItem => relatedItem.SourceId,
                        (finding, relatedItem) => new { finding, relatedItem })
                    .Where((output) => test.ID == output.relatedItem.TargetId)
                    .Select((output) => output.finding)
                    .Distinct()
                    .ToList();
            });

            responses.ForEach((DTO.Response response) =>
            {
                ResponseData data = new ResponseData
                {
                    ID = response.Id,
                    Name = response.Name,
                    Description = response.Description,
                    CreatedDate = response.CreateDate.ToLocalTime(),
                    CreatedBy = response.CreateUser,
                    ModifiedDate = response.ModifyDate.ToLocalTime(),
                    ModifiedBy = response.ModifyUser,
                    SampleSize = response.SampleSize
                };

                responseData.Add(data);
            });

            // Responses and tests are unfiltered here, so each response keeps every test joined to
            // it by a response → test edge.
            responseData.ForEach((ResponseData response) =>
            {
                response.Tests = testData
                    .Join(
                        relatedItems,
                        test => test.ID,
                        relatedItem => relatedItem.TargetId,
                        (test, relatedItem) => new { test, relatedItem })
                    .Where((output) => response.ID == output.relatedItem.SourceId)
                    .Select((output) => output.test)
                    .Distinct()
                    .ToList();
            });

            // Rows are added for each requirement that passes the component check below, in
            // requirement order.
            requirementData.ForEach((RequirementData requirement) =>
            {
                // The first edge whose SourceType is Component is used, even if the requirement
                // belongs to several components. It is null when no such edge exists.
                DTO.ItemRelationship requirementComponentRelationship = relatedItems.FirstOrDefault((DTO.ItemRelationship relatedItem) => relatedItem.TargetId.Equals(requirement.ID) && relatedItem.SourceType.Equals(ItemTypeEnum.Component.EnumToString()));
                // When the request has ComponentIDs, a requirement is skipped unless that first
                // component is among them.
                if (requirementsReportRequest.ComponentIDs.Any() && (requirementComponentRelationship == null || !requirementsReportRequest.ComponentIDs.Any((Guid filterID) => filterID.Equals(requirementComponentRelationship.SourceId))))
                {
                    // Returning from the lambda only ends this requirement's turn; ForEach moves
                    // on to the next requirement and no row is added for this one.
                    return;
                }

                // These are response → requirement edges, with the response as SourceId, and
                // Distinct keeps one entry per response.
                requirement.Responses = responseData
                    .Join(
                        relatedItems,
                        response => response.ID,
                        relatedItem => relatedItem.SourceId,
                        (response, relatedItem) => new { response, relatedItem })
                    .Where((output) => requirement.ID == output.relatedItem.TargetId)
                    .Select((output) => output.response)
                    .Distinct()
                    .ToList();

                // tableRow is replaced by a deeper row at each level, so each "no children" check
                // below adds the deepest row built so far. A requirement with no responses adds
                // this requirement-only row, a response with no tests adds its response row, and a
                // test with no findings adds its test row.
                RequirementsReportTableRow tableRow = new RequirementsReportTableRow
                {
                    Requirement = requirement.Name,
                    RequirementDescription = requirement.Description,
                    RequirementID = requirement.ID
                };

                foreach (ResponseData response in requirement.Responses)
                {
                    totalResponses.Add(response);
                    tableRow = new RequirementsReportTableRow
                    {
                        Requirement = requirement.Name,
                        RequirementDescription = requirement.Description,
                        RequirementID = requirement.ID,
                        Response = response.Name,
                        ResponseDescription = response.Description,
                        ResponseID = response.ID,
                        SpecifiedResponse = response.IsSpecificResponse
                    };

                    foreach (TestData test in response.Tests)
                    {
                        tableRow = new RequirementsReportTableRow
                        {
                            Requirement = requirement.Name,
                            RequirementDescription = requirement.Description,
                            RequirementID = requirement.ID,
                            Response = response.Name,
                            ResponseDescription = response.Description,
                            ResponseID = response.ID,
                            SpecifiedResponse = response.IsSpecificResponse,
                            Test = test.Name,
                            TestDescription = test.Description,
                            TestID = test.ID,
                            TestStatus = test.Status
                        };

                        if (test.Status.Equals(TestStatusEnum.Closed) || test.Status.Equals(TestStatusEnum.Completed))
                        {
                            totalCompletedTests.Add(test);
                        }
                        else
                        {
                            totalOutstandingTests.Add(test);
                        }

                        foreach (FindingData finding in test.Findings)
                        {
                            // With WithFindings set and WithDeficiencies not, Deficiency findings
                            // are skipped; with WithDeficiencies set and WithFindings not,
                            // Satisfactory findings are skipped. With both or neither set, every
                            // finding is kept.
                            if (requirementsReportRequest.WithFindings && !requirementsReportRequest.WithDeficiencies && finding.Evaluation.Equals(FindingEvaluationEnum.Deficiency))
                            {
                                continue;
                            }

                            if (requirementsReportRequest.WithDeficiencies && !requirementsReportRequest.WithFindings && finding.Evaluation.Equals(FindingEvaluationEnum.Satisfactory))
                            {
                                continue;
                            }

                            totalFindings.Add(finding);
                            tableRow = new RequirementsReportTableRow
                            {
                                Requirement = requirement.Name,
                                RequirementDescription = requirement.Description,
                                RequirementID = requirement.ID,
                                Response = response.Name,
                                ResponseDescription = response.Description,
                                ResponseID = response.ID,
                                SpecifiedResponse = response.IsSpecificResponse,
                                Test = test.Name,
                                TestDescription = test.Description,
                                TestID = test.ID,
                                TestStatus = test.Status,
                                Finding = finding.Name,
                                FindingDescription = finding.Description,
                                FindingID = finding.ID,
                                Evaluation = finding.Evaluation
                            };

                            requirementsReportData.Add(tableRow);
                        }

                        // This check reads test.Findings, not the findings that passed the filter,
                        // so a test whose findings were all skipped adds no row at all.
                        if (test.Findings.Count().IsZero())
                        {
                            requirementsReportData.Add(tableRow);
                        }
                    }

                    if (response.Tests.Count().IsZero())
                    {
                        requirementsReportData.Add(tableRow);
                    }
                }

                if (requirement.Responses.Count().IsZero())
                {
                    requirementsReportData.Add(tableRow);
                }
            });

            // Duplicates are removed by comparing each row with every row kept so far through
            // IsIdenticalTo. The first of identical rows is kept, and the original order is
            // preserved.
            List<RequirementsReportTableRow> parsedRequirementsReportData = new List<RequirementsReportTableRow>();
            requirementsReportData.ForEach((RequirementsReportTableRow tableRow) =>
            {
                if (parsedRequirementsReportData.Any((RequirementsReportTableRow parsedTableRow) => parsedTableRow.IsIdenticalTo(tableRow)))
                {
                    return;
                }

                parsedRequirementsReportData.Add(tableRow);
            });

            return parsedRequirementsReportData;
        }
        #endregion
    }
}
