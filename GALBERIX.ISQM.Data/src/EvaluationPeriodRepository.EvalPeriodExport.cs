/*
 * Builds the data for exporting an evaluation period. The public method has a stored-procedure
 * wrapper fill a caller-supplied ExportEvalPeriod in place, then labels every component comment
 * and note with that component's number and name. The private helpers turn link rows into
 * export-ready lists. Owner helpers collect user ids, load the matching ApplicationPermission rows
 * in one query, and join them back to read each user's email. Relationship helpers either query a
 * context set by the ids in the links or join against a list the caller already loaded, and return
 * RelatedItem names. Identifier helpers read the number after the last dash.
 */
using GALBERIX.ISQM.Core.BlobStorage;
using GALBERIX.ISQM.Core.Database;
using GALBERIX.ISQM.Core.Services;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Documents;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.Import;
using GALBERIX.ISQM.Domain.Reporting;
using GALBERIX.ISQM.Data.EntityFrameWorkCore.Context;
using GALBERIX.ISQM.Security.Graph;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Comment = GALBERIX.ISQM.Domain.Comment;
using GALBERIX.ISQM.Core.Extensions;
using Microsoft.Graph;
using static GALBERIX.ISQM.Security.Controllers.Admin.AdminController;
using GALBERIX.ISQM.Domain.Bulletin;
using static GALBERIX.ISQM.Data.DTOModels.TaskAssignmentDTO;
using GALBERIX.ISQM.Data.EntityFrameWork.Context;
using Dapper;
using System.Data.SqlClient;
using GALBERIX.ISQM.Core.Configuration;
using GALBERIX.ISQM.Data.EntityFrameWork.Repository.Procedures;
using GALBERIX.ISQM.Core.Extensions.StringExtensions;
using Owner = GALBERIX.ISQM.Domain.Owner;
using Microsoft.Extensions.Configuration;

namespace GALBERIX.ISQM.Data
{
    public partial class EvaluationPeriodRepository : IEvaluationPeriodRepository
    {

        #region Export

        /// <summary>
        /// Returns the same instance it receives, after the procedure has filled it. The component
        /// lists must be populated (possibly empty) by the procedure, because the loop below
        /// enumerates them without a null check.
        /// </summary>
        public ExportEvalPeriod GetEvaluationPeriodForExport(ExportEvalPeriod exportEvalPeriod)
        {
            // Whatever fails here, whether the procedure or the labelling loop, surfaces to
            // callers as a plain Exception rather than its original type.
            try
            {
                // The using block disposes the procedure object when the block ends, including
                // when the return inside it exits early or an exception propagates.
                using (ExportEvaluationPeriodProcedure exportEvaluationPeriodProcedure = new ExportEvaluationPeriodProcedure(this.Encryptor, null))
                {
                    // Fills exportEvalPeriod in place, including ExportComponents and each
                    // component's Comments and Notes, which the loop below relies on.
                    exportEvaluationPeriodProcedure.GetEvaluationPeriodForExport(exportEvalPeriod);

                    // Labels each comment after loading, so the export can show which component a
                    // comment came from once comments are flattened or listed elsewhere.
                    foreach (ExportComponent exportComponent in exportEvalPeriod.ExportComponents)
                    {
                        // The Any check only skips the inner loop; an empty list would leave
                        // nothing to label either way.
                        if (exportComponent.Comments.Any())
                        {
                            foreach (Comment comment in exportComponent.Comments)
                            {
                                // Origin is built as number, dot, space, name; for example,
                                // component Number 3 with Name "Governance" gives "3. Governance".
                                // Any Origin the procedure set is overwritten.
                                comment.Origin = $"{exportComponent.Number}. {exportComponent.Name}";
                            }
                        }

                        // Notes are also Comment objects and get exactly the same Origin label as
                        // the component's comments, so the two kinds cannot be told apart by
                        // Origin.
                        if (exportComponent.Notes.Any())
                        {
                            foreach (Comment comment in exportComponent.Notes)
                            {
                                comment.Origin = $"{exportComponent.Number}. {exportComponent.Name}";
                            }
                        }
                    }

                    return exportEvalPeriod;
                }
            }
            catch (Exception ex)
            {
                // The new exception's message is the full ToString text of the original, including
                // its type, message and stack trace; the original is not attached as
                // InnerException.
                throw new Exception(ex.ToString());
            }
        }
        #endregion

