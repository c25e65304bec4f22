/*
 * Builds a flat, text-valued export of one evaluation period. ExportEvaluationPeriod opens one
 * context and loads into memory the period's non-deleted components, objectives, processes,
 * requirements, risks, responses, tests and findings, together with the lookup tables they refer
 * to. It maps these rows to export types and, for each requested type, fills in owners, related
 * names, lookups, dates and audit users through in-memory joins. Related names are drawn from all
 * eight mapped lists, whether or not those types were requested. The five gap exports call it for
 * one type, keep the items whose related-name column for another type is empty, and trim the
 * relationship rows through KeepItemRelationshipsOf.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain.Export;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public partial class EvaluationPeriodRepository : IEvaluationPeriodRepository
    {
        /// <summary>
        /// Returns the mapped period with one sorted export sequence for each requested type, plus
        /// relationship rows for the requested items. Sequences of types not in itemsToExport are
        /// not assigned here. Database reads happen at the start and at the top of each type's
        /// section; the per-item work is LINQ to Objects over those lists, so cost grows with items
        /// times loaded rows. itemsToExport is tested with Contains many times, so a materialized
        /// collection avoids re-enumerating it.
        /// </summary>
        public async Task<ExportEvaluationPeriod> ExportEvaluationPeriod(Guid evaluationPeriodID, IEnumerable<Domain.ItemTypeEnum> itemsToExport)
        {
            // The context lives only for this call. Every query below, including the two joins
            // that enumerate db.ApplicationPermissions directly, must run before the block ends.
            await using (ApplicationContext db = new ApplicationContext(this._connectionStringService))
            {
                // Lookup tables are loaded once because the per-item joins below scan them
                // repeatedly. Permissions and citations are taken whole, but standards drop
                // soft-deleted rows, so a citation whose standard is deleted disappears from
                // StandardCitations.
                var existingPermissions = db.ApplicationPermissions.ToList();
                var existingStandards = db.Standards.Where(standard => !standard.IsDeleted).ToList();
                var existingCitations = db.Citations.ToList();

                // FindAsync finds the period by primary key; the mapper turns it into the export
                // root that the sections below fill in and that is finally returned.
                var dtoEvaluationPeriod = await db.EvaluationPeriods.FindAsync(evaluationPeriodID);
                var exportEvaluationPeriod = this._mapper.Map<Domain.Export.ExportEvaluationPeriod>(dtoEvaluationPeriod);

                // Relationship rows from every period are loaded. They are narrowed only by the
                // joins with this period's item lists, so a row whose ends lie in another period
                // never adds a name or an export relationship.
                var dtoItemRelationships = db.ItemRelationships.ToList();

                // Collects the relationship rows built by the loop after all item sections.
                var exportItemRelationships = new List<Domain.Export.ExportItemRelationship>();

                // Each type is loaded as the period's non-deleted rows and mapped before any
                // section runs, whichever types were requested, because each section reads the
                // other types' lists for its related names. The sections then write into the
                // mapped objects in place, so they rely on each mapped sequence yielding the same
                // objects every time it is enumerated.
                List<Component> dtoComponents = db.Components.Where(component => !component.IsDeleted && component.EvaluationPeriodId == evaluationPeriodID).ToList();
                // When no rows are found, a new empty list is used instead of a mapped one, and
                // the loops and joins below see no items.
                IEnumerable<ExportComponent> exportComponents = dtoComponents.Count.IsZero() ? new List<ExportComponent>() : this._mapper.Map<IEnumerable<ExportComponent>>(dtoComponents);

                List<Objective> dtoObjectives = db.Objectives.Where(objective => !objective.IsDeleted && objective.EvaluationPeriodId == evaluationPeriodID).ToList();
                IEnumerable<ExportObjective> exportObjectives = dtoObjectives.Count.IsZero() ? new List<ExportObjective>() : this._mapper.Map<IEnumerable<ExportObjective>>(dtoObjectives);

                List<Process> dtoProcesses = db.Processes.Where(process => !process.IsDeleted && process.EvaluationPeriodId == evaluationPeriodID).ToList();
                // Processes are needed even when Process is not requested: components list them as
                // targets, and risks list them as sources in their component-activity column.
                IEnumerable<ExportProcess> exportProcesses = this._mapper.Map<IEnumerable<ExportProcess>>(dtoProcesses);

                List<Requirement> dtoRequirements = db.Requirements.Where(requirement => !requirement.IsDeleted && requirement.EvaluationPeriodId == evaluationPeriodID).ToList();
                // Requirements are the target end of component and response relationships and the
                // source end of none shown here.
                IEnumerable<ExportRequirement> exportRequirements = dtoRequirements.Count.IsZero() ? new List<ExportRequirement>() : this._mapper.Map<IEnumerable<ExportRequirement>>(dtoRequirements);

                List<Risk> dtoRisks = db.Risks.Where(risk => !risk.IsDeleted && risk.EvaluationPeriodId == evaluationPeriodID).ToList();
                // Risks feed the objective, process, response and finding columns. They are the
                // source toward objectives and the target from processes, responses and findings.
                IEnumerable<ExportRisk> exportRisks = dtoRisks.Count.IsZero() ? new List<ExportRisk>() : this._mapper.Map<IEnumerable<ExportRisk>>(dtoRisks);

                List<Response> dtoResponses = db.Responses.Where(response => !response.IsDeleted && response.EvaluationPeriodId == evaluationPeriodID).ToList();
                // Responses are the source end of their links with requirements, risks and tests,
                // and the target end of links from findings.
                IEnumerable<ExportResponse> exportResponses = dtoResponses.Count.IsZero() ? new List<ExportResponse>() : this._mapper.Map<IEnumerable<ExportResponse>>(dtoResponses);

                List<Test> dtoTests = db.Tests.Where(test => !test.IsDeleted && test.EvaluationPeriodId == evaluationPeriodID).ToList();
                // Tests are the target end of links from responses and from findings.
                IEnumerable<ExportTest> exportTests = dtoTests.Count.IsZero() ? new List<ExportTest>() : this._mapper.Map<IEnumerable<ExportTest>>(dtoTests);

                List<Finding> dtoFindings = db.Findings.Where(finding => !finding.IsDeleted && finding.EvaluationPeriodId == evaluationPeriodID).ToList();
                // Findings are always the source end of their relationships, so every other type
                // finds its finding names by joining on SourceId.
                IEnumerable<ExportFinding> exportFindings = dtoFindings.Count.IsZero() ? new List<ExportFinding>() : this._mapper.Map<IEnumerable<ExportFinding>>(dtoFindings);

                // Components list the owners from ComponentOwners, the objectives, processes and
                // requirements they point at as source, and the findings that point at them.
                if (itemsToExport.Contains(Domain.ItemTypeEnum.Component))
                {
                    // All component-owner links are loaded, not only this period's; the join below
                    // keeps the links whose ComponentId equals the current item's ID.
                    var dtoComponentOwners = db.ComponentOwners.ToList();

                    foreach (var exportComponent in exportComponents)
                    {
                        // Owners are joined to permission rows by UserId, so an owner without a
                        // permission row is dropped and one with several rows appears once per
                        // row. Sorting is by email, then by IsPrimary with false first, which only
                        // matters for two entries with the same email.
                        var owners = dtoComponentOwners
                            .Join(existingPermissions,
                            componentOwner => componentOwner.UserId,
                            applicationPermission => applicationPermission.UserId,
                            (componentOwner, applicationPermission)
                                => new
                                {
                                    componentOwner,
                                    applicationPermission
                                })
                            .Where(x => x.componentOwner.ComponentId == exportComponent.ID)
                            .Select(output => new Domain.Owner
                            {
                                IsPrimary = output.componentOwner.IsPrimary,
                                Email = output.applicationPermission.Email
                            })
                            .OrderBy(owner => owner.Email)
                            .ThenBy(owner => owner.IsPrimary)
                            .ToList();

                        // The ToList above matters: the star is written onto the listed Owner
                        // objects, and re-running the query would build new objects without it.
                        // The star is added after sorting, so primary owners keep their
                        // alphabetical place. Emails ann (primary) and bob give "*ann; bob".
                        foreach (Domain.Owner owner in owners.Where(owner => owner.IsPrimary))
                            owner.Email = $"*{owner.Email}";

                        // Only emails are exported; primary status survives only as the leading
                        // star.
                        exportComponent.Owners = owners.Select(owner => owner.Email).ToSeparatedValues("; ");

                        // Relationship rows have a direction. Here the component is SourceId and
                        // the objective TargetId, so an objective linked the other way round is
                        // not listed. Each matching row adds a name, so two rows between the same
                        // pair list the name twice.
                        exportComponent.RelatedObjectiveNames = exportObjectives
                            .Join(dtoItemRelationships,
                                    objective => objective.ID,
                                    itemRelationship => itemRelationship.TargetId,
                                    (objective, itemRelationship) =>
                                    new
                                    {
                                        objective,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.SourceId == exportComponent.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.objective.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                        // Processes that the component points at as source, matched the same way
                        // as the objectives, are written to the component-activity column.
                        exportComponent.RelatedComponentActivityNames = exportProcesses
                            .Join(dtoItemRelationships,
                                    process => process.ID,
                                    itemRelationship => itemRelationship.TargetId,
                                    (exportProcess, itemRelationship) =>
                                    new
                                    {
                                        exportProcess,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.SourceId == exportComponent.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.exportProcess.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                        // Requirements that the component points at as source.
                        exportComponent.RelatedRequirementNames = exportRequirements
                            .Join(dtoItemRelationships,
                                    requirement => requirement.ID,
                                    itemRelationship => itemRelationship.TargetId,
                                    (requirement, itemRelationship) =>
                                    new
                                    {
                                        requirement,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.SourceId == exportComponent.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.requirement.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                        // Findings are matched the other way round: the finding is SourceId and
                        // the component is TargetId.
                        exportComponent.RelatedFindingNames = exportFindings
                            .Join(dtoItemRelationships,
                                    finding => finding.ID,
                                    itemRelationship => itemRelationship.SourceId,
                                    (finding, itemRelationship) =>
                                    new
                                    {
                                        finding,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.TargetId == exportComponent.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.finding.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                        // The mapped item is matched back to its loaded row by Id to reach the
                        // audit user IDs. A match always exists because exportComponents was
                        // mapped from this list.
                        var relatedDtoComponent = dtoComponents.First(component => component.Id == exportComponent.ID);

                        // Audit columns show display names. First throws InvalidOperationException
                        // when the user has no permission row, and that ends the whole export.
                        exportComponent.CreatedBy = existingPermissions.First(x => x.UserId == relatedDtoComponent.CreatedById).DisplayName;

                        exportComponent.LastModifiedBy = existingPermissions.First(x => x.UserId == relatedDtoComponent.LastModifiedById).DisplayName;

                        // The detail-page link is built by SetLinkToDetailPage from the item type
                        // and ID.
                        exportComponent.LinkToItemDetailPage = this.SetLinkToDetailPage(Domain.ItemTypeEnum.Component, exportComponent.ID);
                    }

                    // Components are the only type ordered by Number. OrderBy is deferred, so the
                    // sort runs when the caller enumerates ExportComponents.
                    exportEvaluationPeriod.ExportComponents = exportComponents.OrderBy(exportComponent => exportComponent.Number);
                }

                // Objectives list their owners, a StandardCitations column, the risks and findings
                // that point at them, and their first owning component.
                if (itemsToExport.Contains(Domain.ItemTypeEnum.Objective))
                {
                    // Owner, standard and citation links are loaded whole, once for the section,
                    // and filtered for each objective by ObjectiveId.
                    var dtoObjectiveOwners = db.ObjectiveOwners.ToList();

                    var dtoObjectiveStandards = db.ObjectiveStandards.ToList();

                    var dtoObjectiveCitations = db.ObjectiveCitations.ToList();

                    foreach (var exportObjective in exportObjectives)
                    {
                        // Same owner join and format as for components, keyed by ObjectiveId.
                        var owners = dtoObjectiveOwners
                            .Join(existingPermissions,
                            objectiveOwner => objectiveOwner.UserId,
                            applicationPermission => applicationPermission.UserId,
                            (objectiveOwner, applicationPermission)
                                => new
                                {
                                    objectiveOwner,
                                    applicationPermission
                                })
                            .Where(x => x.objectiveOwner.ObjectiveId == exportObjective.ID)
                            .Select(output => new Domain.Owner
                            {
                                IsPrimary = output.objectiveOwner.IsPrimary,
                                Email = output.applicationPermission.Email
                            })
                            .OrderBy(owner => owner.Email)
                            .ThenBy(owner => owner.IsPrimary)
                            .ToList();

                        foreach (Domain.Owner owner in owners.Where(owner => owner.IsPrimary))
                            owner.Email = $"*{owner.Email}";

                        // The joined owners appear in the same email order as the list, with
                        // primary owners starred.
                        exportObjective.Owners = owners.Select(owner => owner.Email).ToSeparatedValues("; ");

                        var relatedDtoStandards = dtoObjectiveStandards.Where(objectiveStandard => objectiveStandard.ObjectiveId == exportObjective.ID).ToList();

                        List<Domain.Standard> dtoStandards = relatedDtoStandards.Select(objectiveStandard => new Domain.Standard
                        {
                        })
                        .ToList();

                        // The objective's citation links are selected first, so the two joins
                        // below run over only a few rows.
                        var relatedDtoCitations = dtoObjectiveCitations.Where(objectiveCitation => objectiveCitation.ObjectiveId == exportObjective.ID).ToList();

                        // Each link is joined to its citation and then to that citation's
                        // standard, giving "StandardName:CitationName"; standard S1 with citation
                        // C2 gives "S1:C2". A link whose citation is missing, or whose standard is
                        // deleted and so absent from existingStandards, yields nothing.
                        List<Domain.Citation> dtoCitations = relatedDtoCitations
                        .Join(existingCitations, objectiveCitation => objectiveCitation.CitationId, citation => citation.Id, (objectiveCitation, citation) => citation)
                        .Join(existingStandards, citation => citation.StandardId, standard => standard.Id, (citation, standard) => new Domain.Citation
                        {
                            StandardOrder = $"{standard.Name}:{citation.Name}"
                        })
                        .ToList();
                        // Set list of citation Standard values as string[]
                        List<string> standardCitations = dtoCitations.Select(citation => $"{citation.StandardOrder}").ToList();

                        // Create list of Standard Citation strings
                        dtoStandards.ForEach(standard =>
                        {
                            if (standardCitations.Contains(standard.Name))
                                standard.Citations.Add("x");
                        });

                        // The column joins these strings in link order, for example "S1:C2;
                        // S1:C4", and is built only from the citation joins.
                        exportObjective.StandardCitations = standardCitations.ToSeparatedValues("; ");

                        // Risks are the source end and the objective is the target.
                        // ExportObjectivesWithoutRisks keeps the objectives for which this comes
                        // out empty.
                        exportObjective.RelatedRiskNames = exportRisks
                        .Join(dtoItemRelationships,
                                risk => risk.ID,
                                itemRelationship => itemRelationship.SourceId,
                                (risk, itemRelationship) =>
                                new
                                {
                                    risk,
                                    itemRelationship
                                })
                        .Where(x => x.itemRelationship.TargetId == exportObjective.ID)
                        .Select(output => new Domain.RelatedItem
                        {
                            Name = output.risk.Name
                        })
                        .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                        // Findings that point at the objective as source.
                        exportObjective.RelatedFindingNames = exportFindings
                        .Join(dtoItemRelationships,
                                finding => finding.ID,
                                itemRelationship => itemRelationship.SourceId,
                                (finding, itemRelationship) =>
                                new
                                {
                                    finding,
                                    itemRelationship
                                })
                        .Where(x => x.itemRelationship.TargetId == exportObjective.ID)
                        .Select(output => new Domain.RelatedItem
                        {
                            Name = output.finding.Name
                        })
                        .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                        // The owning component is the source of a row that targets the objective.
                        // Only the first match is kept, in the order the component rows were
                        // loaded, so an objective linked from two components shows one name and an
                        // objective with none gets null. This join reads the loaded component rows
                        // rather than the mapped list.
                        exportObjective.ComponentName = dtoComponents
                        .Join(dtoItemRelationships,
                                component => component.Id,
                                itemRelationship => itemRelationship.SourceId,
                                (component, itemRelationship) =>
                                new
                                {
                                    component,
                                    itemRelationship
                                })
                        .Where(x => x.itemRelationship.TargetId == exportObjective.ID)
                        .Select(output => new Domain.RelatedItem
                        {
                            Name = output.component.Name
                        })
                        .FirstOrDefault()?.Name;

                        // The loaded objective row supplies the audit user IDs. As with
                        // components, First throws when a user has no permission row.
                        var relatedDtoObjective = dtoObjectives.First(objective => objective.Id == exportObjective.ID);
                        exportObjective.CreatedBy = existingPermissions.First(x => x.UserId == relatedDtoObjective.CreatedById).DisplayName;

                        exportObjective.LastModifiedBy = existingPermissions.First(x => x.UserId == relatedDtoObjective.LastModifiedById).DisplayName;

                        exportObjective.LinkToItemDetailPage = this.SetLinkToDetailPage(Domain.ItemTypeEnum.Objective, exportObjective.ID);
                    }
                    // The sort uses the number after the last hyphen of Identifier, so "OBJ-2"
                    // comes before "OBJ-10", the reverse of a text sort. An identifier without a
                    // hyphen is passed to ToInt32 whole.
                    exportEvaluationPeriod.ExportObjectives = exportObjectives.OrderBy(exportObjective => exportObjective.Identifier.Split('-').Last().ToInt32());
                }

                // Processes list their owners, the risks they point at and their owning component.
                if (itemsToExport.Contains(Domain.ItemTypeEnum.Process))
                {
                    // Process-owner links are loaded whole once and filtered for each process by
                    // ProcessId.
                    var dtoProcessOwners = db.ProcessOwners.ToList();

                    foreach (var exportProcess in exportProcesses)
                    {
                        // Same owner join and format as for components, keyed by ProcessId.
                        var owners = dtoProcessOwners
                            .Join(existingPermissions,
                            processOwner => processOwner.UserId,
                            applicationPermission => applicationPermission.UserId,
                            (processOwner, applicationPermission)
                                => new
                                {
                                    processOwner,
                                    applicationPermission
                                })
                            .Where(x => x.processOwner.ProcessId == exportProcess.ID)
                            .Select(output => new Domain.Owner
                            {
                                IsPrimary = output.processOwner.IsPrimary,
                                Email = output.applicationPermission.Email
                            })
                            .OrderBy(owner => owner.Email)
                            .ThenBy(owner => owner.IsPrimary)
                            .ToList();

                        foreach (Domain.Owner owner in owners.Where(owner => owner.IsPrimary))
                            owner.Email = $"*{owner.Email}";

                        exportProcess.Owners = owners.Select(owner => owner.Email).ToSeparatedValues("; ");

                        // The process is the source and the risk the target. The risk section
                        // reads the same rows from the risk's side into ComponentActivityName.
                        exportProcess.RelatedRiskNames = exportRisks
                        .Join(dtoItemRelationships,
                                risk => risk.ID,
                                itemRelationship => itemRelationship.TargetId,
                                (risk, itemRelationship) =>
                                new
                                {
                                    risk,
                                    itemRelationship
                                })
                        .Where(x => x.itemRelationship.SourceId == exportProcess.ID)
                        .Select(output => new Domain.RelatedItem
                        {
                            Name = output.risk.Name
                        })
                        .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                        // The owning component is the source of a row that targets the process.
                        // Only the first match is kept, and the result is null when there is none.
                        // This join reads the mapped component list.
                        exportProcess.ComponentName = exportComponents
                        .Join(dtoItemRelationships,
                                component => component.ID,
                                itemRelationship => itemRelationship.SourceId,
                                (component, itemRelationship) =>
                                new
                                {
                                    component,
                                    itemRelationship
                                })
                        .Where(x => x.itemRelationship.TargetId == exportProcess.ID)
                        .Select(output => new Domain.RelatedItem
                        {
                            Name = output.component.Name
                        })
                        .FirstOrDefault()?.Name;

                        // The loaded process row supplies the creator and last modifier IDs.
                        var relatedDtoProcess = dtoProcesses.First(process => process.Id == exportProcess.ID);

                        exportProcess.CreatedBy = existingPermissions.First(x => x.UserId == relatedDtoProcess.CreatedById).DisplayName;

                        exportProcess.LastModifiedBy = existingPermissions.First(x => x.UserId == relatedDtoProcess.LastModifiedById).DisplayName;

                        exportProcess.LinkToItemDetailPage = this.SetLinkToDetailPage(Domain.ItemTypeEnum.Process, exportProcess.ID);
                    }
                    // Same numeric-suffix ordering as for objectives.
                    exportEvaluationPeriod.ExportProcesses = exportProcesses.OrderBy(exportProcess => exportProcess.Identifier.Split('-').Last().ToInt32());
                }

                // Requirements follow the objective layout, with responses in place of risks and
                // no findings column.
                if (itemsToExport.Contains(Domain.ItemTypeEnum.Requirement))
                {
                    // Owner, standard and citation links are loaded whole once and filtered for
                    // each requirement by RequirementId.
                    var dtoRequirementOwners = db.RequirementOwners.ToList();

                    var dtoRequirementStandards = db.RequirementStandards.ToList();

                    var dtoRequirementCitations = db.RequirementCitations.ToList();

                    foreach (var exportRequirement in exportRequirements)
                    {
                        // Same owner join and format as for components, keyed by RequirementId.
                        var owners = dtoRequirementOwners
                            .Join(existingPermissions,
                            requirementOwner => requirementOwner.UserId,
                            applicationPermission => applicationPermission.UserId,
                            (requirementOwner, applicationPermission)
                                => new
                                {
                                    requirementOwner,
                                    applicationPermission
                                })
                            .Where(x => x.requirementOwner.RequirementId == exportRequirement.ID)
                            .Select(output => new Domain.Owner
                            {
                                IsPrimary = output.requirementOwner.IsPrimary,
                                Email = output.applicationPermission.Email
                            })
                            .OrderBy(owner => owner.Email)
                            .ThenBy(owner => owner.IsPrimary)
                            .ToList();

                        foreach (Domain.Owner owner in owners.Where(owner => owner.IsPrimary))
                            owner.Email = $"*{owner.Email}";

                        exportRequirement.Owners = owners.Select(owner => owner.Email).ToSeparatedValues("; ");

                        var relatedDtoStandards = dtoRequirementStandards.Where(requirementStandard => requirementStandard.RequirementId == exportRequirement.ID).ToList();

                        List<Domain.Standard> dtoStandards = relatedDtoStandards.Select(requirementStandard => new Domain.Standard
                        {
                        })
                        .ToList();

                        // Citation text is built as for objectives: one "Standard:Citation" entry
                        // for each citation link of this requirement whose standard is not
                        // deleted.
                        var relatedDtoCitations = dtoRequirementCitations.Where(requirementCitation => requirementCitation.RequirementId == exportRequirement.ID).ToList();

                        List<Domain.Citation> dtoCitations = relatedDtoCitations
                        .Join(existingCitations, requirementCitation => requirementCitation.CitationId, citation => citation.Id, (requirementCitation, citation) => citation)
                        .Join(existingStandards, citation => citation.StandardId, standard => standard.Id, (citation, standard) => new Domain.Citation
                        {
                            StandardOrder = $"{standard.Name}:{citation.Name}"
                        })
                        .ToList();

                        // Set list of citation Standard values as string[]
                        List<string> standardCitations = dtoCitations.Select(citation => $"{citation.StandardOrder}").ToList();


                        // Create list of Standard Citation strings
                        dtoStandards.ForEach(standard =>
                        {
                            if (standardCitations.Contains(standard.Name))
                                standard.Citations.Add("x");
                        });

                        // The joined citation strings become the requirement's StandardCitations
                        // column.
                        exportRequirement.StandardCitations = standardCitations.ToSeparatedValues("; ");

                        // Responses are the source end and the requirement the target.
                        // ExportRequirementsWithoutResponses keeps the requirements for which this
                        // comes out empty.
                        exportRequirement.RelatedResponseNames = exportResponses
                        .Join(dtoItemRelationships,
                                response => response.ID,
                                itemRelationship => itemRelationship.SourceId,
                                (response, itemRelationship) =>
                                new
                                {
                                    response,
                                    itemRelationship
                                })
                        .Where(x => x.itemRelationship.TargetId == exportRequirement.ID)
                        .Select(output => new Domain.RelatedItem
                        {
                            Name = output.response.Name
                        })
                        .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                        // First owning component taken from the mapped list, or null when no
                        // component points at the requirement.
                        exportRequirement.ComponentName = exportComponents
                        .Join(dtoItemRelationships,
                                component => component.ID,
                                itemRelationship => itemRelationship.SourceId,
                                (component, itemRelationship) =>
                                new
                                {
                                    component,
                                    itemRelationship
                                })
                        .Where(x => x.itemRelationship.TargetId == exportRequirement.ID)
                        .Select(output => new Domain.RelatedItem
                        {
                            Name = output.component.Name
                        })
                        .FirstOrDefault()?.Name;

                        // The loaded requirement row supplies the audit user IDs for the two
                        // lookups below.
                        var relatedDtoRequirement = dtoRequirements.First(requirement => requirement.Id == exportRequirement.ID);
                        exportRequirement.CreatedBy = existingPermissions.First(x => x.UserId == relatedDtoRequirement.CreatedById).DisplayName;

                        exportRequirement.LastModifiedBy = existingPermissions.First(x => x.UserId == relatedDtoRequirement.LastModifiedById).DisplayName;

                        exportRequirement.LinkToItemDetailPage = this.SetLinkToDetailPage(Domain.ItemTypeEnum.Requirement, exportRequirement.ID);
                    }

                    // Same numeric-suffix ordering as for objectives.
                    exportEvaluationPeriod.ExportRequirements = exportRequirements.OrderBy(exportRequirement => exportRequirement.Identifier.Split('-').Last().ToInt32());
                }

                // Risks add scale names, a computed or stored risk level, a residual level and two
                // dates to the usual owner and related-name columns.
                if (itemsToExport.Contains(Domain.ItemTypeEnum.Risk))
                {
                    // The section runs inside a try that writes the exception to Trace and
                    // rethrows it with throw, keeping the original stack trace, so a failure still
                    // ends the export.
                    try
                    {
                        var dtoRiskOwners = db.RiskOwners.ToList();
                        // Risk levels and the two scales are loaded whole for lookups by Id inside
                        // the loop.
                        var riskLevels = db.RiskLevels.ToList();
                        var significanceOfEffects = db.SignificanceOfEffects.ToList();
                        var possibilityOfOccurrences = db.PossibilityOfOccurrences.ToList();

                        // The application setting is read once per export and decides whether each
                        // risk's level is derived from its two scale values or read from its
                        // stored RiskLevelId.
                        var isComplexRiskLevel = await this._applicationSettingRepository.HasComplexRisks();


                        foreach (var exportRisk in exportRisks)
                        {
                            // Same owner join and format as for components, keyed by RiskId.
                            var owners = dtoRiskOwners
                                .Join(existingPermissions,
                                riskOwner => riskOwner.UserId,
                                applicationPermission => applicationPermission.UserId,
                                (riskOwner, applicationPermission)
                                    => new
                                    {
                                        riskOwner,
                                        applicationPermission
                                    })
                                .Where(x => x.riskOwner.RiskId == exportRisk.ID)
                                .Select(output => new Domain.Owner
                                {
                                    IsPrimary = output.riskOwner.IsPrimary,
                                    Email = output.applicationPermission.Email
                                })
                                .OrderBy(owner => owner.Email)
                                .ThenBy(owner => owner.IsPrimary)
                                .ToList();

                            foreach (Domain.Owner owner in owners.Where(owner => owner.IsPrimary))
                                owner.Email = $"*{owner.Email}";

                            exportRisk.Owners = owners.Select(owner => owner.Email).ToSeparatedValues("; ");

                            // Objectives that the risk points at as source.
                            exportRisk.RelatedObjectiveNames = exportObjectives
                            .Join(dtoItemRelationships,
                                    objective => objective.ID,
                                    itemRelationship => itemRelationship.TargetId,
                                    (objective, itemRelationship) =>
                                    new
                                    {
                                        objective,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.SourceId == exportRisk.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.objective.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                            // Processes that point at the risk as source. Unlike the single
                            // component name on other types, every matching process name is joined
                            // into this column.
                            exportRisk.ComponentActivityName = exportProcesses
                            .Join(dtoItemRelationships,
                                    objective => objective.ID,
                                    itemRelationship => itemRelationship.SourceId,
                                    (objective, itemRelationship) =>
                                    new
                                    {
                                        objective,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.TargetId == exportRisk.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.objective.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                            // Responses that point at the risk as source.
                            // ExportRisksWithoutResponses keeps the risks for which this comes out
                            // empty.
                            exportRisk.RelatedResponses = exportResponses
                            .Join(dtoItemRelationships,
                                    response => response.ID,
                                    itemRelationship => itemRelationship.SourceId,
                                    (response, itemRelationship) =>
                                    new
                                    {
                                        response,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.TargetId == exportRisk.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.response.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                            // Findings that point at the risk as source.
                            exportRisk.RelatedFindings = exportFindings
                            .Join(dtoItemRelationships,
                                    finding => finding.ID,
                                    itemRelationship => itemRelationship.SourceId,
                                    (finding, itemRelationship) =>
                                    new
                                    {
                                        finding,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.TargetId == exportRisk.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.finding.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                            // The loaded risk row supplies the level IDs, dates and audit users
                            // below.
                            var relatedDtoRisk = dtoRisks.First(risk => risk.Id == exportRisk.ID);

                            // The mapped ID is checked against the scale table. A match gives its
                            // Name; no match gives a null name and resets the ID to Guid.Empty, so
                            // the complex lookup below receives Guid.Empty for a missing or
                            // unknown reference.
                            var significanceOfEffect = significanceOfEffects.FirstOrDefault(x => x.Id == exportRisk.SignificanceOfEffectID);
                            exportRisk.SignificanceOfEffect = significanceOfEffect?.Name;
                            exportRisk.SignificanceOfEffectID = significanceOfEffect.IsNull() ? Guid.Empty : significanceOfEffect.Id.ToGuid();

                            // Same lookup and Guid.Empty fallback for the possibility of
                            // occurrence.
                            var possibilityOfOccurrence = possibilityOfOccurrences.FirstOrDefault(x => x.Id == exportRisk.PossibilityOfOccurrenceID);
                            exportRisk.PossibilityOfOccurrence = possibilityOfOccurrence?.Name;
                            exportRisk.PossibilityOfOccurrenceID = possibilityOfOccurrence.IsNull() ? Guid.Empty : possibilityOfOccurrence?.Id.ToGuid();



                            // With complex risks, the level comes from MapComplexRiskLevel on the
                            // two IDs, waited on synchronously through Result. Otherwise it is the
                            // name of the stored RiskLevelId, and First throws if that level row
                            // is absent.
                            exportRisk.RiskLevel = isComplexRiskLevel ? this._defaultRepository.MapComplexRiskLevel(possibilityOfOccurrenceID: exportRisk.PossibilityOfOccurrenceID.ToGuid(), significanceOfEffectID: exportRisk.SignificanceOfEffectID.ToGuid()).Result.Name : riskLevels.First(x => x.Id == relatedDtoRisk.RiskLevelId).Name;

                            // The residual level is optional: when its ID matches no level,
                            // FirstOrDefault gives a null name.
                            exportRisk.ResidualRiskLevel = riskLevels.FirstOrDefault(x => x.Id == relatedDtoRisk.ResidualRiskLevelId)?.Name;

                            var identificationDate = relatedDtoRisk.IdentificationDate;
                            // A present date becomes a short date string in the current culture's
                            // format; a null date stays null.
                            exportRisk.IdentificationDate = identificationDate.IsNull() ? null : identificationDate.ToDateTime().ToShortDateString();

                            var deactivationDate = relatedDtoRisk.DeactivationDate;
                            // Same conversion for the deactivation date.
                            exportRisk.DeactivationDate = deactivationDate.IsNull() ? null : deactivationDate.ToDateTime().ToShortDateString();

                            // As in the other sections, a creator or modifier without a permission
                            // row makes First throw, and the catch below traces and rethrows it.
                            exportRisk.CreatedBy = existingPermissions.First(x => x.UserId == relatedDtoRisk.CreatedById).DisplayName;

                            exportRisk.LastModifiedBy = existingPermissions.First(x => x.UserId == relatedDtoRisk.LastModifiedById).DisplayName;

                            exportRisk.LinkToItemDetailPage = this.SetLinkToDetailPage(Domain.ItemTypeEnum.Risk, exportRisk.ID);
                        }

                        // Same numeric-suffix ordering as for objectives.
                        exportEvaluationPeriod.ExportRisks = exportRisks.OrderBy(exportRisk => exportRisk.Identifier.Split('-').Last().ToInt32());
                    }
                    catch (Exception ex)
                    {
                        // The exception is traced and rethrown unchanged.
                        System.Diagnostics.Trace.WriteLine(ex);
                        throw;
                    }
                }

                // Responses list the requirements, risks and tests they point at, the findings
                // that point at them, and their enum-valued type columns.
                if (itemsToExport.Contains(Domain.ItemTypeEnum.Response))
                {
                    // Same trace-and-rethrow wrapper as the risk section.
                    try
                    {
                        // Response-owner links are loaded whole once and filtered for each
                        // response by ResponseId.
                        var dtoResponseOwners = db.ResponseOwners.ToList();

                        foreach (var exportResponse in exportResponses)
                        {
                            // Same owner join and format as for components, keyed by ResponseId.
                            var owners = dtoResponseOwners
                                .Join(existingPermissions,
                                responseOwner => responseOwner.UserId,
                                applicationPermission => applicationPermission.UserId,
                                (responseOwner, applicationPermission)
                                    => new
                                    {
                                        responseOwner,
                                        applicationPermission
                                    })
                                .Where(x => x.responseOwner.ResponseId == exportResponse.ID)
                                .Select(output => new Domain.Owner
                                {
                                    IsPrimary = output.responseOwner.IsPrimary,
                                    Email = output.applicationPermission.Email
                                })
                                .OrderBy(owner => owner.Email)
                                .ThenBy(owner => owner.IsPrimary)
                                .ToList();

                            foreach (Domain.Owner owner in owners.Where(owner => owner.IsPrimary))
                                owner.Email = $"*{owner.Email}";

                            exportResponse.Owners = owners.Select(owner => owner.Email).ToSeparatedValues("; ");

                            // Requirements that the response points at as source.
                            exportResponse.RelatedRequirementNames = exportRequirements
                            .Join(dtoItemRelationships,
                                    requirement => requirement.ID,
                                    itemRelationship => itemRelationship.TargetId,
                                    (requirement, itemRelationship) =>
                                    new
                                    {
                                        requirement,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.SourceId == exportResponse.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.requirement.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                            // Risks that the response points at as source.
                            // ExportResponsesWithoutRisks keeps the responses for which this comes
                            // out empty.
                            exportResponse.RelatedRiskNames = exportRisks
                            .Join(dtoItemRelationships,
                                    risk => risk.ID,
                                    itemRelationship => itemRelationship.TargetId,
                                    (risk, itemRelationship) =>
                                    new
                                    {
                                        risk,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.SourceId == exportResponse.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.risk.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                            // Tests that the response points at as source.
                            // ExportResponsesWithoutTests keeps the responses for which this comes
                            // out empty.
                            exportResponse.RelatedTestNames = exportTests
                            .Join(dtoItemRelationships,
                                    test => test.ID,
                                    itemRelationship => itemRelationship.TargetId,
                                    (test, itemRelationship) =>
                                    new
                                    {
                                        test,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.SourceId == exportResponse.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.test.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                            // Findings that point at the response as source.
                            exportResponse.RelatedFindingNames = exportFindings
                            .Join(dtoItemRelationships,
                                    finding => finding.ID,
                                    itemRelationship => itemRelationship.SourceId,
                                    (finding, itemRelationship) =>
                                    new
                                    {
                                        finding,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.TargetId == exportResponse.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.finding.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                            // The loaded row is read directly below, so it must exist; it does,
                            // because exportResponses was mapped from dtoResponses.
                            var relatedDtoResponse = dtoResponses.FirstOrDefault(response => response.Id == exportResponse.ID);
                            var implementationDate = relatedDtoResponse.ImplementationDate;
                            // A present date becomes a short date string in the current culture's
                            // format; a null date stays null.
                            exportResponse.ImplementationDate = implementationDate.IsNull() ? null : implementationDate.ToDateTime().ToShortDateString();

                            var deactivationDate = relatedDtoResponse.DeactivationDate;
                            exportResponse.DeactivationDate = deactivationDate.IsNull() ? null : deactivationDate.ToDateTime().ToShortDateString();

                            // The response type is stored as a number, cast to the domain enum and
                            // turned into text by EnumToString.
                            exportResponse.ResponseType = ((Domain.ResponseTypeEnum)relatedDtoResponse.ResponseType).EnumToString<Domain.ResponseTypeEnum>();

                            // Automation and prevention types are nullable; a null value exports
                            // as null rather than as text.
                            exportResponse.AutomationType = relatedDtoResponse.AutomationType.IsNull() ? null : ((Domain.AutomationTypeEnum)relatedDtoResponse.AutomationType.Value).EnumToString<Domain.AutomationTypeEnum>();

                            exportResponse.PreventionType = relatedDtoResponse.PreventionType.IsNull() ? null : ((Domain.PreventionTypeEnum)relatedDtoResponse.PreventionType.Value).EnumToString<Domain.PreventionTypeEnum>();

                            // Audit display names come from the preloaded permissions, as for the
                            // other types.
                            exportResponse.CreatedBy = existingPermissions.First(x => x.UserId == relatedDtoResponse.CreatedById).DisplayName;

                            exportResponse.LastModifiedBy = existingPermissions.First(x => x.UserId == relatedDtoResponse.LastModifiedById).DisplayName;

                            exportResponse.LinkToItemDetailPage = this.SetLinkToDetailPage(Domain.ItemTypeEnum.Response, exportResponse.ID);
                        }

                        // Same numeric-suffix ordering as for objectives.
                        exportEvaluationPeriod.ExportResponses = exportResponses.OrderBy(exportResponse => exportResponse.Identifier.Split('-').Last().ToInt32());
                    }
                    catch (Exception ex)
                    {
                        // The exception is traced and rethrown unchanged.
                        System.Diagnostics.Trace.WriteLine(ex);
                        throw;
                    }
                }

                // Tests list their testers, reviewers, the findings that point at them and the one
                // response that points at them, plus dates and localized flags.
                if (itemsToExport.Contains(Domain.ItemTypeEnum.Test))
                {
                    // Tester and reviewer links are loaded whole once and filtered for each test
                    // by TestId.
                    var dtoTestTesters = db.TestTesters.ToList();

                    var dtoTestReviewers = db.TestReviewers.ToList();

                    foreach (var exportTest in exportTests)
                    {

                        // Reviewers are joined to the preloaded permissions and listed by email in
                        // sorted order, with no primary marker.
                        exportTest.Reviewers = dtoTestReviewers
                            .Join(existingPermissions,
                                testReviewer => testReviewer.UserId,
                                applicationPermission => applicationPermission.UserId,
                                (testReviewer, applicationPermission) =>
                                new
                                {
                                    testReviewer,
                                    applicationPermission
                                })
                            .Where(x => x.testReviewer.TestId == exportTest.ID)
                            .Select(output => new Domain.Owner
                            {
                                Email = output.applicationPermission.Email
                            })
                            .OrderBy(x => x.Email)
                            .Select(owner => owner.Email).ToSeparatedValues("; ");

                        // Testers are joined to db.ApplicationPermissions itself, not to the
                        // preloaded list. Because the outer list is in memory, this is LINQ to
                        // Objects enumerating the set, which queries the database once for each
                        // test.
                        exportTest.Testers = dtoTestTesters
                            .Join(db.ApplicationPermissions,
                                testTester => testTester.UserId,
                                applicationPermission => applicationPermission.UserId,
                                (testTester, applicationPermission) =>
                                new
                                {
                                    testTester,
                                    applicationPermission
                                })
                            .Where(x => x.testTester.TestId == exportTest.ID)
                            .Select(output => new Domain.Owner
                            {
                                Email = output.applicationPermission.Email
                            })
                            .OrderBy(x => x.Email)
                            .Select(owner => owner.Email).ToSeparatedValues("; ");

                        // Findings that point at the test as source.
                        exportTest.RelatedFindingNames = exportFindings
                            .Join(dtoItemRelationships,
                                finding => finding.ID,
                                itemRelationship => itemRelationship.SourceId,
                                (finding, itemRelationship) =>
                                new
                                {
                                    finding,
                                    itemRelationship
                                })
                            .Where(x => x.itemRelationship.TargetId == exportTest.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.finding.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                        // The test's response is the source of a row that targets the test. Only
                        // the first match is kept, and the result is null when there is none.
                        exportTest.ResponseName = exportResponses
                            .Join(dtoItemRelationships,
                                response => response.ID,
                                itemRelationship => itemRelationship.SourceId,
                                (response, itemRelationship) =>
                                new
                                {
                                    response,
                                    itemRelationship
                                })
                            .Where(x => x.itemRelationship.TargetId == exportTest.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.response.Name
                            })
                            .FirstOrDefault()?.Name;

                        // The loaded test row supplies the dates, flags, status and audit users
                        // below.
                        var relatedDtoTest = dtoTests.FirstOrDefault(test => test.Id == exportTest.ID);
                        var startDate = relatedDtoTest.StartDate;
                        // Start, due and completed dates each become a short date string in the
                        // current culture's format, or stay null.
                        exportTest.StartDate = startDate.IsNull() ? null : startDate.ToDateTime().ToShortDateString();

                        var dueDate = relatedDtoTest.DueDate;
                        exportTest.DueDate = dueDate.IsNull() ? null : dueDate.ToDateTime().ToShortDateString();

                        var completedDate = relatedDtoTest.CompletedDate;
                        exportTest.CompletedDate = completedDate.IsNull() ? null : completedDate.ToDateTime().ToShortDateString();

                        var selfMonitored = relatedDtoTest.SelfMonitored;
                        // SelfMonitored is a plain bool, so it always gets the localized Yes or No
                        // text.
                        exportTest.SelfMonitored = selfMonitored ? this._sharedLocalizer[TEXT_YES] : this._sharedLocalizer[TEXT_NO];

                        var operatingEffectiveness = relatedDtoTest.OperatingEffectiveness;
                        // Effectiveness values are nullable. Null exports as an empty string here,
                        // whereas the finding flags below export null; otherwise the value gets
                        // localized Yes or No.
                        exportTest.OperatingEffectiveness = operatingEffectiveness.IsNull() ? string.Empty : operatingEffectiveness.ToBoolean() ? this._sharedLocalizer[TEXT_YES] : this._sharedLocalizer[TEXT_NO];

                        var designEffectiveness = relatedDtoTest.DesignEffectiveness;
                        exportTest.DesignEffectiveness = designEffectiveness.IsNull() ? string.Empty : designEffectiveness.ToBoolean() ? this._sharedLocalizer[TEXT_YES] : this._sharedLocalizer[TEXT_NO];

                        // The status is cast to the enum, turned into its name and passed through
                        // ToSentence.
                        exportTest.Status = ((Domain.TestStatusEnum)relatedDtoTest.Status).EnumToString<Domain.TestStatusEnum>().ToSentence();

                        // Audit display names come from the preloaded permissions.
                        exportTest.CreatedBy = existingPermissions.First(x => x.UserId == relatedDtoTest.CreatedById).DisplayName;

                        exportTest.LastModifiedBy = existingPermissions.First(x => x.UserId == relatedDtoTest.LastModifiedById).DisplayName;

                        exportTest.LinkToItemDetailPage = this.SetLinkToDetailPage(Domain.ItemTypeEnum.Test, exportTest.ID);
                    }
                    // Same numeric-suffix ordering as for objectives.
                    exportEvaluationPeriod.ExportTests = exportTests.OrderBy(exportTest => exportTest.Identifier.Split('-').Last().ToInt32());
                }

                // Findings list owners and reviewers by display name, the components, objectives,
                // risks, responses and tests they point at, and their enum and remediation
                // columns.
                if (itemsToExport.Contains(Domain.ItemTypeEnum.Finding))
                {
                    // Owner and reviewer links are loaded whole once and filtered for each finding
                    // by FindingId.
                    var dtoFindingOwners = db.FindingOwners.ToList();

                    var dtoFindingReviewers = db.FindingReviewers.ToList();

                    foreach (var exportFinding in exportFindings)
                    {
                        // Owners here are display names in sorted order, with no primary marker,
                        // unlike the email lists of the other types.
                        exportFinding.Owners = dtoFindingOwners
                            .Join(existingPermissions,
                                findingOwner => findingOwner.UserId,
                                applicationPermission => applicationPermission.UserId,
                                (findingOwner, applicationPermission) =>
                                new
                                {
                                    findingOwner,
                                    applicationPermission
                                })
                            .Where(x => x.findingOwner.FindingId == exportFinding.ID)
                            .Select(output => new Domain.Owner
                            {
                                DisplayName = output.applicationPermission.DisplayName
                            })
                            .OrderBy(owner => owner.DisplayName)
                            .Select(owner => owner.DisplayName).ToSeparatedValues("; ");

                        // Reviewers join db.ApplicationPermissions directly, as the testers do, so
                        // each finding queries the permission table.
                        exportFinding.Reviewers = dtoFindingReviewers
                            .Join(db.ApplicationPermissions,
                                findingReviewer => findingReviewer.UserId,
                                applicationPermission => applicationPermission.UserId,
                                (findingReviewer, applicationPermission) =>
                                new
                                {
                                    findingReviewer,
                                    applicationPermission
                                })
                            .Where(x => x.findingReviewer.FindingId == exportFinding.ID)
                            .Select(output => new Domain.Owner
                            {
                                DisplayName = output.applicationPermission.DisplayName
                            })
                            .OrderBy(reviewer => reviewer.DisplayName)
                            .Select(reviewer => reviewer.DisplayName).ToSeparatedValues("; ");

                        // The finding is the source end for this and every related list below.
                        exportFinding.RelatedComponentNames = exportComponents
                            .Join(dtoItemRelationships,
                                    component => component.ID,
                                    itemRelationship => itemRelationship.TargetId,
                                    (component, itemRelationship) =>
                                    new
                                    {
                                        component,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.SourceId == exportFinding.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.component.Name
                            })
                            .Select(reviewer => reviewer.Name).ToSeparatedValues("; ");

                        // Objectives that the finding points at.
                        exportFinding.RelatedObjectiveNames = exportObjectives
                            .Join(dtoItemRelationships,
                                    objective => objective.ID,
                                    itemRelationship => itemRelationship.TargetId,
                                    (objective, itemRelationship) =>
                                    new
                                    {
                                        objective,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.SourceId == exportFinding.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.objective.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                        // Risks that the finding points at.
                        exportFinding.RelatedRiskNames = exportRisks
                            .Join(dtoItemRelationships,
                                    risk => risk.ID,
                                    itemRelationship => itemRelationship.TargetId,
                                    (risk, itemRelationship) =>
                                    new
                                    {
                                        risk,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.SourceId == exportFinding.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.risk.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                        // Responses that the finding points at.
                        exportFinding.RelatedResponseNames = exportResponses
                            .Join(dtoItemRelationships,
                                    response => response.ID,
                                    itemRelationship => itemRelationship.TargetId,
                                    (response, itemRelationship) =>
                                    new
                                    {
                                        response,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.SourceId == exportFinding.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.response.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                        // Tests that the finding points at.
                        exportFinding.RelatedTestNames = exportTests
                            .Join(dtoItemRelationships,
                                    test => test.ID,
                                    itemRelationship => itemRelationship.TargetId,
                                    (test, itemRelationship) =>
                                    new
                                    {
                                        test,
                                        itemRelationship
                                    })
                            .Where(x => x.itemRelationship.SourceId == exportFinding.ID)
                            .Select(output => new Domain.RelatedItem
                            {
                                Name = output.test.Name
                            })
                            .Select(relatedItem => relatedItem.Name).ToSeparatedValues("; ");

                        // The loaded row is read directly below, so it must exist; it does,
                        // because exportFindings was mapped from dtoFindings.
                        var relatedDtoFinding = dtoFindings.FirstOrDefault(finding => finding.Id == exportFinding.ID);
                        // Status and evaluation are required enum values; each is cast, named and
                        // passed through ToSentence.
                        exportFinding.Status = ((Domain.FindingStatusEnum)relatedDtoFinding.Status).EnumToString<Domain.FindingStatusEnum>().ToSentence();

                        // Nature and deficiency type are nullable, and null stays null.
                        exportFinding.Nature = relatedDtoFinding.Nature.IsNull() ? null : ((Domain.FindingNatureEnum)relatedDtoFinding.Nature.Value).EnumToString<Domain.FindingNatureEnum>().ToSentence();

                        exportFinding.Evaluation = ((Domain.FindingEvaluationEnum)relatedDtoFinding.Evaluation).EnumToString<Domain.FindingEvaluationEnum>().ToSentence();

                        var deficiencyType = relatedDtoFinding.DeficiencyType;
                        exportFinding.DeficiencyType = deficiencyType.IsNull() ? null : ((Domain.FindingDeficiencyTypeEnum)deficiencyType.Value).EnumToString<Domain.FindingDeficiencyTypeEnum>().ToSentence();

                        var remediateFinding = relatedDtoFinding.RemediateFinding;
                        // The four remediation flags are nullable bools: null stays null, and a
                        // value gets the localized Yes or No.
                        exportFinding.RemediateFinding = remediateFinding.IsNull() ? null : remediateFinding.Value ? this._sharedLocalizer[TEXT_YES] : this._sharedLocalizer[TEXT_NO];

                        var remediationPlanExecuted = relatedDtoFinding.RemediationPlanExecuted;
                        exportFinding.RemediationPlanExecuted = remediationPlanExecuted.IsNull() ? null : remediationPlanExecuted.Value ? this._sharedLocalizer[TEXT_YES] : this._sharedLocalizer[TEXT_NO];

                        var remediationTestDesignEffectiveness = relatedDtoFinding.RemediationTestDesignEffectiveness;
                        exportFinding.RemediationTestDesignEffectiveness = remediationTestDesignEffectiveness.IsNull() ? null : remediationTestDesignEffectiveness.Value ? this._sharedLocalizer[TEXT_YES] : this._sharedLocalizer[TEXT_NO];

                        var remediationTestOperatingEffectiveness = relatedDtoFinding.RemediationTestOperatingEffectiveness;
                        exportFinding.RemediationTestOperatingEffectiveness = remediationTestOperatingEffectiveness.IsNull() ? null : remediationTestOperatingEffectiveness.Value ? this._sharedLocalizer[TEXT_YES] : this._sharedLocalizer[TEXT_NO];

                        // Audit display names come from the preloaded permissions.
                        exportFinding.CreatedBy = existingPermissions.First(x => x.UserId == relatedDtoFinding.CreatedById).DisplayName;

                        exportFinding.LastModifiedBy = existingPermissions.First(x => x.UserId == relatedDtoFinding.LastModifiedById).DisplayName;

                        exportFinding.LinkToItemDetailPage = this.SetLinkToDetailPage(Domain.ItemTypeEnum.Finding, exportFinding.ID);
                    }
                    // Same numeric-suffix ordering as for objectives.
                    exportEvaluationPeriod.ExportFindings = exportFindings.OrderBy(exportFinding => exportFinding.Identifier.Split('-').Last().ToInt32());
                }

                // Each Add below stores a freshly mapped object, so reassigning this variable
                // never changes an entry already in the list.
                var exportItemRelationship = new ExportItemRelationship();

                // Every loaded relationship row, from any period, is checked against each
                // requested type's items, so the work is rows times items. A row is kept only when
                // one of its ends is an exported item, which limits the rows to this period. A row
                // between two items of requested types is added once for each end, and a row that
                // links an item to itself is added only once, through the target branch.
                foreach (var itemRelationship in dtoItemRelationships)
                {
                    if (itemsToExport.Contains(Domain.ItemTypeEnum.Component))
                    {
                        foreach (var item in exportComponents)
                        {
                            // When the component is the target, it fills its own side with its
                            // number and name. The source side's identifier and name come from
                            // GetEntitySystemIdentifier and GetEntityName, each waited on through
                            // Result.
                            if (item.ID.Equals(itemRelationship.TargetId))
                            {
                                exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                // Components identify themselves by Number as text; every other
                                // type uses its Identifier.
                                exportItemRelationship.TargetID = item.Number.ToString();
                                exportItemRelationship.SourceID = this.GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                                exportItemRelationship.TargetName = item.Name;
                                exportItemRelationship.SourceName = this.GetEntityName(itemRelationship.SourceId).Result;

                                exportItemRelationships.Add(exportItemRelationship);
                            }
                            else if (item.ID.Equals(itemRelationship.SourceId))
                            {
                                // When the component is the source, the roles swap: its number and
                                // name fill the source side and the target side is looked up.
                                exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                exportItemRelationship.SourceID = item.Number.ToString();
                                exportItemRelationship.TargetID = this.GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                                exportItemRelationship.SourceName = item.Name;
                                exportItemRelationship.TargetName = this.GetEntityName(itemRelationship.TargetId).Result;

                                exportItemRelationships.Add(exportItemRelationship);
                            }
                        }
                    }
                    // Objectives are handled the same way, with Identifier in place of Number.
                    if (itemsToExport.Contains(Domain.ItemTypeEnum.Objective))
                    {
                        foreach (var item in exportObjectives)
                        {
                            if (item.ID.Equals(itemRelationship.TargetId))
                            {
                                exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                exportItemRelationship.TargetID = item.Identifier;
                                exportItemRelationship.SourceID = this.GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                                exportItemRelationship.TargetName = item.Name;
                                exportItemRelationship.SourceName = this.GetEntityName(itemRelationship.SourceId).Result;

                                exportItemRelationships.Add(exportItemRelationship);
                            }
                            else if (item.ID.Equals(itemRelationship.SourceId))
                            {
                                exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                exportItemRelationship.SourceID = item.Identifier;
                                exportItemRelationship.TargetID = this.GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                                exportItemRelationship.SourceName = item.Name;
                                exportItemRelationship.TargetName = this.GetEntityName(itemRelationship.TargetId).Result;

                                exportItemRelationships.Add(exportItemRelationship);
                            }
                        }
                    }
                    // Processes are handled the same way, using Identifier.
                    if (itemsToExport.Contains(Domain.ItemTypeEnum.Process))
                    {
                        foreach (var item in exportProcesses)
                        {
                            if (item.ID.Equals(itemRelationship.TargetId))
                            {
                                exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                exportItemRelationship.TargetID = item.Identifier;
                                exportItemRelationship.SourceID = this.GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                                exportItemRelationship.TargetName = item.Name;
                                exportItemRelationship.SourceName = this.GetEntityName(itemRelationship.SourceId).Result;

                                exportItemRelationships.Add(exportItemRelationship);
                            }
                            else if (item.ID.Equals(itemRelationship.SourceId))
                            {
                                exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                exportItemRelationship.SourceID = item.Identifier;
                                exportItemRelationship.TargetID = this.GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                                exportItemRelationship.SourceName = item.Name;
                                exportItemRelationship.TargetName = this.GetEntityName(itemRelationship.TargetId).Result;

                                exportItemRelationships.Add(exportItemRelationship);
                            }
                        }
                    }
                    // Requirements are handled the same way, using Identifier.
                    if (itemsToExport.Contains(Domain.ItemTypeEnum.Requirement))
                    {
                        foreach (var item in exportRequirements)
                        {
                            if (item.ID.Equals(itemRelationship.TargetId))
                            {
                                exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                exportItemRelationship.TargetID = item.Identifier;
                                exportItemRelationship.SourceID = this.GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                                exportItemRelationship.TargetName = item.Name;
                                exportItemRelationship.SourceName = this.GetEntityName(itemRelationship.SourceId).Result;

                                exportItemRelationships.Add(exportItemRelationship);
                            }
                            else if (item.ID.Equals(itemRelationship.SourceId))
                            {
                                exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                exportItemRelationship.SourceID = item.Identifier;
                                exportItemRelationship.TargetID = this.GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                                exportItemRelationship.SourceName = item.Name;
                                exportItemRelationship.TargetName = this.GetEntityName(itemRelationship.TargetId).Result;

                                exportItemRelationships.Add(exportItemRelationship);
                            }
                        }
                    }
                    if (itemsToExport.Contains(Domain.ItemTypeEnum.Risk))
                    {
                        // Risk and response rows get the same trace-and-rethrow wrapper as their
                        // sections.
                        try
                        {
                            foreach (var item in exportRisks)
                            {
                                if (item.ID.Equals(itemRelationship.TargetId))
                                {
                                    exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                    exportItemRelationship.TargetID = item.Identifier;
                                    exportItemRelationship.SourceID = this.GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                                    exportItemRelationship.TargetName = item.Name;
                                    exportItemRelationship.SourceName = this.GetEntityName(itemRelationship.SourceId).Result;

                                    exportItemRelationships.Add(exportItemRelationship);
                                }
                                else if (item.ID.Equals(itemRelationship.SourceId))
                                {
                                    exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                    exportItemRelationship.SourceID = item.Identifier;
                                    exportItemRelationship.TargetID = this.GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                                    exportItemRelationship.SourceName = item.Name;
                                    exportItemRelationship.TargetName = this.GetEntityName(itemRelationship.TargetId).Result;

                                    exportItemRelationships.Add(exportItemRelationship);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(ex);
                            throw;
                        }
                    }
                    if (itemsToExport.Contains(Domain.ItemTypeEnum.Response))
                    {
                        try
                        {
                            foreach (var item in exportResponses)
                            {
                                if (item.ID.Equals(itemRelationship.TargetId))
                                {
                                    exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                    exportItemRelationship.TargetID = item.Identifier;
                                    exportItemRelationship.SourceID = this.GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                                    exportItemRelationship.TargetName = item.Name;
                                    exportItemRelationship.SourceName = this.GetEntityName(itemRelationship.SourceId).Result;

                                    exportItemRelationships.Add(exportItemRelationship);
                                }
                                else if (item.ID.Equals(itemRelationship.SourceId))
                                {
                                    exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                    exportItemRelationship.SourceID = item.Identifier;
                                    exportItemRelationship.TargetID = this.GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                                    exportItemRelationship.SourceName = item.Name;
                                    exportItemRelationship.TargetName = this.GetEntityName(itemRelationship.TargetId).Result;

                                    exportItemRelationships.Add(exportItemRelationship);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(ex);
                            throw;
                        }
                    }
                    // Tests are handled the same way, using Identifier.
                    if (itemsToExport.Contains(Domain.ItemTypeEnum.Test))
                    {
                        foreach (var item in exportTests)
                        {
                            if (item.ID.Equals(itemRelationship.TargetId))
                            {
                                exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                exportItemRelationship.TargetID = item.Identifier;
                                exportItemRelationship.SourceID = this.GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                                exportItemRelationship.TargetName = item.Name;
                                exportItemRelationship.SourceName = this.GetEntityName(itemRelationship.SourceId).Result;

                                exportItemRelationships.Add(exportItemRelationship);
                            }
                            else if (item.ID.Equals(itemRelationship.SourceId))
                            {
                                exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                exportItemRelationship.SourceID = item.Identifier;
                                exportItemRelationship.TargetID = this.GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                                exportItemRelationship.SourceName = item.Name;
                                exportItemRelationship.TargetName = this.GetEntityName(itemRelationship.TargetId).Result;

                                exportItemRelationships.Add(exportItemRelationship);
                            }
                        }
                    }
                    // Findings are handled the same way, using Identifier.
                    if (itemsToExport.Contains(Domain.ItemTypeEnum.Finding))
                    {
                        foreach (var item in exportFindings)
                        {
                            if (item.ID.Equals(itemRelationship.TargetId))
                            {
                                exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                exportItemRelationship.TargetID = item.Identifier;
                                exportItemRelationship.SourceID = this.GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                                exportItemRelationship.TargetName = item.Name;
                                exportItemRelationship.SourceName = this.GetEntityName(itemRelationship.SourceId).Result;

                                exportItemRelationships.Add(exportItemRelationship);
                            }
                            else if (item.ID.Equals(itemRelationship.SourceId))
                            {
                                exportItemRelationship = this._mapper.Map<ExportItemRelationship>(itemRelationship);
                                exportItemRelationship.SourceID = item.Identifier;
                                exportItemRelationship.TargetID = this.GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                                exportItemRelationship.SourceName = item.Name;
                                exportItemRelationship.TargetName = this.GetEntityName(itemRelationship.TargetId).Result;

                                exportItemRelationships.Add(exportItemRelationship);
                            }
                        }
                    }
                }

                // Rows are sorted by source type, then by source ID as text, so "10" comes before
                // "9". The sort is deferred until the caller enumerates.
                exportEvaluationPeriod.ExportItemRelationships = exportItemRelationships.OrderBy(itemRelationship => itemRelationship.SourceType).ThenBy(itemRelationship => itemRelationship.SourceID);

                return exportEvaluationPeriod;
            }
        }

        /// <summary>
        /// Exports only objectives and keeps those with no risk pointing at them. RelatedRiskNames
        /// is filled even though Risk is not requested, because every type's list is loaded up
        /// front.
        /// </summary>
        public async Task<ExportEvaluationPeriod> ExportObjectivesWithoutRisks(Guid evaluationPeriodID)
        {
            var exportEvaluationPeriod = await this.ExportEvaluationPeriod(evaluationPeriodID, new[] { Domain.ItemTypeEnum.Objective });
            // IsNullOrEmpty treats an empty or a null joined string alike. ToList fixes the kept
            // set before the identifiers are taken from it.
            exportEvaluationPeriod.ExportObjectives = exportEvaluationPeriod.ExportObjectives.Where(objective => string.IsNullOrEmpty(objective.RelatedRiskNames)).ToList();
            // The relationship rows are then trimmed to those with a kept objective at one end.
            return KeepItemRelationshipsOf(exportEvaluationPeriod, Domain.ItemTypeEnum.Objective, exportEvaluationPeriod.ExportObjectives.Select(objective => objective.Identifier));
        }

        /// <summary>
        /// Exports only requirements and keeps those that no response points at.
        /// </summary>
        public async Task<ExportEvaluationPeriod> ExportRequirementsWithoutResponses(Guid evaluationPeriodID)
        {
            var exportEvaluationPeriod = await this.ExportEvaluationPeriod(evaluationPeriodID, new[] { Domain.ItemTypeEnum.Requirement });
            // The filter reads the RelatedResponseNames column filled in the requirement section.
            exportEvaluationPeriod.ExportRequirements = exportEvaluationPeriod.ExportRequirements.Where(requirement => string.IsNullOrEmpty(requirement.RelatedResponseNames)).ToList();
            return KeepItemRelationshipsOf(exportEvaluationPeriod, Domain.ItemTypeEnum.Requirement, exportEvaluationPeriod.ExportRequirements.Select(requirement => requirement.Identifier));
        }

        /// <summary>
        /// Exports only risks and keeps those that no response points at, using the
        /// RelatedResponses column.
        /// </summary>
        public async Task<ExportEvaluationPeriod> ExportRisksWithoutResponses(Guid evaluationPeriodID)
        {
            var exportEvaluationPeriod = await this.ExportEvaluationPeriod(evaluationPeriodID, new[] { Domain.ItemTypeEnum.Risk });
            exportEvaluationPeriod.ExportRisks = exportEvaluationPeriod.ExportRisks.Where(risk => string.IsNullOrEmpty(risk.RelatedResponses)).ToList();
            return KeepItemRelationshipsOf(exportEvaluationPeriod, Domain.ItemTypeEnum.Risk, exportEvaluationPeriod.ExportRisks.Select(risk => risk.Identifier));
        }

        /// <summary>
        /// Exports only responses and keeps those that point at no risk.
        /// </summary>
        public async Task<ExportEvaluationPeriod> ExportResponsesWithoutRisks(Guid evaluationPeriodID)
        {
            var exportEvaluationPeriod = await this.ExportEvaluationPeriod(evaluationPeriodID, new[] { Domain.ItemTypeEnum.Response });
            exportEvaluationPeriod.ExportResponses = exportEvaluationPeriod.ExportResponses.Where(response => string.IsNullOrEmpty(response.RelatedRiskNames)).ToList();
            return KeepItemRelationshipsOf(exportEvaluationPeriod, Domain.ItemTypeEnum.Response, exportEvaluationPeriod.ExportResponses.Select(response => response.Identifier));
        }

        /// <summary>
        /// Exports only responses and keeps those that point at no test.
        /// </summary>
        public async Task<ExportEvaluationPeriod> ExportResponsesWithoutTests(Guid evaluationPeriodID)
        {
            var exportEvaluationPeriod = await this.ExportEvaluationPeriod(evaluationPeriodID, new[] { Domain.ItemTypeEnum.Response });
            exportEvaluationPeriod.ExportResponses = exportEvaluationPeriod.ExportResponses.Where(response => string.IsNullOrEmpty(response.RelatedTestNames)).ToList();
            return KeepItemRelationshipsOf(exportEvaluationPeriod, Domain.ItemTypeEnum.Response, exportEvaluationPeriod.ExportResponses.Select(response => response.Identifier));
        }

        /// <summary>
        /// The gap exports above export one item type, keep the items whose related names of the
        /// other type are empty, and here keep only the relationships with one of those items at
        /// one end.
        /// </summary>
        private static ExportEvaluationPeriod KeepItemRelationshipsOf(ExportEvaluationPeriod exportEvaluationPeriod, Domain.ItemTypeEnum itemType, IEnumerable<string> identifiers)
        {
            // This text must match the SourceType and TargetType strings that the mapper wrote
            // onto each relationship row; if the two forms differ, every row is dropped.
            var type = itemType.EnumToString();
            // The identifiers are materialized once, so the filter below does not re-run the
            // caller's Select for every row.
            var keptIdentifiers = identifiers.ToList();
            // A row stays when one of its ends is of this type and carries a kept identifier. With
            // kept ["OBJ-3"], a row from objective OBJ-3 to a component stays, and a row from a
            // risk to OBJ-5 is dropped.
            exportEvaluationPeriod.ExportItemRelationships = exportEvaluationPeriod.ExportItemRelationships
                .Where(itemRelationship => (itemRelationship.SourceType == type && keptIdentifiers.Contains(itemRelationship.SourceID)) || (itemRelationship.TargetType == type && keptIdentifiers.Contains(itemRelationship.TargetID)))
                .ToList();
            return exportEvaluationPeriod;
        }
    }
}
