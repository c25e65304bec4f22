/*
 * Builds a study report from a JSON model stored in a ReportItemJson row by filling in risk lists
 * on its templates, processes, objectives and requirements. The study's risks are loaded once and
 * filtered per process by ProcessID. For each objective or requirement, processRisk merges that
 * process list with the risks linked to the item and returns fresh copies. The objective's
 * ParentType in ctx.Objective decides which linked-risk lookup is used. Control risks are set per
 * template, and the study's entity name is set last.
 */
using AutoMapper;
using GALBERIX.ISQM.Data.Context;
using GALBERIX.ISQM.Data.Context.MetaContext;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Report;
using GALBERIX.ISQM.Domain.Risk;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static GALBERIX.ISQM.Data.Repositories.RepositoryHelper;

namespace GALBERIX.ISQM.Data
{
    public partial class ReportRepository : IReportRepository
    {
        public async Task<ReportData> GetReport(Guid studyId, Guid reportItemJsonID)
        {
            // SingleOrDefault throws if more than one row has this ID.
            var meta = ctx.ReportItemJson.SingleOrDefault(x => x.ID == reportItemJsonID);
            var model = JsonConvert.DeserializeObject<ReportData>(meta.ModelJson);
            // Loaded once for the whole study, so every process filters this in-memory list
            // instead of running a query per process.
            var templateRisks = GetRisksWithResponsesAndTests(1, studyId).ToList();
            foreach (var template in model.Templates)
            {
                foreach (var subProcess in template.Processes)
                {
                    // Guid.Parse throws FormatException if ItemId is not a GUID, and this stops
                    // the whole report.
                    var processId = Guid.Parse(subProcess.ItemId);
                    List<RiskData> risks = templateRisks.FindAll(o => o.ProcessID == processId);

                    foreach (var objective in subProcess.Objectives)
                    {
                        var objectiveId = Guid.Parse(objective.ItemId);
                        // The entity's ParentType chooses the lookup for the linked risks, and it
                        // is copied onto the model objective.
                        var entity = ctx.Objective.Where(o => o.ID == objectiveId).FirstOrDefault();

                        if (entity != null)
                        {
                            objective.ParentType = entity.ParentType;
                            if (entity.ParentType == RepositoryType.component)
                            {
                                List<RiskData> associatedRisks = GetComponentObjectiveRiskAjaxData(subProcess.ProcessKey, subProcess.ReferenceId, objectiveId, false);
                                objective.Risks = processRisk(risks, associatedRisks);
                            }
                            else if (entity.ParentType == RepositoryType.subprocess)
                            {
                                var subProcessId = Guid.Parse(entity.ParentId);
                                List<RiskData> associatedRisks = GetSubprocessObjectiveRiskAjaxData(subProcess.ProcessKey, subProcess.ReferenceId, objectiveId);
                                objective.Risks = processRisk(risks, associatedRisks);
                            }
                            else
                            {
                                var threadId = Guid.Parse(entity.ParentId);
                                List<RiskData> associatedRisks = GetThreadObjectiveRiskAjaxData(subProcess.ProcessKey, subProcess.ReferenceId, objectiveId);
                                objective.Risks = processRisk(risks, associatedRisks);
                            }
                        }
                        else
                        {
                            // Objectives with no row in ctx.Objective use the response-objective
                            // lookup.
                            List<RiskData> associatedRisks = GetResponseObjectiveRiskAjaxData(subProcess.ProcessKey, subProcess.ReferenceId, objectiveId);
                            objective.Risks = processRisk(risks, associatedRisks);
                        }
                    }


                    foreach (var requirement in subProcess.Requirements)
                    {
                        var requirementId = Guid.Parse(requirement.ItemId);
                        var reqRisks = GetRequirementRiskAjaxData(subProcess.ProcessKey, subProcess.ReferenceId, requirementId);
                        requirement.Risks = processRisk(risks, reqRisks);
                    }
                }

                // This replaces any template risks read from the JSON and does not come from
                // templateRisks.
                var ctrlRisks = GetControlRisks(studyId, template.Id, template.Name);
                template.Risks = ctrlRisks;
            }

            // The study name is set only after all templates are filled.
            model.Study = ctx.Study.SingleOrDefault(x => x.ID == studyId).Entity.Name;

            return model;
        }

        /// <summary>
        /// Returns the process's risks with the linked ones first, in the order of associatedRisks,
        /// followed by the unlinked ones in source order. The items are copies of those held in
        /// sourceRisks, so each objective and requirement keeps its own statuses.
        /// </summary>
        private List<RiskData> processRisk(List<RiskData> sourceRisks, List<RiskData> associatedRisks)
        {
            var result = new List<RiskData>();
            // A JSON round trip gives deep copies, so setting statuses below does not change
            // templateRisks or the lists returned for other objectives and requirements.
            sourceRisks = JsonConvert.DeserializeObject<List<RiskData>>(JsonConvert.SerializeObject(sourceRisks));

            // This records the IDs already added, so the second loop can skip them. Add throws if
            // associatedRisks holds the same ID twice.
            var ids = new Dictionary<Guid, bool>();

            foreach(var risk in associatedRisks)
            {
                // Linked risks whose ID is not among the process's risks are dropped.
                // SingleOrDefault throws if two source risks share an ID.
                var related = sourceRisks.SingleOrDefault(x => x.ID == risk.ID);
                if (related != null)
                {
                    related.IfrmStatus = risk.IfrmStatus;
                    related.IfrmComment = risk.IfrmComment;
                    related.RiskMitigationStatus = risk.RiskMitigationStatus;
                    related.RiskMitigationComment = risk.RiskMitigationComment;
                    related.RiskTreatment = risk.RiskTreatment;
                    result.Add(related);
                    ids.Add(related.ID, true);
                }
            }

            // For example, with source [A, B, C] and associated [C, A], the result is [C, A, B],
            // and B keeps no statuses.
            foreach(var risk in sourceRisks)
            {
                if(!ids.ContainsKey(risk.ID))
                {
                    // Unlinked risks are cleared, so they show no status or treatment carried over
                    // from the source list.
                    risk.IfrmStatus = null;
                    risk.IfrmComment = null;
                    risk.RiskMitigationStatus = null;
                    risk.RiskMitigationComment = null;
                    risk.RiskTreatment = null;
                    result.Add(risk);
                }
            }

            return result;
        }
    }
}
