using AutoMapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Evaluations with their per-component results and their evaluators. Every evaluator row belongs to the
    /// evaluation; its EvaluationType tells the operational, SoQM and component evaluators apart, and a component
    /// evaluator also carries its ComponentId.
    /// </summary>
    public class EvaluationRepository : IEvaluationRepository
    {
        /// <summary>
        /// Injected services are held for the repository's lifetime. The connection string service
        /// is handed to a new ApplicationContext in each public method, so no context is shared
        /// between calls.
        /// </summary>
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        private readonly INotificationRepository _notificationRepository;

        public EvaluationRepository(IConnectionStringService connectionStringService, IMapper mapper, IIdentityService identityService,
            IAuditControlChangeRepository auditControlChangeRepository, INotificationRepository notificationRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _auditControlChangeRepository = auditControlChangeRepository;
            _notificationRepository = notificationRepository;
        }

        #region Private Methods
        /// <summary>
        /// Looks up the creator's and last modifier's user ids in the permission rows to fill their
        /// display names. A user id with no permission row gets "Unknown" instead of failing.
        /// </summary>
        private void SetUserBaseMetaData(BaseMetadata returnObj, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            returnObj.CreatedByDisplayName = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.CreatedById)?.DisplayName ?? "Unknown";
            returnObj.LastModifiedByDisplayName = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.LastModifiedById)?.DisplayName ?? "Unknown";
        }

        /// <summary>
        /// Maps the evaluation row, then queries its evaluators and components by evaluation id
        /// through the given context, so the context must still be open. Evaluators are sorted by
        /// display name before being split, so each resulting list keeps that order. Components are
        /// sorted by name.
        /// </summary>
        private Evaluation ToDomain(ApplicationContext context, DTOModels.Evaluation dto, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            var returnObj = _mapper.Map<Evaluation>(dto);
            var evaluators = _mapper.Map<List<Evaluator>>(context.Evaluators.Where(x => x.EvaluationId == dto.Id).OrderBy(x => x.UserDisplayName).ToList());
            returnObj.OperationalEvaluators = evaluators.Where(x => x.EvaluationType == EvaluationTypeEnum.Operational).ToList();
            returnObj.SoQMEvaluators = evaluators.Where(x => x.EvaluationType == EvaluationTypeEnum.SoQM).ToList();

            var components = _mapper.Map<List<EvaluationComponent>>(context.EvaluationComponents.Where(x => x.EvaluationId == dto.Id).OrderBy(x => x.ComponentName).ToList());
            foreach (var component in components)
            {
                // Component evaluators are matched on ComponentID, the component referenced, not
                // on the component row's own Id; this matches the componentId that AddEvaluators
                // stamps on them.
                component.Evaluators = evaluators.Where(x => x.EvaluationType == EvaluationTypeEnum.Component && x.ComponentID == component.ComponentID).ToList();
                // The findings and deficiencies raised against the component (Finding → Component, 'Related').
                var findings = context.ItemRelationships
                    .Where(x => x.TargetId == component.ComponentID && x.SourceType == ItemTypeEnum.Finding.EnumToString() && x.RelationshipType == ItemRelationshipTypeEnum.Related.EnumToString())
                    .Join(context.Findings.Where(finding => !finding.IsDeleted), x => x.SourceId, finding => finding.Id, (x, finding) => finding)
                    .ToList();
                // Copies the matching findings into RelatedItem entries. A finding whose
                // Evaluation is neither Finding nor Deficiency lands in none of the three lists. A
                // deficiency with Status Completed goes to CompletedDeficiencies, and a deficiency
                // with any other status goes to IncompleteDeficiencies.
                IEnumerable<RelatedItem> Items(Func<DTOModels.Finding, bool> filter) => findings.Where(filter).Select(finding => new RelatedItem { ItemID = finding.Id, Name = finding.Name, Identifier = finding.Identifier }).ToList();
                component.Findings = Items(finding => finding.Evaluation == (int)FindingEvaluationEnum.Finding);
                component.CompletedDeficiencies = Items(finding => finding.Evaluation == (int)FindingEvaluationEnum.Deficiency && finding.Status == (int)FindingStatusEnum.Completed);
                component.IncompleteDeficiencies = Items(finding => finding.Evaluation == (int)FindingEvaluationEnum.Deficiency && finding.Status != (int)FindingStatusEnum.Completed);
            }

            returnObj.EvaluationComponents = components;
            SetUserBaseMetaData(returnObj, existingAppPermissions);
            return returnObj;
        }

        /// <summary>
        /// Stamps each evaluator DTO in place with the evaluation, component and type, and queues
        /// it for insertion without saving. An Id or creation fields already present are kept: only
        /// an empty Guid or a null creation field is filled. The last-modified fields are always
        /// overwritten. Callers pass a null componentId for operational and SoQM evaluators.
        /// </summary>
        private static void AddEvaluators(ApplicationContext context, Guid evaluationId, Guid? componentId, EvaluationTypeEnum type, IEnumerable<DTOModels.Evaluator> evaluators, Guid myUserID, DateTime now)
        {
            foreach (var evaluator in evaluators)
            {
                if (evaluator.Id == Guid.Empty) evaluator.Id = Guid.NewGuid();
                evaluator.EvaluationId = evaluationId;
                evaluator.ComponentId = componentId;
                evaluator.EvaluationType = (int)type;
                evaluator.CreatedById ??= myUserID;
                evaluator.CreatedDate ??= now;
                evaluator.LastModifiedById = myUserID;
                evaluator.LastModifiedDate = now;
                context.Evaluators.Add(evaluator);
            }
        }

        /// <summary>
        /// Applies the same stamping rules as AddEvaluators to one component row and queues it
        /// without saving.
        /// </summary>
        private static void AddComponent(ApplicationContext context, DTOModels.EvaluationComponent component, Guid evaluationId, Guid myUserID, DateTime now)
        {
            if (component.Id == Guid.Empty) component.Id = Guid.NewGuid();
            component.EvaluationId = evaluationId;
            component.CreatedById ??= myUserID;
            component.CreatedDate ??= now;
            component.LastModifiedById = myUserID;
            component.LastModifiedDate = now;
            context.EvaluationComponents.Add(component);
        }

        /// <summary>
        /// Gathers user ids from all three evaluator groups. A user in several groups appears
        /// several times, and Notify removes the repeats with Distinct.
        /// </summary>
        private static IEnumerable<Guid> EvaluatorIDs(Evaluation evaluation)
        {
            return evaluation.OperationalEvaluators.Concat(evaluation.SoQMEvaluators).Concat(evaluation.EvaluationComponents.SelectMany(x => x.Evaluators)).Select(x => x.UserID);
        }

        private async Task Notify(IEnumerable<Guid> userIDs, Evaluation evaluation, NotificationTriggerConditionEnum trigger, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            // An empty list would notify every user, so only known users are passed and only when there are any.
            var usersToNotify = userIDs.Distinct().Where(userID => existingAppPermissions.Any(x => x.UserId == userID)).ToList();
            // With ids A, A and X where only A has a permission row, the list is [A] and one call
            // is made. With only X, no call is made.
            if (usersToNotify.Count > 0)
                await _notificationRepository.CreateUserNotification(usersToNotify, evaluation, NotificationTypeEnum.Evaluation, trigger, null);
        }
        #endregion

        /// <summary>
        /// Adds the evaluation, its operational and SoQM evaluators, and each component with its
        /// evaluators in one transaction. Any failure is traced, rolled back and rethrown.
        /// Notification and audit run after the commit, so a failure there leaves the saved rows in
        /// place.
        /// </summary>
        public async Task<Evaluation> CreateEvaluation(NewEvaluation newEvaluation)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var myUserID = await _identityService.GetMyUserID();
            // One UTC timestamp is shared by every row written in this call.
            var now = DateTime.Now.ToUniversalTime();

            DTOModels.Evaluation newDTO = _mapper.Map<DTOModels.Evaluation>(newEvaluation);
            newDTO.Id = Guid.NewGuid();
            newDTO.CreatedById = myUserID;
            newDTO.LastModifiedById = myUserID;
            newDTO.LastModifiedDate = now;
            newDTO.CreatedDate = now;

            try
            {
                await context.Evaluations.AddAsync(newDTO);
                AddEvaluators(context, newDTO.Id, null, EvaluationTypeEnum.Operational, _mapper.Map<List<DTOModels.Evaluator>>(newEvaluation.OperationalEvaluators), myUserID, now);
                AddEvaluators(context, newDTO.Id, null, EvaluationTypeEnum.SoQM, _mapper.Map<List<DTOModels.Evaluator>>(newEvaluation.SoQMEvaluators), myUserID, now);
                // A null component list is treated as empty.
                foreach (var newComponent in newEvaluation.EvaluationComponents ?? new List<NewEvaluationComponent>())
                {
                    AddComponent(context, _mapper.Map<DTOModels.EvaluationComponent>(newComponent), newDTO.Id, myUserID, now);
                    AddEvaluators(context, newDTO.Id, newComponent.ComponentID, EvaluationTypeEnum.Component, _mapper.Map<List<DTOModels.Evaluator>>(newComponent.Evaluators), myUserID, now);
                }

                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                await transaction.RollbackAsync();
                throw;
            }

            // Permissions are read once after the commit and feed both the display names and the
            // notification filter.
            var existingAppPermissions = context.ApplicationPermissions.ToList();
            var returnObj = ToDomain(context, newDTO, existingAppPermissions);
            await Notify(EvaluatorIDs(returnObj), returnObj, NotificationTriggerConditionEnum.Evaluation_Created, existingAppPermissions);
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Create, returnObj);
            return returnObj;
        }

        /// <summary>
        /// Matches on id alone, so a soft-deleted evaluation is returned as well. An unknown id
        /// raises NotFoundException.
        /// </summary>
        public async Task<Evaluation> GetEvaluation(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            var existing = await context.Evaluations.FirstOrDefaultAsync(evaluation => evaluation.Id == id);
            if (existing.IsNull()) throw new NotFoundException();

            return ToDomain(context, existing, context.ApplicationPermissions.ToList());
        }

        /// <summary>
        /// The component results and the evaluators are replaced by those of the update (keeping the ids it carries).
        /// </summary>
        public async Task UpdateEvaluation(UpdateEvaluation updateEvaluation)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var existing = await context.Evaluations.FirstOrDefaultAsync(evaluation => evaluation.Id == updateEvaluation.ID);
            if (existing.IsNull()) throw new NotFoundException();

            var myUserID = await _identityService.GetMyUserID();
            var now = DateTime.Now.ToUniversalTime();
            // Detached copy of the row taken before the update is mapped over it. It supplies the
            // creation fields again and serves as the audit's before state.
            var existingUnmodified = _mapper.Map<DTOModels.Evaluation>(existing);
            var existingAppPermissions = context.ApplicationPermissions.ToList();
            // The old domain form, built before any change, holds the evaluator set and completion
            // flags that the notifications below compare against.
            var returnOld = ToDomain(context, existing, existingAppPermissions);

            try
            {
                _mapper.Map(updateEvaluation, existing);
                // The update is mapped onto the tracked row, and the creation fields are then
                // taken back from the snapshot so they stay as first saved.
                existing.CreatedById = existingUnmodified.CreatedById;
                existing.CreatedDate = existingUnmodified.CreatedDate;
                existing.LastModifiedById = myUserID;
                existing.LastModifiedDate = now;

                context.Evaluators.RemoveRange(context.Evaluators.Where(x => x.EvaluationId == existing.Id));
                context.EvaluationComponents.RemoveRange(context.EvaluationComponents.Where(x => x.EvaluationId == existing.Id));
                // The removals are saved before re-adding because the update may carry the same
                // ids. EF Core refuses to track an added entity whose key matches one still
                // tracked as deleted. This save is inside the transaction, so a rollback undoes it
                // too.
                await context.SaveChangesAsync();

                AddEvaluators(context, existing.Id, null, EvaluationTypeEnum.Operational, _mapper.Map<List<DTOModels.Evaluator>>(updateEvaluation.OperationalEvaluators), myUserID, now);
                AddEvaluators(context, existing.Id, null, EvaluationTypeEnum.SoQM, _mapper.Map<List<DTOModels.Evaluator>>(updateEvaluation.SoQMEvaluators), myUserID, now);
                foreach (var updateComponent in updateEvaluation.EvaluationComponents ?? new List<UpdateEvaluationComponent>())
                {
                    AddComponent(context, _mapper.Map<DTOModels.EvaluationComponent>(updateComponent), existing.Id, myUserID, now);
                    AddEvaluators(context, existing.Id, updateComponent.ComponentID, EvaluationTypeEnum.Component, _mapper.Map<List<DTOModels.Evaluator>>(updateComponent.Evaluators), myUserID, now);
                }

                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                await transaction.RollbackAsync();
                throw;
            }

            // Rebuilt from the same context after the commit, so it reflects the replaced
            // components and evaluators.
            var returnObj = ToDomain(context, existing, existingAppPermissions);
            var evaluatorIDs = EvaluatorIDs(returnObj).ToList();
            // Only users new to the evaluation get EvaluatorAdded. With old evaluators {A, B} and
            // new {B, C}, only C is notified.
            await Notify(evaluatorIDs.Except(EvaluatorIDs(returnOld)), returnObj, NotificationTriggerConditionEnum.Evaluation_EvaluatorAdded, existingAppPermissions);
            // The completion notifications go to all current evaluators only when a flag turns
            // from false to true. Saving an already complete evaluation again sends none.
            if (!returnOld.ComponentsEvaluated && returnObj.ComponentsEvaluated)
                await Notify(evaluatorIDs, returnObj, NotificationTriggerConditionEnum.Evaluation_AllComponentsEvaluated, existingAppPermissions);
            if (!returnOld.OperationalEvaluated && returnObj.OperationalEvaluated)
                await Notify(evaluatorIDs, returnObj, NotificationTriggerConditionEnum.Evaluation_AllOperationalEvaluated, existingAppPermissions);

            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Update, existing, existingUnmodified);
        }

        public async Task<IEnumerable<Evaluation>> GetAllEvaluations(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Only evaluations of the given period that are not soft-deleted are returned, ordered
            // by as-at date, earliest first.
            var existing = await context.Evaluations.Where(evaluation => evaluation.EvaluationPeriodId == evaluationPeriodID && !evaluation.IsDeleted).OrderBy(evaluation => evaluation.AsAtDate).ToListAsync();

            var existingAppPermissions = context.ApplicationPermissions.ToList();
            return existing.Select(evaluation => ToDomain(context, evaluation, existingAppPermissions)).ToList();
        }

        public async Task DeleteEvaluation(Guid id, bool softDelete = true)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var existing = await context.Evaluations.FirstOrDefaultAsync(evaluation => evaluation.Id == id);
            if (existing.IsNull()) throw new NotFoundException();

            var existingUnmodified = _mapper.Map<DTOModels.Evaluation>(existing);
            var existingAppPermissions = context.ApplicationPermissions.ToList();
            // The domain form is captured before deletion so the evaluators can still be notified
            // after a hard delete removes their rows.
            var deletedEvaluation = ToDomain(context, existing, existingAppPermissions);

            // A soft delete only flags the row and stamps the modifier. A hard delete removes the
            // evaluators, the components and the evaluation row in the same transaction.
            if (softDelete)
            {
                existing.LastModifiedById = await _identityService.GetMyUserID();
                existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                existing.IsDeleted = true;
            }
            else
            {
                context.Evaluators.RemoveRange(context.Evaluators.Where(x => x.EvaluationId == id));
                context.EvaluationComponents.RemoveRange(context.EvaluationComponents.Where(x => x.EvaluationId == id));
                context.Evaluations.Remove(existing);
                // With the row gone, a null after-state is handed to the audit log for a hard
                // delete.
                existing = null;
            }

            await context.SaveChangesAsync();
            await transaction.CommitAsync();

            await Notify(EvaluatorIDs(deletedEvaluation), deletedEvaluation, NotificationTriggerConditionEnum.Evaluation_Deleted, existingAppPermissions);
            await _auditControlChangeRepository.LogEntityChange(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        public async Task RestoreEvaluation(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // FindAsync looks up by key without filtering on IsDeleted, so soft-deleted rows are
            // found.
            var existing = await context.Evaluations.FindAsync(id);
            if (existing == null) throw new NotFoundException();

            var existingUnmodified = _mapper.Map<DTOModels.Evaluation>(existing);
            // Only IsDeleted is reset; the last-modified fields stay as the deletion left them.
            existing.IsDeleted = false;

            context.Evaluations.Update(existing);
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Restore, existing, existingUnmodified);
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// A date is available when no other live evaluation of the period is as at the same day.
        /// </summary>
        public async Task<bool> IsEvaluationDateAvailable(DateTime date, Guid evaluationId, Guid evaluationPeriodId)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Compares calendar days only. An existing evaluation as at 09:00 makes a date of the
            // same day at 17:30 unavailable. The given evaluationId is skipped so an evaluation
            // does not clash with itself, and soft-deleted evaluations never block a date.
            return !await context.Evaluations.AnyAsync(evaluation => evaluation.EvaluationPeriodId == evaluationPeriodId && !evaluation.IsDeleted && evaluation.Id != evaluationId && evaluation.AsAtDate.Date == date.Date);
        }
    }
}
