/*
 * Copies the live contents of one evaluation period into another, one item type at a time:
 * components, processes, requirements, objectives, risks, responses, tests and then findings. Each
 * section maps the source rows to creation models pointed at the target period and records a
 * cross-reference entry for each source item. It then batch-creates the models through the
 * matching repository and writes each new ID back into the entry whose name and type match. Later
 * sections read those entries to point parent and related links at the new copies, so the section
 * order is required. At the end the source period is flagged as rolled forward, the transaction on
 * this method's context commits, and a notification and an audit entry are written.
 */
using AutoMapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public partial class EvaluationPeriodRepository : IEvaluationPeriodRepository
    {


        /// <summary>
        /// Copies all active relevant items from the fromId evaluation period to the toId evaluation period
        /// </summary>
        /// <param name="fromId">The fromId for the data being copied</param>
        /// <param name="toId">The toId for the data being copied</param>
        public async Task RollEvaluationPeriodForward(Guid fromId, Guid toId)
        {

            // Each call builds its own context from the connection string service. The await using
            // disposes it, and the transaction opened after it, when the method exits by either
            // path.
            await using ApplicationContext context = new ApplicationContext(_connectionStringService);
            // The transaction is opened before any read. The final flag update is saved and
            // committed through it, and on any exception the catch below rolls it back and
            // rethrows.
            await using var transaction = await context.Database.BeginTransactionAsync();
            {
                try
                {
                    // FindAsync loads the period by key, and the entity stays tracked by this
                    // context. That tracking is what lets the HasRolledForward flag set near the
                    // end be saved by SaveChangesAsync.
                    var fromEvaluationPeriod = await context.EvaluationPeriods.FindAsync(fromId);

                    // A missing source or target period throws NotFoundException inside the try,
                    // so the catch rolls back and the caller receives that same exception.
                    if (fromEvaluationPeriod == null) throw new NotFoundException();
                    var toEvaluationPeriod = await context.EvaluationPeriods.FindAsync(toId);

                    if (toEvaluationPeriod == null) throw new NotFoundException();

                    // Every item relationship row is loaded, with no filter by period. The joins
                    // below narrow it by pairing rows with the in-memory source lists, so a row
                    // only matters when its source or target is one of the loaded items.
                    var itemRelationships = await context.ItemRelationships.ToListAsync();

                    // Standards and citations come from other repositories. The second variable of
                    // each pair is the same list under another name, and it is the one the
                    // requirement and objective sections search.
                    var allStandards = await _defaultRepository.GetAllStandards();
                    var standards = allStandards;
                    var allCitations = await _citationRepository.GetAllCitations();
                    var citations = allCitations;
                    // The four standard and citation link tables are loaded whole and filtered per
                    // requirement or objective in memory below.
                    var requirementStandards = await context.RequirementStandards.ToListAsync();
                    var requirementCitations = await context.RequirementCitations.ToListAsync();
                    var objectiveStandards = await context.ObjectiveStandards.ToListAsync();
                    var objectiveCitations = await context.ObjectiveCitations.ToListAsync();

                    // Shared map from each source item to its copy, filled section by section.
                    // FromID, Name and FromType are set when a source item is mapped, while ToID
                    // and ToType are set only after its batch create returns. An entry whose item
                    // was skipped or not returned keeps no ToID, and several later sections check
                    // for that.
                    var rolloverItemsXref = new List<RolloverItemXref>();

                    #region COMPONENTS
                    // Only non-deleted components of the source period are copied. Their owner
                    // rows are included so the owners can be copied without further queries.
                    var fromComponents = await context.Components
                        .Include(component => component.ComponentOwners)
                        .Where(item => (!item.IsDeleted) && item.EvaluationPeriodId == fromId)
                        .ToListAsync();
                    List<NewComponent> toComponents = new List<NewComponent>();
                    foreach (var item in fromComponents)
                    {
                        // AutoMapper builds the creation model from the stored row. The period ID
                        // and the owners are then set by hand, so the copy points at the target
                        // period rather than the source.
                        var toComponent = _mapper.Map<NewComponent>(item);
                        toComponent.EvaluationPeriodID = toEvaluationPeriod.Id;
                        // Owners are copied as user ID plus primary flag, so the copy keeps the
                        // same owner set and the same primary owner.
                        toComponent.Owners = item.ComponentOwners.Select<ComponentOwner, NewOwner>(fromOwner => new NewOwner()
                        {
                            UserID = fromOwner.UserId,
                            IsPrimary = fromOwner.IsPrimary
                        }).ToList();
                        // The entry is added before the create call, while the new ID is still
                        // unknown. It is completed in the write-back loop after the batch create.
                        rolloverItemsXref.Add(new RolloverItemXref()
                        {
                            FromID = item.Id,
                            Name = item.Name,
                            FromType = ItemTypeEnum.Component
                        });
                        toComponents.Add(toComponent);
                    }

                    // The batch create is skipped when nothing was collected, so an empty source
                    // period produces no repository call for this type.
                    if (!toComponents.Count.IsZero())
                    {
                        var rolloverComponents = await this._componentRepository.BatchCreateComponents(toComponents);
                        foreach (var rolloverItem in rolloverComponents)
                        {
                            // Created items are matched back to their entries by Name and type,
                            // not by source ID, so Name acts as the key within each type. First
                            // throws if a returned name has no entry, which aborts the rollover
                            // through the catch.
                            var fromXref = rolloverItemsXref.First(rolloverItemXref => rolloverItemXref.Name.Equals(rolloverItem.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Component));
                            fromXref.ToID = rolloverItem.ID;
                            fromXref.ToType = ItemTypeEnum.Component;
                        }
                    }
                    #endregion

                    #region PROCESSES
                    // Processes are handled after components because each one needs the new ID of
                    // its parent component, which the write-back above supplied.
                    var fromProcesses = await context.Processes
                        .Include(process => process.ProcessOwners)
                        .Where(item => (!item.IsDeleted) && item.EvaluationPeriodId == fromId)
                        .ToListAsync();
                    List<NewProcess> toProcesses = new List<NewProcess>();
                    foreach (var item in fromProcesses)
                    {
                        var toProcess = _mapper.Map<NewProcess>(item);
                        // As with components, the copy is pointed at the target period. Its
                        // component ID is set further down, once the parent has been found.
                        toProcess.EvaluationPeriodID = toEvaluationPeriod.Id;
                        toProcess.Owners = item.ProcessOwners.Select<ProcessOwner, NewOwner>(fromOwner => new NewOwner()
                        {
                            UserID = fromOwner.UserId,
                            IsPrimary = fromOwner.IsPrimary
                        }).ToList();
                        rolloverItemsXref.Add(new RolloverItemXref()
                        {
                            FromID = item.Id,
                            Name = item.Name,
                            FromType = ItemTypeEnum.Process
                        });

                        // Every process must have exactly one Parent link from a copied
                        // component. First() throws InvalidOperationException when there is none,
                        // for example when the parent component is deleted. The catch then rolls
                        // back the whole rollover.
                        var parentComponent = fromComponents
                        .Join(
                            itemRelationships,
                            r => r.Id,
                            l => l.SourceId,
                            (r, l) => new { r, l })
                        .Where(rl => rl.l.TargetId == item.Id && rl.l.RelationshipType == ItemRelationshipTypeEnum.Parent.EnumToString())
                        .Select(rl => new RelatedItem
                        {
                            ItemID = rl.r.Id,
                            Name = rl.r.Name,
                        })
                        .ToList().First();

                        // The parent's new ID comes from the component entry with the same name,
                        // which the component write-back filled in.
                        toProcess.ComponentID = rolloverItemsXref.First(x => x.Name.Equals(parentComponent.Name) && x.FromType.Equals(ItemTypeEnum.Component)).ToID;
                        toProcesses.Add(toProcess);
                    }

                    if (!toProcesses.Count.IsZero())
                    {
                        // Writes back the new process IDs by name. The risk section reads them to
                        // set each risk's parent process.
                        var rolloverProcesses = await this._processRepository.BatchCreateProcesses(toProcesses);
                        foreach (var rolloverItem in rolloverProcesses)
                        {
                            var fromXref = rolloverItemsXref.First(rolloverItemXref => rolloverItemXref.Name.Equals(rolloverItem.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Process));
                            fromXref.ToID = rolloverItem.ID;
                            fromXref.ToType = ItemTypeEnum.Process;
                        }
                    }
                    #endregion

                    #region REQUIREMENTS
                    // Requirements hang under a component like processes do. They also carry
                    // standard and citation links in addition to owners.
                    var fromRequirements = await context.Requirements
                        .Include(requirement => requirement.RequirementOwners)
                        .Where(item => item.IsDeleted == false && item.EvaluationPeriodId == fromId)
                        .ToListAsync();
                    List<NewRequirement> toRequirements = new List<NewRequirement>();
                    foreach (var item in fromRequirements)
                    {
                        // This requirement's standard links are picked from the preloaded table
                        // and resolved against the full standards list by ID. A link whose ID is
                        // not in that list resolves to null, and the projection below then throws
                        // on it, which aborts the rollover.
                        var dtoStandards = requirementStandards.Where(requirementStandard => requirementStandard.RequirementId == item.Id).ToList();
                        var fromStandards = dtoStandards.Select(dtoStandard => standards.FirstOrDefault(standard => standard.ID.Equals(dtoStandard.StandardId))).ToList();

                        var dtoCitations = requirementCitations.Where(requirementCitation => requirementCitation.RequirementId == item.Id).ToList();
                        // Citation links are resolved against the preloaded citation list in the
                        // same way.
                        var fromCitations = dtoCitations.Select(dtoCitation => citations.FirstOrDefault(citation => citation.ID.Equals(dtoCitation.CitationId))).ToList();
                        var toRequirement = _mapper.Map<NewRequirement>(item);

                        toRequirement.EvaluationPeriodID = toEvaluationPeriod.Id;
                        // Standards are carried over as references by ID, so the copy points at
                        // the same standard records as the source.
                        var toStandards = fromStandards.Select(standard => new NewStandardReference
                        {
                            ID = standard.ID
                        }).ToList();
                        toRequirement.Standards = toStandards;

                        // Citations are carried over as new citation models holding only the
                        // standard ID and name, not as references to the existing citation IDs.
                        var toCitations = fromCitations.Select(citation => new NewCitation
                        {
                            StandardID = citation.StandardID,
                            Name = citation.Name
                        }).ToList();
                        toRequirement.Citations = toCitations;

                        toRequirement.Owners = item.RequirementOwners.Select<RequirementOwner, NewOwner>(fromOwner => new NewOwner()
                        {
                            UserID = fromOwner.UserId,
                            IsPrimary = fromOwner.IsPrimary
                        }).ToList();
                        rolloverItemsXref.Add(new RolloverItemXref()
                        {
                            FromID = item.Id,
                            Name = item.Name,
                            FromType = ItemTypeEnum.Requirement
                        });

                        // As for processes, First requires a Parent link from one of the loaded
                        // components and throws without one.
                        var parentComponent = fromComponents
                        .Join(
                            itemRelationships,
                            r => r.Id,
                            l => l.SourceId,
                            (r, l) => new { r, l })
                        .Where(rl => rl.l.TargetId == item.Id && rl.l.RelationshipType == ItemRelationshipTypeEnum.Parent.EnumToString())
                        .Select(rl => new RelatedItem
                        {
                            ItemID = rl.r.Id,
                            Name = rl.r.Name,
                        })
                        .ToList().First();

                        // The component's new ID is read from its cross-reference entry by name,
                        // which the component write-back completed.
                        toRequirement.ComponentID = rolloverItemsXref.First(x => x.Name.Equals(parentComponent.Name) && x.FromType.Equals(ItemTypeEnum.Component)).ToID;
                        toRequirements.Add(toRequirement);
                    }

                    if (!toRequirements.Count.IsZero())
                    {
                        // Writes back the new requirement IDs, which the response section needs
                        // for its related-requirement links.
                        var rolloverRequirements = await this._requirementRepository.BatchCreateRequirements(toRequirements);
                        foreach (var rolloverItem in rolloverRequirements)
                        {
                            var fromXref = rolloverItemsXref.First(rolloverItemXref => rolloverItemXref.Name.Equals(rolloverItem.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Requirement));
                            fromXref.ToID = rolloverItem.ID;
                            fromXref.ToType = ItemTypeEnum.Requirement;
                        }
                    }
                    #endregion

                    #region OBJECTIVES
                    // Objectives follow the same shape as requirements. They are created before
                    // risks because risks link to them.
                    var fromObjectives = await context.Objectives
                        .Include(objective => objective.ObjectiveOwners)
                        .Where(item => item.IsDeleted == false && item.EvaluationPeriodId == fromId)
                        .ToListAsync();
                    List<NewObjective> toObjectives = new List<NewObjective>();
                    foreach (var item in fromObjectives)
                    {
                        var dtoStandards = objectiveStandards.Where(objectiveStandard => objectiveStandard.ObjectiveId == item.Id).ToList();
                        var fromStandards = dtoStandards.Select(dtoStandard => standards.FirstOrDefault(standard => standard.ID.Equals(dtoStandard.StandardId))).ToList();

                        var dtoCitations = objectiveCitations.Where(objectiveCitation => objectiveCitation.ObjectiveId == item.Id).ToList();

                        // Unlike the requirement section, each linked citation is fetched through
                        // the citation repository one awaited call at a time, rather than looked
                        // up in the preloaded list.
                        var fromCitations = new List<Domain.Citation>();
                        foreach (var dtoCitation in dtoCitations)
                        {
                            fromCitations.Add(await _citationRepository.GetCitation(dtoCitation.CitationId));
                        }
                        var toObjective = _mapper.Map<NewObjective>(item);

                        toObjective.EvaluationPeriodID = toEvaluationPeriod.Id;
                        var toStandards = fromStandards.Select(standard => new NewStandardReference
                        {
                            ID = standard.ID
                        }).ToList();
                        toObjective.Standards = toStandards;

                        // As with requirements, citations become new models keyed by standard ID
                        // and name.
                        var toCitations = fromCitations.Select(citation => new NewCitation
                        {
                            StandardID = citation.StandardID,
                            Name = citation.Name
                        }).ToList();
                        toObjective.Citations = toCitations;

                        toObjective.Owners = item.ObjectiveOwners.Select(fromOwner => new NewOwner()
                        {
                            UserID = fromOwner.UserId,
                            IsPrimary = fromOwner.IsPrimary
                        }).ToList();
                        rolloverItemsXref.Add(new RolloverItemXref()
                        {
                            FromID = item.Id,
                            Name = item.Name,
                            FromType = ItemTypeEnum.Objective
                        });
                        // Objectives also need a Parent link among the copied components, or
                        // First() throws.
                        var parentComponent = fromComponents
                        .Join(
                            itemRelationships,
                            r => r.Id,
                            l => l.SourceId,
                            (r, l) => new { r, l })
                        .Where(rl => rl.l.TargetId == item.Id && rl.l.RelationshipType == ItemRelationshipTypeEnum.Parent.EnumToString())
                        .Select(rl => new RelatedItem
                        {
                            ItemID = rl.r.Id,
                            Name = rl.r.Name,
                        })
                        .ToList().First();

                        // The parent component's new ID comes from the component entry with the
                        // matching name.
                        toObjective.ComponentID = rolloverItemsXref.First(x => x.Name.Equals(parentComponent.Name) && x.FromType.Equals(ItemTypeEnum.Component)).ToID;
                        toObjectives.Add(toObjective);
                    }

                    if (!toObjectives.Count.IsZero())
                    {
                        // Writes back the new objective IDs. The risk and finding sections map
                        // their related-objective links through them.
                        var rolloverObjectives = await this._objectiveRepository.BatchCreateObjectives(toObjectives);
                        foreach (var rolloverItem in rolloverObjectives)
                        {
                            var fromXref = rolloverItemsXref.First(rolloverItemXref => rolloverItemXref.Name.Equals(rolloverItem.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Objective));
                            fromXref.ToID = rolloverItem.ID;
                            fromXref.ToType = ItemTypeEnum.Objective;
                        }
                    }
                    #endregion

                    #region RISKS
                    // A risk is copied only if it has no deactivation date or is deactivated after
                    // the target period ends, so one deactivated on or before that end date stays
                    // behind. The comparison uses the target period's end date, not the source's.
                    var fromRisks = await context.Risks
                        .Include(risk => risk.RiskOwners)
                        .Where(item => item.IsDeleted == false && item.EvaluationPeriodId == fromId && (item.DeactivationDate == null || item.DeactivationDate > toEvaluationPeriod.EndDate))
                        .ToListAsync();
                    List<NewRisk> toRisks = new List<NewRisk>();
                    foreach (var item in fromRisks)
                    {
                        var toRisk = _mapper.Map<NewRisk>(item);
                        toRisk.EvaluationPeriodID = toEvaluationPeriod.Id;
                        toRisk.Owners = item.RiskOwners.Select(fromOwner => new NewOwner()
                        {
                            UserID = fromOwner.UserId,
                            IsPrimary = fromOwner.IsPrimary
                        }).ToList();
                        rolloverItemsXref.Add(new RolloverItemXref()
                        {
                            FromID = item.Id,
                            Name = item.Name,
                            FromType = ItemTypeEnum.Risk
                        });

                        // A risk's parent is looked up among the source processes, including ones
                        // that the process section copied. A risk with no Parent process throws.
                        var parentProcess = fromProcesses
                        .Join(
                            itemRelationships,
                            r => r.Id,
                            l => l.SourceId,
                            (r, l) => new { r, l })
                        .Where(rl => rl.l.TargetId == item.Id && rl.l.RelationshipType == ItemRelationshipTypeEnum.Parent.EnumToString())
                        .Select(rl => new RelatedItem
                        {
                            ItemID = rl.r.Id,
                            Name = rl.r.Name,
                        })
                        .ToList().First();

                        // The copied parent process is looked up by name. Every loaded process has
                        // an entry, and its ToID was written by the process write-back.
                        toRisk.ProcessID = rolloverItemsXref.First(x => x.Name.Equals(parentProcess.Name) && x.FromType.Equals(ItemTypeEnum.Process)).ToID;

                        // Related links run from the risk (source) to the objective (target).
                        // This is the reverse of the parent joins above, which is why this join
                        // keys on TargetId.
                        var relatedObjectives = fromObjectives
                        .Join(
                            itemRelationships,
                            r => r.Id,
                            l => l.TargetId,
                            (r, l) => new { r, l })
                        .Where(rl => rl.l.SourceId == item.Id && rl.l.RelationshipType == ItemRelationshipTypeEnum.Related.EnumToString())
                        .Select(rl => new RelatedItem
                        {
                            ItemID = rl.r.Id,
                            Name = rl.r.Name,
                        })
                        .ToList();

                        var toRiskRelatedObjectives = new List<NewRelatedItem>();

                        // Each related objective is mapped to its copy's new ID through the
                        // cross-reference by name. Every loaded objective has an entry, so First
                        // finds one.
                        relatedObjectives.ForEach(relatedObjective =>
                        {
                            toRiskRelatedObjectives.Add(new NewRelatedItem
                            {
                                ItemID = rolloverItemsXref.First(rolloverItemXref => rolloverItemXref.Name.Equals(relatedObjective.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Objective)).ToID
                            });
                        });

                        toRisk.RelatedObjectives = toRiskRelatedObjectives;

                        toRisks.Add(toRisk);
                    }

                    if (!toRisks.Count.IsZero())
                    {
                        // Writes back the new risk IDs. Responses and findings use them for their
                        // related-risk links.
                        var rolloverRisks = await this._riskRepository.BatchCreateRisks(toRisks);
                        foreach (var rolloverItem in rolloverRisks)
                        {
                            var fromXref = rolloverItemsXref.First(rolloverItemXref => rolloverItemXref.Name.Equals(rolloverItem.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Risk));
                            fromXref.ToID = rolloverItem.ID;
                            fromXref.ToType = ItemTypeEnum.Risk;
                        }
                    }
                    #endregion

                    #region RESPONSES
                    // Responses use the same deactivation filter as risks, again measured against
                    // the target period's end date.
                    var fromResponses = await context.Responses
                        .Include(response => response.ResponseOwners)
                        .Where(item => item.IsDeleted == false && item.EvaluationPeriodId == fromId && (item.DeactivationDate == null || item.DeactivationDate > toEvaluationPeriod.EndDate))
                        .ToListAsync();
                    List<NewResponse> toResponses = new List<NewResponse>();
                    foreach (var response in fromResponses)
                    {
                        var toResponse = _mapper.Map<NewResponse>(response);
                        toResponse.EvaluationPeriodID = toEvaluationPeriod.Id;
                        toResponse.Owners = response.ResponseOwners.Select(fromOwner => new NewOwner()
                        {
                            UserID = fromOwner.UserId,
                            IsPrimary = fromOwner.IsPrimary
                        }).ToList();
                        rolloverItemsXref.Add(new RolloverItemXref()
                        {
                            FromID = response.Id,
                            Name = response.Name,
                            FromType = ItemTypeEnum.Response,
                        });

                        // Requirements and risks a response relies on are found through Related
                        // links with the response as the source.
                        var relatedRequirements = fromRequirements
                        .Join(
                            itemRelationships,
                            requirement => requirement.Id,
                            itemRelationship => itemRelationship.TargetId,
                            (requirement, itemRelationship) => new { requirement, itemRelationship })
                        .Where(output => output.itemRelationship.SourceId == response.Id && output.itemRelationship.RelationshipType == ItemRelationshipTypeEnum.Related.EnumToString())
                        .Select(output => new RelatedItem
                        {
                            ItemID = output.requirement.Id,
                            Name = output.requirement.Name
                        }).ToList();

                        var toResponseRelatedRequirements = new List<NewRelatedItem>();

                        // Each related requirement is mapped by name to its requirement entry.
                        // Every loaded requirement has an entry, so First finds one.
                        relatedRequirements.ForEach(requirement =>
                        {
                            toResponseRelatedRequirements.Add(new NewRelatedItem
                            {
                                ItemID = rolloverItemsXref.First(rolloverItemXref => rolloverItemXref.Name.Equals(requirement.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Requirement)).ToID,
                            });
                        });

                        toResponse.RelatedRequirements = toResponseRelatedRequirements;

                        // Only risks that passed the deactivation filter are in fromRisks, so a
                        // link to a risk that was left behind produces no row here.
                        var relatedRisks = fromRisks
                        .Join(
                            itemRelationships,
                            risk => risk.Id,
                            itemRelationship => itemRelationship.TargetId,
                            (risk, itemRelationship) => new { risk, itemRelationship })
                        .Where(output => output.itemRelationship.SourceId == response.Id && output.itemRelationship.RelationshipType == ItemRelationshipTypeEnum.Related.EnumToString())
                        .Select(output => new RelatedItem
                        {
                            ItemID = output.risk.Id,
                            Name = output.risk.Name
                        }).ToList();

                        var toResponseRelatedRisks = new List<NewRelatedItem>();

                        relatedRisks.ForEach(risk =>
                        {
                            // We will filter out anything without an ID.
                            var relatedItemId = rolloverItemsXref.FirstOrDefault(rolloverItemXref => rolloverItemXref.Name.Equals(risk.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Risk))?.ToID;
                            if (relatedItemId.IsNullOrDefault()) return;
                            toResponseRelatedRisks.Add(new NewRelatedItem
                            {
                                ItemID = relatedItemId.ToGuid(),
                            });
                        });

                        toResponse.RelatedRisks = toResponseRelatedRisks;

                        // A response with neither related requirements nor related risks is not
                        // collected. Its cross-reference entry then stays without a ToID, which
                        // the tests under it and the findings linked to it later see.
                        if (toResponse.RelatedRisks.Count().IsZero() && toResponse.RelatedRequirements.Count().IsZero())
                        {
                            // move on, it was never associated with anything.
                        }
                        else toResponses.Add(toResponse);
                    }

                    if (!toResponses.Count.IsZero())
                    {
                        // Writes back the new response IDs. Tests read them as their parent, and
                        // findings read them for related links.
                        var rolloverResponses = await this._responseRepository.BatchCreateResponses(toResponses);
                        foreach (var rolloverItem in rolloverResponses)
                        {
                            var fromXref = rolloverItemsXref.First(rolloverItemXref => rolloverItemXref.Name.Equals(rolloverItem.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Response));
                            fromXref.ToID = rolloverItem.ID;
                            fromXref.ToType = ItemTypeEnum.Response;
                        }
                    }
                    #endregion

                    #region TESTS
                    // Both reviewer and tester rows are included so that both assignee lists can
                    // be copied.
                    var fromTests = await context.Tests
                        .Include(test => test.TestReviewers)
                        .Include(test => test.TestTesters)
                        .Where(item => item.IsDeleted == false && item.EvaluationPeriodId == fromId)
                        .ToListAsync();

                    List<NewTest> toTests = new List<NewTest>();
                    foreach (var item in fromTests)
                    {
                        var toTest = _mapper.Map<NewTest>(item);
                        toTest.EvaluationPeriodID = toEvaluationPeriod.Id;
                        // The copies start with no due date; the source tests keep theirs.
                        toTest.DueDate = null;
                        // Reviewers and testers are copied by user ID only.
                        toTest.Reviewers = item.TestReviewers.Select(testReviewer => new NewUser()
                        {
                            UserID = testReviewer.UserId
                        }).ToList();
                        toTest.Testers = item.TestTesters.Select(testTester => new NewUser()
                        {
                            UserID = testTester.UserId
                        }).ToList();
                        // An entry is added for every test, including tests skipped below, whose
                        // entries then stay without a ToID.
                        rolloverItemsXref.Add(new RolloverItemXref()
                        {
                            FromID = item.Id,
                            Name = item.Name,
                            FromType = ItemTypeEnum.Test
                        });

                        // The parent response is optional here. FirstOrDefault returns null for a
                        // test with no Parent response, and that test is not copied.
                        var parentResponse = fromResponses
                        .Join(
                            itemRelationships,
                            r => r.Id,
                            l => l.SourceId,
                            (r, l) => new { r, l })
                        .Where(rl => rl.l.TargetId == item.Id && rl.l.RelationshipType == ItemRelationshipTypeEnum.Parent.EnumToString())
                        .Select(rl => new RelatedItem
                        {
                            ItemID = rl.r.Id,
                            Name = rl.r.Name,
                        })
                        .ToList().FirstOrDefault();

                        if (parentResponse.IsNull())
                        {
                            // move on, it was never associated with anything.
                        }
                        else
                        {
                            // A parent response left out of the copy by the check above has no
                            // ToID, and its test is skipped.
                            toTest.ResponseID = rolloverItemsXref.First(x => x.Name.Equals(parentResponse.Name) && x.FromType.Equals(ItemTypeEnum.Response)).ToID;
                            if (toTest.ResponseID == Guid.Empty) continue;
                            toTests.Add(toTest);
                        }
                    }

                    if (!toTests.Count.IsZero())
                    {
                        // Writes back the new test IDs. The finding section below links only to
                        // tests whose entry received one.
                        var rolloverTests = await this._testRepository.BatchCreateTests(toTests);
                        foreach (var rolloverItem in rolloverTests)
                        {
                            var fromXref = rolloverItemsXref.First(rolloverItemXref => rolloverItemXref.Name.Equals(rolloverItem.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Test));
                            fromXref.ToID = rolloverItem.ID;
                            fromXref.ToType = ItemTypeEnum.Test;
                        }
                    }
                    #endregion

                    #region FINDINGS
                    // Completed findings are left behind. Every other status among the non-deleted
                    // findings in the source period is a candidate.
                    var fromFindings = await context.Findings
                        .Include(finding => finding.FindingOwners)
                        .Where(item => item.IsDeleted == false && item.EvaluationPeriodId == fromId
                        && item.Status != (int)FindingStatusEnum.Completed)
                        .ToListAsync();
                    List<NewFinding> toFindings = new List<NewFinding>();
                    foreach (var item in fromFindings)
                    {
                        // The finding's description, owners and all five link lists are rebuilt
                        // below before the copy is kept or dropped.
                        var toFinding = _mapper.Map<NewFinding>(item);
                        toFinding.EvaluationPeriodID = toEvaluationPeriod.Id;

                        // Related links run from the finding to the test, so the join keys on
                        // TargetId and filters on the finding as source.
                        var relatedTests = fromTests
                        .Join(
                            itemRelationships,
                            r => r.Id,
                            l => l.TargetId,
                            (r, l) => new { r, l })
                        .Where(rl => rl.l.SourceId == item.Id && rl.l.RelationshipType == ItemRelationshipTypeEnum.Related.EnumToString())
                        .Select(rl => new RelatedItem
                        {
                            ItemID = rl.r.Id,
                            Name = rl.r.Name,
                        })
                        .ToList();

                        // Builds the list of linked test names, each followed by a comma and a
                        // line break. With tests named A and B it yields "A," newline "B,"
                        // newline, and with no linked tests it is the empty seed.
                        var aggregatedTestsNamesToInsert = relatedTests.Aggregate("", (current, relatedTest) => current + relatedTest.Name + "," + Environment.NewLine);

                        // The new description is the localized heading filled with the test count
                        // and the source period's description, then a colon and a line break, then
                        // the name list, and the mapped description last. For two linked tests the
                        // count passed is 2. The heading is added even when the count is 0.
                        toFinding.Description =
                        $"{_sharedLocalizer[TEXT_TESTS_DERIVED_FROM_EVALUATION_PERIOD, relatedTests.Count, fromEvaluationPeriod.Description]}: {Environment.NewLine}{aggregatedTestsNamesToInsert}{toFinding.Description}";

                        // Finding owners are copied by user ID only. Unlike the other sections,
                        // the primary flag is not set here.
                        toFinding.Owners = item.FindingOwners.Select(fromOwner => new NewOwner()
                        {
                            UserID = fromOwner.UserId
                        }).ToList();
                        rolloverItemsXref.Add(new RolloverItemXref()
                        {
                            FromID = item.Id,
                            Name = item.Name,
                            FromType = ItemTypeEnum.Finding
                        });

                        // A test that was not copied has no entry or no ToID, and the filter on the
                        // next line drops it from the links in both cases.
                        var toFindingRelatedTests = relatedTests.Select(relatedItem => rolloverItemsXref.FirstOrDefault(rolloverItemXref => rolloverItemXref.Name.Equals(relatedItem.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Test))).ToList();
                        toFinding.RelatedTests = toFindingRelatedTests.Where(rolloverItemXref => !rolloverItemXref.IsNullOrDefault() && !rolloverItemXref.ToID.IsNullOrDefault()).Select(relatedItemXref => new NewRelatedItem
                        {
                            ItemID = relatedItemXref.ToID
                        }).ToList();

                        // The Where re-applies the response query's own conditions to the already
                        // loaded responses, and the join then keeps those the finding links to as
                        // source.
                        var relatedResponses = fromResponses.Where(f => f.IsDeleted == false && f.EvaluationPeriodId == fromId &&
                            (f.DeactivationDate == null || f.DeactivationDate > toEvaluationPeriod.EndDate))
                        .Join(
                            itemRelationships,
                            r => r.Id,
                            l => l.TargetId,
                            (r, l) => new { r, l })
                        .Where(rl => rl.l.SourceId == item.Id && rl.l.RelationshipType == ItemRelationshipTypeEnum.Related.EnumToString())
                        .Select(rl => new RelatedItem
                        {
                            ItemID = rl.r.Id,
                            Name = rl.r.Name,
                        })
                        .ToList();

                        // A response skipped for having no links has an entry but no ToID, and the
                        // filter on the next line drops it.
                        var toFindingRelatedResponses = relatedResponses.Select(relatedItem => rolloverItemsXref.FirstOrDefault(rolloverItemXref => rolloverItemXref.Name.Equals(relatedItem.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Response))).ToList();
                        toFinding.RelatedResponses = toFindingRelatedResponses.Where(rolloverItemXref => !rolloverItemXref.IsNullOrDefault() && !rolloverItemXref.ToID.IsNullOrDefault()).Select(relatedItemXref => new NewRelatedItem
                        {
                            ItemID = relatedItemXref.ToID
                        }).ToList();

                        var relatedRisks = fromRisks.Where(y => y.IsDeleted == false && y.EvaluationPeriodId == fromId &&
                            (y.DeactivationDate == null || y.DeactivationDate > toEvaluationPeriod.EndDate))
                        .Join(
                            itemRelationships,
                            r => r.Id,
                            l => l.TargetId,
                            (r, l) => new { r, l })
                        .Where(rl => rl.l.SourceId == item.Id && rl.l.RelationshipType == ItemRelationshipTypeEnum.Related.EnumToString())
                        .Select(rl => new RelatedItem
                        {
                            ItemID = rl.r.Id,
                            Name = rl.r.Name,
                        })
                        .ToList();

                        // For risks only an absent entry is dropped. The ToID of a found entry is
                        // used as it stands.
                        var toFindingRelatedRisks = relatedRisks.Select(relatedItem => rolloverItemsXref.FirstOrDefault(rolloverItemXref => rolloverItemXref.Name.Equals(relatedItem.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Risk))).ToList();
                        toFinding.RelatedRisks = toFindingRelatedRisks.Where(rolloverItemXref => !rolloverItemXref.IsNullOrDefault()).Select(relatedItemXref => new NewRelatedItem
                        {
                            ItemID = relatedItemXref.ToID
                        }).ToList();

                        var relatedObjectives = fromObjectives
                        .Join(
                            itemRelationships,
                            r => r.Id,
                            l => l.TargetId,
                            (r, l) => new { r, l })
                        .Where(rl => rl.l.SourceId == item.Id && rl.l.RelationshipType == ItemRelationshipTypeEnum.Related.EnumToString())
                        .Select(rl => new RelatedItem
                        {
                            ItemID = rl.r.Id,
                            Name = rl.r.Name,
                        })
                        .ToList();

                        // Every loaded objective has an entry, so First finds one for each related
                        // objective.
                        var toFindingRelatedObjectives = relatedObjectives.Select(relatedItem => rolloverItemsXref.First(rolloverItemXref => rolloverItemXref.Name.Equals(relatedItem.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Objective))).ToList();
                        toFinding.RelatedObjectives = toFindingRelatedObjectives.Select(relatedItemXref => new NewRelatedItem
                        {
                            ItemID = relatedItemXref.ToID
                        }).ToList();

                        var relatedComponents = fromComponents
                        .Join(
                            itemRelationships,
                            r => r.Id,
                            l => l.TargetId,
                            (r, l) => new { r, l })
                        .Where(rl => rl.l.SourceId == item.Id && rl.l.RelationshipType == ItemRelationshipTypeEnum.Related.EnumToString())
                        .Select(rl => new RelatedItem
                        {
                            ItemID = rl.r.Id,
                            Name = rl.r.Name,
                        })
                        .ToList();

                        // Related components map to their copies by name in the same way, and
                        // every loaded component has an entry.
                        var toFindingRelatedComponents = relatedComponents.Select(relatedItem => rolloverItemsXref.First(rolloverItemXref => rolloverItemXref.Name.Equals(relatedItem.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Component))).ToList();
                        toFinding.RelatedComponents = toFindingRelatedComponents.Select(relatedItemXref => new NewRelatedItem
                        {
                            ItemID = relatedItemXref.ToID
                        }).ToList();

                        // A finding is kept only if at least one of its five link lists is
                        // non-empty after the mapping above. A finding whose linked items were all
                        // left behind is therefore not copied.
                        if (toFinding.RelatedComponents.Count().IsZero() && toFinding.RelatedObjectives.Count().IsZero() && toFinding.RelatedResponses.Count().IsZero() && toFinding.RelatedRisks.Count().IsZero() && toFinding.RelatedTests.Count().IsZero())
                        {
                            // move on, it was never associated with anything.
                        }
                        else toFindings.Add(toFinding);
                    }

                    if (!toFindings.Count.IsZero())
                    {
                        // The finding batch call is the only create call here that also receives
                        // the full cross-reference list.
                        var rolloverFindings = await this._findingRepository.BatchCreateFindings(toFindings, rolloverItemsXref);
                        foreach (var rolloverItem in rolloverFindings)
                        {
                            // Finding IDs are written back like the others. Nothing later in this
                            // method reads them.
                            var fromXref = rolloverItemsXref.First(rolloverItemXref => rolloverItemXref.Name.Equals(rolloverItem.Name) && rolloverItemXref.FromType.Equals(ItemTypeEnum.Finding));
                            fromXref.ToID = rolloverItem.ID;
                            fromXref.ToType = ItemTypeEnum.Finding;
                        }
                    }
                    #endregion

                    // The source period is marked as rolled forward and saved through this
                    // context, so the flag is committed with the transaction.
                    fromEvaluationPeriod.HasRolledForward = true;
                    context.EvaluationPeriods.Update(fromEvaluationPeriod);

                    await context.SaveChangesAsync();
                    // The commit comes before the notification and audit calls, so those run only
                    // once the save and commit have completed without an exception.
                    await transaction.CommitAsync();

                    // The notification name is derived from the enum member's name: underscores
                    // become spaces, and ToSentence then reformats the result. The target period
                    // is passed as the subject of the notification.
                    await this._notificationRepository.CreateNotification(new NewNotification
                    {
                        Name = NotificationTriggerConditionEnum.EvaluationPeriod_RolledForward.EnumToString().Replace('_', ' ').ToSentence(false),
                        NotificationType = NotificationTypeEnum.EvaluationPeriod,
                        NotificationTriggerCondition = NotificationTriggerConditionEnum.EvaluationPeriod_RolledForward
                    }, toEvaluationPeriod, null);

                    // The audit entry records a roll-forward change with the source period and the
                    // target period.
                    await this._auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.RollForward, fromEvaluationPeriod, toEvaluationPeriod);
                }
                catch (Exception e)
                {
                    // The exception is written to the trace output and the transaction is rolled
                    // back. The bare throw then rethrows the exception with its original stack
                    // trace.
                    Trace.WriteLine(e);
                    await transaction.RollbackAsync();
                    throw;
                }
            }
        }
    }
}
