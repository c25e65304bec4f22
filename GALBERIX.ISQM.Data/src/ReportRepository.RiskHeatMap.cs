/*
 * Builds the risk heat map report for one evaluation period. It loads the period's non-deleted
 * risks and resolves each risk's level, either from its possibility and significance pair or from
 * its stored level. It then loads objectives, activities (processes), components, requirements,
 * responses and the item relationships that link them. The relationships are joined in memory to
 * attach risks to activities and objectives, and those to components. A walk over the components
 * then emits one table row per distinct risk, honouring the component, activity and objective
 * filters. The collected risks also feed the bar graph, the total and, on request, a text summary
 * of the applied filters.
 */
using AutoMapper;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Report;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace GALBERIX.ISQM.Data
{
    public partial class ReportRepository : IReportRepository
    {        
        /// <summary>
        /// Get the report data
        /// </summary>
        /// <param name="riskHeatMapReportRequest">Risk Heat Map report filter</param>
        /// <param name="returnFilterConditions">flag about if filter conditions need to return</param>
        /// <returns>Returns report entity</returns>
        public async Task<RiskHeatMapReport> GetRiskHeatMapData(RiskHeatMapReportRequest riskHeatMapReportRequest, bool returnFilterConditions = false)
        {
            // Every query below runs on this one context, which is disposed when the method
            // returns.
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                // The setting picks how risk levels are resolved: from the possibility and
                // significance pair when true, or from each risk's own stored level when false.
                bool useComplexRiskLevels = await _applicationSettingRepository.HasComplexRisks();
                // Loads the period's non-deleted risks with their level navigation. The list is
                // kept because its IDs are reused later to select the relationships to load.
                List<DTOModels.Risk> risks = context.Risks.Where(r => r.EvaluationPeriodId == riskHeatMapReportRequest.EvaluationPeriodID && r.IsDeleted == false)
                                                .Include(r => r.RiskLevel).ToList();
                // The mapped copies are what the rest of the method enriches and links. The entity
                // list is used only for its IDs.
                List<GALBERIX.ISQM.Domain.Report.RiskData> riskData = _mapper.Map<List<GALBERIX.ISQM.Domain.Report.RiskData>>(risks);
                // Only non-deleted levels are candidates, so a risk that points at a deleted level
                // finds no match below and keeps its mapped values.
                List<DTOModels.RiskLevel> riskLevels = await context.RiskLevels.Where(riskLevel => riskLevel.IsDeleted == false).ToListAsync();
                if (useComplexRiskLevels)
                {
                    // Both lookup tables are loaded once so that the per-risk lambda below matches
                    // against memory instead of querying per risk.
                    List<DTOModels.SignificanceOfEffect> significanceOfEffects = await context.SignificanceOfEffects.Where(significanceOfEffect => significanceOfEffect.IsDeleted == false).ToListAsync();
                    List<DTOModels.PossibilityOfOccurrence> possibilityOfOccurrences = await context.PossibilityOfOccurrences.Where(possibilityOfOccurrence => possibilityOfOccurrence.IsDeleted == false).ToListAsync();

                    // For each risk this branch resolves the significance and the possibility,
                    // derives the risk level from the pair, then resolves the residual level.
                    riskData.ForEach((GALBERIX.ISQM.Domain.Report.RiskData risk) =>
                    {
                        //non-available related significance of effect
                        DTOModels.SignificanceOfEffect significanceOfEffect = significanceOfEffects.FirstOrDefault(effect => effect.Id.Equals(risk.SignificanceOfEffectID));
                        // Fallback when the risk's ID matches no row: it compares each row's
                        // numeric Type, as text, with the risk's significance text. For example, a
                        // risk whose SignificanceOfEffect text is "2" takes the first row whose
                        // Type is 2.
                        if (significanceOfEffect.IsNull()) significanceOfEffect = significanceOfEffects.FirstOrDefault(effect => effect.Type.ToString().Equals(risk.SignificanceOfEffect.ToString()));
                        // With no match the type is taken as 0; otherwise it is the matched row's
                        // Type.
                        GALBERIX.ISQM.Domain.SignificanceOfEffectTypeEnum effectType = (GALBERIX.ISQM.Domain.SignificanceOfEffectTypeEnum)(significanceOfEffect.IsNull() ? 0 : (int)(significanceOfEffect.Type));
                        GALBERIX.ISQM.Domain.PossibilityOfOccurrenceTypeEnum possibilityType = risk.PossibilityOfOccurrenceType;
                        if (!significanceOfEffect.IsNull() && !effectType.EnumToString().Equals(possibilityType.EnumToString())) significanceOfEffect.Type = (int)effectType;

                        if (!significanceOfEffect.IsNull())
                        {
                            // On a match the risk's ID, name and type are all replaced by the
                            // matched row's values. This keeps them consistent even when the row
                            // was found through the type fallback.
                            risk.SignificanceOfEffectID = significanceOfEffect.Id;
                            risk.SignificanceOfEffect = significanceOfEffect.Name;
                            risk.SignificanceOfEffectType = (GALBERIX.ISQM.Domain.SignificanceOfEffectTypeEnum)significanceOfEffect.Type;
                        }
                        
                        else
                            risk.SignificanceOfEffectType = 0;

                        //non-available related possibility of occurrence
                        DTOModels.PossibilityOfOccurrence possibilityOfOccurrence = possibilityOfOccurrences.FirstOrDefault(occurrence => occurrence.Id.Equals(risk.PossibilityOfOccurrenceID));
                        // Same two-step lookup as for significance: first by ID, then by comparing
                        // the row's Type, as text, with the risk's possibility text.
                        if (possibilityOfOccurrence.IsNull()) possibilityOfOccurrence = possibilityOfOccurrences.FirstOrDefault(occurrence => occurrence.Type.ToString().Equals(risk.PossibilityOfOccurrence.ToString()));

                        GALBERIX.ISQM.Domain.PossibilityOfOccurrenceTypeEnum possibilityOfOccurrenceType = (GALBERIX.ISQM.Domain.PossibilityOfOccurrenceTypeEnum)(possibilityOfOccurrence.IsNull() ? 0 : (int)(possibilityOfOccurrence.Type));
                        GALBERIX.ISQM.Domain.PossibilityOfOccurrenceTypeEnum currentPossibilityType = risk.PossibilityOfOccurrenceType;
                        if (!possibilityOfOccurrence.IsNull() && !possibilityOfOccurrenceType.EnumToString().Equals(currentPossibilityType.EnumToString())) possibilityOfOccurrence.Type = (int)possibilityOfOccurrenceType;

                        if (!possibilityOfOccurrence.IsNull())
                        {
                            // As with significance, a match overwrites all three possibility
                            // fields, and a miss only zeroes the type.
                            risk.PossibilityOfOccurrenceID = possibilityOfOccurrence.Id;
                            risk.PossibilityOfOccurrence = possibilityOfOccurrence.Name;
                            risk.PossibilityOfOccurrenceType = (GALBERIX.ISQM.Domain.PossibilityOfOccurrenceTypeEnum)possibilityOfOccurrence.Type;
                        }     
                        else
                            risk.PossibilityOfOccurrenceType = 0;

                        // The pair of IDs resolved above selects the risk level. Its type, name
                        // and ID replace whatever level the risk was mapped with. The call is
                        // awaited synchronously through Result inside the lambda.
                        var riskLevel = _defaultRepository.MapComplexRiskLevel(risk.PossibilityOfOccurrenceID.ToGuid(), risk.SignificanceOfEffectID.ToGuid()).Result;
                        risk.RiskLevelType = riskLevel.Type;
                        risk.RiskLevel = riskLevel.Name;
                        risk.RiskLevelID = riskLevel.ID;

                        // The residual level is still looked up by its own stored ID among
                        // non-deleted levels. When there is no match, its mapped values stay
                        // unchanged.
                        DTOModels.RiskLevel residualRiskLevel = riskLevels.FirstOrDefault(x => x.Id.Equals(risk.ResidualRiskLevelID));
                        if (!residualRiskLevel.IsNull())
                        {
                            risk.ResidualRiskLevelType = (GALBERIX.ISQM.Domain.RiskLevelTypeEnum)residualRiskLevel.Type;
                            risk.ResidualRiskLevel = residualRiskLevel.Name;
                            risk.ResidualRiskLevelID = residualRiskLevel.Id;
                        }
                    });
                }
                else
                {
                    // Simple mode: the risk's stored RiskLevelID is resolved against the
                    // non-deleted levels to refresh its type and name.
                    riskData.ForEach((GALBERIX.ISQM.Domain.Report.RiskData risk) =>
                    {
                        DTOModels.RiskLevel currentRiskLevel = riskLevels.FirstOrDefault(x => x.Id.Equals(risk.RiskLevelID));
                        if (!currentRiskLevel.IsNull())
                        {
                            risk.RiskLevelType = (GALBERIX.ISQM.Domain.RiskLevelTypeEnum)currentRiskLevel.Type;
                            risk.RiskLevel = currentRiskLevel.Name;
                            risk.RiskLevelID = currentRiskLevel.Id;
                        }
                        // Residual level handling is the same as in the complex branch.
                        DTOModels.RiskLevel residualRiskLevel = riskLevels.FirstOrDefault(x => x.Id.Equals(risk.ResidualRiskLevelID));
                        if (!residualRiskLevel.IsNull())
                        {
                            risk.ResidualRiskLevelType = (GALBERIX.ISQM.Domain.RiskLevelTypeEnum)residualRiskLevel.Type;
                            risk.ResidualRiskLevel = residualRiskLevel.Name;
                            risk.ResidualRiskLevelID = residualRiskLevel.Id;
                        }

                    });
                }

                List<GALBERIX.ISQM.Data.DTOModels.Objective> objectives = context.Objectives.Where(r => r.EvaluationPeriodId == riskHeatMapReportRequest.EvaluationPeriodID && r.IsDeleted == false).ToList();

                // The objective list is narrowed only when objectives alone are filtered; when
                // activity IDs are also given, every objective of the period stays loaded, and the
                // row loops below then skip the objectives not asked for.
                if (riskHeatMapReportRequest.ObjectiveIDs.Count() != 0 && riskHeatMapReportRequest.ProcessIDs.Count() == 0)
                {
                    objectives = objectives.Where((GALBERIX.ISQM.Data.DTOModels.Objective objective) => riskHeatMapReportRequest.ObjectiveIDs.Any((Guid objectiveID) => objectiveID.Equals(objective.Id))).ToList();
                }

                List<GALBERIX.ISQM.Domain.Report.ObjectiveData> objectiveData = _mapper.Map<List<GALBERIX.ISQM.Domain.Report.ObjectiveData>>(objectives);

                // Activities follow the same rule as objectives. The list is narrowed only when
                // activity IDs alone are given. With both filters present, every activity of the
                // period stays loaded and the row loops below skip the ones not asked for.
                List<GALBERIX.ISQM.Data.DTOModels.Process> processes = context.Processes.Where(r => r.EvaluationPeriodId == riskHeatMapReportRequest.EvaluationPeriodID && r.IsDeleted == false).ToList();
                
                if (riskHeatMapReportRequest.ProcessIDs.Count() != 0 && riskHeatMapReportRequest.ObjectiveIDs.Count() == 0)
                {
                    processes = processes.Where(process => riskHeatMapReportRequest.ProcessIDs.Any(processID => processID.Equals(process.Id))).ToList();
                }

                List<GALBERIX.ISQM.Domain.Report.ProcessData> processData = _mapper.Map<List<GALBERIX.ISQM.Domain.Report.ProcessData>>(processes);

                List<GALBERIX.ISQM.Data.DTOModels.Component> components = context.Components.Where(r => r.EvaluationPeriodId == riskHeatMapReportRequest.EvaluationPeriodID && r.IsDeleted == false).ToList();

                // The component filter applies on its own, whatever the other filters hold.
                if (riskHeatMapReportRequest.ComponentIDs.Count() != 0)
                {
                    components = components.Where(component => riskHeatMapReportRequest.ComponentIDs.Any((Guid componentID) => componentID.Equals(component.Id))).ToList();
                }

                List<GALBERIX.ISQM.Domain.Report.ComponentData> componentData = _mapper.Map<List<GALBERIX.ISQM.Domain.Report.ComponentData>>(components);

                // Requirements are loaded with their standards included by navigation name and are
                // never filtered by the request.
                List<DTOModels.Requirement> requirements = context.Requirements.Include("RequirementStandards")
                                                .Where(requirement => requirement.EvaluationPeriodId == riskHeatMapReportRequest.EvaluationPeriodID && requirement.IsDeleted == false).ToList();
                List<GALBERIX.ISQM.Domain.Report.RequirementData> requirementData = _mapper.Map<List<GALBERIX.ISQM.Domain.Report.RequirementData>>(requirements);

                // Responses are not filtered by the request either; they reach the report only
                // through the relationship joins below.
                List<GALBERIX.ISQM.Data.DTOModels.Response> responses = context.Responses.Where(r => r.EvaluationPeriodId == riskHeatMapReportRequest.EvaluationPeriodID && r.IsDeleted == false).ToList();
                List<GALBERIX.ISQM.Domain.Report.ResponseData> responseData = _mapper.Map<List<GALBERIX.ISQM.Domain.Report.ResponseData>>(responses);
                // Loads only the relationships that touch an item kept above, as a source or as a
                // target. Because the ID lists are in memory, each Contains becomes a list of
                // constants in the SQL. Relationships of activities, objectives or components
                // removed by a filter are not loaded unless another kept item matches them.
                List<GALBERIX.ISQM.Data.DTOModels.ItemRelationship> relatedItems = context.ItemRelationships.Where(i =>
                                                    processes.Select(p => p.Id).Contains(i.SourceId) ||
                                                    responses.Select(r => r.Id).Contains(i.SourceId) ||
                                                    risks.Select(r =>r.Id).Contains(i.SourceId) ||
                                                    components.Select(c => c.Id).Contains(i.SourceId) ||
                                                    risks.Select(r => r.Id).Contains(i.TargetId) ||
                                                    objectives.Select(o => o.Id).Contains(i.TargetId) ||
                                                    processes.Select(p => p.Id).Contains(i.TargetId)).ToList();
                // Collects the table rows. Each row pairs with exactly one entry added to
                // totalRisks, so the two lists always have the same count.
                List<GALBERIX.ISQM.Domain.Report.RiskHeatMapReportTableRow> riskHeatMapReportData = new List<GALBERIX.ISQM.Domain.Report.RiskHeatMapReportTableRow>();


                // A response belongs to a risk when a relationship has the response as source and
                // the risk as target. Distinct drops repeats when several relationship rows link
                // the same pair.
                riskData.ForEach((GALBERIX.ISQM.Domain.Report.RiskData risk) =>
                {
                    risk.Responses = (from output in (from response in responseData
                                                      join relatedItem in relatedItems 
                                                      on response.ID equals relatedItem.SourceId
                                                      select new
                                                      {
                                                          response = response,
                                                          relatedItem = relatedItem
                                                      }).Where(output => risk.ID == output.relatedItem.TargetId)
                                      select output.response).Distinct().ToList();
                });

                // Shared by every component and by both branches of the walk below. This makes
                // each risk produce at most one row, however many components, activities or
                // objectives link to it.
                List<GALBERIX.ISQM.Domain.Report.RiskData> totalRisks = new List<GALBERIX.ISQM.Domain.Report.RiskData>();

                // Activity risks use links from the activity (source) to the risk (target).
                processData.ForEach((GALBERIX.ISQM.Domain.Report.ProcessData process) =>
                {
                    process.Risks = (from output in
                                         (from risk in riskData
                                          join relatedItem in relatedItems
                                          on risk.ID equals relatedItem.TargetId
                                          select new
                                          {
                                              risk = risk,
                                              relatedItem = relatedItem
                                          }).Where(output => process.ID == output.relatedItem.SourceId)
                                     select output.risk).Distinct().ToList();
                });

                // Objective links run the other way: the risk is the source and the objective the
                // target. Swapping these keys would leave every objective without risks.
                objectiveData.ForEach((GALBERIX.ISQM.Domain.Report.ObjectiveData objective) =>
                {
                    objective.Risks = (from output in
                                           (from risk in riskData
                                            join relatedItem in relatedItems
                                            on risk.ID equals relatedItem.SourceId
                                            select new
                                            {
                                                risk = risk,
                                                relatedItem = relatedItem
                                            }).Where(output => objective.ID == output.relatedItem.TargetId)
                                       select output.risk).Distinct().ToList();
                });

                // Requirement responses use links from the response (source) to the requirement
                // (target), like risk responses.
                requirementData.ForEach((GALBERIX.ISQM.Domain.Report.RequirementData requirement) =>
                {
                    requirement.Responses = (from output in (from response in responseData
                                                             join relatedItem in relatedItems
                                                             on response.ID equals relatedItem.SourceId
                                                             select new
                                                             {
                                                                 response = response,
                                                                 relatedItem = relatedItem
                                                             }).Where(output => requirement.ID == output.relatedItem.TargetId)
                                             select output.response).Distinct().ToList();
                });

                // Each component collects the activities, objectives and requirements it links to
                // as source. All of this is computed before the filter check, so skipped
                // components still get their lists filled.
                foreach (GALBERIX.ISQM.Domain.Report.ComponentData component in componentData)
                {
                    component.Processes = (from output in (from process in processData
                                                           join relatedItem in relatedItems 
                                                           on process.ID equals relatedItem.TargetId
                                                           select new
                                                           {
                                                               process = process,
                                                               relatedItem = relatedItem
                                                           }).Where(output => component.ID == output.relatedItem.SourceId)
                                           select output.process).Distinct().ToList();
                    component.Objectives = (from output in (from objective in objectiveData
                                                            join relatedItem in relatedItems
                                                            on objective.ID equals relatedItem.TargetId
                                                            select new
                                                            {
                                                                objective = objective,
                                                                relatedItem = relatedItem
                                                            }).Where(output => component.ID == output.relatedItem.SourceId)
                                            select output.objective).Distinct().ToList();
                    component.Requirements = (from output in (from requirement in requirementData
                                                              join relatedItem in relatedItems
                                                              on requirement.ID equals relatedItem.TargetId
                                                              select new
                                                              {
                                                                  requirement = requirement,
                                                                  relatedItem = relatedItem
                                                              }).Where(output => component.ID == output.relatedItem.SourceId)
                                              select output.requirement).Distinct().ToList();

                    // A component is skipped when a component filter exists and no requested ID
                    // equals its ID.
                    if (riskHeatMapReportRequest.ComponentIDs.Count() != 0 && riskHeatMapReportRequest.ComponentIDs.All((Guid id) => !id.Equals(component.ID)))
                    {
                        continue;
                    }

                    // Activity risks are used unless only an objective filter is given; then rows
                    // come only from the objective branch below.
                    if (riskHeatMapReportRequest.ObjectiveIDs.Count() == 0 || riskHeatMapReportRequest.ProcessIDs.Count() != 0)
                    {
                        // Example: with activity filter {A} and no objective filter, this branch
                        // runs and only activity A's risks become rows. The objective branch below
                        // is then skipped.
                        foreach (GALBERIX.ISQM.Domain.Report.ProcessData process in component.Processes)
                        {
                            // Within the branch, an activity is skipped only when an activity
                            // filter exists and does not name it.
                            if (riskHeatMapReportRequest.ProcessIDs.Count() != 0 && riskHeatMapReportRequest.ProcessIDs.All((Guid id) => !id.Equals(process.ID)))
                            {
                                continue;
                            }

                            foreach (GALBERIX.ISQM.Domain.Report.RiskData risk in process.Risks)
                            {
                                // A risk already emitted, through an earlier component, activity
                                // or objective, is skipped. The first place a risk is reached
                                // therefore decides where it is counted, and each check scans the
                                // whole list.
                                if (totalRisks.Count != 0 && totalRisks.Any((GALBERIX.ISQM.Domain.Report.RiskData data) => data.ID.Equals(risk.ID)))
                                {
                                    continue;
                                }

                                totalRisks.Add(risk);
                                // The row copies the resolved risk fields. Only the level type is
                                // turned into text; the possibility and significance types stay as
                                // enum values.
                                RiskHeatMapReportTableRow rowItem = new RiskHeatMapReportTableRow
                                {
                                    AssessmentRationale = risk.AssessmentRationale,
                                    Description = risk.Description,
                                    Name = risk.Name,
                                    RiskLevel = risk.RiskLevel,
                                    RiskLevelType = risk.RiskLevelType.EnumToString(),
                                    RiskLevelID = risk.RiskLevelID,
                                    RiskID = risk.ID,
                                    PossibilityOfOccurrence = risk.PossibilityOfOccurrence,
                                    PossibilityOfOccurrenceID = risk.PossibilityOfOccurrenceID,
                                    PossibilityOfOccurrenceType = risk.PossibilityOfOccurrenceType,
                                    SignificanceOfEffect = risk.SignificanceOfEffect,
                                    SignificanceOfEffectID = risk.SignificanceOfEffectID,
                                    SignificanceOfEffectType = risk.SignificanceOfEffectType
                                };
                                riskHeatMapReportData.Add(rowItem);
                            }
                        }
                    }

                    // Objective risks are used unless only an activity filter is given; with both
                    // filters or neither, both branches run and the shared duplicate check keeps
                    // each risk once.
                    if (!riskHeatMapReportRequest.ProcessIDs.Any() || riskHeatMapReportRequest.ObjectiveIDs.Any())
                    {
                        foreach (ObjectiveData objective in component.Objectives)
                        {
                            // An objective is skipped only when an objective filter exists and
                            // does not name it.
                            if (riskHeatMapReportRequest.ObjectiveIDs.Any() && riskHeatMapReportRequest.ObjectiveIDs.All((Guid id) => !id.Equals(objective.ID)))
                            {
                                continue;
                            }

                            foreach (GALBERIX.ISQM.Domain.Report.RiskData risk in objective.Risks)
                            {
                                // This check uses the same shared list as the activity branch. A
                                // risk linked both to an activity and to an objective therefore
                                // appears once, under whichever branch met it first.
                                if (totalRisks.Any() && totalRisks.Any((GALBERIX.ISQM.Domain.Report.RiskData data) => data.ID.Equals(risk.ID)))
                                {
                                    continue;
                                }

                                totalRisks.Add(risk);
                                RiskHeatMapReportTableRow rowItem = new RiskHeatMapReportTableRow
                                {
                                    AssessmentRationale = risk.AssessmentRationale,
                                    Description = risk.Description,
                                    Name = risk.Name,
                                    RiskLevel = risk.RiskLevel,
                                    RiskLevelType = risk.RiskLevelType.EnumToString(),
                                    RiskLevelID = risk.RiskLevelID,
                                    RiskID = risk.ID,
                                    PossibilityOfOccurrence = risk.PossibilityOfOccurrence,
                                    PossibilityOfOccurrenceID = risk.PossibilityOfOccurrenceID,
                                    PossibilityOfOccurrenceType = risk.PossibilityOfOccurrenceType,
                                    SignificanceOfEffect = risk.SignificanceOfEffect,
                                    SignificanceOfEffectID = risk.SignificanceOfEffectID,
                                    SignificanceOfEffectType = risk.SignificanceOfEffectType
                                };
                                riskHeatMapReportData.Add(rowItem);
                            }
                        }
                    }
                }

                // Builds one segment per emitted risk, not per level. A chart that needs level
                // counts has to group these segments by value.
                List<GALBERIX.ISQM.Domain.BarGraphSegment> riskLevelBarGraphData = new List<GALBERIX.ISQM.Domain.BarGraphSegment>();
                // The sort is by the numeric order of the level enum. OrderBy is stable, so risks
                // with equal levels keep the order in which the walk found them.
                List<GALBERIX.ISQM.Domain.Report.RiskData> sortedRisks = totalRisks.OrderBy(x => x.RiskLevelType).ToList();
                sortedRisks.ForEach((GALBERIX.ISQM.Domain.Report.RiskData risk) =>
                {
                    riskLevelBarGraphData.Add(new GALBERIX.ISQM.Domain.BarGraphSegment
                    {
                        Label = risk.RiskLevel,
                        Value = risk.RiskLevelType.EnumToString(),
                        ObjectType = BarGraphSegmentObjectTypeEnum.RiskLevel
                    });
                });

                // Total equals the number of table rows, because rows and totalRisks grow
                // together. The rows are sorted by risk name.
                GALBERIX.ISQM.Domain.Report.RiskHeatMapReport riskHeatMapReport = new GALBERIX.ISQM.Domain.Report.RiskHeatMapReport
                {
                    Total = totalRisks.Count,
                    BarGraphData = riskLevelBarGraphData,
                    ReportData = riskHeatMapReportData.OrderBy(row => row.Name)
                };

                // Builds a summary text such as "*Components => All;* *Component Activities => A,
                // B;* *Objectives => All;*", with names sorted alphabetically. When both activity
                // and objective IDs are given, both lists were left unnarrowed above, so every
                // activity and objective of the period is named.
                if (returnFilterConditions)
                    riskHeatMapReport.AppliedFilters = "*Components => " + (riskHeatMapReportRequest.ComponentIDs.Count() == 0 ? "All" : components.OrderBy(component => component.Name).ToList().Select((GALBERIX.ISQM.Data.DTOModels.Component x) => x.Name).ToList().ToSeparatedValues(", ")) + ";* *Component Activities => " + (riskHeatMapReportRequest.ProcessIDs.Count() == 0 ? "All" : processes.OrderBy(process => process.Name).ToList().Select((GALBERIX.ISQM.Data.DTOModels.Process x) => x.Name).ToList().ToSeparatedValues(", ")) + ";* *Objectives => " + (riskHeatMapReportRequest.ObjectiveIDs.Count() == 0 ? "All" : objectives.OrderBy(objective => objective.Name).ToList().Select((GALBERIX.ISQM.Data.DTOModels.Objective x) => x.Name).ToList().ToSeparatedValues(", ")) + ";*";
                // The returned report holds the mapped risk objects only through the bar graph and
                // rows, all built from values copied out before the context is disposed.
                return riskHeatMapReport;
            }
        }
    }
}
