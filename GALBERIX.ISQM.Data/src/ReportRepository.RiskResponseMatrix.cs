/*
 * Builds the risk response matrix report for one evaluation period from a fresh
 * ApplicationContext. Risks are loaded and narrowed by the request's level, occurrence and effect
 * IDs, mapped to RiskData, and given level names and types, either worked out from occurrence and
 * effect (complex risk levels) or looked up from the stored level IDs. Objectives, processes,
 * components and responses of the same period are then loaded, and ItemRelationships rows attach
 * to each risk its processes, responses, objectives and components. The request's component,
 * process and objective selections decide which risks are kept, and the result is deduplicated by
 * risk ID and sorted.
 */
using AutoMapper;
using Dapper;
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Report;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using RiskLevel = GALBERIX.ISQM.Data.DTOModels.RiskLevel;
using Risk = GALBERIX.ISQM.Data.DTOModels.Risk;
using Objective = GALBERIX.ISQM.Data.DTOModels.Objective;
using Process = GALBERIX.ISQM.Data.DTOModels.Process;
using Component = GALBERIX.ISQM.Data.DTOModels.Component;
using Response = GALBERIX.ISQM.Data.DTOModels.Response;
using SignificanceOfEffect = GALBERIX.ISQM.Data.DTOModels.SignificanceOfEffect;
using PossibilityOfOccurrence = GALBERIX.ISQM.Data.DTOModels.PossibilityOfOccurrence;


