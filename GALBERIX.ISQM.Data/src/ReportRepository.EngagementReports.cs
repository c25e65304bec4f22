/*
 * Builds three engagement reports (test status, findings and deficiencies, and objectives) from
 * Entity Framework views, stored procedures and in-memory item hierarchies, and has private
 * helpers that turn risks into objectives table rows. Each public method opens its own
 * ApplicationContext on Connection for the length of the call. The test status report walks each
 * component down through processes, objectives and requirements to risks, responses, tests and
 * findings. On that walk it collects flat rows and header totals. The finding and deficiency
 * report returns either filter pick lists or findings, deficiencies and remediation rows, each row
 * with a chain of associated items. The objectives report attaches processes, objectives and risks
 * to the execution profile's components, then emits risk-level counts, risk rows and a donut row
 * for each component through the Build helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Report;
using Microsoft.EntityFrameworkCore;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Repository for interacting with reports
    /// </summary>
    public partial class ReportRepository : IReportRepository
    {
        /// <summary>
        /// Gets the test status view report.
        /// </summary>
        /// <param name="testStatusViewReportRequest">The test status view report request.</param>
        /// <returns>Test status view report</returns>
        public async Task<TestStatusViewReport> GetTestStatusViewReport(TestStatusViewReportRequest testStatusViewReportRequest)
        {
            using var context = new ApplicationContext(Connection);
            // Loads the execution profile whose Components drive every loop below; the same object
            // is returned as ExecutionProfile, so the Processes, Objectives and Requirements
            // assigned to its components here travel with the report.
            var executionProfile = await GetEngagementComponentExecutionProfile(testStatusViewReportRequest.EngagementID);

            // Source lists for the per-component joins below; each join pairs an item with the
            // relationship rows that point at it through TargetId and keeps those whose SourceId
            // is the current component.
            var objectiveData = new List<ObjectiveData>();
            var processData = new List<ProcessData>();
            var relatedItems = new List<ItemRelationship>();
            var requirementData = new List<RequirementData>();

            // Accumulators for the header totals. They get one entry per visit, so an item reached
            // by several paths appears several times; the header later counts tests, findings and
            // deficiencies by distinct ID, but risks by raw count.
            var totalTests = new List<TestData>();
            var totalRisks = new List<RiskData>();
            var totalFindings = new List<FindingData>();
            var totalDeficiencies = new List<FindingData>();

            // Raw report rows, possibly repeated; they are filtered and de-duplicated into
            // parsedTestStatusViewReportData once all components have been walked.
            var testStatusViewReportData = new List<TestStatusViewReportTableRow>();
            var totalPastDue = 0;

            // Each component first gets its processes, objectives and requirements from the joins,
            // then its tests are collected along up to three paths, chosen by which filter ID
            // lists in the request are empty.
            executionProfile.Components
                .ForEach(component =>
                {
                    // Join pairs a process with every relationship whose TargetId is the process
                    // ID; the Where keeps pairs sourced from this component, and Distinct
                    // collapses a process reached through several such relationship rows to one
                    // entry.
                    component.Processes = processData
                        .Join(relatedItems,
                            process => process.ID,
                            relatedItem => relatedItem.TargetId,
                            (process, relatedItem) => new { process, relatedItem })
                        .Where(output => component.ID == output.relatedItem.SourceId)
                        .Select(output => output.process)
                        .Distinct()
                        .ToList();

                    // Same join pattern as for processes, applied to objectives.
                    component.Objectives = objectiveData
                        .Join(relatedItems,
                            objective => objective.ID,
                            relatedItem => relatedItem.TargetId,
                            (objective, relatedItem) => new { objective, relatedItem })
                        .Where(output => component.ID == output.relatedItem.SourceId)
                        .Select(output => output.objective)
                        .Distinct()
                        .ToList();

                    // Same join pattern for requirements; requirements carry responses directly,
                    // with no risk level between them.
                    component.Requirements = requirementData
                        .Join(relatedItems,
                            requirement => requirement.ID,
                            relatedItem => relatedItem.TargetId,
                            (requirement, relatedItem) => new { requirement, relatedItem })
                        .Where(output => component.ID == output.relatedItem.SourceId)
                        .Select(output => output.requirement)
                        .Distinct()
                        .ToList();

                    // Tests associated to Processes
                    if (testStatusViewReportRequest.ObjectiveIDs.Count().IsZero())
                    {
                        // The process path runs only when the request has no objective IDs.
                        // ProcessIDs are not compared in this path, so every process of the
                        // component is walked.
                        foreach (var process in component.Processes)
                        {
                            foreach (var risk in process.Risks)
                            {
                                foreach (var response in risk.Responses)
                                {
                                    foreach (var test in response.Tests)
                                    {
                                        // With IncludeFindings set, a test without findings is
                                        // skipped entirely and adds nothing to the totals or to
                                        // the rows.
                                        if (testStatusViewReportRequest.IncludeFindings && test.Findings.Count().IsZero())
                                        {
                                            continue;
                                        }

                                        // The risk is added once per qualifying test under it, so
                                        // a risk with three such tests counts three times in
                                        // TotalRisks and yields three bar graph segments.
                                        totalTests.Add(test);
                                        totalRisks.Add(risk);

                                        // Base row without finding columns; the findings loop
                                        // replaces it, so it is only added when the test has no
                                        // findings.
                                        var tableRow = new TestStatusViewReportTableRow
                                        {
                                            Test = test.Name,
                                            TestDescription = test.Description,
                                            TestID = test.ID,
                                            Owner = test.Testers,
                                            Due = test.DueDate.ToString(),
                                            Started = test.StartDate.ToString(),
                                            Completed = test.CompletedDate.ToString(),
                                            Status = test.Status.EnumToString<TestStatusEnum>().ToSentence(),
                                            Response = response.Name,
                                            ResponseDescription = response.Description,
                                            ResponseID = response.ID
                                        };

                                        foreach (var finding in test.Findings)
                                        {
                                            // A finding with no DeficiencyType counts toward
                                            // TotalFindings; any other finding counts as a
                                            // deficiency.
                                            if (finding.DeficiencyType.IsNull())
                                                totalFindings.Add(finding);
                                            else
                                                totalDeficiencies.Add(finding);

                                            // One row per finding, repeating the test and response
                                            // columns; a test with two findings yields two rows
                                            // and no base row.
                                            tableRow = new TestStatusViewReportTableRow
                                            {
                                                Test = test.Name,
                                                TestDescription = test.Description,
                                                TestID = test.ID,
                                                Owner = test.Testers,
                                                Due = test.DueDate.ToString(),
                                                Started = test.StartDate.ToString(),
                                                Completed = test.CompletedDate.ToString(),
                                                Status = test.Status.EnumToString<TestStatusEnum>().ToSentence(),
                                                Response = response.Name,
                                                ResponseDescription = response.Description,
                                                ResponseID = response.ID,
                                                Finding = finding.Name,
                                                FindingDescription = finding.Description,
                                                FindingID = finding.ID
                                            };

                                            testStatusViewReportData.Add(tableRow);
                                        }

                                        // A test with no findings still gets one row, so it
                                        // appears in the report.
                                        if (test.Findings.Count().IsZero())
                                        {
                                            testStatusViewReportData.Add(tableRow);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Tests associated to Objectives
                    if (testStatusViewReportRequest.ProcessIDs.Count().IsZero())
                    {
                        // The objective path runs only when the request has no process IDs.
                        foreach (var objective in component.Objectives)
                        {
                            // Keeps the objective when the request has no objective IDs or when
                            // one of them equals the objective's ID; the double negation reads as
                            // "skip unless there is no filter or some ID matches".
                            if (!(testStatusViewReportRequest.ObjectiveIDs.Count().IsZero() || !testStatusViewReportRequest.ObjectiveIDs.All(id => !id.Equals(objective.ID))))
                                continue;

                            // From here the body follows the process path: the same skip rule, the
                            // same totals and the same row shapes.
                            foreach (var risk in objective.Risks)
                            {
                                foreach (var response in risk.Responses)
                                {
                                    foreach (var test in response.Tests)
                                    {
                                        if (testStatusViewReportRequest.IncludeFindings && test.Findings.Count().IsZero())
                                        {
                                            continue;
                                        }

                                        totalTests.Add(test);
                                        totalRisks.Add(risk);

                                        var tableRow = new TestStatusViewReportTableRow
                                        {
                                            Test = test.Name,
                                            TestDescription = test.Description,
                                            TestID = test.ID,
                                            Owner = test.Testers,
                                            Due = test.DueDate.ToString(),
                                            Started = test.StartDate.ToString(),
                                            Completed = test.CompletedDate.ToString(),
                                            Status = test.Status.EnumToString<TestStatusEnum>().ToSentence(),
                                            Response = response.Name,
                                            ResponseDescription = response.Description,
                                            ResponseID = response.ID
                                        };

                                        foreach (var finding in test.Findings)
                                        {
                                            if (finding.DeficiencyType.IsNull())
                                                totalFindings.Add(finding);
                                            else
                                                totalDeficiencies.Add(finding);

                                            tableRow = new TestStatusViewReportTableRow
                                            {
                                                Test = test.Name,
                                                TestDescription = test.Description,
                                                TestID = test.ID,
                                                Owner = test.Testers,
                                                Due = test.DueDate.ToString(),
                                                Started = test.StartDate.ToString(),
                                                Completed = test.CompletedDate.ToString(),
                                                Status = test.Status.EnumToString<TestStatusEnum>().ToSentence(),
                                                Response = response.Name,
                                                ResponseDescription = response.Description,
                                                ResponseID = response.ID,
                                                Finding = finding.Name,
                                                FindingDescription = finding.Description,
                                                FindingID = finding.ID
                                            };

                                            testStatusViewReportData.Add(tableRow);
                                        }

                                        if (test.Findings.Count().IsZero())
                                        {
                                            testStatusViewReportData.Add(tableRow);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Tests associated to Requirements
                    if (testStatusViewReportRequest.ProcessIDs.Count().IsZero() && testStatusViewReportRequest.ObjectiveIDs.Count().IsZero())
                    {
                        // The requirement path runs only when both filter lists are empty, so a
                        // filtered report never includes requirement tests.
                        foreach (var requirement in component.Requirements)
                        {
                            foreach (var response in requirement.Responses)
                            {
                                foreach (var test in response.Tests)
                                {
                                    if (testStatusViewReportRequest.IncludeFindings && test.Findings.Count().IsZero())
                                    {
                                        continue;
                                    }

                                    // Requirements have no risk level, so tests found here add to
                                    // TotalTests but add nothing to TotalRisks or the bar graph.
                                    totalTests.Add(test);

                                    var tableRow = new TestStatusViewReportTableRow
                                    {
                                        Test = test.Name,
                                        TestDescription = test.Description,
                                        TestID = test.ID,
                                        Owner = test.Testers,
                                        Due = test.DueDate.ToString(),
                                        Started = test.StartDate.ToString(),
                                        Completed = test.CompletedDate.ToString(),
                                        Status = test.Status.EnumToString<TestStatusEnum>().ToSentence(),
                                        Response = response.Name,
                                        ResponseDescription = response.Description,
                                        ResponseID = response.ID
                                    };

                                    foreach (var finding in test.Findings)
                                    {
                                        if (finding.DeficiencyType.IsNull())
                                            totalFindings.Add(finding);
                                        else
                                            totalDeficiencies.Add(finding);

                                        tableRow = new TestStatusViewReportTableRow
                                        {
                                            Test = test.Name,
                                            TestDescription = test.Description,
                                            TestID = test.ID,
                                            Owner = test.Testers,
                                            Due = test.DueDate.ToString(),
                                            Started = test.StartDate.ToString(),
                                            Completed = test.CompletedDate.ToString(),
                                            Status = test.Status.EnumToString<TestStatusEnum>().ToSentence(),
                                            Response = response.Name,
                                            ResponseDescription = response.Description,
                                            ResponseID = response.ID,
                                            Finding = finding.Name,
                                            FindingDescription = finding.Description,
                                            FindingID = finding.ID
                                        };

                                        testStatusViewReportData.Add(tableRow);
                                    }

                                    if (test.Findings.Count().IsZero())
                                    {
                                        testStatusViewReportData.Add(tableRow);
                                    }
                                }
                            }
                        }
                    }
                });

            // Counts tests that are due today or earlier and whose status is neither Completed nor
            // RejectedCompletion. A test due yesterday with any other status counts; the same test
            // marked Completed does not. A test repeated in totalTests is counted each time.
            totalTests.ForEach(test =>
            {
                // Both sides go through ToShortDateString and back to DateTime, which drops the
                // time of day, so a test due at any hour of the current UTC day already counts.
                // The round trip uses the current culture's short date format.
                if (!test.DueDate.IsNull() && test.DueDate.ToDateTime().ToUniversalTime().ToShortDateString().ToDateTime() <= DateTime.UtcNow.ToShortDateString().ToDateTime() &&
                    !test.Status.Equals(TestStatusEnum.Completed) && !test.Status.Equals(TestStatusEnum.RejectedCompletion))
                    totalPastDue++;
            });

            // Second pass over the raw rows. It drops rows without a finding when findings are
            // requested, and keeps only the first of any rows that IsIdenticalTo reports as equal.
            var parsedTestStatusViewReportData = new List<TestStatusViewReportTableRow>();
            testStatusViewReportData.ForEach(tableRow =>
            {
                if (testStatusViewReportRequest.IncludeFindings && tableRow.FindingID.IsNull())
                    return;

                // Any scans every kept row for each candidate, so the work grows with the square
                // of the row count.
                if (parsedTestStatusViewReportData.Any(parsedTableRow => parsedTableRow.IsIdenticalTo(tableRow)))
                    return;

                parsedTestStatusViewReportData.Add(tableRow);
            });

            // One segment per entry in totalRisks, with the risk's level name as Label and its
            // level type as Value; repeated risks produce repeated segments.
            var riskLevelBarGraphData = new List<BarGraphSegment>();
            totalRisks.ForEach(risk =>
            {
                riskLevelBarGraphData.Add(new BarGraphSegment
                {
                    ItemID = risk.ID,
                    Label = risk.RiskLevel,
                    Value = risk.RiskLevelType.EnumToString<RiskLevelTypeEnum>(),
                    ObjectType = BarGraphSegmentObjectTypeEnum.RiskType
                });
            });

            // ReportTemplateID is 49 or 47 when both filter lists are empty, and 41 or 30
            // otherwise; the first of each pair applies when IncludeFindings is set. For example,
            // no filters with findings gives 49, and an objective filter without findings gives
            // 30.
            return new TestStatusViewReport
            {
                EngagementID = testStatusViewReportRequest.EngagementID,
                ComponentExecutionID = testStatusViewReportRequest.ComponentExecutionID,
                ExecutionProfile = executionProfile,

                ReportTemplateID = testStatusViewReportRequest.ObjectiveIDs.Count().IsZero() && testStatusViewReportRequest.ProcessIDs.Count().IsZero()
                    ? (testStatusViewReportRequest.IncludeFindings ? 49 : 47)
                    : (testStatusViewReportRequest.IncludeFindings ? 41 : 30),

                TableData = parsedTestStatusViewReportData,
                HeaderData = new TestStatusViewReportHeader
                {
                    TotalRisks = totalRisks.Count(),
                    TotalTests = totalTests.Select(test => test.ID).Distinct().Count(),
                    TotalFindings = totalFindings.Select(finding => finding.ID).Distinct().Count(),
                    TotalDeficiencies = totalDeficiencies.Select(deficiency => deficiency.ID).Distinct().Count(),
                    TotalPastDue = totalPastDue
                },
                BarGraphData = riskLevelBarGraphData
            };
        }

        /// <summary>
        /// Finding and Deficiency report for an engagement
        /// </summary>
        /// <param name="findingDeficiencyReportRequest">The finding deficiency report request.</param>
        /// <param name="returnFilterConditions">if set to <c>true</c> [return filter conditions].</param>
        /// <returns>The engagement finding and deficiency report.</returns>
        public async Task<FindingDeficiencyReport> GetFindingDeficiencyReport(FindingDeficiencyReportRequest findingDeficiencyReportRequest, bool returnFilterConditions)
        {
            // Get all findings and deficiencies with the engagement ID
            await using var context = new ApplicationContext(Connection);
            // All findings of the engagement are loaded into memory once; every later filter
            // (process relation, deficiency subset, remediation loop) works on this list.
            var allFindings = await context.FindingsView.Where(f => f.EngagementID.Equals(findingDeficiencyReportRequest.EngagementID)).ToListAsync();

            // Component key of the engagement's execution with the highest ComponentExecutionId;
            // it is one of the keys that mark a finding as process-related below.
            var component = await context.ComponentViewComponentExecutions.AsNoTracking().Where(c => c.EngagementId == findingDeficiencyReportRequest.EngagementID).OrderByDescending(c => c.ComponentExecutionId).Select(c => c.ComponentKeyDd).FirstOrDefaultAsync();

            // All four views are created up front with empty row lists, so each branch below only
            // appends or replaces. DeficienciesView.Findings is the subset with a
            // DeficiencyTypeDd, taken from all findings regardless of the process filter. The
            // reason definition lists are loaded in full by parameterless stored procedures, apart
            // from the per-finding reasons fetched in the remediation loop.
            var findingDeficiencyReport = new FindingDeficiencyReport
            {
                PrepareView = new PrepareView
                {
                    Responses = new List<ResponseData>(),
                    Tests = new List<TestData>(),
                    Findings = new List<FindingData>()
                },
                FindingsView = new FindingsReport
                {
                    ReportRows = new List<FindingsReportTableRow>()
                },
                DeficienciesView = new DeficienciesReport()
                {
                    ReportRows = new List<DeficienciesReportTableRow>(),
                    Findings = allFindings.Where(f => f.DeficiencyTypeDd != null).ToList()
                },
                RemediationHistory = new RemediationDetailsReport()
                {
                    ReportRows = new List<RemediationDetailsReportTableRow>(),
                    DueDateChangeReasonsDefs = (await context.DueDateChangeReasonDefs
                        .FromSqlRaw("EXEC [dbo].[spSelectAllDueDateChangeReasonDefsByFindingID]", new object[] { }).ToListAsync()),
                    ForceCompleteReasonDefs = (await context.ForceCompleteReasonDefs
                        .FromSqlRaw("EXEC [dbo].[spSelectAllForceCompleteReasonDefsByFindingID]", new object[] { }).ToListAsync()),
                    RemediationRequestReasonDefs = (await context.RemediationRequestReasonDefs
                        .FromSqlRaw("EXEC [dbo].[spSelectAllRemediationRequestReasonDefsByFindingID]", new object[] { }).ToListAsync()),
                    ReOpenReasonDefs = (await context.ReOpenReasonDefs
                        .FromSqlRaw("EXEC [dbo].[spSelectAllReOpenReasonDefsByFindingID]", new object[] { }).ToListAsync()),
                    DocumentationDeadlineChangeReasonDefs = (await context.DocumentationDeadlineChangeReasonDefs
                        .FromSqlRaw("EXEC [dbo].[spSelectAllDocumentationDeadlineChangeReasonDefsByFindingID]", new object[] { }).ToListAsync())
                }
            };

            // When AreFindingsRelatedToProcesses is null, this block assigns neither
            // FindingsView.Findings nor DeficienciesView.Deficiencies.
            if (findingDeficiencyReportRequest.AreFindingsRelatedToProcesses.HasValue)
            {
                switch (findingDeficiencyReportRequest.AreFindingsRelatedToProcesses)
                {
                    case true:
                        // Process-related means tied to a test, or having an execution profile
                        // component key that matches the latest component key or the Engagement,
                        // LCR or LOW key text, compared case-insensitively. A finding with
                        // IsRelatedToTest null whose key equals the latest component key
                        // qualifies.
                        findingDeficiencyReport.FindingsView.Findings = allFindings.Where(f => (f.IsRelatedToTest.HasValue && f.IsRelatedToTest.Value) || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(component)
                            || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(ExecutionProfileComponentKeyDdTypeEnum.Engagement.ToStringWithSpace()) || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(ExecutionProfileComponentKeyDdTypeEnum.LCR.ToStringWithSpace())
                            || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(ExecutionProfileComponentKeyDdTypeEnum.LOW.ToStringWithSpace())).ToList();

                        // The deficiencies list is filtered from allFindings with the same
                        // predicate, so it holds the same findings as the line above, with or
                        // without a deficiency type.
                        findingDeficiencyReport.DeficienciesView.Deficiencies = allFindings.Where(f => (f.IsRelatedToTest.HasValue && f.IsRelatedToTest.Value) || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(component) ||
                            f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(ExecutionProfileComponentKeyDdTypeEnum.Engagement.ToStringWithSpace()) || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(ExecutionProfileComponentKeyDdTypeEnum.LCR.ToStringWithSpace())
                            || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(ExecutionProfileComponentKeyDdTypeEnum.LOW.ToStringWithSpace())).ToList();

                        break;
                    case false:
                        // A finding counts as not process-related when it does not meet the
                        // process-related rule above.
                        findingDeficiencyReport.FindingsView.Findings = allFindings.Where(f => !((f.IsRelatedToTest.HasValue && f.IsRelatedToTest.Value) || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(component)
                            || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(ExecutionProfileComponentKeyDdTypeEnum.Engagement.ToStringWithSpace()) || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(ExecutionProfileComponentKeyDdTypeEnum.LCR.ToStringWithSpace())
                            || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(ExecutionProfileComponentKeyDdTypeEnum.LOW.ToStringWithSpace()))).ToList();
                        // The complement is again taken over allFindings for the deficiencies
                        // list.
                        findingDeficiencyReport.DeficienciesView.Deficiencies = allFindings.Where(f => !((f.IsRelatedToTest.HasValue && f.IsRelatedToTest.Value) || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(component)
                            || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(ExecutionProfileComponentKeyDdTypeEnum.Engagement.ToStringWithSpace()) || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(ExecutionProfileComponentKeyDdTypeEnum.LCR.ToStringWithSpace())
                            || f.ExecutionProfileComponentKeyDd.EqualsIgnoreCase(ExecutionProfileComponentKeyDdTypeEnum.LOW.ToStringWithSpace()))).ToList();
                        break;
                }
            }

            // Filter-options mode returns pick lists only: no report rows are built and no
            // remediation lookups run.
            if (returnFilterConditions)
            {
                // Response types are fetched first and then sorted by name in memory.
                findingDeficiencyReport.PrepareView.Responses = (await context.ResponseTypeView.Select(r => new ResponseData { ID = r.ID, Name = r.Name }).ToListAsync()).OrderBy(r => r.Name).ToList();

                // This takes the engagement's tests that belong to a process.
                var testsAndFindings = await context.ResponseTestsView.Where(t => t.EngagementId == findingDeficiencyReportRequest.EngagementID && t.ProcessId != null).ToListAsync();
                // One TestData per view row, ordered by name; the list is not de-duplicated, so a
                // test that appears on several rows is listed several times.
                findingDeficiencyReport.PrepareView.Tests.AddRange(testsAndFindings.Select(t => new TestData
                {
                    ID = t.TestId,
                    Name = t.TestName,
                    Description = t.TestDescription,
                }).OrderBy(t => t.Name));

                // Rows without a FindingId add no finding, so the Guid cast below never meets
                // null.
                foreach (var findings in testsAndFindings)
                {
                    if (findings.FindingId != null)
                    {
                        findingDeficiencyReport.PrepareView.Findings.Add(new FindingData
                        {
                            ID = (Guid)findings.FindingId,
                            Name = findings.FindingIdentifier,
                            Description = findings.FindingDescription
                        });
                    }
                }
                // Sorted by name after collection; repeated findings from repeated rows are kept.
                findingDeficiencyReport.PrepareView.Findings = findingDeficiencyReport.PrepareView.Findings.OrderBy(f => f.Name).ToList();
            }
            else
            {
                // Findings

                foreach (var finding in findingDeficiencyReport.FindingsView.Findings)
                {
                    // Identity and status columns come straight from the finding view; the
                    // association columns are filled below.
                    var reportRow = new FindingsReportTableRow()
                    {
                        ExecutionProfileType = finding.ExecutionProfileComponentKeyDd,
                        ComponentExecutionID = finding.ExecutionProfileId,
                        FindingID = finding.FindingId,
                        FindingIdentifier = finding.FindingIdentifier,
                        FindingName = finding.FindingName,
                        FindingDescription = finding.FindingDescription,
                        FindingStatus = finding.FindingStatusDd
                    };

                    // Determine the associated info
                    var associatedItems = new List<AssociatedItem>();
                    // Associated items are appended in a fixed order (process component,
                    // subprocess, objective, risk, response, test), each only when its IsRelatedTo
                    // flag is true; a null flag counts as false.
                    if (finding.IsRelatedToProcessComponent.HasValue && finding.IsRelatedToProcessComponent.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = finding.ProcessComponentId,
                            Title = finding.ProcessComponentTitle
                        };
                        item.GetRoute(finding.ProcessComponentKeyDd, finding.ProcessComponentId);
                        associatedItems.Add(item);
                    }
                    if (finding.IsRelatedToSubProcess.HasValue && finding.IsRelatedToSubProcess.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = finding.SubProcessId,
                            Title = finding.SubProcessTitle
                        };
                        item.GetRoute(finding.SubProcessKeyDd, finding.SubProcessId);
                        associatedItems.Add(item);
                    }
                    if (finding.IsRelatedToObjective.HasValue && finding.IsRelatedToObjective.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = finding.ObjectiveId,
                            Title = finding.ObjectiveIdentifier,
                            Description = finding.ObjectiveName
                        };
                        item.GetRoute(finding.ObjectiveKeyDd, finding.ObjectiveId);
                        associatedItems.Add(item);
                    }
                    if (finding.IsRelatedToRisk.HasValue && finding.IsRelatedToRisk.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = finding.RiskId,
                            Title = finding.RiskIdentifier,
                            Description = finding.RiskTitle
                        };
                        item.GetRoute(finding.RiskKeyDd, finding.RiskId);
                        associatedItems.Add(item);
                    }
                    if (finding.IsRelatedToResponse.HasValue && finding.IsRelatedToResponse.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = finding.ResponseId,
                            Title = finding.ResponseName,
                            Description = finding.ResponseDescription
                        };
                        item.GetRoute(finding.ResponseKeyDd, finding.ResponseId);
                        associatedItems.Add(item);
                    }
                    if (finding.IsRelatedToTest.HasValue && finding.IsRelatedToTest.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = finding.TestId,
                            Title = finding.TestIdentifier,
                            Description = finding.TestName
                        };
                        item.GetRoute(finding.TestKeyDd, finding.TestId);
                        associatedItems.Add(item);
                    }

                    // Map all the objects to the proper columns
                    reportRow.ObjectLabel = finding.ExecutionProfileComponentKeyDd;
                    reportRow.ObjectID = finding.ExecutionProfileId;

                    // The parent is the associated item with the largest Order. OrderByDescending
                    // is stable, so a tie goes to the item added first in the fixed order above.
                    // With no associated items, both parent fields are null.
                    reportRow.ParentTitle = associatedItems.OrderByDescending(ai => ai.Order).Take(1).FirstOrDefault()?.Title;
                    reportRow.ParentID = associatedItems.OrderByDescending(ai => ai.Order).Take(1).FirstOrDefault()?.ID;
                    // Titles are joined with " | ", so a finding tied to risk R1 and test T1 gives
                    // "R1 | T1"; an empty list gives an empty string.
                    reportRow.AssociatedItems = string.Join(" | ", associatedItems.Select(ai => ai.Title));

                    // Keeps the items themselves, with their IDs and descriptions, alongside the
                    // joined text.
                    reportRow.AssociatedItemsList = associatedItems;

                    findingDeficiencyReport.FindingsView.ReportRows.Add(reportRow);
                }

                // Deficiencies
                foreach (var deficiency in findingDeficiencyReport.DeficienciesView.Deficiencies)
                {
                    // Deficiency rows follow finding rows and add type and nature, each parsed
                    // from its text key with ToEnum while the text is kept as well.
                    var reportRow = new DeficienciesReportTableRow()
                    {
                        ExecutionProfileType = deficiency.ExecutionProfileComponentKeyDd,
                        ComponentExecutionID = deficiency.ExecutionProfileId,
                        DeficiencyID = deficiency.FindingId,
                        DeficiencyIdentifier = deficiency.FindingIdentifier,
                        DeficiencyName = deficiency.FindingName,
                        DeficiencyDescription = deficiency.FindingDescription,
                        DeficiencyStatus = deficiency.FindingStatusDd,
                        DeficiencyTypeID = deficiency.DeficiencyTypeDd.ToEnum<FindingDeficiencyTypeEnum>(),
                        DeficiencyType = deficiency.DeficiencyTypeDd,
                        DeficiencyNatureID = deficiency.FindingNatureDd.ToEnum<FindingNatureEnum>(),
                        DeficiencyNature = deficiency.FindingNatureDd,
                    };

                    // Determine the associated info
                    var associatedItems = new List<AssociatedItem>();
                    // Same association order as the findings view; here the response item carries
                    // no Description.
                    if (deficiency.IsRelatedToProcessComponent.HasValue && deficiency.IsRelatedToProcessComponent.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = deficiency.ProcessComponentId,
                            Title = deficiency.ProcessComponentTitle
                        };
                        item.GetRoute(deficiency.ProcessComponentKeyDd, deficiency.ProcessComponentId);
                        associatedItems.Add(item);
                    }
                    if (deficiency.IsRelatedToSubProcess.HasValue && deficiency.IsRelatedToSubProcess.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = deficiency.SubProcessId,
                            Title = deficiency.SubProcessTitle,
                        };
                        item.GetRoute(deficiency.SubProcessKeyDd, deficiency.SubProcessId);
                        associatedItems.Add(item);
                    }
                    if (deficiency.IsRelatedToObjective.HasValue && deficiency.IsRelatedToObjective.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = deficiency.ObjectiveId,
                            Title = deficiency.ObjectiveIdentifier,
                            Description = deficiency.ObjectiveName
                        };
                        item.GetRoute(deficiency.ObjectiveKeyDd, deficiency.ObjectiveId);
                        associatedItems.Add(item);
                    }
                    if (deficiency.IsRelatedToRisk.HasValue && deficiency.IsRelatedToRisk.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = deficiency.RiskId,
                            Title = deficiency.RiskIdentifier,
                            Description = deficiency.RiskTitle
                        };
                        item.GetRoute(deficiency.RiskKeyDd, deficiency.RiskId);
                        associatedItems.Add(item);
                    }
                    if (deficiency.IsRelatedToResponse.HasValue && deficiency.IsRelatedToResponse.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = deficiency.ResponseId,
                            Title = deficiency.ResponseName
                        };
                        item.GetRoute(deficiency.ResponseKeyDd, deficiency.ResponseId);
                        associatedItems.Add(item);
                    }
                    if (deficiency.IsRelatedToTest.HasValue && deficiency.IsRelatedToTest.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = deficiency.TestId,
                            Title = deficiency.TestIdentifier,
                            Description = deficiency.TestName
                        };
                        item.GetRoute(deficiency.TestKeyDd, deficiency.TestId);
                        associatedItems.Add(item);
                    }

                    // Map all the objects to the proper columns
                    reportRow.ObjectLabel = Convert.ToString(deficiency.ExecutionProfileKeyDd);
                    // ObjectLabel, set just above, comes from ExecutionProfileKeyDd here, whereas
                    // finding rows use ExecutionProfileComponentKeyDd.
                    reportRow.ObjectID = deficiency.ExecutionProfileId;

                    // The parent is chosen as for findings: highest Order, the first added on
                    // ties, and null when there are no items.
                    reportRow.ParentTitle = associatedItems.OrderByDescending(ai => ai.Order).Take(1).FirstOrDefault()?.Title;
                    reportRow.ParentID = associatedItems.OrderByDescending(ai => ai.Order).Take(1).FirstOrDefault()?.ID;
                    reportRow.AssociatedItems = string.Join(" | ", associatedItems.Select(ai => ai.Title));
                    reportRow.AssociatedItemsList = associatedItems;

                    findingDeficiencyReport.DeficienciesView.ReportRows.Add(reportRow);
                }

                // Remediation History
                foreach (var finding in allFindings)
                {
                    // Get Document Remediation Response
                    List<RemediationTestFile> remediationTestFilesResponse = await GetRemediationTestFilesAsync(finding.FindingId.ToGuid().ToString());
                    // Both file lookups run for every finding, keyed by the FindingId as a GUID
                    // string, even though the documentation list is read only when the test file
                    // list is empty.
                    List<RemediationFile> documentationRemediation = await GetDocumentationRemediationRequestFilesAsync(finding.FindingId.ToGuid().ToString());

                    // Test remediation files take precedence and only their first entry is read;
                    // documentation request files are consulted only when the test file list is
                    // null or empty.
                    if (remediationTestFilesResponse != null && remediationTestFilesResponse.Count > 0)
                    {
                        RemediationTestFile rtf = remediationTestFilesResponse.First();
                        // The flag is copied only when true, so a false on the file never clears a
                        // value already on the finding.
                        if (rtf.DocumentRemediationResponse)
                        {
                            finding.DocumentationRemediationResponse = rtf.DocumentRemediationResponse;
                        }
                        // The conclusion and its file name are copied together, and only when the
                        // conclusion has content; an empty conclusion leaves both finding fields
                        // unchanged.
                        if (rtf.ConclusionForRemediationProcedures != null && rtf.ConclusionForRemediationProcedures.Length > 0)
                        {
                            finding.RemediationProcedureConclusion = rtf.ConclusionForRemediationProcedures;
                            finding.RemediationProcedureConclusionFileName = rtf.ConclusionForRemediationProceduresFileName;
                        }
                    }
                    else
                    {
                        // Fallback that applies the same copy rules to the first documentation
                        // remediation file.
                        if (documentationRemediation != null && documentationRemediation.Count > 0)
                        {
                            RemediationFile rd = documentationRemediation.First();
                            if (rd.DocumentRemediationResponse)
                            {
                                finding.DocumentationRemediationResponse = rd.DocumentRemediationResponse;
                            }
                            if (rd.ConclusionForRemediationProcedures != null && rd.ConclusionForRemediationProcedures.Length > 0)
                            {
                                finding.RemediationProcedureConclusion = rd.ConclusionForRemediationProcedures;
                                finding.RemediationProcedureConclusionFileName = rd.ConclusionForRemediationProceduresFileName;
                            }
                        }
                    }

                    // Determine the associated info
                    var associatedItems = new List<AssociatedItem>();
                    // Associated items are built as in the findings view, except that the response
                    // item carries no Description.
                    if (finding.IsRelatedToProcessComponent.HasValue && finding.IsRelatedToProcessComponent.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = finding.ProcessComponentId,
                            Title = finding.ProcessComponentTitle
                        };
                        item.GetRoute(finding.ProcessComponentKeyDd, finding.ProcessComponentId);
                        associatedItems.Add(item);
                    }
                    if (finding.IsRelatedToSubProcess.HasValue && finding.IsRelatedToSubProcess.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = finding.SubProcessId,
                            Title = finding.SubProcessTitle
                        };
                        item.GetRoute(finding.SubProcessKeyDd, finding.SubProcessId);
                        associatedItems.Add(item);
                    }
                    if (finding.IsRelatedToObjective.HasValue && finding.IsRelatedToObjective.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = finding.ObjectiveId,
                            Title = finding.ObjectiveIdentifier,
                            Description = finding.ObjectiveName
                        };
                        item.GetRoute(finding.ObjectiveKeyDd, finding.ObjectiveId);
                        associatedItems.Add(item);
                    }
                    if (finding.IsRelatedToRisk.HasValue && finding.IsRelatedToRisk.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = finding.RiskId,
                            Title = finding.RiskIdentifier,
                            Description = finding.RiskTitle
                        };
                        item.GetRoute(finding.RiskKeyDd, finding.RiskId);
                        associatedItems.Add(item);
                    }
                    if (finding.IsRelatedToResponse.HasValue && finding.IsRelatedToResponse.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = finding.ResponseId,
                            Title = finding.ResponseName
                        };
                        item.GetRoute(finding.ResponseKeyDd, finding.ResponseId);
                        associatedItems.Add(item);
                    }
                    if (finding.IsRelatedToTest.HasValue && finding.IsRelatedToTest.Value)
                    {
                        var item = new AssociatedItem()
                        {
                            ID = finding.TestId,
                            Title = finding.TestIdentifier,
                            Description = finding.TestName
                        };
                        item.GetRoute(finding.TestKeyDd, finding.TestId);
                        associatedItems.Add(item);
                    }

                    // Every finding of the engagement gets a remediation row, whatever process
                    // filter was applied to the findings and deficiencies views. Each row makes
                    // five stored procedure calls, one per reason type, each passing the FindingId
                    // through FromSqlRaw's {0} placeholder. They run one after another, so n
                    // findings cost 5n calls plus the two file lookups each.
                    var reportRow = new RemediationDetailsReportTableRow()
                    {
                        ComponentExecutionID = finding.ExecutionProfileId,
                        FindingID = finding.FindingId,
                        FindingIdentifier = finding.FindingIdentifier,
                        FindingName = finding.FindingName,
                        FindingDescription = finding.FindingDescription,
                        AssociatedItems = associatedItems,
                        FindingDeficiencyType = finding.DeficiencyTypeDd,
                        FindingStatus = finding.FindingStatusDd,
                        FindingOpenDate = finding.AssigneeDueDate,
                        OriginalTargetRemediationDate = finding.OriginalTargetRemediationDate,
                        TargetRemediationDate = finding.TargetRemediationDate,
                        AssignedTo = finding.AssignedTo,
                        DateAssigned = finding.DateAssigned,
                        DateClosed = finding.DateClosed,
                        DueDateChangeReasons = await context.DueDateChangeReasonDefs
                            .FromSqlRaw("EXEC [dbo].[spSelectDueDateChangeReasonDefByFindingID] {0}", new object[] { finding.FindingId }).ToListAsync(),
                        ForceCompleteReasons = await context.ForceCompleteReasonDefs
                            .FromSqlRaw("EXEC [dbo].[spSelectForceCompleteReasonDefByFindingID] {0}", new object[] { finding.FindingId }).ToListAsync(),
                        RemediationRequestReasons = await context.RemediationRequestReasonDefs
                            .FromSqlRaw("EXEC [dbo].[spSelectRemediationRequestReasonDefByFindingID] {0}", new object[] { finding.FindingId }).ToListAsync(),
                        ReOpenReasons = await context.ReOpenReasonDefs
                            .FromSqlRaw("EXEC [dbo].[spSelectReOpenReasonDefByFindingID] {0}", new object[] { finding.FindingId }).ToListAsync(),
                        DocumentationDeadlineChangeReasons = await context.DocumentationDeadlineChangeReasonDefs
                            .FromSqlRaw("EXEC [dbo].[spSelectDocumentationDeadlineChangeReasonDefByFindingID] {0}", new object[] { finding.FindingId }).ToListAsync()
                    };

                    findingDeficiencyReport.RemediationHistory.ReportRows.Add(reportRow);
                }
            }

            // In filter mode the view row lists come back empty; in report mode the pick lists
            // keep their empty initial state.
            return findingDeficiencyReport;
        }

        /// <summary>
        /// Gets the objectives report.
        /// </summary>
        /// <param name="objectivesReportRequest">The objectives report request.</param>
        /// <param name="returnFilterConditions">if set to <c>true</c> [return filter conditions].</param>
        /// <returns>The related Objective report</returns>
        public async Task<ObjectivesReport> GetObjectivesReport(ObjectivesReportRequest objectivesReportRequest, bool returnFilterConditions)
        {
            // One context serves every query and stored procedure call in this method.
            await using var context = new ApplicationContext(Connection);
            // First configuration attribute action for the engagement; its attributes are matched
            // to standards below, and its IDs parameterize the relationship query.
            var componentData = await context.ConfigurationAttributeActions.Where(c => c.EngagementId == objectivesReportRequest.EngagementID).FirstOrDefaultAsync();
            // True when the user holds the CoreExecutionTeamLead role on this engagement; it
            // decides whether each component gets a header row.
            var isCoreExecutionTeamLead = await context.ApplicationPermission.AnyAsync(x => x.UserId.Equals(objectivesReportRequest.UserID) && x.EngagementId.Equals(objectivesReportRequest.EngagementID) &&
                x.Role.Equals(RoleTypeEnum.CoreExecutionTeamLead.ToString()));

            // Collects every table row across components and processes; it is assigned to
            // TableData inside the per-process loop.
            var objectivesTableRows = new List<ObjectivesReportTableRow>();
            StandardTypeEnum standardType = StandardTypeEnum.None;

            List<Standard> standards = new List<Standard>();
            // Maps a standard name to the Id of the configuration attribute whose Type equals that
            // name.
            Dictionary<string, int> attributeID = new Dictionary<string, int>();
            var riskLevelBarGraphData = new List<BarGraphSegment>();
            var significanceOfEffectBarGraphData = new List<BarGraphSegment>();

            // Risks of the current component, gathered for the level counts and replaced after
            // each component.
            var totalRisks = new List<RiskData>();

            // Returned as is; TableData and ComponentExecutionID are set only inside the
            // per-process loop.
            ObjectivesReport objectivesViewData = new ObjectivesReport();

            try // Get Standards,
            {
                standards = await context.Standard
                    .FromSqlRaw("EXEC [dbo].[spSelectStandard]", new object[] { }).ToListAsync();
            }
            catch
            {
                throw;
            }

            // For each attribute whose Type names a loaded standard, records its Id; a later
            // attribute for the same standard overwrites an earlier one. Attributes (A, Id 3) then
            // (A, Id 7) leave attributeID[A] = 7.
            foreach (var element in componentData.ConfigurationAttributes)
            {
                Standard match = standards.Find(x => x.Name == element.Type);
                if (match != null)
                {
                    if (attributeID.ContainsKey(match.Name) == false)
                        attributeID.Add(match.Name, element.Id);
                    else
                    {
                        attributeID[match.Name] = element.Id;
                    }
                }
            }
            //Get the components form the exec profile
            ComponentExecutionProfile cep = await context.ComponentViewComponentExecutions
                .FromSqlRaw("EXEC [dbo].[spSelectEngagementComponentExecutionProfile] {0}", new object[] {  objectivesReportRequest.EngagementID, BillingCodeTypeEnum.OPTIONAL}).MapComponent();

            //Get the Data to start filtering off of, all objectives by configurationattributeactionid, all processes, all risk, all responses if they have a test,  all request, test by risk and response
            List<ObjectiveData> objectiveData = await context.ObjectiveData
                    .FromSqlRaw("EXEC [dbo].[spSelectObjectiveData]", new object[] { }).ToListAsync();

            List<ProcessData> processData = await context.ProcessData
                   .FromSqlRaw("EXEC [dbo].[spSelectProcessData]", new object[] { }).ToListAsync();

            // Relationships of this configuration attribute action, keyed by its abstraction ID
            // and its ID; they are used to test whether a component links to the chosen process.
            List<ItemRelationship> relatedItems = await context.ItemRelationships
                    .FromSqlRaw("EXEC [dbo].[spSelectRelationshipsForAnItem] {0}, {1}", new object[] { componentData.ComponentAbstractionId, componentData.Id }).ToListAsync();

            //Get Process Data
            ProcessData filteredProcessData = processData.Where(x => attributeID.ContainsValue(x.ParentComponentId)).FirstOrDefault();

            //Add processes to components
            cep.Components
                .ForEach(component =>
                {
                    // Only the first process whose ParentComponentId is one of the mapped
                    // attribute IDs is considered. It is passed with the component when a
                    // relationship runs from that component to it, and with null otherwise.
                    if (filteredProcessData != null)
                    {
                        AttachProcess(filteredProcessData, relatedItems.Where(ri => ri.SourceId.Equals(component.ID) && ri.TargetId.Equals(filteredProcessData.ID)).Any() ? component : null);
                    }
                });

            // All relationships for the Objective attribute type; they are grouped below by the
            // action ID of the related item type.
            List<ItemRelationship> relatedItemsObjectHierarchy = await context.ItemRelationships
                    .FromSqlRaw("EXEC [dbo].[spSelectRelationshipsForItems] {0}", new object[] { ConfigurationAttributeTypeEnum.Objective }).ToListAsync();

            //Get Id's from processes to filter off risks
            List<Guid?> processIds = new List<Guid?>();
            // Collects the ID of every process attached to the components, with repeats when a
            // process sits under several components.
            cep.Components.ForEach(component =>
            {
                if (component != null)
                {
                    component.Processes
                        .ForEach(process =>
                        {
                            processIds.Add(process.ID);
                        });
                }
            });

            // Groups the relationships so that each group shares one related item type; the type
            // on the group's first element decides which source IDs the whole group accepts.
            List<List<ItemRelationship>> listed = relatedItemsObjectHierarchy.ToList().GroupBy(relationship => relationship.RelatedItemTypeConfigurationAttributeActionId)
                .Select(group => group.ToList())
                .ToList();

            // Process groups accept sources among the attached process IDs, and Objective groups
            // accept any loaded objective ID; groups of other types are not given a SourceList
            // here.
            foreach (var hi in listed)
            {
                int? attribute = hi.FirstOrDefault()?.RelatedItemTypeConfigurationAttribute.Id;
                if (attribute != null)
                {
                    switch (attribute)
                    {
                        case (int)ConfigurationAttributeTypeEnum.Process:
                            hi.ForEach(x => x.SourceList = processIds);
                            break;
                        case (int)ConfigurationAttributeTypeEnum.Objective:
                            hi.ForEach(x => x.SourceList = objectiveData.Select(y => y.ID).ToList());
                            break;
                    }
                }
            }
            // Keeps the relationships whose SourceId is in their group's SourceList, flattened
            // back into one list.
            List<ItemRelationship> relationshipObjectives = listed.SelectMany(x => x.Where(s => s.SourceList.Contains(s.SourceId)).ToList()).ToList();
            //Adding objective to Processes
            if (relationshipObjectives.Any())
            {
                // An objective's join key is the SourceId of the first relationship targeting it:
                // the objective itself when it has no subprocess, or its subprocess when it has no
                // process. An objective with no such relationship gets the key type's default.
                // Distinct drops copies made when several relationships share that SourceId.
                var outcome = objectiveData.Join(relationshipObjectives,
                                objective => relationshipObjectives.Where(x => objective.ID.Equals(x.TargetId) && objective.SubprocessId == null
                                    || objective.SubprocessId.Equals(x.TargetId) && objective.ProcessId == null)
                                    .Select(x => x.SourceId).FirstOrDefault(),
                                relatedItem => relatedItem.SourceId,
                                (objective, relatedItem) => new { objective, relatedItem })
                             .Where(x => x.objective != null)
                            .Select(output => output.objective)
                            .Distinct()
                            .ToList();
                // First pass: each attached process gets the objectives whose ProcessId matches.
                // The Select writes the process's name, ID, description and identifier into the
                // shared objective instances, not into copies.
                processIds.ForEach(id =>
                {
                    cep.Components
                        .ForEach(component =>
                        {
                            component.Processes
                            .Where(x => x.ID == id).ToList()
                                .ForEach(process => {
                                    process.Objectives = outcome.Where(x => x.ProcessId == process.ID)
                                    .Select(y =>
                                       {
                                           y.ProcessName = process.Name;
                                           y.ProcessID = process.ID;
                                           y.ProcessDescription = process.Description;
                                           y.ProcessIdentifier = process.Identifier;
                                           return y;
                                       })
                            .ToList();
                                });
                        });
                });
                // Second pass does the same for subprocesses, matched by SubprocessId. Because the
                // same instances are written, an objective matched here keeps the subprocess
                // values in ProcessName, ProcessID and the related fields, also where it is listed
                // under a process.
                processIds.ForEach(id =>
                {
                    cep.Components
                        .ForEach(component =>
                        {
                            component.Processes
                            .Where(x => x.ID == id).ToList()
                                .ForEach(process => {
                                    process.SubProcesses.ForEach(subprocess => {
                                        subprocess.Objectives = outcome.Where(x => x.SubprocessId == subprocess.ID)
                                    .Select(y =>
                                    {
                                        y.ProcessName = subprocess.Name;
                                        y.ProcessID = subprocess.ID;
                                        y.ProcessDescription = subprocess.Description;
                                        y.ProcessIdentifier = subprocess.Identifier;
                                        return y;
                                    }).ToList();
                                    });
                                });
                        });
                });
            }

            //Adding related Risks to procsses and subprocesses
            Dictionary<Guid,Guid> parentIds = new Dictionary<Guid, Guid>();
            // parentIds maps a process or subprocess ID to its parent process ID, with Guid.Empty
            // marking a top-level process; only processes that already have objectives are
            // considered.
            List<ProcessData> processesWithObjectives = cep.Components.SelectMany(x => x.Processes.Where(y => y.Objectives.Count > 0)).ToList();
            foreach (var process in processesWithObjectives)
            {
                // Skips a process already recorded as the parent of an earlier entry.
                if (!parentIds.ContainsValue(process.ID))
                {
                    if (process.SubProcesses.Count > 0)
                    {
                        foreach (var subProcess in process.SubProcesses)
                        {
                            if (!parentIds.ContainsValue(subProcess.ID))
                            {
                                if (subProcess.Objectives.Count > 0)
                                {
                                    // A subprocess with objectives is recorded against its own
                                    // parent, or against the enclosing process's parent when its
                                    // own is null.
                                    parentIds.Add(subProcess.ID, subProcess.ParentProcessId == null ? (Guid)process.ParentProcessId : (Guid)subProcess.ParentProcessId);
                                }
                                else if (!process.SubProcesses.Any(x => x.Objectives.Count > 0) && !parentIds.ContainsKey(process.ID))
                                {
                                    // A process whose subprocesses all lack objectives is recorded
                                    // once for itself; the ContainsKey guard stops a second Add,
                                    // which would throw on a repeated key.
                                    parentIds.Add(process.ID, process.ParentProcessId == null ? Guid.Empty : (Guid)process.ParentProcessId);
                                }
                            }
                        }
                    }
                    else
                        parentIds.Add(process.ID, process.ParentProcessId == null ? Guid.Empty : (Guid)process.ParentProcessId);
                }
            }

            // Top-level entries (value Guid.Empty) load identified risks and objective risks;
            // every other entry loads risk data filtered to the entry or its parent.
            foreach (var keyValue in parentIds)
            {
                if (keyValue.Value == Guid.Empty)
                {
                    // Objectives from the database that belong to this top-level process.
                    List<ObjectiveData> relatedObjectiveData = objectiveData.Where(x => x.ProcessId != null && x.ProcessId.Value == keyValue.Key).ToList();
                    if (relatedObjectiveData.Count > 0)
                    {
                        // Finds the attached objective instances with the same ID as the first
                        // related objective; the first match's PrimaryKey parameterizes the
                        // identified-risk procedure.
                        var objectives = cep.Components.SelectMany(x => x.Processes.SelectMany(y => y.Objectives.Where(z => z.ID == relatedObjectiveData.First().ID))).ToList();
                        if (objectives.Count > 0)
                        {
                            List<Risk> relatedRisks = await context.Risk
                                           .FromSqlRaw("EXEC [dbo].[spSelectIdentifiedRisks] {0}", new object[] { objectives.First().PrimaryKey }).ToListAsync();
                            if (relatedRisks.Count > 0)
                            {
                                // Each risk maps to RiskData with its level name and a computed
                                // level type; the modification flag from GetRiskLevelType is
                                // discarded.
                                var outcome = relatedRisks.Select(relatedRisk => new RiskData
                                {
                                    ID = (Guid)relatedRisk.ObjectId,
                                    Description = relatedRisk.Description,
                                    Title = relatedRisk.Title,
                                    Mitigated = relatedRisk.MitigatesRisk,
                                    RiskLevel = relatedRisk.RiskLevel.ObjectName,
                                    RiskLevelType = GetRiskLevelType(relatedRisk.RiskLevel, relatedRisk.ProcessRiskLevel,
                                        relatedRisk.OverriddenRiskLevel, relatedRisk.OverridenRiskLevelJustification, out bool hasModification)
                                }).ToList();
                                if (outcome.Count > 0)
                                    cep.Components.ForEach(component => component.Processes.ForEach(process => process.Objectives.ForEach(objective => objective.Risks.AddRange(outcome))));
                            }
                        }
                    }


                    // Risks for the objectives of this top-level process, loaded by its ID.
                    List<Risk> risks = await context.Risk
                        .FromSqlRaw("EXEC [dbo].[spSelectRiskForObjectives] {0}", new object[] { keyValue.Key }).ToListAsync();

                    cep.Components.ForEach(component => component.Processes.ForEach(process => process.Risks.AddRange(
                                risks.Select(risk => new RiskData
                                {
                                    ID = (Guid)risk.ObjectId,
                                    Description = risk.Description,
                                    Title = risk.Title,
                                    Mitigated = risk.MitigatesRisk,
                                    RiskLevel = risk.RiskLevel.ObjectName,
                                    RiskLevelType = GetRiskLevelType(risk.RiskLevel, risk.ProcessRiskLevel,
                                        risk.OverriddenRiskLevel, risk.OverridenRiskLevelJustification, out bool hasModification)
                                })
                                .ToList())
                                )
                            );
                }
                else
                {
                    // Non-top-level entries load the risks for the entry's key, then keep only those
                    // whose ID equals the entry's key or parent.
                    List<Risk> risks = await context.Risk
                        .FromSqlRaw("EXEC [dbo].[spSelectRiskData] {0}", new object[] { keyValue.Key }).ToListAsync();

                    cep.Components.ForEach(component => component.Processes.ForEach(process => process.Risks.AddRange(
                                risks.Select(risk => new RiskData
                                {
                                    ID = (Guid)risk.ObjectId,
                                    Description = risk.Description,
                                    Title = risk.Title,
                                    Mitigated = risk.MitigatesRisk,
                                    RiskLevel = risk.RiskLevel.ObjectName,
                                    RiskLevelType = GetRiskLevelType(risk.RiskLevel, risk.ProcessRiskLevel,
                                        risk.OverriddenRiskLevel, risk.OverridenRiskLevelJustification, out bool hasModification)
                                })
                                .Where(risk => risk.ID == keyValue.Value || risk.ID == keyValue.Key)
                                .ToList())
                                )
                            );
                }
            }

            // For each component: choose the risk levels, count its processes' risks by level
            // name, then emit its header, risk and donut rows.
            List<BarGraphSegment> barGraphSegments = new List<BarGraphSegment>();
            List<RiskLevel> riskLevels = new List<RiskLevel>();
            ProcessData data = new ProcessData();
            foreach (var component in cep.Components)
            {
                if (component != null)
                {
                    ComponentData filteredComponentData = component;

                    foreach (var process in component.Processes)
                    {
                        // data takes the component's first process; when a component has no
                        // processes, data keeps the previous component's value, or the empty
                        // ProcessData for the first component.
                        data = process;
                        break;
                    }
                    // A component that is not applicable and whose first process is Complete uses
                    // only the OutOfScope risk levels; any other component loads all levels.
                    if (!component.IsApplicable && data.ProcessStatus == ProcessStatusTypeEnum.Complete)
                    {
                        riskLevels = await context.RiskLevel
                            .FromSqlRaw("EXEC [dbo].[spSelectRiskLevelsByType] {0}", new object[] { RiskLevelObjectTypeEnum.OutOfScope }).ToListAsync();
                    }
                    else
                        riskLevels = await context.RiskLevel
                            .FromSqlRaw("EXEC [dbo].[spSelectRiskLevels]", new object[] { }).ToListAsync();
                    riskLevels.ForEach(component => barGraphSegments.Add(new BarGraphSegment()
                    {
                        Label = component.ObjectName,
                        DisplayOrder = component.DisplayOrder,
                        Value = component.ObjectKeyDd,
                        ObjectType = BarGraphSegmentObjectTypeEnum.RiskLevel
                    }));
                    // Collects this component's process risks for counting; the list is replaced
                    // at the end of the component.
                    filteredComponentData.Processes.ForEach(process =>
                    {
                        totalRisks.AddRange(process.Risks);
                    });

                    // One counter per risk level name, starting at 0; Dictionary.Add throws if two
                    // loaded levels share a name.
                    List<string> labelTotalCounters = new List<string>();
                    Dictionary<string, int> totalCounters = new Dictionary<string, int>();

                    riskLevels.ForEach(riskLevel =>
                    {
                        labelTotalCounters.Add(riskLevel.ObjectName);
                    });

                    labelTotalCounters.ForEach(x => totalCounters.Add(x, 0));

                    // Risks whose RiskLevel name is not one of the loaded level names are not
                    // counted.
                    totalRisks.ForEach(process =>
                    {
                        // Levels High and Low with risks High, High and Low give High 2 and Low 1.
                        if (totalCounters.ContainsKey(process.RiskLevel))
                            totalCounters[process.RiskLevel]++;
                    });

                    // One segment per level, with the count as text in Value, for example Label
                    // High and Value "2".
                    foreach (var totalCounter in totalCounters)
                    {
                        riskLevelBarGraphData.Add(new BarGraphSegment
                        {
                            Label = totalCounter.Key,
                            Value = totalCounter.Value.ToString(),
                            ObjectType = BarGraphSegmentObjectTypeEnum.RiskType
                        });
                    }

                    if (!component.IsApplicable && data.ProcessStatus == ProcessStatusTypeEnum.Complete)
                    {
                        List<SignificanceOfEffect> significanceOfEffects = await context.SignificanceOfEffect
                            .FromSqlRaw("EXEC [dbo].[spSelectSignificanceOfEffectsByType] {0}", new object[] { SignificanceOfEffectObjectTypeEnum.OutOfScope }).ToListAsync();

                        List<PossibilityOfOccurrence> possibilityOfOccurrence = await context.PossibilityOfOccurrence
                            .FromSqlRaw("EXEC [dbo].[spSelectPossibilityOfOccurencesByType] {0}", new object[] { PossibilityOfOccurrenceObjectTypeEnum.OutOfScope }).ToListAsync();
                    }
                    else
                    {
                        List<SignificanceOfEffect> significanceOfEffects = await context.SignificanceOfEffect
                            .FromSqlRaw("EXEC [dbo].[spSelectSignificanceOfEffect]", new object[] { }).ToListAsync();

                        List<PossibilityOfOccurrence> possibilityOfOccurrence = await context.PossibilityOfOccurrence
                            .FromSqlRaw("EXEC [dbo].[spSelectPossibilityOfOccurences]", new object[] { }).ToListAsync();
                    }

                    // Team leads get one header row per component, with empty metadata fields,
                    // placed before that component's risk rows.
                    if (isCoreExecutionTeamLead)
                    {
                        objectivesTableRows.AddRange(new[] { component }
                            .Select(component => new ObjectivesReportTableRow
                            {
                                EngagementID = objectivesReportRequest.EngagementID,
                                ComponentExecutionID = (Guid)component.ComponentExecutionID,
                                LeadAASComponentOperationsID = (Guid)component.LeadAASComponentOperationsID,
                                StandardName = standardType.EnumToString<StandardTypeEnum>(),
                                ComponentID = (Guid)component.ID,
                                ComponentName = component.Name,
                                ComponentDescription = component.Description,
                                ComponentIsApplicable = component.IsApplicable,
                                ComponentNotApplicableTypeID = component.NotApplicableType,
                                ComponentNotApplicableType = component.NotApplicableType.EnumToString<NotApplicableTypeEnum>(),
                                ComponentNotApplicableRationale = component.NotApplicableRationale,

                                ComponentMetaData = new ComponentMetaData()
                                {
                                    Standard = standardType.EnumToString<StandardTypeEnum>(),
                                    Component = component.Name,
                                    Process = string.Empty,
                                    SubProcess = string.Empty,
                                    Objective = string.Empty,
                                    ObjectiveStatus = string.Empty,
                                    Risk = string.Empty,
                                    RiskLevel = string.Empty,
                                    Response = string.Empty,
                                    Test = string.Empty,
                                    TestStatus = string.Empty
                                },
                                ReportTemplateID = (int)ReportTemplateIDTypeEnum.ObjectivesReport_IsAssessmentLead
                            }).ToList());
                    }

                    var processFilteredByComponent = filteredComponentData.Processes.ToList();
                    // For each process, its risks are split and turned into rows, and then the
                    // donut row with the component's level counts is appended; a component with
                    // three processes therefore adds three donut rows with the same counts.
                    processFilteredByComponent.ForEach(process =>
                    {
                        // Splits the process's risks into in-scope or mitigated risks and the
                        // rest.
                        var (RiskAssessment, CombinedRiskResponse) = BuildRiskAssessmentReport(process.Risks);
                        var formattedCombinedRiskResponses = CombinedRiskResponse.Select(combinedRiskResponse => BuildCombinedRiskResponseReportTableRow(combinedRiskResponse)).ToList();

                        // Risk assessment rows carry the request's engagement, execution and
                        // back-testing values.
                        var formattedRiskAssessments = RiskAssessment.Select(riskAssessment => BuildRiskAssessmentReportTableRow(riskAssessment, objectivesReportRequest)).ToList();
                        var formattedCombinedResponses = CombinedRiskResponse.Select(combinedResponse => BuildCombinedRiskResponseReportTableRow(combinedResponse)).ToList();

                        // Reordered by DisplayOrder, highest first, before being handed to the
                        // donut row.
                        riskLevelBarGraphData = riskLevelBarGraphData.OrderByDescending(order => order.DisplayOrder).ToList();
                        objectivesTableRows.AddRange(formattedRiskAssessments);

                        objectivesTableRows.Add(BuildBarGraphDonotReportTableRow(riskLevelBarGraphData, objectivesReportRequest));
                        // TableData refers to the shared row list, so rows added later also appear
                        // in it; when no component has a process it is never assigned.
                        objectivesViewData.TableData = objectivesTableRows;
                        objectivesViewData.ComponentExecutionID = objectivesReportRequest.ComponentExecutionID;
                    });

                    // Replaced with new lists rather than cleared, so the donut rows already built
                    // keep their own segments.
                    riskLevelBarGraphData = new List<BarGraphSegment>();
                    totalRisks = new List<RiskData>();
                }
            }


            return objectivesViewData;
        }

        /// <summary>
        /// Builds the BarGraph in DonotGraph type report table row
        /// </summary>
        /// <param name="barGraphSegments">The BarGraph Segements</param>
        /// <param name="objectivesReportRequest">The objectives report request.</param>
        /// <returns>DonotGraphType report table row</returns>
        private ObjectivesReportTableRow BuildBarGraphDonotReportTableRow(List<BarGraphSegment> barGraphSegments, ObjectivesReportRequest objectivesReportRequest)
        {
            // The row holds the passed segment list itself, not a copy. Its label comes from the
            // string resource for risks by type, and its IDs and back-testing value come from the
            // request.
            var objectivesReportTableRow = new ObjectivesReportTableRow
            {
                Actions = new List<ActionLink>(),
                BarGraphSegments = barGraphSegments,
                BarGraphLabel = GetETBASResource(StringResourceKeyConstants.KEY_RISKS_BY_TYPE),
                BarGraphWarningValue = "",
                BarGraphConfidentialWarningValue = false,
                BarGraphIsNonInteractive = false,
                BarGraphStatisticValue = "0",
                EngagementID = objectivesReportRequest.EngagementID,
                ComponentExecutionID = objectivesReportRequest.ComponentExecutionID,
                LeadAASComponentOperationsID = objectivesReportRequest.LeadAASComponentOperationsID,
                IsMitigated = false,
                IsOverridden = false,
                IsRiskIdentifiedInPreviousEngagement = false,
                IsAssertionIdentified = false,
                ZOrderBackTesting = objectivesReportRequest.ZOrderBackTestingEnabled,
                BarGraphType = BarGraphTypeEnum.DonutChart
            };

            return objectivesReportTableRow;
        }

        /// <summary>
        /// Builds the risk assessment report.
        /// </summary>
        /// <param name="risks">The risks.</param>
        /// <returns>Risk Assessment</returns>
        private (List<RiskData> RiskAssessment, List<RiskData> CombinedRiskResponse) BuildRiskAssessmentReport(List<RiskData> risks)
        {
            var riskAssessment = new List<RiskData>();
            var combinedRiskResponse = new List<RiskData>();

            // A risk goes to the assessment list when it is mitigated or when IsInScope holds for
            // quadrant 0; every other risk goes to the combined-response list.
            risks.ForEach(risk =>
            {
                const int quadrant = 0;
                if (risk.Mitigated || quadrant.IsInScope())
                {
                    riskAssessment.Add(risk);
                }
                else
                {
                    combinedRiskResponse.Add(risk);
                }
            });

            // Significant risks come first; OrderByDescending is stable, so the input order is
            // kept within each group.
            riskAssessment = riskAssessment
                .OrderByDescending(risk => risk.IsSignificantRisk())
                .ToList();

            return (riskAssessment, combinedRiskResponse);
        }

        /// <summary>
        /// Builds the risk assessment report table row.
        /// </summary>
        /// <param name="risk">The risk.</param>
        /// <param name="objectivesReportRequest">The objectives report request.</param>
        /// <returns>Risk Assessment report table row</returns>
        private ObjectivesReportTableRow BuildRiskAssessmentReportTableRow(RiskData risk, ObjectivesReportRequest objectivesReportRequest)
        {
            // The primary columns come from the risk; the MarkedFor link is a fixed,
            // always-visible button with no target item or report.
            var objectivesReportTableRow = new ObjectivesReportTableRow
            {
                PrimaryTableRow = new PrimaryTableRowData
                {
                    ItemID = risk.ID,
                    Identifier = risk.ID.ToString(),
                    Title = risk.Title,
                    Description = risk.Description,
                    Mitigated = risk.Mitigated,
                    RiskLevel = risk.RiskLevel,
                    RiskLevelType = risk.RiskLevelType,
                    IsMitigated = risk.Mitigated,
                    IsOverridden = false
                },
                Actions = new List<ActionLink>(),
                MarkedFor = new MarkedFor
                {
                    ActionLinks = new ActionLink
                    {
                        ButtonDisplayStatus = new ButtonDisplayStatus { AlwaysVisible = true },
                        ButtonID = "markedForButton",
                        ButtonLabel = string.Empty,
                        ButtonTooltip = string.Empty,
                        ButtonType = EngagementButtonTypeEnum.ImportantLink,
                        ItemID = null,
                        ReportID = null,
                        MenuLinks = new List<MenuLink>()
                    },
                    IconName = "hand-o-right",
                    PrimaryText = "MarkedFor",
                    ToolTip = "MarkedFor",
                    Visible = true
                },
                EngagementID = objectivesReportRequest.EngagementID,
                ComponentExecutionID = objectivesReportRequest.ComponentExecutionID,
                LeadAASComponentOperationsID = objectivesReportRequest.LeadAASComponentOperationsID,
                IsRiskIdentifiedInPreviousEngagement = false,
                IsAssertionIdentified = false,
                ZOrderBackTesting = objectivesReportRequest.ZOrderBackTestingEnabled,
                ROWID = risk.ID,
                BarGraphType = BarGraphTypeEnum.Unknown
            };

            // A mitigated risk lists its responses in a secondary table, one row per view of each
            // response: view KeyDd A and response identifier R1 give "A - R1". A response with no
            // views adds no row.
            if (risk.Mitigated)
            {
                objectivesReportTableRow.SecondaryTableTitle = "Response";

                risk.Responses
                    .ForEach(response =>
                    {
                        response.Views.ForEach(view =>
                        {
                            var secondaryTableRow = new SecondaryTableRows
                            {
                                ItemID = response.ID,
                                Identifier = $"{view.KeyDd} - {response.Identifier}",
                                Title = response.Name,
                                Description = response.Description
                            };

                            objectivesReportTableRow.SecondaryTableRows.Add(secondaryTableRow);
                        });
                    });
            }
            else
            {
                // An unmitigated risk gets a bar graph header and the same response-per-view rows
                // in the tertiary table, whose identifier has no space after the dash, for example
                // "A -R1".
                objectivesReportTableRow.BarGraphLabel = "Response";
                objectivesReportTableRow.BarGraphType = BarGraphTypeEnum.BarGraph;
                objectivesReportTableRow.BarGraphStatisticValue = "0";
                objectivesReportTableRow.BarGraphWarningValue = string.Empty;

                objectivesReportTableRow.TertiarTableTitle = "Response";

                risk.Responses
                    .ForEach(response =>
                    {
                        response.Views.ForEach(view =>
                        {
                            var tertiarTableRow = new TertiaryTableRows
                            {
                                ItemID = response.ID,
                                Identifier = $"{view.KeyDd} -{response.Identifier}",
                                Title = response.Name,
                                Description = response.Description
                            };

                            objectivesReportTableRow.TertiaryTableRows.Add(tertiarTableRow);
                        });
                    });
            }

            return objectivesReportTableRow;
        }

        /// <summary>
        /// Builds the combined risk response report table row.
        /// </summary>
        /// <param name="risk">The risk.</param>
        /// <returns>Combined Risk Response reportTable row</returns>
        private ObjectivesReportTableRow BuildCombinedRiskResponseReportTableRow(RiskData risk)
        {
            // Like the risk assessment row, but with a bar graph header whose warning is "**" for
            // significant risks, a default ZOrderBackTesting object, and no request IDs.
            var objectivesReportTableRow = new ObjectivesReportTableRow
            {
                PrimaryTableRow = new PrimaryTableRowData
                {
                    ItemID = risk.ID,
                    Identifier = risk.ID.ToString(),
                    Title = risk.Title,
                    Description = risk.Description,
                    Mitigated = risk.Mitigated,
                    RiskLevel = risk.RiskLevel,
                    RiskLevelType = risk.RiskLevelType,
                    IsMitigated = risk.Mitigated,
                    IsOverridden = false
                },
                Actions = new List<ActionLink>(),
                MarkedFor = new MarkedFor
                {
                    ActionLinks = new ActionLink
                    {
                        ButtonDisplayStatus = new ButtonDisplayStatus { AlwaysVisible = true },
                        ButtonID = "markedForButton",
                        ButtonLabel = string.Empty,
                        ButtonTooltip = string.Empty,
                        ButtonType = EngagementButtonTypeEnum.ImportantLink,
                        ItemID = null,
                        ReportID = null,
                        MenuLinks = new List<MenuLink>()
                    },
                    IconName = "hand-o-right",
                    PrimaryText = "Marked For",
                    ToolTip = "Marked For",
                    Visible = true
                },
                BarGraphLabel = "Response",
                BarGraphType = BarGraphTypeEnum.BarGraph,
                BarGraphStatisticValue = "0",
                BarGraphWarningValue =
                    risk.SignificantRisk ? "**" : string.Empty,
                IsRiskIdentifiedInPreviousEngagement = false,
                IsAssertionIdentified = false,
                ZOrderBackTesting = new ZOrderBackTestingData(),
                ROWID = risk.ID
            };

            // One secondary row per response, using the response ID as its identifier; views are
            // not expanded here.
            risk.Responses
                .ForEach(response =>
                {
                    var secondaryTableRow = new SecondaryTableRows
                    {
                        ItemID = response.ID,
                        Identifier = response.ID.ToString(),
                        Title = response.Name,
                        Description = response.Description
                    };

                    objectivesReportTableRow.SecondaryTableRows.Add(secondaryTableRow);
                });

            return objectivesReportTableRow;
        }
    }
}
