using AutoMapper;
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Core.Services.SendEmailService;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.DelegatedMessages;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.DataTableViewModels;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using AutoMapperIMapper = AutoMapper.IMapper;
using Citation = GALBERIX.ISQM.Data.DTOModels.Citation;
using EvaluationPeriod = GALBERIX.ISQM.Domain.EvaluationPeriod;
using ExportCitation = GALBERIX.ISQM.Domain.Export.ExportCitation;
using ExportComponent = GALBERIX.ISQM.Domain.Export.ExportComponent;
using ExportComponentLevelDeficiency = GALBERIX.ISQM.Domain.Export.ExportComponentLevelDeficiency;
using ExportDeficiency = GALBERIX.ISQM.Domain.Export.ExportDeficiency;
using ExportEvaluationPeriod = GALBERIX.ISQM.Domain.Export.ExportEvaluationPeriod;
using ExportFinding = GALBERIX.ISQM.Domain.Export.ExportFinding;
using ExportItemRelationship = GALBERIX.ISQM.Domain.Export.ExportItemRelationship;
using ExportObjective = GALBERIX.ISQM.Domain.Export.ExportObjective;
using ExportObjectiveLevelDeficiency = GALBERIX.ISQM.Domain.Export.ExportObjectiveLevelDeficiency;
using ExportOtherDeficiency = GALBERIX.ISQM.Domain.Export.ExportOtherDeficiency;
using ExportPossibilityOfOccurrence = GALBERIX.ISQM.Domain.Export.ExportPossibilityOfOccurrence;
using ExportProcess = GALBERIX.ISQM.Domain.Export.ExportProcess;
using ExportQualificationRating = GALBERIX.ISQM.Domain.Export.ExportQualificationRating;
using ExportQualificationRationale = GALBERIX.ISQM.Domain.Export.ExportQualificationRationale;
using ExportRequirement = GALBERIX.ISQM.Domain.Export.ExportRequirement;
using ExportRisk = GALBERIX.ISQM.Domain.Export.ExportRisk;
using ExportRiskLevel = GALBERIX.ISQM.Domain.Export.ExportRiskLevel;
using ExportRiskLevelDeficiency = GALBERIX.ISQM.Domain.Export.ExportRiskLevelDeficiency;
using ExportResponse = GALBERIX.ISQM.Domain.Export.ExportResponse;
using ExportSignificanceOfEffect = GALBERIX.ISQM.Domain.Export.ExportSignificanceOfEffect;
using ExportStandard = GALBERIX.ISQM.Domain.Export.ExportStandard;
using ExportSummaryRiskAssessmentData = GALBERIX.ISQM.Domain.Export.ExportSummaryRiskAssessmentData;
using ExportTest = GALBERIX.ISQM.Domain.Export.ExportTest;
using FindingsFilter = GALBERIX.ISQM.Core.Services.RoleService.FindingsFilter;
using Standard = GALBERIX.ISQM.Data.DTOModels.Standard;

namespace GALBERIX.ISQM.Data
{
    public partial class EvaluationPeriodRepository : IEvaluationPeriodRepository
    {
    }
}