        #region Export Helpers


        /// <summary>
        /// Turns component owner links into Owner records carrying IsPrimary from the link and
        /// Email from the user's permission row.
        /// </summary>
        private List<Owner> GetOwnersFromComponentOwner(List<ComponentOwner> componentOwners)
        {
            List<Guid> componentOwnerIds = componentOwners.Select(componentOwner => componentOwner.UserId).ToList();
            // The in-memory id list is sent to the database as a single IN filter, so all
            // permission rows are fetched in one round trip; an empty input list gives an empty
            // result.
            List<ApplicationPermission> applicationPermissions = this.Context.ApplicationPermission.Where(applicationPermission => componentOwnerIds.Contains(applicationPermission.UserId)).ToList();

            // An inner join, so an owner with no permission row is dropped, and a user with two
            // permission rows yields two Owner entries. Results follow the order of
            // componentOwners because that list is the outer sequence.
            List<Owner> processOwners = componentOwners.Join(applicationPermissions, componentOwner => componentOwner.UserId, applicationPermission => applicationPermission.UserId, (componentOwner, applicationPermission) => new { componentOwner, applicationPermission })
                                                  .Select(output => new Owner() { IsPrimary = output.componentOwner.IsPrimary, Email = output.applicationPermission.Email }).ToList();



            return processOwners;
        }