namespace GALBERIX.ISQM.Data
{
    public partial class ReportRepository : IReportRepository
    {
        public async Task<RiskResponseMatrix> GetRiskResponseMatrixData(RiskResponseMatrixRequest riskResponseMatrixRequest)
        {
            // The context is disposed when the method returns, so every query below is
            // materialised with ToList or ToListAsync before its data is used.
            await using ApplicationContext context = new ApplicationContext(_connectionStringService);
            // This setting picks the level path: true works out each risk's level from its
            // occurrence and effect, false keeps the stored RiskLevelId.
            bool useComplexRiskLevels = await _applicationSettingRepository.HasComplexRisks();

            // Only undeleted risks of the requested period are loaded; RiskLevel is included so
            // the stored level is loaded with each risk for the mapping below.
            List<Risk> risks = context.Risks.Include(risk => risk.RiskLevel)
                .Where(risk => (risk.EvaluationPeriodId == riskResponseMatrixRequest.EvaluationPeriodID) && !risk.IsDeleted)
                .ToList();

            // This first level filter runs on the stored RiskLevelId, before any level is worked
            // out. It is skipped with complex risk levels, where the later filter tests the
            // worked-out level instead.
            if (!useComplexRiskLevels && !riskResponseMatrixRequest.RiskLevelIDs.IsNull() && !riskResponseMatrixRequest.RiskLevelIDs.Count().IsZero())
                risks = risks.Where(risk => riskResponseMatrixRequest.RiskLevelIDs.Any(riskLevelID => riskLevelID.Equals(risk.RiskLevelId)))
                    .ToList();

            // The occurrence and effect filters run the same way on the stored IDs.
            if (!riskResponseMatrixRequest.PossibilityOfOccurrenceIDs.IsNull() && !riskResponseMatrixRequest.PossibilityOfOccurrenceIDs.Count().IsZero())
                risks = risks.Where(risk => riskResponseMatrixRequest.PossibilityOfOccurrenceIDs.Any(possibilityOfOccurrenceID => possibilityOfOccurrenceID.Equals(risk.PossibilityOfOccurrenceId)))
                    .ToList();
            if (!riskResponseMatrixRequest.SignificanceOfEffectIDs.IsNull() && !riskResponseMatrixRequest.SignificanceOfEffectIDs.Count().IsZero())
                risks = risks.Where(risk => riskResponseMatrixRequest.SignificanceOfEffectIDs.Any(significanceOfEffectID => significanceOfEffectID.Equals(risk.SignificanceOfEffectId)))
                    .ToList();

            // Mapping runs after the ID filters and before any level is resolved, so each RiskData
            // starts with mapped values that the branches below may overwrite.
            List<RiskData> riskData = _mapper.Map<List<RiskData>>(risks);
            // Only undeleted levels are loaded; both branches look up residual levels in this
            // list, and the simple branch also looks up the main level here.
            List<RiskLevel> riskLevels = await context.RiskLevels.Where(riskLevel => !riskLevel.IsDeleted).ToListAsync();

            if (useComplexRiskLevels)
            {
                // Undeleted effect and occurrence rows are loaded once and searched in memory for
                // every risk.
                List<SignificanceOfEffect> significanceOfEffects = await context.SignificanceOfEffects.Where(significanceOfEffect => !significanceOfEffect.IsDeleted).ToListAsync();
                List<PossibilityOfOccurrence> possibilityOfOccurrences = await context.PossibilityOfOccurrences.Where(possibilityOfOccurrence => !possibilityOfOccurrence.IsDeleted).ToListAsync();

                riskData.ForEach(risk =>
                {
                    // The effect is found by its ID first and, when that misses, by comparing the
                    // effect's Type as text with the risk's mapped SignificanceOfEffect text.
                    SignificanceOfEffect soe = significanceOfEffects.FirstOrDefault(effect => effect.Id.Equals(risk.SignificanceOfEffectID));
                    if (soe.IsNull()) soe = significanceOfEffects.FirstOrDefault(effect => effect.Type.ToString().Equals(risk.SignificanceOfEffect.ToString()));
                    SignificanceOfEffectTypeEnum soeType = (SignificanceOfEffectTypeEnum)(soe.IsNull() ? 0 : soe.Type);
                    if (!soe.IsNull() && !soeType.EnumToString().Equals(risk.PossibilityOfOccurrenceType.EnumToString())) soe.Type = (int)soeType;
                    if (!soe.IsNull())
                    {
                        risk.SignificanceOfEffectID = soe.Id;
                        risk.SignificanceOfEffect = soe.Name;
                        risk.SignificanceOfEffectType = (SignificanceOfEffectTypeEnum)soe.Type;
                    }
                    else
                    {
                        // With no matching effect row, the mapped ID and name stay as they are and
                        // only the type is reset to 0.
                        risk.SignificanceOfEffectType = (SignificanceOfEffectTypeEnum)0;
                    }

                    // The occurrence is resolved the same way: by ID first, then by Type text
                    // against the risk's mapped PossibilityOfOccurrence text, with type 0 when
                    // neither matches.
                    PossibilityOfOccurrence poo = possibilityOfOccurrences.FirstOrDefault(occurrence => occurrence.Id.Equals(risk.PossibilityOfOccurrenceID));
                    if (poo.IsNull()) poo = possibilityOfOccurrences.FirstOrDefault(occurrence => occurrence.Type.ToString().Equals(risk.PossibilityOfOccurrence.ToString()));
                    PossibilityOfOccurrenceTypeEnum pooType = (PossibilityOfOccurrenceTypeEnum)(poo.IsNull() ? 0 : poo.Type);
                    if (!poo.IsNull() && !pooType.EnumToString().Equals(risk.PossibilityOfOccurrenceType.EnumToString())) poo.Type = (int)pooType;
                    if (!poo.IsNull())
                    {
                        risk.PossibilityOfOccurrenceID = poo.Id;
                        risk.PossibilityOfOccurrence = poo.Name;
                        risk.PossibilityOfOccurrenceType = (PossibilityOfOccurrenceTypeEnum)poo.Type;
                    }
                    else
                    {
                        risk.PossibilityOfOccurrenceType = (PossibilityOfOccurrenceTypeEnum)0;
                    }

                    // The level comes from the occurrence and effect IDs settled above and
                    // replaces the mapped level ID, name and type. List.ForEach takes a
                    // synchronous delegate, so the returned task is waited on through Result.
                    Domain.RiskLevel riskLevel = _defaultRepository.MapComplexRiskLevel(risk.PossibilityOfOccurrenceID.ToGuid(), risk.SignificanceOfEffectID.ToGuid()).Result;
                    risk.RiskLevelType = riskLevel.Type;
                    risk.RiskLevel = riskLevel.Name;
                    risk.RiskLevelID = riskLevel.ID;

                    // Residual levels are never worked out from occurrence and effect; they are
                    // only looked up by the stored ResidualRiskLevelID, and a miss leaves the
                    // mapped values untouched.
                    RiskLevel residualRiskLevel = riskLevels.FirstOrDefault(x => x.Id.Equals(risk.ResidualRiskLevelID));
                    if (!residualRiskLevel.IsNull())
                    {
                        risk.ResidualRiskLevelType = (RiskLevelTypeEnum)residualRiskLevel.Type;
                        risk.ResidualRiskLevel = residualRiskLevel.Name;
                        risk.ResidualRiskLevelID = residualRiskLevel.Id;
                    }
                });

                // This filter tests the computed RiskLevelID. For example, with RiskLevelIDs {A},
                // a risk stored with level B whose occurrence and effect map to A is kept here,
                // while the simple path would have dropped it at the first filter.
                if (!riskResponseMatrixRequest.RiskLevelIDs.IsNull() && !riskResponseMatrixRequest.RiskLevelIDs.Count().IsZero())
                    riskData = riskData.Where(risk => riskResponseMatrixRequest.RiskLevelIDs.Any(riskLevelID => riskLevelID.Equals(risk.RiskLevelID)))
                        .ToList();
            }
            else
            {
                riskData.ForEach(risk =>
                {
                    // Without complex levels the stored RiskLevelID is looked up among undeleted levels.
                    // A risk that points at a deleted or missing level keeps its mapped level
                    // values.
                    RiskLevel riskLevel = riskLevels.FirstOrDefault(x => x.Id.Equals(risk.RiskLevelID));
                    if (!riskLevel.IsNull())
                    {
                        risk.RiskLevelType = (RiskLevelTypeEnum)riskLevel.Type;
                        risk.RiskLevel = riskLevel.Name;
                        risk.RiskLevelID = riskLevel.Id;
                    }

                    // Residual lookup works as in the complex branch: a deleted or missing level
                    // leaves the mapped residual values.
                    RiskLevel residualRiskLevel = riskLevels.FirstOrDefault(x => x.Id.Equals(risk.ResidualRiskLevelID));
                    if (!residualRiskLevel.IsNull())
                    {
                        risk.ResidualRiskLevelType = (RiskLevelTypeEnum)residualRiskLevel.Type;
                        risk.ResidualRiskLevel = residualRiskLevel.Name;
                        risk.ResidualRiskLevelID = residualRiskLevel.Id;
                    }
                });
            }

            // Objectives, processes, components and responses are all limited to the same period
            // and to undeleted rows.
            List<Objective> objectives = context.Objectives.Where(objective => (objective.EvaluationPeriodId == riskResponseMatrixRequest.EvaluationPeriodID) && !objective.IsDeleted)
             .ToList();
            // Objectives are narrowed only when objective IDs are given and process IDs are not.
            // With ObjectiveIDs {O1} and no ProcessIDs only O1 is kept; with both lists given
            // every objective of the period stays and the selection is tested per risk below.
            if (!riskResponseMatrixRequest.ObjectiveIDs.Count().IsZero() && riskResponseMatrixRequest.ProcessIDs.Count().IsZero())
                objectives = objectives.Where(objective => riskResponseMatrixRequest.ObjectiveIDs.Any(objectiveID => objectiveID.Equals(objective.Id)))
                    .ToList();
            List<ObjectiveData> objectiveData = _mapper.Map<List<ObjectiveData>>(objectives);

            List<Process> processes = context.Processes.Where(process => (process.EvaluationPeriodId == riskResponseMatrixRequest.EvaluationPeriodID) && !process.IsDeleted)
               .ToList();
            // Processes follow the mirror rule: narrowed only when process IDs are given and
            // objective IDs are not.
            if (!riskResponseMatrixRequest.ProcessIDs.Count().IsZero() && riskResponseMatrixRequest.ObjectiveIDs.Count().IsZero())
                processes = processes.Where(process => riskResponseMatrixRequest.ProcessIDs.Any(processID => processID.Equals(process.Id)))
                    .ToList();
            List<ProcessData> processData = _mapper.Map<List<ProcessData>>(processes);

            List<Component> components = context.Components.Where(component => (component.EvaluationPeriodId == riskResponseMatrixRequest.EvaluationPeriodID) && !component.IsDeleted)
               .ToList();
            // Components are narrowed whenever component IDs are given, so only selected
            // components can be attached to risks.
            if (!riskResponseMatrixRequest.ComponentIDs.Count().IsZero())
                components = components.Where(component => riskResponseMatrixRequest.ComponentIDs.Any(componentID => componentID.Equals(component.Id)))
                    .ToList();
            List<ComponentData> componentData = _mapper.Map<List<ComponentData>>(components);

            // Responses are not narrowed by the request; every undeleted response of the period
            // can be attached.
            List<Response> responses = context.Responses.Where(response => (response.EvaluationPeriodId == riskResponseMatrixRequest.EvaluationPeriodID) && !response.IsDeleted)
              .ToList();
            List<ResponseData> responseData = _mapper.Map<List<ResponseData>>(responses);

            //Load all the related objective, process, and risk connections that exist in the selected processes and risks
            List<ItemRelationship> relatedItems = context.ItemRelationships
                         .Where(i => processes.Select(p => p.Id).Contains(i.SourceId) || responses.Select(r => r.Id).Contains(i.SourceId)
                                || risks.Select(r => r.Id).Contains(i.SourceId) || components.Select(c => c.Id).Contains(i.SourceId)
                                || risks.Select(r => r.Id).Contains(i.TargetId) || objectives.Select(o => o.Id).Contains(i.TargetId) || processes.Select(p => p.Id).Contains(i.TargetId))
                         .ToList();

            // Collects risks that pass the selection; a risk can be added more than once when
            // several of its components, processes or objectives match.
            List<RiskData> filteredRiskData = new List<RiskData>();
            foreach (RiskData risk in riskData)
            {
                // A process belongs to this risk when a relationship row has the process as source
                // and the risk as target. Distinct drops repeats of the same process object when
                // several rows link the pair.
                risk.Processes = processData.Join(relatedItems, process => process.ID, relatedItem => relatedItem.SourceId, (process, relatedItem) => new { process, relatedItem })
                              .Where(output => risk.ID == output.relatedItem.TargetId).Select(output => output.process).Distinct()
                              .ToList();
                // Responses link the same way, with the response as source and the risk as target.
                risk.Responses = responseData.Join(relatedItems, response => response.ID, relatedItem => relatedItem.SourceId, (response, relatedItem) => new { response, relatedItem })
                   .Where(output => risk.ID == output.relatedItem.TargetId).Select(output => output.response).Distinct()
                   .ToList();
                // Objectives link the other way round: the risk is the source and the objective
                // the target.
                risk.Objectives = objectiveData.Join(relatedItems, objective => objective.ID, relatedItem => relatedItem.TargetId, (objective, relatedItem) => new { objective, relatedItem })
                               .Where(output => risk.ID == output.relatedItem.SourceId).Select(output => output.objective).Distinct()
                               .ToList();
                // Components are reached through this risk's objectives or processes, with the
                // component as source, so this must run after Objectives and Processes are set
                // above.
                risk.Components = componentData.Join(relatedItems, component => component.ID, relatedItem => relatedItem.SourceId,
                              (component, relatedItem) => new { component, relatedItem })
                              .Where(output => risk.Objectives.Select(o => o.ID).Contains(output.relatedItem.TargetId) || risk.Processes.Select(p => p.ID).Contains(output.relatedItem.TargetId))
                              .Select(output => output.component).Distinct()
                              .ToList();

                //Filter risk data based on user selected filters
                if (!riskResponseMatrixRequest.ComponentIDs.Count().IsZero() && riskResponseMatrixRequest.ProcessIDs.Count().IsZero() && riskResponseMatrixRequest.ObjectiveIDs.Count().IsZero())
                {
                    // Components only: the risk is kept if any attached component is selected.
                    foreach (ComponentData component in risk.Components)
                        if (riskResponseMatrixRequest.ComponentIDs.Any(id => id.Equals(component.ID))) filteredRiskData.Add(risk);
                }
                else if (!riskResponseMatrixRequest.ComponentIDs.Count().IsZero() && !riskResponseMatrixRequest.ProcessIDs.Count().IsZero())
                {
                    // Components with processes: a selected component and a selected process are
                    // both needed; any objective selection is not tested here.
                    foreach (ComponentData component in risk.Components)
                        if (riskResponseMatrixRequest.ComponentIDs.Any(id => id.Equals(component.ID)))
                            foreach (ProcessData process in risk.Processes)
                                if (riskResponseMatrixRequest.ProcessIDs.Any(id => id.Equals(process.ID))) filteredRiskData.Add(risk);
                }
                else if (riskResponseMatrixRequest.ComponentIDs.Count().IsZero() && !riskResponseMatrixRequest.ProcessIDs.Count().IsZero())
                {
                    // Processes without components: one selected process is enough, and objective
                    // IDs are not tested.
                    foreach (ProcessData process in risk.Processes)
                        if (riskResponseMatrixRequest.ProcessIDs.Any(id => id.Equals(process.ID))) filteredRiskData.Add(risk);
                }
                else if (!riskResponseMatrixRequest.ComponentIDs.Count().IsZero() && riskResponseMatrixRequest.ProcessIDs.Count().IsZero() && !riskResponseMatrixRequest.ObjectiveIDs.Count().IsZero())
                {
                    // Components with objectives but no processes: the risk needs both a selected
                    // component and a selected objective.
                    foreach (ComponentData component in risk.Components)
                        if (riskResponseMatrixRequest.ComponentIDs.Any(id => id.Equals(component.ID)))
                            foreach (ObjectiveData process in risk.Objectives)
                                if (riskResponseMatrixRequest.ObjectiveIDs.Any(id => id.Equals(process.ID))) filteredRiskData.Add(risk);
                }
                else if (riskResponseMatrixRequest.ComponentIDs.Count().IsZero() && riskResponseMatrixRequest.ProcessIDs.Count().IsZero() && !riskResponseMatrixRequest.ObjectiveIDs.Count().IsZero())
                {
                    // Objectives only: one selected objective attached to the risk is enough.
                    foreach (ObjectiveData process in risk.Objectives)
                        if (riskResponseMatrixRequest.ObjectiveIDs.Any(id => id.Equals(process.ID))) filteredRiskData.Add(risk);
                }
                else
                {
                    // No component, process or objective selection: every risk that passed the
                    // level, occurrence and effect filters is kept.
                    filteredRiskData.Add(risk);
                }
            }

            // DistinctBy on ID removes the repeats the loops above can add, so a risk matched
            // through two selected components appears once; rows are then sorted by name and, for
            // equal names, by level type.
            RiskResponseMatrix riskResponseMatrix = new RiskResponseMatrix
            {
                RiskData = filteredRiskData.DistinctBy(data => data.ID).OrderBy(risk => risk.Name).ThenBy(risk => risk.RiskLevelType)
            };

            return riskResponseMatrix;
        }

    }
}
