/*
 * Builds a nested read-only tree for one evaluation period, with components at the top and
 * processes, objectives, requirements and findings under each, then risks, responses and tests
 * below those. GetHierarchy loads every relationship row for the period into memory once, then
 * loads the non-deleted components. It walks each component, filtering the in-memory rows by
 * parent ID and child type to fill each level's child lists. Children at every level are sorted by
 * name, while components are sorted by their number at the end.
 */
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Read;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public class HierarchyRepository : IHierarchyRepository
    {
        /// <summary>
        /// Used only to create a fresh context inside each call, so the repository keeps no
        /// database context between calls.
        /// </summary>
        private readonly IConnectionStringService _connectionStringService;

        public HierarchyRepository(IConnectionStringService connectionStringService)
        {
            _connectionStringService = connectionStringService;
        }

        /// <summary>
        /// If the period has no non-deleted components, the result holds an empty Components
        /// sequence rather than null. Both queries run synchronously through ToList, so the only
        /// awaited work is disposing the context.
        /// </summary>
        public async Task<ReadHierarchy> GetHierarchy(Guid evaluationPeriodID)
        {
            // Every row is materialized with ToList before this context is disposed at the end of
            // the method, so the returned tree never touches the database.
            await using var _context = new ApplicationContext(_connectionStringService);

            // Materialized once so that each lookup below filters this list in memory instead of
            // querying per node. Each lookup scans the whole list, so the work grows with the
            // number of nodes times the number of rows.
            var dtoResult = _context.ReadItemRelationships.Where(r => r.EvaluationPeriodId == evaluationPeriodID).ToList();

            // Soft-deleted components are excluded here, and their relationship rows are never
            // reached because the walk starts only from these components. Ordinal takes the
            // component Number and is used only for the final sort.
            var componentResult = _context.Components.Where(c => c.EvaluationPeriodId == evaluationPeriodID && c.IsDeleted == false).Select(c => new ReadHierarchyComponent
            {
                ID = c.Id,
                Name = c.Name,
                Description = c.Description,
                Type = "Component",
                Ordinal = c.Number
            }).ToList();

            componentResult.ForEach(component =>
            {
                // Selects rows whose parent is this component and whose child type is Process,
                // ordered by ChildName. Ordinal is copied onto the node but plays no part in this
                // ordering.
                var processResults = dtoResult.Where(r => r.ParentId == component.ID && r.ChildType == ItemType.Process).OrderBy(r => r.ChildName).Select(r => new ReadHierarchyProcess
                {
                    ID = r.ChildId,
                    Name = r.ChildName,
                    Description = r.ChildDescription,
                    Type = r.ChildType,
                    Ordinal = r.Ordinal
                }).ToList();

                processResults.ForEach(process =>
                {
                    // Each Select builds new node objects. A risk linked under both a process and
                    // an objective therefore appears twice, each copy with its own Responses and
                    // Tests lists.
                    var riskResults = dtoResult.Where(r => r.ParentId == process.ID && r.ChildType == ItemType.Risk).OrderBy(r => r.ChildName).Select(r => new ReadHierarchyRisk
                    {
                        ID = r.ChildId,
                        Name = r.ChildName,
                        Description = r.ChildDescription,
                        Type = r.ChildType,
                        Ordinal = r.Ordinal
                    }).ToList();

                    riskResults.ForEach(risk =>
                    {
                        var responseResults = dtoResult.Where(r => r.ParentId == risk.ID && r.ChildType == ItemType.Response).OrderBy(r => r.ChildName).Select(r => new ReadHierarchyResponse
                        {
                            ID = r.ChildId,
                            Name = r.ChildName,
                            Description = r.ChildDescription,
                            Type = r.ChildType,
                            Ordinal = r.Ordinal
                        }).ToList();

                        responseResults.ForEach(response =>
                        {
                            var testResults = dtoResult.Where(r => r.ParentId == response.ID && r.ChildType == ItemType.Test).OrderBy(r => r.ChildName).Select(r => new ReadHierarchyTest
                            {
                                ID = r.ChildId,
                                Name = r.ChildName,
                                Description = r.ChildDescription,
                                Type = r.ChildType,
                                Ordinal = r.Ordinal
                            }).ToList();

                            // Nodes with no matching rows get an empty list, not null.
                            response.Tests = testResults;
                        });

                        risk.Responses = responseResults;
                    });

                    process.Risks = riskResults;
                });

                component.Processes = processResults;

                // The objective branch repeats the process branch's four levels: objective, then
                // risk, response and test.
                var objectiveResults = dtoResult.Where(r => r.ParentId == component.ID && r.ChildType == ItemType.Objective).OrderBy(r => r.ChildName).Select(r => new ReadHierarchyObjective
                {
                    ID = r.ChildId,
                    Name = r.ChildName,
                    Description = r.ChildDescription,
                    Type = r.ChildType,
                    Ordinal = r.Ordinal
                }).ToList();

                objectiveResults.ForEach(objective =>
                {
                    var riskResults = dtoResult.Where(r => r.ParentId == objective.ID && r.ChildType == ItemType.Risk).OrderBy(r => r.ChildName).Select(r => new ReadHierarchyRisk
                    {
                        ID = r.ChildId,
                        Name = r.ChildName,
                        Description = r.ChildDescription,
                        Type = r.ChildType,
                        Ordinal = r.Ordinal
                    }).ToList();

                    riskResults.ForEach(risk =>
                    {
                        var responseResults = dtoResult.Where(r => r.ParentId == risk.ID && r.ChildType == ItemType.Response).OrderBy(r => r.ChildName).Select(r => new ReadHierarchyResponse
                        {
                            ID = r.ChildId,
                            Name = r.ChildName,
                            Description = r.ChildDescription,
                            Type = r.ChildType,
                            Ordinal = r.Ordinal
                        }).ToList();

                        responseResults.ForEach(response =>
                        {
                            var testResults = dtoResult.Where(r => r.ParentId == response.ID && r.ChildType == ItemType.Test).OrderBy(r => r.ChildName).Select(r => new ReadHierarchyTest
                            {
                                ID = r.ChildId,
                                Name = r.ChildName,
                                Description = r.ChildDescription,
                                Type = r.ChildType,
                                Ordinal = r.Ordinal
                            }).ToList();

                            response.Tests = testResults;
                        });

                        risk.Responses = responseResults;
                    });

                    objective.Risks = riskResults;
                });

                component.Objectives = objectiveResults;

                // Requirements skip the risk level. Responses are looked up with the requirement's
                // own ID as their parent.
                var requirementResults = dtoResult.Where(r => r.ParentId == component.ID && r.ChildType == ItemType.Requirement).OrderBy(r => r.ChildName).Select(r => new ReadHierarchyRequirement
                {
                    ID = r.ChildId,
                    Name = r.ChildName,
                    Description = r.ChildDescription,
                    Type = r.ChildType,
                    Ordinal = r.Ordinal
                }).ToList();

                requirementResults.ForEach(requirement =>
                {
                    // A response row is found only when its ParentId equals the node being
                    // visited. A Test row whose parent is a risk or requirement is never placed,
                    // because tests are looked up only under responses.
                    var responseResults = dtoResult.Where(r => r.ParentId == requirement.ID && r.ChildType == ItemType.Response).OrderBy(r => r.ChildName).Select(r => new ReadHierarchyResponse
                    {
                        ID = r.ChildId,
                        Name = r.ChildName,
                        Description = r.ChildDescription,
                        Type = r.ChildType,
                        Ordinal = r.Ordinal
                    }).ToList();

                    responseResults.ForEach(response =>
                    {
                        var testResults = dtoResult.Where(r => r.ParentId == response.ID && r.ChildType == ItemType.Test).OrderBy(r => r.ChildName).Select(r => new ReadHierarchyTest
                        {
                            ID = r.ChildId,
                            Name = r.ChildName,
                            Description = r.ChildDescription,
                            Type = r.ChildType,
                            Ordinal = r.Ordinal
                        }).ToList();

                        response.Tests = testResults;
                    });

                    requirement.Responses = responseResults;
                });

                component.Requirements = requirementResults;

                // Findings are leaves. No children are looked up for them, so rows whose parent is
                // a finding are left out of the tree.
                var findingResults = dtoResult.Where(r => r.ParentId == component.ID && r.ChildType == ItemType.Finding).OrderBy(r => r.ChildName).Select(r => new ReadHierarchyFinding
                {
                    ID = r.ChildId,
                    Name = r.ChildName,
                    Description = r.ChildDescription,
                    Type = r.ChildType,
                    Ordinal = r.Ordinal
                }).ToList();

                component.Findings = findingResults;
            });

            // OrderBy is deferred, so the sort by Ordinal runs when the caller enumerates
            // Components. For example, components numbered 3, 1 and 2 come out as 1, 2, 3.
            var result = new ReadHierarchy
            {
                Components = componentResult?.OrderBy(c => c.Ordinal) ?? Enumerable.Empty<ReadHierarchyComponent>()
            };

            return result;
        }

        /// <summary>
        /// These strings are compared with == against ChildType on in-memory rows, so matching is
        /// exact and case-sensitive. A row whose ChildType is "risk" or any value not listed here
        /// is never attached anywhere.
        /// </summary>
        private static class ItemType
        {
            public const string Component = "Component";
            public const string Objective = "Objective";
            public const string Process = "Process";
            public const string Requirement = "Requirement";
            public const string Risk = "Risk";
            public const string Response = "Response";
            public const string Test = "Test";
            public const string Finding = "Finding";
        }
    }
}