        /// <summary>
        /// Queries the database for the objectives that the given links point at through TargetId
        /// and returns their names.
        /// </summary>
        private List<RelatedItem> GetRelatedObjectivesByObjectiveRelationship(List<ItemRelationship> itemRelationships)
        {
            List<Guid> targetIds = itemRelationships.Select(itemRelationship => itemRelationship.TargetId).ToList();
            List<ExportObjective> exportObjectives = this.Context.Objective.Where(objective => targetIds.Contains(objective.ID)).ToList();

            // One RelatedItem is produced per matching link, so two links to the same objective
            // give its name twice. Links whose target is not found give nothing, and the order
            // follows the loaded objectives, not the links.
            List<RelatedItem> relatedItems = exportObjectives.Join(itemRelationships, objective => objective.ID, itemRelationship => itemRelationship.TargetId, (objective, itemRelationship) => new { objective, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.objective.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// Same pattern as the objective lookup, but reads the Process set; processes are matched
        /// on the TargetId side of each link.
        /// </summary>
        private List<RelatedItem> GetRelatedProcessesByProcessRelationship(List<ItemRelationship> itemRelationships)
        {
            List<Guid> targetIds = itemRelationships.Select(itemRelationship => itemRelationship.TargetId).ToList();
            List<ExportProcess> exportProcesses = this.Context.Process.Where(process => targetIds.Contains(process.ID)).ToList();

            List<RelatedItem> relatedItems = exportProcesses.Join(itemRelationships, process => process.ID, itemRelationship => itemRelationship.TargetId, (exportProcess, itemRelationship) => new { exportProcess, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.exportProcess.Name }).ToList();


            return relatedItems;
        }

        /// <summary>
        /// Loads requirements by the TargetId of each link and returns one name per link that
        /// resolves to a loaded requirement.
        /// </summary>
        private List<RelatedItem> GetRelatedRequirementsByRequirementRelationship(List<ItemRelationship> itemRelationships)
        {
            List<Guid> targetIds = itemRelationships.Select(itemRelationship => itemRelationship.TargetId).ToList();
            List<ExportRequirement> exportRequirements = this.Context.Requirement.Where(requirement => targetIds.Contains(requirement.ID)).ToList();

            List<RelatedItem> relatedItems = exportRequirements.Join(itemRelationships, requirement => requirement.ID, itemRelationship => itemRelationship.TargetId, (requirement, itemRelationship) => new { requirement, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.requirement.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// Unlike the objective, process and requirement lookups, findings are taken from the
        /// SourceId side of each link, despite the variable name targetIds.
        /// </summary>
        private List<RelatedItem> GetRelatedFindingsByFindingRelationship(List<ItemRelationship> itemRelationships)
        {
            List<Guid> targetIds = itemRelationships.Select(itemRelationship => itemRelationship.SourceId).ToList();
            List<ExportFinding> exportFindings = this.Context.Finding.Where(finding => targetIds.Contains(finding.ID)).ToList();

            // Each finding name appears once per link whose SourceId matches it, in the order the
            // findings came back from the database.
            List<RelatedItem> relatedItems = exportFindings.Join(itemRelationships, finding => finding.ID, itemRelationship => itemRelationship.SourceId, (finding, itemRelationship) => new { finding, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.finding.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// Same owner resolution as for components, applied to objective owner links; IsPrimary
        /// comes from the link, Email from the permission row.
        /// </summary>
        private List<Owner> GetOwnersFromObjectiveOwner(List<ObjectiveOwner> objectiveOwners)
        {
            List<Guid> objectiveOwnerIds = objectiveOwners.Select(objectiveOwner => objectiveOwner.UserId).ToList();
            List<ApplicationPermission> applicationPermissions = this.Context.ApplicationPermission.Where(applicationPermission => objectiveOwnerIds.Contains(applicationPermission.UserId)).ToList();

            List<Owner> objectiveOwner = objectiveOwners.Join(applicationPermissions, objectiveOwner => objectiveOwner.UserId, applicationPermission => applicationPermission.UserId, (objectiveOwner, applicationPermission) => new { objectiveOwner, applicationPermission })
                                                  .Select(output => new Owner() { IsPrimary = output.objectiveOwner.IsPrimary, Email = output.applicationPermission.Email }).ToList();

            return objectiveOwner;
        }

        /// <summary>
        /// Risks are matched on SourceId here, whereas the overload taking two lists matches them
        /// on TargetId.
        /// </summary>
        private List<RelatedItem> GetRelatedRisksByRiskRelationship(List<ItemRelationship> itemRelationships)
        {
            List<Guid> targetIds = itemRelationships.Select(itemRelationship => itemRelationship.SourceId).ToList();
            List<ExportRisk> exportRisks = this.Context.Risk.Where(risk => targetIds.Contains(risk.ID)).ToList();

            List<RelatedItem> relatedItems = exportRisks.Join(itemRelationships, risk => risk.ID, itemRelationship => itemRelationship.SourceId, (risk, itemRelationship) => new { risk, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.risk.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// Reads the database Component set and matches on SourceId; component uses Id where the
        /// export types use ID.
        /// </summary>
        private List<RelatedItem> GetRelatedComponentsByComponentRelationship(List<ItemRelationship> itemRelationships)
        {
            List<Guid> targetIds = itemRelationships.Select(itemRelationship => itemRelationship.SourceId).ToList();
            List<Component> components = this.Context.Component.Where(component => targetIds.Contains(component.Id)).ToList();

            List<RelatedItem> relatedItems = components.Join(itemRelationships, component => component.Id, itemRelationship => itemRelationship.SourceId, (component, itemRelationship) => new { component, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.component.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// Takes the text after the last dash and converts it with ToInt32; for example "OBJ-2-14"
        /// splits into "OBJ", "2", "14" and gives 14. An identifier with no dash is converted
        /// whole, and a null Identifier throws before the split.
        /// </summary>
        private int GetIdentifierFromIdentifierWithDashes(ExportObjective exportObjective)
        {
            return exportObjective.Identifier.Split('-').Last().ToInt32();
        }

        /// <summary>
        /// Same owner resolution applied to process owner links.
        /// </summary>
        private List<Owner> GetOwnersFromProcessOwner(List<ProcessOwner> processOwners)
        {
            List<Guid> processOwnerIds = processOwners.Select(processOwner => processOwner.UserId).ToList();
            List<ApplicationPermission> applicationPermissions = this.Context.ApplicationPermission.Where(applicationPermission => processOwnerIds.Contains(applicationPermission.UserId)).ToList();

            List<Owner> processOwner = processOwners.Join(applicationPermissions, processOwner => processOwner.UserId, applicationPermission => applicationPermission.UserId, (processOwner, applicationPermission) => new { processOwner, applicationPermission })
                                                  .Select(output => new Owner() { IsPrimary = output.processOwner.IsPrimary, Email = output.applicationPermission.Email }).ToList();



            return processOwner;
        }

        /// <summary>
        /// Loads risks by the TargetIds in the first list but emits names only for links in the
        /// second list, so a risk appears only if it is targeted in both. It is repeated once per
        /// matching link in activeProcessRisks.
        /// </summary>
        private List<RelatedItem> GetRelatedRisksByRiskRelationship(List<ItemRelationship> risks, List<ItemRelationship> activeProcessRisks)
        {
            List<Guid> targetIds = risks.Select(itemRelationship => itemRelationship.TargetId).ToList();
            List<ExportRisk> exportRisks = this.Context.Risk.Where(risk => targetIds.Contains(risk.ID)).ToList();

            List<RelatedItem> relatedItems = exportRisks.Join(activeProcessRisks, risk => risk.ID, itemRelationship => itemRelationship.TargetId, (risk, itemRelationship) => new { risk, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.risk.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// Same last-segment parse as the objective overload, applied to a process identifier.
        /// </summary>
        private int GetIdentifierFromIdentifierWithDashes(ExportProcess exportProcess)
        {
            return exportProcess.Identifier.Split('-').Last().ToInt32();
        }

        /// <summary>
        /// Same owner resolution applied to requirement owner links.
        /// </summary>
        private List<Owner> GetOwnersFromRequirementOwner(List<RequirementOwner> requirementOwners)
        {
            List<Guid> requirementOwnerIds = requirementOwners.Select(requirementOwner => requirementOwner.UserId).ToList();
            List<ApplicationPermission> applicationPermissions = this.Context.ApplicationPermission.Where(applicationPermission => requirementOwnerIds.Contains(applicationPermission.UserId)).ToList();

            List<Owner> requirementOwner = requirementOwners.Join(applicationPermissions, requirementOwner => requirementOwner.UserId, applicationPermission => applicationPermission.UserId, (requirementOwner, applicationPermission) => new { requirementOwner, applicationPermission })
                                                  .Select(output => new Owner() { IsPrimary = output.requirementOwner.IsPrimary, Email = output.applicationPermission.Email }).ToList();

            return requirementOwner;
        }

        /// <summary>
        /// Loads responses by the SourceId of each link and returns one name per link that resolves
        /// to a loaded response.
        /// </summary>
        private List<RelatedItem> GetRelatedResponsesByResponseRelationship(List<ItemRelationship> itemRelationships)
        {
            List<Guid> targetIds = itemRelationships.Select(itemRelationship => itemRelationship.SourceId).ToList();
            List<ExportResponse> exportResponses = this.Context.Response.Where(response => targetIds.Contains(response.ID)).ToList();

            List<RelatedItem> relatedItems = exportResponses.Join(itemRelationships, response => response.ID, itemRelationship => itemRelationship.SourceId, (response, itemRelationship) => new { response, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.response.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// Works on components the caller has already loaded, so no query runs; components are
        /// matched on the SourceId of each link.
        /// </summary>
        private List<RelatedItem> GetRelatedComponentsByComponentRelationship(List<ItemRelationship> itemRelationships, List<ExportComponent> exportComponents)
        {


            // Components absent from exportComponents are silently left out, and the output
            // follows the order of that list.
            List<RelatedItem> relatedItems = exportComponents.Join(itemRelationships, component => component.ID, itemRelationship => itemRelationship.SourceId, (component, itemRelationship) => new { component, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.component.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// Same last-segment parse, applied to a requirement identifier.
        /// </summary>
        private int GetIdentifierFromIdentifierWithDashes(ExportRequirement exportRequirement)
        {
            return exportRequirement.Identifier.Split('-').Last().ToInt32();
        }




        /// <summary>
        /// Same owner resolution applied to risk owner links.
        /// </summary>
        private List<Owner> GetOwnersFromRiskOwner(List<RiskOwner> riskOwners)
        {
            List<Guid> riskOwnerIds = riskOwners.Select(riskOwner => riskOwner.UserId).ToList();
            List<ApplicationPermission> applicationPermissions = this.Context.ApplicationPermission.Where(applicationPermission => riskOwnerIds.Contains(applicationPermission.UserId)).ToList();

            List<Owner> riskOwner = riskOwners.Join(applicationPermissions, riskOwner => riskOwner.UserId, applicationPermission => applicationPermission.UserId, (riskOwner, applicationPermission) => new { riskOwner, applicationPermission })
                                                  .Select(output => new Owner() { IsPrimary = output.riskOwner.IsPrimary, Email = output.applicationPermission.Email }).ToList();



            return riskOwner;
        }

        /// <summary>
        /// In-memory variant: objectives come from the caller's list and are matched on TargetId,
        /// the same side the database variant uses.
        /// </summary>
        private List<RelatedItem> GetRelatedObjectivesByObjectiveRelationship(List<ItemRelationship> itemRelationships, List<ExportObjective> exportObjectives)
        {


            List<RelatedItem> relatedItems = exportObjectives.Join(itemRelationships, objective => objective.ID, itemRelationship => itemRelationship.TargetId, (objective, itemRelationship) => new { objective, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.objective.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// In-memory variant that matches processes on SourceId, while the database variant above
        /// matches on TargetId. Which one a caller picks decides which end of the link is read.
        /// </summary>
        private List<RelatedItem> GetRelatedProcessesByProcessRelationship(List<ItemRelationship> itemRelationships, List<ExportProcess> exportProcesses)
        {


            List<RelatedItem> relatedItems = exportProcesses.Join(itemRelationships, process => process.ID, itemRelationship => itemRelationship.SourceId, (exportProcess, itemRelationship) => new { exportProcess, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.exportProcess.Name }).ToList();


            return relatedItems;
        }

        /// <summary>
        /// In-memory variant; responses are matched on SourceId, as in the database variant.
        /// </summary>
        private List<RelatedItem> GetRelatedResponsesByResponseRelationship(List<ItemRelationship> itemRelationships, List<ExportResponse> exportResponses)
        {


            List<RelatedItem> relatedItems = exportResponses.Join(itemRelationships, response => response.ID, itemRelationship => itemRelationship.SourceId, (response, itemRelationship) => new { response, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.response.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// In-memory variant; findings are matched on SourceId across every link, with no filter on
        /// the target.
        /// </summary>
        private List<RelatedItem> GetRelatedFindingsByFindingRelationship(List<ItemRelationship> itemRelationships, List<ExportFinding> exportFindings)
        {


            List<RelatedItem> relatedItems = exportFindings.Join(itemRelationships, finding => finding.ID, itemRelationship => itemRelationship.SourceId, (finding, itemRelationship) => new { finding, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.finding.Name }).ToList();

            return relatedItems;
        }

        private int GetIdentifierFromIdentifierWithDashes(ExportRisk exportRisk)
        {
            return exportRisk.Identifier.Split('-').Last().ToInt32();
        }


        private List<Owner> GetOwnersFromResponseOwner(List<ResponseOwner> responseOwners)
        {
            List<Guid> responseOwnerIds = responseOwners.Select(responseOwner => responseOwner.UserId).ToList();
            List<ApplicationPermission> applicationPermissions = this.Context.ApplicationPermission.Where(applicationPermission => responseOwnerIds.Contains(applicationPermission.UserId)).ToList();

            List<Owner> responseOwner = responseOwners.Join(applicationPermissions, responseOwner => responseOwner.UserId, applicationPermission => applicationPermission.UserId, (responseOwner, applicationPermission) => new { responseOwner, applicationPermission })
                                                  .Select(output => new Owner() { IsPrimary = output.responseOwner.IsPrimary, Email = output.applicationPermission.Email }).ToList();



            return responseOwner;
        }

        /// <summary>
        /// In-memory variant; requirements are matched on TargetId.
        /// </summary>
        private List<RelatedItem> GetRelatedRequirementsByRequirementRelationship(List<ItemRelationship> itemRelationships, List<ExportRequirement> exportRequirements)
        {


            List<RelatedItem> relatedItems = exportRequirements.Join(itemRelationships, requirement => requirement.ID, itemRelationship => itemRelationship.TargetId, (requirement, itemRelationship) => new { requirement, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.requirement.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// In-memory variant; risks are matched on TargetId, unlike the database lookup taking one
        /// list, which uses SourceId.
        /// </summary>
        private List<RelatedItem> GetRelatedRisksByRiskRelationship(List<ItemRelationship> itemRelationships, List<ExportRisk> exportRisks)
        {


            List<RelatedItem> relatedItems = exportRisks.Join(itemRelationships, risk => risk.ID, itemRelationship => itemRelationship.TargetId, (risk, itemRelationship) => new { risk, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.risk.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// Matches the caller's tests on TargetId; a test with no link is omitted, and one with
        /// several links is repeated.
        /// </summary>
        private List<RelatedItem> GetRelatedTestsByTestRelationship(List<ItemRelationship> itemRelationships, List<ExportTest> exportTests)
        {


            List<RelatedItem> relatedItems = exportTests.Join(itemRelationships, test => test.ID, itemRelationship => itemRelationship.TargetId, (test, itemRelationship) => new { test, itemRelationship })
                                                  .Select(output => new RelatedItem() { Name = output.test.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// Like the two-list finding lookup, but keeps a finding only for links whose TargetId
        /// equals filterToComponentId.
        /// </summary>
        private List<RelatedItem> GetRelatedFindingsByFindingRelationship(List<ItemRelationship> itemRelationships, List<ExportFinding> exportFindings, Guid filterToComponentId)
        {


            // The filter runs after the join, on the link's target; for example, a finding linked
            // to components A and B yields one name when filtering to A.
            List<RelatedItem> relatedItems = exportFindings.Join(itemRelationships, finding => finding.ID, itemRelationship => itemRelationship.SourceId, (finding, itemRelationship) => new { finding, itemRelationship })
                                                  .Where(output => output.itemRelationship.TargetId == filterToComponentId)
                                                  .Select(output => new RelatedItem() { Name = output.finding.Name }).ToList();

            return relatedItems;
        }

        /// <summary>
        /// Same last-segment parse, applied to a response identifier.
        /// </summary>
        private int GetIdentifierFromIdentifierWithDashes(ExportResponse exportResponse)
        {

            return exportResponse.Identifier.Split('-').Last().ToInt32();
        }


        /// <summary>
        /// Reviewer links have no IsPrimary to copy, so only Email is set on each Owner and
        /// IsPrimary keeps its default.
        /// </summary>
        private List<Owner> GetOwnersFromTestReviewer(List<TestReviewer> testReviewers)
        {
            List<Guid> testReviewerIds = testReviewers.Select(testReviewer => testReviewer.UserId).ToList();
            List<ApplicationPermission> applicationPermissions = this.Context.ApplicationPermission.Where(applicationPermission => testReviewerIds.Contains(applicationPermission.UserId)).ToList();

            // An inner join, as for the other owner helpers: reviewers without a permission row
            // are dropped, and users with several permission rows are repeated.
            List<Owner> testOwners = testReviewers.Join(applicationPermissions, testReviewer => testReviewer.UserId, applicationPermission => applicationPermission.UserId, (testReviewer, applicationPermission) => new { testReviewer, applicationPermission })
                                                  .Select(output => new Owner() { Email = output.applicationPermission.Email }).ToList();

            return testOwners;
        }

        /// <summary>
        /// Same as the reviewer lookup but for tester links; only Email is filled.
        /// </summary>
        private List<Owner> GetOwnersFromTestTester(List<TestTester> testTesters)
        {
            List<Guid> testTesterIds = testTesters.Select(testTester => testTester.UserId).ToList();
            List<ApplicationPermission> applicationPermissions = this.Context.ApplicationPermission.Where(applicationPermission => testTesterIds.Contains(applicationPermission.UserId)).ToList();

            List<Owner> testOwners = testTesters.Join(applicationPermissions, testTester => testTester.UserId, applicationPermission => applicationPermission.UserId, (testTester, applicationPermission) => new { testTester, applicationPermission })
                                                  .Select(output => new Owner() { Email = output.applicationPermission.Email }).ToList();

            return testOwners;
        }

        #endregion
    }
}
