/*
 * Builds the export data for one evaluation period. It produces flat lists of requirements,
 * objectives, risks and responses, each with its standards, citations, owner IDs and resolved
 * CreatedBy and LastModifiedBy values, plus lists of the item relationships that touch those
 * items. Every method takes the period ID, reads through the shared _context, maps entity rows to
 * export types with _mapper, and then fills in the fields the mapping does not set. Standards and
 * citations are resolved against in-memory copies of the whole Standard and Citation tables,
 * loaded once per call. The relationship exporters for requirements, objectives and risks first
 * call the matching item exporter and use only its IDs, while the response relationship exporter
 * reads Response rows itself.
 */
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.FileImport.DTO;
using GALBERIX.ISQM.Logging;
using GALBERIX.ISQM.Repositories;
using GALBERIX.ISQM.Shared;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALBERIX.ISQM.Data
{
    public partial class EvaluationPeriodRepository : IEvaluationPeriodRepository
    {

        #region Export Content

        /// <summary>
        /// Collect the Requirements belonging to an EvaluationPeriod
        /// </summary>
        public List<ExportRequirement> GetExportRequirements(Guid evaluationPeriodID)
        {
            // get Dto requirements
            List<Requirement> dtoRequirements = _context.Requirement.Where(objective => objective.EvaluationPeriodId == evaluationPeriodID).ToList();

            // get Dto Requirement Owners
            List<RequirementOwner> exportRequirementOwners = dtoRequirements.Join(_context.RequirementOwner,
                                                        ObjOwnerLow => ObjOwnerLow.Id,
                                                        ObjOwnerUp => ObjOwnerUp.RequirementId,
                                                        (ObjOwnerOut, ObjOwnerIn) => new { requirement = ObjOwnerOut, requirementOwner = ObjOwnerIn })
                                            .Where(output => output.requirement.EvaluationPeriodId == evaluationPeriodID)
                                            .Join(_context.ApplicationPermission,
                                                        requirement => requirement.requirementOwner.OwnerId,
                                                        permission => permission.Id,
                                                        (output, permission) => new { output.requirementOwner, applicationPermission = permission })
                                            .Select(output => output.requirementOwner).ToList();

            // get Dto Requirement Standard
            List<RequirementStandard> dtoRequirementStandards = dtoRequirements.Join(_context.RequirementStandard,
                                                                ObjLow => ObjLow.Id,
                                                                ObjtUp => ObjtUp.RequirementId,
                                                                (objLeft, objRight) => new { subjectMatter = objLeft, objectiveStandard = objRight })
                                                                .Where(objectiveStandard => objectiveStandard.objectiveStandard.EvaluationPeriodId == evaluationPeriodID)
                                                                .Select(ObjectiveSubjectMatter => ObjectiveSubjectMatter.objectiveStandard)
                                                                .ToList();

            // get Dto Requirement Citation
            List<RequirementCitation> dtoRequirementCitation = dtoRequirements.Join(_context.RequirementCitation,
                                                                ObjLow => ObjLow.Id,
                                                                ObjtUp => ObjtUp.RequirementId,
                                                                (objLeft, objRight) => new { subjectMatter = objLeft, objectiveigation = objRight })
                                                                .Where(item => item.objectiveigation.EvaluationPeriodId == evaluationPeriodID)
                                                                .Select(Objectivesigation => Objectivesigation.objectiveigation).ToList();

            // Get relevant standards and citations
            List<DTOModels.Standard> existingStandards = _context.Standard.ToList();

            // Both lookup lists hold every Standard and Citation row, not just the ones linked to
            // this period, so each link row below is resolved in memory without a query per link.
            List<DTOModels.Citation> existingCitations = _context.Citation.ToList();

            // now create export objects
            List<ExportRequirement> exportRequirements = new List<ExportRequirement>();
            // Each requirement yields exactly one export object, in the order of dtoRequirements,
            // so an empty period returns an empty list.
            foreach(Requirement dtoRequirement in dtoRequirements)
            {
                // The filters that follow compare link rows against exportRequirement.ID, so they
                // rely on this mapping carrying the entity's Id into ID. First throws
                // InvalidOperationException if a link row names a StandardId or CitationId that
                // has no row in the lookup lists.
                ExportRequirement exportRequirement = _mapper.Map<ExportRequirement>(dtoRequirement);
                // get Standards
                exportRequirement.Standards = dtoRequirementStandards.Where(dtoStandard => dtoStandard.RequirementId == exportRequirement.ID)
                                                                          .Select(dtoStandard => _mapper.Map<Domain.Standard>(existingStandards.First(standard => standard.Id == dtoStandard.StandardId))).ToList();

                // get Citations
                exportRequirement.Citations = dtoRequirementCitation.Where(dtoCitation => dtoCitation.RequirementId == exportRequirement.ID)
                                                                          .Select(dtoCitation => _mapper.Map<Domain.Citation>(existingCitations.First(citation => citation.Id == dtoCitation.CitationId))).ToList();

                // get OwnerIDs
                exportRequirement.OwnerIDs = exportRequirementOwners.Where(objOwner => objOwner.RequirementId == exportRequirement.ID)
                                                                              .Select(objOwner => objOwner.OwnerId).ToList();

                // get CreatedBy
                exportRequirement.CreatedBy = GetApplicationPermissionUser(exportRequirement.CreatedBy);

                // get LastModifiedBy
                exportRequirement.LastModifiedBy = GetApplicationPermissionUser(exportRequirement.LastModifiedBy);

                // add to list
                exportRequirements.Add(exportRequirement);
            }

            // GetExportRequirementsItemRelationships calls this method and uses only the ID of
            // each returned object.
            return exportRequirements;
        }

        /// <summary>
        /// Follows the same steps as GetExportRequirements against the Objective tables. Link rows
        /// are matched by ObjectiveId, owners are kept only when their OwnerId matches an
        /// ApplicationPermission Id, and standard and citation links must also carry this
        /// evaluationPeriodID.
        /// </summary>
        public List<ExportObjective> GetExportObjectives(Guid evaluationPeriodID)
        {
            // Objectives are materialized first, so the joins below run as in-memory LINQ over
            // this list, pairing each objective with the link rows whose ObjectiveId equals its
            // Id.
            List<Objective> dtoObjectives = _context.Objective.Where(objective => objective.EvaluationPeriodId == evaluationPeriodID).ToList();

            // get Dto Objective Owners
            List<ObjectiveOwner> exportObjectiveOwners = dtoObjectives.Join(_context.ObjectiveOwner,
                                                        ObjOwnerLow => ObjOwnerLow.Id,
                                                        ObjOwnerUp => ObjOwnerUp.ObjectiveId,
                                                        (ObjOwnerOut, ObjOwnerIn) => new { objective = ObjOwnerOut, objectiveOwner = ObjOwnerIn })
                                            .Join(_context.ApplicationPermission,
                                                        objective => objective.objectiveOwner.OwnerId,
                                                        permission => permission.Id,
                                                        (output, permission) => new { output.objectiveOwner, applicationPermission = permission })
                                            .Select(output => output.objectiveOwner).ToList();


            // get Dto Objective Standard
            List<ObjectiveStandard> dtoObjectiveStandards = dtoObjectives.Join(_context.ObjectiveStandard,
                                                                ObjLow => ObjLow.Id,
                                                                ObjtUp => ObjtUp.ObjectiveId,
                                                                (objLeft, objRight) => new { objective = objLeft, objectiveStandard = objRight })
                                                                .Where(objectiveStandard => objectiveStandard.objectiveStandard.EvaluationPeriodId == evaluationPeriodID)
                                                                .Select(ObjectiveSubjectMatter => ObjectiveSubjectMatter.objectiveStandard)
                                                                .ToList();

            // get Dto Objective Citation
            List<ObjectiveCitation> dtoObjectiveCitation = dtoObjectives.Join(_context.ObjectiveCitation,
                                                                ObjLow => ObjLow.Id,
                                                                ObjtUp => ObjtUp.ObjectiveId,
                                                                (objLeft, objRight) => new { objective = objLeft, objectiveigation = objRight })
                                                                .Where(item => item.objectiveigation.EvaluationPeriodId == evaluationPeriodID)
                                                                .Select(Objectivesigation => Objectivesigation.objectiveigation).ToList();


            // Get relevant standards and citations
            List<DTOModels.Standard> existingStandards = _context.Standard.ToList();

            // Loaded in full for the same reason as in GetExportRequirements: each link's
            // StandardId or CitationId is looked up in these lists with First.
            List<DTOModels.Citation> existingCitations = _context.Citation.ToList();

            // now create export objects
            List<ExportObjective> exportObjectives = new List<ExportObjective>();

            // An objective without link rows still gets an export object, with empty Standards,
            // Citations and OwnerIDs lists rather than null, because Where(...).ToList() returns
            // an empty list.
            foreach (var dtoObjective in dtoObjectives)
            {
                // ID must hold the objective's key, because every filter below matches on
                // exportObjective.ID. A link to a missing Standard or Citation makes First throw.
                ExportObjective exportObjective = _mapper.Map<ExportObjective>(dtoObjective);

                // get Standards
                exportObjective.Standards = dtoObjectiveStandards.Where(dtoStandard => dtoStandard.ObjectiveId == exportObjective.ID)
                                                                          .Select(dtoStandard => _mapper.Map<Domain.Standard>(existingStandards.First(standard => standard.Id == dtoStandard.StandardId))).ToList();

                // get Citations
                exportObjective.Citations = dtoObjectiveCitation.Where(dtoCitation => dtoCitation.ObjectiveId == exportObjective.ID)
                                                                          .Select(dtoCitation => _mapper.Map<Domain.Citation>(existingCitations.First(citation => citation.Id == dtoCitation.CitationId))).ToList();

                // get OwnerIDs
                exportObjective.OwnerIDs = exportObjectiveOwners.Where(objOwner => objOwner.ObjectiveId == exportObjective.ID)
                                                                              .Select(objOwner => objOwner.OwnerId).ToList();

                // get CreatedBy
                exportObjective.CreatedBy = GetApplicationPermissionUser(exportObjective.CreatedBy);

                // get LastModifiedBy
                exportObjective.LastModifiedBy = GetApplicationPermissionUser(exportObjective.LastModifiedBy);

                // add to list
                exportObjectives.Add(exportObjective);
            }
            // GetExportObjectivesItemRelationships uses this list only for the objective IDs.
            return exportObjectives;
        }

        /// <summary>
        /// Unlike the requirement and objective exporters, this method takes standards and
        /// citations from each risk's FaceOfEngagement rather than from period-filtered link
        /// tables. It also adds the code and name of each risk's SignificanceOfEffect and
        /// PossibilityOfOccurrence.
        /// </summary>
        public List<ExportRisk> GetExportRisks(Guid evaluationPeriodID)
        {
            // get the Risks in this EP
            var dtoRisks = _context.Risk.Where(risk =>
                (risk.EvaluationPeriodId == evaluationPeriodID)
                ).ToList();

            // get Dto Owners
            List<RiskOwner> relatedDtoRiskOwner = dtoRisks.Join(_context.RiskOwner,
                                                        RiskOwnerLow => RiskOwnerLow.Id,
                                                        RiskOwnerUp => RiskOwnerUp.RiskId,
                                                        (RiskOwnerOut, RiskOwnerIn) => new { risk = RiskOwnerOut, riskOwner = RiskOwnerIn })
                                                        .Where(output => output.risk.EvaluationPeriodId == evaluationPeriodID)
                                                        .Join(_context.ApplicationPermission,
                                                                risk => risk.riskOwner.OwnerId,
                                                                permission => permission.Id,
                                                                (output, permission) => new { output.riskOwner, applicationPermission = permission })
                                                        .Select(output => output.riskOwner).ToList();

            // get relevant standards and citations
            var existingStandards = _context.Standard.ToList();
            // Whole-table copies, used only by the First lookups that resolve FaceOfEngagement
            // links inside the loop.
            var existingCitations = _context.Citation.ToList();

            // Filled in the same order as dtoRisks, one entry per risk.
            var exportRisks = new List<ExportRisk>();

            // Each pass makes two extra single-row queries for the lookup tables, so a period with
            // 50 risks issues 100 of them on top of the initial loads.
            foreach (var dtoRisk in dtoRisks)
            {
                // create the ExportRisk
                ExportRisk exportRisk = _mapper.Map<ExportRisk>(dtoRisk);

                // The two lookup keys are copied straight from the entity. The same keys are
                // assigned again after the lookups below, so ID, Code and Name always describe the
                // same row.
                exportRisk.PossibilityOfOccurrenceID = dtoRisk.PossibilityOfOccurrenceId;
                exportRisk.SignificanceOfEffectID = dtoRisk.SignificanceOfEffectId;

                // map its related Standards and Citations
                exportRisk.Standards = dtoRisk.FaceOfEngagement.Standards.Select(standard =>
                {
                    // First throws InvalidOperationException when a FaceOfEngagement standard link
                    // has a StandardId that is not in existingStandards.
                    var currentStandard = existingStandards.First(existingStandard => existingStandard.Id == standard.StandardId);
                    // Only the referenced Standard is mapped, so the link object's own fields do
                    // not reach the export.
                    return _mapper.Map<Domain.Standard>(currentStandard);
                }).ToList();
                // Citations follow the same rule: one Domain.Citation for each FaceOfEngagement
                // citation link, in link order, and a missing CitationId throws.
                exportRisk.Citations = dtoRisk.FaceOfEngagement.Citations.Select(citation =>
                {
                    var currentCitation = existingCitations.First(existingCitation => existingCitation.Id == citation.CitationId);
                    return _mapper.Map<Domain.Citation>(currentCitation);
                }).ToList();
                // Owner IDs come from relatedDtoRiskOwner, so only owners whose OwnerId matched an
                // ApplicationPermission row appear here.
                exportRisk.OwnerIDs = relatedDtoRiskOwner.Where(riskOwner => riskOwner.RiskId == exportRisk.ID)
                                                                              .Select(riskOwner => riskOwner.OwnerId).ToList();

                // The stored Guid is passed through GetApplicationPermissionUser, and the Guid it
                // returns replaces the original value on the export object.
                exportRisk.CreatedBy = GetApplicationPermissionUser(exportRisk.CreatedBy);
                exportRisk.LastModifiedBy = GetApplicationPermissionUser(exportRisk.LastModifiedBy);

                // get the SignificanceOfEffect/PossibilityOfOccurrence CODE and NAME
                var significanceOfEffect = _context.SignificanceOfEffect.First(significanceOfEffect => significanceOfEffect.Id.Equals(dtoRisk.SignificanceOfEffectId));
                // Both lookups query the database by Id with First. A risk whose
                // SignificanceOfEffectId or PossibilityOfOccurrenceId has no matching row throws
                // InvalidOperationException and ends the whole export.
                var possibilityOfOccurrence = _context.PossibilityOfOccurrence.First(possibilityOfOccurrence => possibilityOfOccurrence.Id.Equals(dtoRisk.PossibilityOfOccurrenceId));

                // map the Code/Name
                exportRisk.SignificanceOfEffectID = dtoRisk.SignificanceOfEffectId;
                // Code and Name are copied as stored in the SignificanceOfEffect row found above.
                exportRisk.SignificanceOfEffectCode = significanceOfEffect.Code;
                exportRisk.SignificanceOfEffectName = significanceOfEffect.Name;

                exportRisk.PossibilityOfOccurrenceID = dtoRisk.PossibilityOfOccurrenceId;
                // Code and Name are copied as stored in the PossibilityOfOccurrence row found
                // above.
                exportRisk.PossibilityOfOccurrenceCode = possibilityOfOccurrence.Code;
                exportRisk.PossibilityOfOccurrenceName = possibilityOfOccurrence.Name;

                // Added only after every lookup has succeeded, so a failure never leaves a
                // half-filled risk in the list.
                exportRisks.Add(exportRisk);
            }

            // GetExportRisksItemRelationships uses only the IDs from this list.
            return exportRisks;
        }

        /// <summary>
        /// Exports each response in the period with its standards, citations, owners and resolved
        /// users. It also attaches the risks, requirements, tests and findings linked to that
        /// response through ItemRelationship rows.
        /// </summary>
        public List<ExportResponse> GetExportResponses(Guid evaluationPeriodID)
        {
            // get the Responses in this EP
            var dtoResponses = _context.Response.Where(dtoResponse =>
                        (dtoResponse.EvaluationPeriodId == evaluationPeriodID)
                      ).ToList();

            // get DTO Owners
            var relatedDtoResponseOwner = dtoResponses.Join(_context.ResponseOwner,
                                                    responseLow => responseLow.Id,
                                                    responseUp => responseUp.ResponseId,
                                                    (responseOut, responseIn) => new { response = responseOut, responseOwner = responseIn })
                                        .Where(output => output.response.EvaluationPeriodId == evaluationPeriodID)
                                        .Join(_context.ApplicationPermission,
                                                    response => response.responseOwner.OwnerId,
                                                    permission => permission.Id,
                                                    (output, permission) => new { output.responseOwner, applicationPermission = permission })
                                        .Select(output => output.responseOwner).ToList();

            // get Standards, Citations, OwnerIDs, CreatedBy, LastModifiedBy, Risk IDs, Test IDs, Requirement IDs, Finding IDs
            var existingStandards = _context.Standard.ToList();
            // Whole-table copies used to resolve the FaceOfEngagement standard and citation links
            // of each response.
            var existingCitations = _context.Citation.ToList();

            // One entry per response, in the order of dtoResponses.
            var exportResponses = new List<ExportResponse>();

            // For each response, four queries join ItemRelationship with one entity table. Risks
            // and requirements are matched where the response is SourceId and the type is
            // RelatedTo, and tests where it is SourceId and the type is StronglyRelatedTo.
            // Findings are matched where the response is TargetId with RelatedTo, joining on
            // SourceId because the finding is the source.
            foreach (var dtoResponse in dtoResponses)
            {

                // The four queries below filter on exportResponse.ID, so this mapping must run
                // before them and must carry the response's Id into ID.
                var exportResponse = _mapper.Map<ExportResponse>(dtoResponse);

                // get the DTO Risks where the current response is the source
                var relatedDtoRisksFromSourceResponse = _context.ItemRelationship.Join(
                                                            _context.Risk,
                                                            itemRelationship => itemRelationship.TargetId,
                                                            risk => risk.Id,
                                                            (itemRelationship, risk) => new { itemRelationship = itemRelationship, risk = risk })
                                    .Where(output =>
                                            output.itemRelationship.SourceId == exportResponse.ID &&
                                            output.itemRelationship.RelationshipType == ItemRelationshipTypeEnum.RelatedTo.EnumToString()
                                    ).Select(output => output.risk).ToList();

                // get the DTO Requirements where the current response is the source
                var relatedDtoRequirementsFromSourceResponse = _context.ItemRelationship.Join(
                                                            _context.Requirement,
                                                            itemRelationship => itemRelationship.TargetId,
                                                            requirement => requirement.Id,
                                                            (itemRelationship, requirement) => new { itemRelationship = itemRelationship, requirement = requirement })
                                    .Where(output =>
                                            output.itemRelationship.SourceId == exportResponse.ID &&
                                            output.itemRelationship.RelationshipType == ItemRelationshipTypeEnum.RelatedTo.EnumToString()
                                    ).Select(output => output.requirement).ToList();

                // get the DTO Tests where the current response is the source
                var relatedDtoTestsFromSourceResponse = _context.ItemRelationship.Join(
                                                            _context.Test,
                                                            itemRelationship => itemRelationship.TargetId,
                                                            test => test.Id,
                                                            (itemRelationship, test) => new { itemRelationship = itemRelationship, test = test })
                                    .Where(output =>
                                            output.itemRelationship.SourceId == exportResponse.ID &&
                                            output.itemRelationship.RelationshipType == ItemRelationshipTypeEnum.StronglyRelatedTo.EnumToString()
                                    ).Select(output => output.test).ToList();

                // get the DTO Findings where the current response is the target
                var relatedDtoFindingsTowardsTargetResponse = _context.ItemRelationship.Join(
                                                            _context.Finding,
                                                            itemRelationship => itemRelationship.SourceId,
                                                            finding => finding.Id,
                                                            (itemRelationship, finding) => new { itemRelationship = itemRelationship, finding = finding })
                                    .Where(output =>
                                            output.itemRelationship.TargetId == exportResponse.ID &&
                                            output.itemRelationship.RelationshipType == ItemRelationshipTypeEnum.RelatedTo.EnumToString()
                                    ).Select(output => output.finding).ToList();

                // Standards come from the response's FaceOfEngagement links, and First throws if a
                // StandardId is missing from existingStandards.
                exportResponse.Standards = dtoResponse.FaceOfEngagement.Standards.Select(standard =>
                {
                    var currentStandard = existingStandards.First(existingStandard => existingStandard.Id == standard.StandardId);
                    return _mapper.Map<Domain.Standard>(currentStandard);
                }).ToList();

                // Citations are resolved the same way, one Domain.Citation per link, in link
                // order.
                exportResponse.Citations = dtoResponse.FaceOfEngagement.Citations.Select(citation =>
                {
                    var currentCitation = existingCitations.First(existingCitation => existingCitation.Id == citation.CitationId);
                    return _mapper.Map<Domain.Citation>(currentCitation);
                }).ToList();

                // Only owners that matched an ApplicationPermission row in the join above are
                // listed.
                exportResponse.OwnerIDs = relatedDtoResponseOwner.Where(responseOwner => responseOwner.ResponseId == exportResponse.ID)
                                                                              .Select(responseOwner => responseOwner.OwnerId).ToList();

                // The original Guid is kept in a local, then replaced with the result of
                // GetApplicationPermissionUser.
                Guid createdByApplicationPermission = exportResponse.CreatedBy;
                exportResponse.CreatedBy = GetApplicationPermissionUser(createdByApplicationPermission);

                // LastModifiedBy is resolved the same way as CreatedBy.
                Guid lastModifiedByApplicationPermission = exportResponse.LastModifiedBy;
                exportResponse.LastModifiedBy = GetApplicationPermissionUser(lastModifiedByApplicationPermission);

                // Related items are converted with _mapper only. Unlike GetExportRisks, nothing
                // here fills their Standards, Citations, OwnerIDs or lookup codes, so those hold
                // whatever the mapping produces.
                exportResponse.Risks = relatedDtoRisksFromSourceResponse.Select(x => _mapper.Map<ExportRisk>(x)).ToList();

                // Requirements linked from this response get the same mapping-only treatment.
                exportResponse.Requirements = relatedDtoRequirementsFromSourceResponse.Select(x => _mapper.Map<ExportRequirement>(x)).ToList();

                // Tests are those joined through StronglyRelatedTo rows, not RelatedTo rows.
                exportResponse.Tests = relatedDtoTestsFromSourceResponse.Select(x => _mapper.Map<ExportTest>(x)).ToList();

                // Findings are the sources of RelatedTo rows whose target is this response.
                exportResponse.Findings = relatedDtoFindingsTowardsTargetResponse.Select(x => _mapper.Map<ExportFinding>(x)).ToList();

                exportResponses.Add(exportResponse);
            }

            // Each response appears once, with empty lists where it has no links.
            return exportResponses;
        }

        /// <summary>
        /// Exports the ItemRelationship rows in this period that touch any requirement: those where
        /// the requirement is the target of a RelatedTo link, and those where it is the source of a
        /// link of any type.
        /// </summary>
        public List<ExportItemRelationship> GetExportRequirementsItemRelationships(Guid evaluationPeriodID)
        {
            var exportItemRelationships = new List<ExportItemRelationship>();

            // The full requirement export is built here, but only each requirement's ID is read
            // from it.
            var getExportRequirements = GetExportRequirements(evaluationPeriodID);

            // One database query runs per requirement. A row that links two requirements of this
            // period matches both of them, so it is added once for each.
            foreach (var exportRequirement in getExportRequirements)
            {
                // get the item relationships where the Requirement is findable
                var relatedDtoItemRelationships = _context.ItemRelationship.Where(itemRelationship =>
                        (
                            ((exportRequirement.ID == itemRelationship.TargetId && itemRelationship.RelationshipType == ItemRelationshipTypeEnum.RelatedTo.EnumToString()) ||
                             exportRequirement.ID == itemRelationship.SourceId)
                        ) &&
                        itemRelationship.EvaluationPeriodId == evaluationPeriodID).ToList();

                // Each row is mapped, then its raw Guids are replaced by system identifiers and
                // names looked up per entity.
                relatedDtoItemRelationships.ForEach(itemRelationship =>
                {
                    var exportItemRelationship = _mapper.Map<ExportItemRelationship>(itemRelationship);
                    // GetEntitySystemIdentifier and GetEntityName are awaited synchronously
                    // through .Result, four calls per row, and any exception they raise surfaces
                    // from here.
                    exportItemRelationship.TargetID = GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                    exportItemRelationship.SourceID = GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                    exportItemRelationship.TargetName = GetEntityName(itemRelationship.TargetId).Result;
                    exportItemRelationship.SourceName = GetEntityName(itemRelationship.SourceId).Result;
                    // Rows are appended in requirement order, and within a requirement in the
                    // order the query returned them.
                    exportItemRelationships.Add(exportItemRelationship);
                });
            }
            // Empty when the period has no requirements or none of them has a matching
            // relationship row.
            return exportItemRelationships;
        }

        /// <summary>
        /// Same selection as for requirements, applied to objectives: RelatedTo rows where the
        /// objective is the target, plus any row where it is the source, limited to this
        /// evaluationPeriodID.
        /// </summary>
        public List<ExportItemRelationship> GetExportObjectivesItemRelationships(Guid evaluationPeriodID)
        {
            var exportItemRelationships = new List<ExportItemRelationship>();

            // Only the ID of each exported objective is read from this list.
            var getExportObjectives = GetExportObjectives(evaluationPeriodID);

            // One query per objective, so a row linking two objectives of this period is exported
            // twice.
            foreach (var exportObjective in getExportObjectives)
            {
                // get the item relationships where the Objective is findable
                var relatedDtoItemRelationships = _context.ItemRelationship.Where(itemRelationship =>
                        (
                            ((exportObjective.ID == itemRelationship.TargetId && itemRelationship.RelationshipType == ItemRelationshipTypeEnum.RelatedTo.EnumToString()) ||
                             exportObjective.ID == itemRelationship.SourceId)
                        ) &&
                        itemRelationship.EvaluationPeriodId == evaluationPeriodID).ToList();

                // Identifiers and names are resolved per row exactly as in
                // GetExportRequirementsItemRelationships.
                relatedDtoItemRelationships.ForEach(itemRelationship =>
                {
                    var exportItemRelationship = _mapper.Map<ExportItemRelationship>(itemRelationship);
                    // Blocking .Result calls: each row costs four lookups, two for identifiers and
                    // two for names.
                    exportItemRelationship.TargetID = GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                    exportItemRelationship.SourceID = GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                    exportItemRelationship.TargetName = GetEntityName(itemRelationship.TargetId).Result;
                    exportItemRelationship.SourceName = GetEntityName(itemRelationship.SourceId).Result;
                    exportItemRelationships.Add(exportItemRelationship);
                });
            }
            // Empty when no objective in the period is linked.
            return exportItemRelationships;
        }

        /// <summary>
        /// Reads the ReadItemRelationship rows in which any risk of the period is the parent or the
        /// child, and builds each export row directly from the parent and child fields of that row.
        /// </summary>
        public List<ExportItemRelationship> GetExportRisksItemRelationships(Guid evaluationPeriodID)
        {
            // The full risk export is built here, but only the risk IDs are read from it.
            var getExportRisks = GetExportRisks(evaluationPeriodID);

            var exportItemRelationships = new List<ExportItemRelationship>();

            // Contains over the risk ID list matches rows by ParentId or ChildId. No period filter
            // is applied, so the scope comes only from the risk IDs, and an empty risk list yields
            // no rows.
            var relatedDtoItemRelationships = _context.ReadItemRelationship.Where(itemRelationship =>
                        getExportRisks.Select(x => x.ID).Contains(itemRelationship.ParentId) ||
                        getExportRisks.Select(x => x.ID).Contains(itemRelationship.ChildId)).ToList();

            relatedDtoItemRelationships.ForEach(itemRelationship =>
            {
                // The row is built by hand instead of through _mapper, because the read rows
                // already carry an identifier, a name and a type for both sides.
                ExportItemRelationship exportItemRelationship = new ExportItemRelationship();
                exportItemRelationship.ID = new Guid();
                // The child side becomes the target and the parent side the source.
                exportItemRelationship.TargetID = itemRelationship.ChildIdentifier;
                exportItemRelationship.TargetName = itemRelationship.ChildName;
                exportItemRelationship.TargetType = itemRelationship.ChildType;
                // The label depends only on the parent's type. For example, a Requirement parent
                // with a Risk child gives "Parent", while a Response parent with a Risk child
                // gives "Related".
                exportItemRelationship.RelationshipType = itemRelationship.ParentType.Equals(ItemTypeEnum.Requirement.EnumToString()) ? "Parent" : "Related";
                // SourceID gets the parent's identifier, not its Guid, matching what the other
                // exporters store after GetEntitySystemIdentifier.
                exportItemRelationship.SourceID = itemRelationship.ParentIdentifier;
                exportItemRelationship.SourceName = itemRelationship.ParentName;
                exportItemRelationship.SourceType = itemRelationship.ParentType;
                exportItemRelationships.Add(exportItemRelationship);
            });

            // One export row per matched read row, in query order.
            return exportItemRelationships;
        }

        /// <summary>
        /// Exports the ItemRelationship rows attached to each response in the period, using the
        /// same four joins as GetExportResponses but keeping the relationship rows instead of the
        /// linked entities.
        /// </summary>
        public List<ExportItemRelationship> GetExportResponsesItemRelationships(Guid evaluationPeriodID)
        {
            // get the Responses in this EP
            var dtoResponses = _context.Response.Where(dtoResponse =>
                        (dtoResponse.EvaluationPeriodId == evaluationPeriodID)
                      ).ToList();

            // Rows are appended grouped by response, and within each response in the order risks,
            // requirements, tests, findings.
            var exportItemRelationships = new List<ExportItemRelationship>();

            // Four queries run per response. They filter on dtoResponse.Id directly, because no
            // export objects are built here.
            foreach (var dtoResponse in dtoResponses)
            {
                // get the DTO Risks where the current response is the source
                var relatedDtoRisksFromSourceResponse = _context.ItemRelationship.Join(
                                                            _context.Risk,
                                                            itemRelationship => itemRelationship.TargetId,
                                                            risk => risk.Id,
                                                            (itemRelationship, risk) => new { itemRelationship = itemRelationship, risk = risk })
                                    .Where(output =>
                                            output.itemRelationship.SourceId == dtoResponse.Id &&
                                            output.itemRelationship.RelationshipType == ItemRelationshipTypeEnum.RelatedTo.EnumToString()
                                    ).Select(output => output.itemRelationship).ToList();

                // get the DTO Requirements where the current response is the source
                var relatedDtoRequirementsFromSourceResponse = _context.ItemRelationship.Join(
                                                            _context.Requirement,
                                                            itemRelationship => itemRelationship.TargetId,
                                                            requirement => requirement.Id,
                                                            (itemRelationship, requirement) => new { itemRelationship = itemRelationship, requirement = requirement })
                                    .Where(output =>
                                            output.itemRelationship.SourceId == dtoResponse.Id &&
                                            output.itemRelationship.RelationshipType == ItemRelationshipTypeEnum.RelatedTo.EnumToString()
                                    ).Select(output => output.itemRelationship).ToList();

                // get the DTO Tests where the current response is the source
                var relatedDtoTestsFromSourceResponse = _context.ItemRelationship.Join(
                                                            _context.Test,
                                                            itemRelationship => itemRelationship.TargetId,
                                                            test => test.Id,
                                                            (itemRelationship, test) => new { itemRelationship = itemRelationship, test = test })
                                    .Where(output =>
                                            output.itemRelationship.SourceId == dtoResponse.Id &&
                                            output.itemRelationship.RelationshipType == ItemRelationshipTypeEnum.StronglyRelatedTo.EnumToString()
                                    ).Select(output => output.itemRelationship).ToList();

                // get the DTO Findings where the current response is the target
                var relatedDtoFindingsTowardsTargetResponse = _context.ItemRelationship.Join(
                                                            _context.Finding,
                                                            itemRelationship => itemRelationship.SourceId,
                                                            finding => finding.Id,
                                                            (itemRelationship, finding) => new { itemRelationship = itemRelationship, finding = finding })
                                    .Where(output =>
                                            output.itemRelationship.TargetId == dtoResponse.Id &&
                                            output.itemRelationship.RelationshipType == ItemRelationshipTypeEnum.RelatedTo.EnumToString()
                                    ).Select(output => output.itemRelationship).ToList();

                // Rows where the response is the source of a RelatedTo link to a risk.
                relatedDtoRisksFromSourceResponse.ForEach(itemRelationship =>
                {
                    var exportItemRelationship = _mapper.Map<ExportItemRelationship>(itemRelationship);
                    // Guids are replaced by identifiers and names through synchronous .Result
                    // waits, as in the other relationship exporters.
                    exportItemRelationship.TargetID = GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                    exportItemRelationship.SourceID = GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                    exportItemRelationship.TargetName = GetEntityName(itemRelationship.TargetId).Result;
                    exportItemRelationship.SourceName = GetEntityName(itemRelationship.SourceId).Result;
                    exportItemRelationships.Add(exportItemRelationship);
                });

                // Rows where the response is the source of a RelatedTo link to a requirement.
                relatedDtoRequirementsFromSourceResponse.ForEach(itemRelationship =>
                {
                    var exportItemRelationship = _mapper.Map<ExportItemRelationship>(itemRelationship);
                    exportItemRelationship.TargetID = GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                    exportItemRelationship.SourceID = GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                    exportItemRelationship.TargetName = GetEntityName(itemRelationship.TargetId).Result;
                    exportItemRelationship.SourceName = GetEntityName(itemRelationship.SourceId).Result;
                    exportItemRelationships.Add(exportItemRelationship);
                });

                // Rows where the response is the source of a StronglyRelatedTo link to a test.
                relatedDtoTestsFromSourceResponse.ForEach(itemRelationship =>
                {
                    var exportItemRelationship = _mapper.Map<ExportItemRelationship>(itemRelationship);
                    exportItemRelationship.TargetID = GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                    exportItemRelationship.SourceID = GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                    exportItemRelationship.TargetName = GetEntityName(itemRelationship.TargetId).Result;
                    exportItemRelationship.SourceName = GetEntityName(itemRelationship.SourceId).Result;
                    exportItemRelationships.Add(exportItemRelationship);
                });

                // Rows where a finding is the source of a RelatedTo link whose target is this
                // response.
                relatedDtoFindingsTowardsTargetResponse.ForEach(itemRelationship =>
                {
                    var exportItemRelationship = _mapper.Map<ExportItemRelationship>(itemRelationship);
                    exportItemRelationship.TargetID = GetEntitySystemIdentifier(itemRelationship.TargetId).Result;
                    exportItemRelationship.SourceID = GetEntitySystemIdentifier(itemRelationship.SourceId).Result;
                    exportItemRelationship.TargetName = GetEntityName(itemRelationship.TargetId).Result;
                    exportItemRelationship.SourceName = GetEntityName(itemRelationship.SourceId).Result;
                    exportItemRelationships.Add(exportItemRelationship);
                });
            }

            // Empty when the period has no responses or none of them has a matching link.
            return exportItemRelationships;
        }

        #endregion
    }
}
