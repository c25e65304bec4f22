/*
 * Builds the flat rows of the objectives report from in-memory entity lists that are joined
 * through link records, each carrying a SourceId and a TargetId. The rows and the risks and
 * responses they mention are then filtered into parsed collections. The Link methods fill each
 * entity's child lists first. AddComponentTableRows then walks component, objective, risk,
 * response, test and finding, appending one row per leaf and adding to running totals.
 * AddParsedTableRow gathers the kept rows, and AddParsedRisk and AddParsedResponse must run after
 * it, because they keep an entity only when some parsed row refers to its ID.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Domain.Report;
using System.Collections.Generic;
using System.Linq;

namespace GALBERIX.ISQM.Data
{
    public partial class ReportRepository : IReportRepository
    {
        private sealed partial class ObjectivesReportTableScope
        {
            /// <summary>
            /// Links point from the response (SourceId) to the test (TargetId). The join pairs
            /// every test with each link aimed at it, so a test reached by two links appears twice
            /// until Distinct drops the repeat.
            /// </summary>
            internal void LinkResponseTests(ResponseData response)
            {
                response.Tests = (from test in testData
                                  join relatedItem in relatedItems on test.ID equals relatedItem.TargetId
                                  select new { test, relatedItem })
                                  .Where(output => response.ID == output.relatedItem.SourceId)
                                  .Select(output => output.test).Distinct().ToList();
            }

            /// <summary>
            /// Processes and responses are link sources pointing at the risk, while objectives are
            /// link targets with the risk as source. The direction differs per kind, so each query
            /// must compare the risk's ID against the matching side of the link.
            /// </summary>
            internal void LinkRiskItems(RiskData risk)
            {
                risk.Processes = (from process in processData
                                  join relatedItem in relatedItems on process.ID equals relatedItem.SourceId
                                  select new { process, relatedItem })
                                  .Where(output => risk.ID == output.relatedItem.TargetId)
                                  .Select(output => output.process).Distinct().ToList();

                risk.Responses = (from response in responseData
                                  join relatedItem in relatedItems on response.ID equals relatedItem.SourceId
                                  select new { response, relatedItem })
                                  .Where(output => risk.ID == output.relatedItem.TargetId)
                                  .Select(output => output.response).Distinct().ToList();

                risk.Objectives = (from objective in objectiveData
                                   join relatedItem in relatedItems on objective.ID equals relatedItem.TargetId
                                   select new { objective, relatedItem })
                                   .Where(output => risk.ID == output.relatedItem.SourceId)
                                   .Select(output => output.objective).Distinct().ToList();

                // Components are reached indirectly: a component is kept when it is the source of
                // a link whose target is one of this risk's objectives or processes, so both lists
                // must be filled above first. Example: component C links to objective O and risk R
                // links to O, so C lands in R.Components.
                risk.Components = (from component in componentData
                                   join relatedItem in relatedItems on component.ID equals relatedItem.SourceId
                                   select new { component, relatedItem })
                                   .Where(output => risk.Objectives.Select(o => o.ID).Contains(output.relatedItem.TargetId) || risk.Processes.Select(p => p.ID).Contains(output.relatedItem.TargetId))
                                   .Select(output => output.component).Distinct().ToList();

                // Objectives serve only to find the components, so risk.Objectives is null once
                // this method returns.
                risk.Objectives = null;
            }

            /// <summary>
            /// The risk is the link source and the objective the target, the same direction
            /// LinkRiskItems uses for risk.Objectives.
            /// </summary>
            internal void LinkObjectiveRisks(ObjectiveData objective)
            {
                objective.Risks = (from risk in riskData
                                   join relatedItem in relatedItems on risk.ID equals relatedItem.SourceId
                                   select new { risk, relatedItem })
                                   .Where(output => objective.ID == output.relatedItem.TargetId)
                                   .Select(output => output.risk).Distinct().ToList();
            }

            /// <summary>
            /// Expects objective.Risks, risk.Responses, response.Tests and test.Findings to be
            /// filled already, since every level is read through Count() and foreach. tableRow is
            /// rebuilt at each depth and added only at the deepest level reached. Each finding gets
            /// its own row, while a test without findings, a response without tests, a risk without
            /// responses or an objective without risks yields one shorter row.
            /// </summary>
            internal void AddComponentTableRows(ComponentData component)
            {
                var componentRisks = new List<RiskData>();

                component.Objectives = (from objective in objectiveData
                                        join relatedItem in relatedItems on objective.ID equals relatedItem.TargetId
                                        select new { objective, relatedItem })
                                        .Where(output => component.ID == output.relatedItem.SourceId)
                                        .Select(output => output.objective).Distinct().ToList();

                var request = objectivesReportRequest;

                foreach (var objective in component.Objectives)
                {
                    // An empty ObjectiveIDs list means no objective filter; otherwise objectives
                    // whose ID is not listed are skipped.
                    if (!request.ObjectiveIDs.Count().IsZero() && request.ObjectiveIDs.All(id => !id.Equals(objective.ID)))
                        continue;

                    // When findings or deficiencies are requested, every level without children is
                    // skipped, so only paths that reach a finding produce rows. Example: objective
                    // O with risk R, response P and test T, where T has no findings, yields no row
                    // at all; without these flags it yields one test row.
                    if ((request.WithFindings || request.WithDeficiencies) && objective.Risks.Count().IsZero())
                        continue;

                    var tableRow = new ObjectivesReportTableRow { Objective = objective.Name, ObjectiveDescription = objective.Description, ObjectiveID = objective.ID };

                    foreach (var risk in objective.Risks)
                    {
                        // A risk skipped here is also left out of totalRisks and componentRisks
                        // below, so with the flags set it does not count toward the component
                        // totals.
                        if ((request.WithFindings || request.WithDeficiencies) && risk.Responses.Count().IsZero())
                            continue;

                        foreach (var response in risk.Responses)
                        {
                            // The response is counted before the test check, so it counts even
                            // when its row is then skipped for lacking tests; totalTests below is
                            // filled the same way.
                            totalResponses.Add(response);

                            if ((request.WithFindings || request.WithDeficiencies) && response.Tests.Count().IsZero())
                                continue;

                            tableRow = new ObjectivesReportTableRow
                            {
                                Objective = objective.Name,
                                ObjectiveDescription = objective.Description,
                                ObjectiveID = objective.ID,
                                Response = response.Name,
                                ResponseDescription = response.Description,
                                ResponseID = response.ID,
                                RiskID = risk.ID
                            };

                            foreach (var test in response.Tests)
                            {
                                totalTests.Add(test);

                                if ((request.WithFindings || request.WithDeficiencies) && test.Findings.Count().IsZero())
                                    continue;

                                tableRow = new ObjectivesReportTableRow
                                {
                                    Objective = objective.Name,
                                    ObjectiveDescription = objective.Description,
                                    ObjectiveID = objective.ID,
                                    Response = response.Name,
                                    ResponseDescription = response.Description,
                                    ResponseID = response.ID,
                                    Test = test.Name,
                                    TestDescription = test.Description,
                                    TestID = test.ID,
                                    TestStatus = test.Status.EnumToString().ToSentence(true),
                                    RiskID = risk.ID
                                };

                                foreach (var finding in test.Findings)
                                {
                                    totalFindings.Add(finding);

                                    tableRow = new ObjectivesReportTableRow
                                    {
                                        Objective = objective.Name,
                                        ObjectiveDescription = objective.Description,
                                        ObjectiveID = objective.ID,
                                        Response = response.Name,
                                        ResponseDescription = response.Description,
                                        ResponseID = response.ID,
                                        Test = test.Name,
                                        TestDescription = test.Description,
                                        TestID = test.ID,
                                        TestStatus = test.Status.EnumToString().ToSentence(false),
                                        Finding = finding.Name,
                                        FindingDescription = finding.Description,
                                        FindingID = finding.ID,
                                        RiskID = risk.ID
                                    };

                                    // One row per finding; the test-level row built above is
                                    // replaced and is not added on its own.
                                    objectivesReportData.Add(tableRow);
                                }

                                // Only reachable with a finding-less test when the filter flags
                                // are off, since flagged runs skip such tests earlier; the
                                // test-level row then stands as the leaf.
                                if (test.Findings.Count().IsZero())
                                    objectivesReportData.Add(tableRow);
                            }

                            // The same leaf rule one level up: the response-level row is added
                            // when the response has no tests.
                            if (response.Tests.Count().IsZero())
                                objectivesReportData.Add(tableRow);
                        }

                        // With no responses, a row for the risk itself is added in place of
                        // response rows.
                        if (risk.Responses.Count().IsZero())
                            objectivesReportData.Add(new ObjectivesReportTableRow { Objective = objective.Name, ObjectiveDescription = objective.Description, ObjectiveID = objective.ID, RiskID = risk.ID });

                        // totalRisks is shared across components and keyed by ID; componentRisks
                        // counts each risk once for every component that reaches it.
                        if (totalRisks.Count.IsZero() || !totalRisks.Any(data => data.ID.Equals(risk.ID)))
                            totalRisks.Add(risk);

                        // Example: objectives O1 with risks R1 and R2, and O2 with R1 again, leave
                        // two entries in componentRisks, not three.
                        if (!componentRisks.Count.IsZero() && componentRisks.Any(data => data.ID.Equals(risk.ID)))
                            continue;

                        componentRisks.Add(risk);
                    }

                    // Here tableRow is still the objective-only row built above, since the risk
                    // loop had nothing to iterate.
                    if (objective.Risks.Count().IsZero())
                        objectivesReportData.Add(tableRow);
                }

                // Only components with at least one risk get an entry.
                if (componentRisks.Count > 0)
                    componentsWithRisks.Add(component.Name, componentRisks.Count);
            }

            /// <summary>
            /// With the filter flags set, rows without a FindingID are dropped. A row is also
            /// dropped when IsIdenticalTo matches one already kept, so the parsed list holds no
            /// repeats by that comparison and keeps first-seen order.
            /// </summary>
            internal void AddParsedTableRow(ObjectivesReportTableRow tableRow)
            {
                if ((objectivesReportRequest.WithDeficiencies || objectivesReportRequest.WithFindings) && tableRow.FindingID.IsNull())
                    return;

                if (parsedObjectivesReportData.Any(parsedTableRow => parsedTableRow.IsIdenticalTo(tableRow, null)))
                    return;

                parsedObjectivesReportData.Add(tableRow);
            }

            /// <summary>
            /// A risk is kept once per ID, and only when at least one parsed row carries its
            /// RiskID. This must run after the parsed rows are gathered; called on an empty parsed
            /// list, it keeps nothing.
            /// </summary>
            internal void AddParsedRisk(RiskData data)
            {
                if (!parsedTotalRisks.Count.IsZero() && parsedTotalRisks.Any(parsedData => parsedData.ID.Equals(data.ID)))
                    return;

                var riskTableRows = parsedObjectivesReportData.Where(tableRow => tableRow.RiskID.Equals(data.ID)).ToList();

                if (riskTableRows.Count.IsZero())
                    return;

                parsedTotalRisks.Add(data);
            }

            /// <summary>
            /// The same rule as AddParsedRisk, matching parsed rows by ResponseID.
            /// </summary>
            internal void AddParsedResponse(ResponseData data)
            {
                if (!parsedTotalResponses.Count.IsZero() && parsedTotalResponses.Any(x => x.ID.Equals(data.ID)))
                    return;

                var responseTableRows = parsedObjectivesReportData.Where(tableRow => tableRow.ResponseID.Equals(data.ID)).ToList();

                if (responseTableRows.Count.IsZero())
                    return;

                parsedTotalResponses.Add(data);
            }
        }
    }
}
