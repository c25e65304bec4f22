using AutoMapper;
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Report;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Component = GALBERIX.ISQM.Data.DTOModels.Component;
using Objective = GALBERIX.ISQM.Data.DTOModels.Objective;
using Process = GALBERIX.ISQM.Data.DTOModels.Process;
using Requirement = GALBERIX.ISQM.Data.DTOModels.Requirement;
using Response = GALBERIX.ISQM.Data.DTOModels.Response;
using Risk = GALBERIX.ISQM.Data.DTOModels.Risk;

namespace GALBERIX.ISQM.Data
{
    public partial class ReportRepository : IReportRepository
    {
        /// <summary>
        /// Gets the response report data.
        /// </summary>
        /// <param name="responseReportRequest">The response report request.</param>
        /// <param name="returnFilterConditions">if set to <c>true</c> [return filter conditions].</param>
        /// <returns></returns>
        public async Task<ResponseReport> GetResponseReportData(ResponseReportRequest responseReportRequest, bool returnFilterConditions = false)
        {
            // The context is disposed asynchronously when the method returns. Every query below is
            // materialized with ToList, so the joins and loops afterwards run in memory and do not
            // depend on the open context.
            await using ApplicationContext context = new ApplicationContext(_connectionStringService);

            // The localized label is resolved once here and passed to every generated row, rather
            // than being looked up for each response.
            string manualITDependent = _sharedLocalizer[MANUAL_IT_DEPENDENT];

            // Get all Components.
            List<Component> components = context.Components.Where(component => component.EvaluationPeriodId == responseReportRequest.EvaluationPeriodID && !component.IsDeleted).ToList();

            // Filter the Components by selected Component ids.
            if (!responseReportRequest.ComponentIDs.Count().IsZero()) components = components.Where(component => responseReportRequest.ComponentIDs.Any(componentID => componentID.Equals(component.Id))).ToList();

            // Map Components to ComponentData and save variable.
            List<ComponentData> componentData = _mapper.Map<List<ComponentData>>(components);

            // Get all Objectives when no Process Ids selected, else create a new empty list of Objectives.
            List<Objective> objectives = responseReportRequest.ProcessIDs.Count().IsZero() ? context.Objectives.Where(objective => objective.EvaluationPeriodId == responseReportRequest.EvaluationPeriodID && !objective.IsDeleted).ToList() : new List<Objective>();

            // Filter the Objectives by selected Objective ids when any exist and no Process Ids selected.
            if (!responseReportRequest.ObjectiveIDs.Count().IsZero() && responseReportRequest.ProcessIDs.Count().IsZero()) objectives = objectives.Where(objective => responseReportRequest.ObjectiveIDs.Any(objectiveID => objectiveID.Equals(objective.Id))).ToList();

            // Map Objectives to ObjectiveData.
            List<ObjectiveData> objectiveData = _mapper.Map<List<ObjectiveData>>(objectives);

            // Get all Processes when no Objective ids are selected, else create a new list of empty processes.
            List<Process> processes = responseReportRequest.ObjectiveIDs.Count().IsZero() ? context.Processes.Where(process => process.EvaluationPeriodId == responseReportRequest.EvaluationPeriodID && !process.IsDeleted).ToList() : new List<Process>();

            // Filter the Processes by selected Process ids when any exist and no Objective Ids selected.
            if (!responseReportRequest.ProcessIDs.Count().IsZero() && responseReportRequest.ObjectiveIDs.Count().IsZero()) processes = processes.Where(process => responseReportRequest.ProcessIDs.Any(processId => processId.Equals(process.Id))).ToList();

            // Map Processes to ProcessData.
            List<ProcessData> processData = _mapper.Map<List<ProcessData>>(processes);

            // Get all Requirements.
            List<Requirement> requirements = context.Requirements
                .Include(requirement => requirement.RequirementStandards)
                .Where(requirement => requirement.EvaluationPeriodId == responseReportRequest.EvaluationPeriodID && !requirement.IsDeleted).ToList();

            // Map Requirements to RequirementData.
            List<RequirementData> requirementData = _mapper.Map<List<RequirementData>>(requirements);

            // Get all Responses.
            List<Response> responses = context.Responses.Where(response => response.EvaluationPeriodId == responseReportRequest.EvaluationPeriodID && !response.IsDeleted).ToList();

            // Map all Response to ResponseData.
            List<ResponseData> responseData = _mapper.Map<List<ResponseData>>(responses);

            // Get all Risks.
            List<Risk> risks = context.Risks.Where(risk => risk.EvaluationPeriodId == responseReportRequest.EvaluationPeriodID && !risk.IsDeleted).ToList();

            // Map all Risks to RiskData.
            List<RiskData> riskData = _mapper.Map<List<RiskData>>(risks);

            // Grab all Item Relationships.
            List<GALBERIX.ISQM.Data.DTOModels.ItemRelationship> relatedItems = context.ItemRelationships
                .Where(i =>
                    processes.Select(p => p.Id).Contains(i.SourceId) ||
                    responses.Select(r => r.Id).Contains(i.SourceId) ||
                    risks.Select(r => r.Id).Contains(i.SourceId) ||
                    components.Select(c => c.Id).Contains(i.SourceId) ||
                    risks.Select(r => r.Id).Contains(i.TargetId) ||
                    objectives.Select(o => o.Id).Contains(i.TargetId) ||
                    processes.Select(p => p.Id).Contains(i.TargetId)
                ).ToList();

            // Iterate over every Risk and populate the Responses property.
            riskData.ForEach(risk =>
            {
                // A response is linked to a risk by a relationship whose SourceId is the response
                // and whose TargetId is the risk. The relationship query above fetches these
                // through the response ids in its SourceId test. Distinct collapses the same
                // response entry when more than one stored relationship connects the same pair.
                // This loop must run before the Process and Objective loops. Those loops copy
                // these same RiskData objects into their Risks lists, so each risk's Responses has
                // to be filled first or the rows built later would find no responses.
                risk.Responses = responseData.Join(relatedItems, response => response.ID, relatedItem => relatedItem.SourceId, (response, relatedItem) => new { response, relatedItem }).Where(output => risk.ID == output.relatedItem.TargetId).Select(output => output.response).Distinct().ToList();
            });

            // Iterate over every Process and populate the Risks property.
            processData.ForEach(process =>
            {
                // Process to risk runs from source to target: the process is the SourceId and the
                // risk is the TargetId. This is the opposite of the Objective loop below, so the
                // key selectors are not interchangeable. When ObjectiveIDs is non-empty,
                // processData is empty and this loop does nothing.
                process.Risks = riskData.Join(relatedItems, risk => risk.ID, relatedItem => relatedItem.TargetId, (risk, relatedItem) => new { risk, relatedItem }).Where(output => process.ID == output.relatedItem.SourceId).Select(output => output.risk).Distinct().ToList();
            });

            // Iterate over every Objective and populate the Risks property.
            objectiveData.ForEach(objective =>
            {
                // The direction here is reversed from processes. The risk is the SourceId and the
                // objective is the TargetId, so the risk is joined on SourceId and the objective
                // is matched on TargetId. The relationship query above includes objective ids only
                // in its TargetId test for this reason. When ProcessIDs is non-empty,
                // objectiveData is empty and this loop does nothing.
                objective.Risks = riskData.Join(relatedItems, risk => risk.ID, relatedItem => relatedItem.SourceId, (risk, relatedItem) => new { risk, relatedItem }).Where(output => objective.ID == output.relatedItem.TargetId).Select(output => output.risk).Distinct().ToList();
            });

            // Iterate over every Requirement and populate the Responses property.
            requirementData.ForEach(requirement =>
            {
                // A requirement is linked to a response with the response as SourceId and the
                // requirement as TargetId. Requirement ids are not part of the relationship query.
                // These links are reached only because response ids appear in its SourceId test.
                // Without a process or objective filter, every requirement under a selected
                // component contributes its responses.
                requirement.Responses = responseData.Join(relatedItems, response => response.ID, relatedItem => relatedItem.SourceId, (response, relatedItem) => new { response, relatedItem }).Where(output => requirement.ID == output.relatedItem.TargetId).Select(output => output.response).Distinct().ToList();
            });

            // Initialize our list to hold the table data as a List<ResponseReportTableRow>.
            List<ResponseReportTableRow> responseReportData = new List<ResponseReportTableRow>();

            // Initialize our list to hold the total count of processed responses as List<ResponseData>.
            List<ResponseData> totalResponses = new List<ResponseData>();

            // Iterate over every Component.
            foreach (ComponentData component in componentData)
            {
                // Populate the Processes property.
                component.Processes = processData.Join(relatedItems, process => process.ID, relatedItem => relatedItem.TargetId, (process, relatedItem) => new { process, relatedItem }).Where(output => component.ID == output.relatedItem.SourceId).Select(output => output.process).Distinct().ToList();

                // Populate the Objectives property.
                component.Objectives = objectiveData.Join(relatedItems, objective => objective.ID, relatedItem => relatedItem.TargetId, (objective, relatedItem) => new { objective, relatedItem }).Where(output => component.ID == output.relatedItem.SourceId).Select(output => output.objective).Distinct().ToList();

                // Populate the Requirements property.
                component.Requirements = requirementData.Join(relatedItems, requirement => requirement.ID, relatedItem => relatedItem.TargetId, (requirement, relatedItem) => new { requirement, relatedItem }).Where(output => component.ID == output.relatedItem.SourceId).Select(output => output.requirement).Distinct().ToList();

                // Skip this Component if we have filtered by an id that does not match.
                if (!responseReportRequest.ComponentIDs.Count().IsZero() && responseReportRequest.ComponentIDs.All(id => !id.Equals(component.ID))) continue;

                // Iterate over every Requirement.
                foreach (RequirementData requirement in component.Requirements)
                {
                    // Skip the Requirements when filtered by Process or Objective ids: only the Responses reached through those belong in the report.
                    if (!responseReportRequest.ProcessIDs.Count().IsZero() || !responseReportRequest.ObjectiveIDs.Count().IsZero()) continue;

                    // Iterate over every Requirement Response.
                    foreach (ResponseData response in requirement.Responses)
                    {
                        // Add Response to the total count.
                        totalResponses.Add(response);

                        // Generate a new ResponseReportTableRow.
                        ResponseReportTableRow responseReportTableRow = GenerateResponseReportRow(response, manualITDependent);

                        // Add the ResponseReportTableRow to the ResponseReportData list.
                        responseReportData.Add(responseReportTableRow);
                    }
                }

                // Iterate over every Process.
                foreach (ProcessData process in component.Processes)
                {
                    // Skip this Process if we have filtered by an id that does not match.
                    if (!responseReportRequest.ProcessIDs.Count().IsZero() && responseReportRequest.ProcessIDs.All(id => !id.Equals(process.ID))) continue;

                    // Iterate over every Process Risk.
                    foreach (RiskData risk in process.Risks)
                    {
                        // Iterate over every Process Risk Response.
                        foreach (ResponseData response in risk.Responses)
                        {
                            // Add Response to the total count.
                            totalResponses.Add(response);

                            // Generate a new ResponseReportTableRow.
                            ResponseReportTableRow responseReportTableRow = GenerateResponseReportRow(response, manualITDependent);

                            // Add the ResponseReportTableRow to the ResponseReportData list.
                            responseReportData.Add(responseReportTableRow);
                        }
                    }
                }

                // Iterate over every Objective.
                foreach (ObjectiveData objective in component.Objectives)
                {
                    // Skip this Objective if we have filtered by an id that does not match.
                    if (!responseReportRequest.ObjectiveIDs.Count().IsZero() && responseReportRequest.ObjectiveIDs.All(id => !id.Equals(objective.ID))) continue;

                    // Iterate over every Objective Risk.
                    foreach (RiskData risk in objective.Risks)
                    {
                        // Iterate over every Objective Risk Response.
                        foreach (ResponseData response in risk.Responses)
                        {
                            // Add Response to the total count.
                            totalResponses.Add(response);

                            // Generate a new ResponseReportTableRow.
                            ResponseReportTableRow responseReportTableRow = GenerateResponseReportRow(response, manualITDependent);

                            // Add the ResponseReportTableRow to the ResponseReportData list.
                            responseReportData.Add(responseReportTableRow);
                        }
                    }
                }
            }

            // Reduce the Total Responses down to only contain unique Responses based on their ID.
            totalResponses = totalResponses.DistinctBy(data => data.ID).ToList();

            // Create a new ResponseReport model.
            ResponseReport responseReport = new ResponseReport
            {
                TotalReponses = totalResponses.Count,
                SpecifiedResponses = totalResponses.Count(data => data.IsSpecificResponse),
                ManualVsAutomatedResponseBarGraphData = GenerateManualVsAutomatedResponseBarGraphData(totalResponses),
                CumulativeResponseBarGraphData = GenerateCumulativeResponseBarGraphData(totalResponses),
                PreventativeVsDetectiveResponseBarGraphData = GeneratePreventativeVsDetectiveResponseBarGraphData(totalResponses),
                ReportData = responseReportData.DistinctBy(responseReportTableRow => responseReportTableRow.ID).OrderBy(responseReportTableRow => responseReportTableRow.Name)
            };

            // Create a string of what filters were used, and append it to ResponseReport object.
            if (returnFilterConditions) responseReport.AppliedFilters = $"*Components => {(responseReportRequest.ComponentIDs.Count().IsZero() ? "All" : components.OrderBy(component => component.Name).Select(x => x.Name).ToList().ToSeparatedValues(", "))};* *Component Activities => {(responseReportRequest.ProcessIDs.Count().IsZero() ? "All" : processes.OrderBy(process => process.Name).Select(x => x.Name).ToList().ToSeparatedValues(", "))};* *Objectives => {(responseReportRequest.ObjectiveIDs.Count().IsZero() ? "All" : objectives.OrderBy(objective => objective.Name).Select(x => x.Name).ToList().ToSeparatedValues(", "))};*";

            // Return the new ResponseReport.
            return responseReport;
        }
    }
}
