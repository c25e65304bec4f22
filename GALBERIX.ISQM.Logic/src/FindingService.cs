/*
 * Checks and passes on finding operations for evaluation periods, and supplies the localized
 * choice lists for finding status, nature, evaluation and deficiency type. Create, update, delete
 * and restore each first ask the evaluation period repository whether the period is frozen. Create
 * and update then run a private validator and a per-period name uniqueness check before they reach
 * the repository. Rule breaks are thrown as UpdateConflictException, or ConflictException on
 * delete, and their messages are built from resource keys. Some repository and user-service calls
 * are waited on synchronously through .Result inside otherwise async methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Resources;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.Extensions.Localization;

namespace GALBERIX.ISQM.Logic
{
	/// <summary>FindingService</summary>
	public class FindingService : IFindingService
	{
		#region Fields

		/// <summary>
		/// Repository for findings: it loads stored findings, lists a period's findings, checks for
		/// related items and does the writes.
		/// </summary>
		private readonly IFindingRepository _repository;
		private readonly IEvaluationPeriodRepository _evaluationPeriodRepository;
		private readonly IUserService _userService;
		private readonly IApplicationPermissionService _applicationPermissionService;
		/// <summary>
		/// Looks up this service's own message and label keys; the shared localizer below supplies
		/// the name-taken message and the plain finding label.
		/// </summary>
		private IStringLocalizer<FindingService> _localizer;
		private IStringLocalizer<SharedTranslations> _sharedLocalizer;
		/// <summary>
		/// The constants below are resource keys looked up in the localizers, not text shown to
		/// users.
		/// </summary>
		private const string TEXT_ASSESSMENT_IN_PROGRESS = "TEXT_ASSESSMENT_IN_PROGRESS";
		private const string TEXT_ROOT_CAUSE_IN_PROGRESS = "TEXT_ROOT_CAUSE_IN_PROGRESS";
		private const string TEXT_REMEDIATION_IN_PROGRESS = "TEXT_REMEDIATION_IN_PROGRESS";
		private const string TEXT_NEEDS_FURTHER_REMEDIATION = "TEXT_NEEDS_FURTHER_REMEDIATION";
		private const string TEXT_TESTING_IN_PROGRESS = "TEXT_TESTING_IN_PROGRESS";
		private const string TEXT_IN_REVIEW = "TEXT_IN_REVIEW";
		private const string TEXT_COMPLETED = "TEXT_COMPLETED";

		private const string TEXT_QUALITY_OBJECTIVE = "TEXT_QUALITY_OBJECTIVE";
		private const string TEXT_QUALITY_RISK = "TEXT_QUALITY_RISK";
		private const string TEXT_QUALITY_RESPONSE = "TEXT_QUALITY_RESPONSE";

		private const string TEXT_FINDING = "TEXT_FINDING";
		private const string TEXT_DEFICIENCY = "TEXT_DEFICIENCY";

		private const string TEXT_DESIGN = "TEXT_DESIGN";
		private const string TEXT_OPERATING = "TEXT_OPERATING";

		private const String TEXT_SAVE_CONFLICT = "TEXT_SAVE_CONFLICT";
		private const String TEXT_EMPTY = "TEXT_EMPTY";
		private const String TEXT_NOT_ALL_REVIEWERS_HAVE_APPROVED = "TEXT_NOT_ALL_REVIEWERS_HAVE_APPROVED";
		private const string TEXT_SAVE_CONFLICT_NO_PARENT = "TEXT_SAVE_CONFLICT_NO_PARENT";

		private const string TEXT_NAME_TAKEN = "TEXT_NAME_TAKEN";

		private const string TEXT_FINDING_MUST_HAVE_RELATIONSHIPS = "TEXT_FINDING_MUST_HAVE_RELATIONSHIPS";
		private const string TEXT_NOT_AUTHORIZED_APPROVED = "TEXT_NOT_AUTHORIZED_APPROVED";
		private const string TEXT_DELETE_CONFLICT_USERS_APPROVED = "TEXT_DELETE_CONFLICT_USERS_APPROVED";
		private const string TEXT_FINDING_MAGNITUDE = "TEXT_FINDING_MAGNITUDE";
		private const string TEXT_FINDING_NATURE = "TEXT_FINDING_NATURE";
		/// <summary>
		/// Also a resource key, held as a readonly field rather than a const; it is used only when
		/// a delete is blocked by related items.
		/// </summary>
		private readonly string RELATED_ITEMS_FOUND = "RELATED_ITEMS_FOUND";

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Stores the injected dependencies as given and does no other work.
		/// </summary>
		public FindingService(IFindingRepository repository, IStringLocalizer<FindingService> localizer, IStringLocalizer<SharedTranslations> sharedLocalizer, IEvaluationPeriodRepository evaluationPeriodRepository, IUserService userService, IApplicationPermissionService applicationPermissionService)
		{
			_repository = repository;
			_localizer = localizer;
			_sharedLocalizer = sharedLocalizer;
			_evaluationPeriodRepository = evaluationPeriodRepository;
			_userService = userService;
			_applicationPermissionService = applicationPermissionService;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Runs its checks in a set order: relationships, then remediation details for completed
		/// findings, then full reviewer approval, then that nobody approves on another user's
		/// behalf.
		/// </summary>
		private void ValidateNewFinding(NewFinding newFinding)
		{
			// Throws only when every related list is null or empty and TestID is unset; for
			// example, a new finding with one related risk and no TestID passes.
			if (newFinding.RelatedComponents.IfNullFallbackTo(new List<NewRelatedItem>()).Count().IsZero() && newFinding.TestID.IsNullOrDefault() &&
				newFinding.RelatedComponents.IfNullFallbackTo(new List<NewRelatedItem>()).Count().IsZero() &&
				newFinding.RelatedObjectives.IfNullFallbackTo(new List<NewRelatedItem>()).Count().IsZero() &&
				newFinding.RelatedResponses.IfNullFallbackTo(new List<NewRelatedItem>()).Count().IsZero() &&
				newFinding.RelatedTests.IfNullFallbackTo(new List<NewRelatedItem>()).Count().IsZero() &&
				newFinding.RelatedRisks.IfNullFallbackTo(new List<NewRelatedItem>()).Count().IsZero() &&
				newFinding.TestID.IsNullOrDefault()) throw new UpdateConflictException(_localizer[TEXT_FINDING_MUST_HAVE_RELATIONSHIPS]);

			// A completed finding that is to be remediated needs a description and an owner. The
			// message arguments are the field label, the value or the localized empty text,
			// "Evaluation" and the evaluation name.
			if (newFinding.Status.Equals(FindingStatusEnum.Completed) && newFinding.RemediateFinding.ToBoolean())
			{
				if (newFinding.RemediationDescription.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "RemediationDescription".ToSentence(), newFinding.RemediationDescription.IfNullOrWhitespaceFallbackTo(_localizer[TEXT_EMPTY]), "Evaluation", Enum.GetName(typeof(FindingEvaluationEnum), newFinding.Evaluation)]);
				if (newFinding.RemediationOwner.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "RemediationOwner".ToSentence(), newFinding.RemediationOwner.IfNullOrWhitespaceFallbackTo(_localizer[TEXT_EMPTY]), "Evaluation", Enum.GetName(typeof(FindingEvaluationEnum), newFinding.Evaluation)]);
			}

			// An empty reviewer list passes, because Any finds no unapproved reviewer.
			if (newFinding.Status.Equals(FindingStatusEnum.Completed) && newFinding.Reviewers.Any(reviewer => !reviewer.Approved))
				throw new UpdateConflictException(_localizer[TEXT_NOT_ALL_REVIEWERS_HAVE_APPROVED]);

			// Each reviewer sent in as approved must be the current user; the current user is
			// fetched again for every approved reviewer.
			newFinding.Reviewers.ToList()
			.ForEach(newFindingReviewer =>
			{
				if (newFindingReviewer.Approved && !newFindingReviewer.UserId.Equals(_userService.GetCurrentUser().Result.UserID))
					throw new UpdateConflictException(_localizer[TEXT_NOT_AUTHORIZED_APPROVED, _applicationPermissionService.GetApplicationPermissionByUserId(newFindingReviewer.UserId).Result.DisplayName]);
			});
		}

		/// <summary>
		/// Loads the stored finding first, because the reviewer checks below compare the incoming
		/// approval flags with the stored ones.
		/// </summary>
		private void ValidateUpdateFinding(UpdateFinding updateFinding)
		{
			var updatedFinding = _repository.GetFinding(updateFinding.ID).Result;

			// Needs a parent: a related component, a related test or a TestID. A finding linked
			// only to a risk passes the next check but fails this one with the no-parent message.
			if (updateFinding.RelatedComponents.IfNullFallbackTo(new List<RelatedFindingItem>()).Count().IsZero() && updateFinding.TestID.IsNullOrDefault() &&
					updateFinding.RelatedTests.IfNullFallbackTo(new List<RelatedFindingItem>()).Count().IsZero()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT_NO_PARENT]);
			if (updateFinding.RelatedComponents.IfNullFallbackTo(new List<RelatedFindingItem>()).Count().IsZero() &&
				updateFinding.RelatedObjectives.IfNullFallbackTo(new List<RelatedFindingItem>()).Count().IsZero() &&
				updateFinding.RelatedResponses.IfNullFallbackTo(new List<RelatedFindingItem>()).Count().IsZero() &&
				updateFinding.RelatedTests.IfNullFallbackTo(new List<RelatedFindingItem>()).Count().IsZero() &&
				updateFinding.RelatedRisks.IfNullFallbackTo(new List<RelatedFindingItem>()).Count().IsZero() &&
				updateFinding.TestID.IsNullOrDefault()) throw new UpdateConflictException(_localizer[TEXT_FINDING_MUST_HAVE_RELATIONSHIPS]);

			// These remediation checks apply whatever the status is, as soon as remediation is
			// requested.
			if (updateFinding.RemediateFinding.ToBoolean())
			{
				if (updateFinding.RemediationPlanExecuted.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "RemediationPlanExecuted".ToSentence(), updateFinding.RemediationPlanExecuted.ToString().IfNullOrWhitespaceFallbackTo(_localizer[TEXT_EMPTY]), "Evaluation", Enum.GetName(typeof(FindingEvaluationEnum), updateFinding.Evaluation)]);
				// Plan changes are needed only when RemediationPlanExecuted does not convert to
				// true; an executed plan needs no description of changes.
				if (updateFinding.RemediationPlanChanges.IsNullOrWhiteSpace() && !updateFinding.RemediationPlanExecuted.ToBoolean()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "RemediationPlanChanges".ToSentence(), updateFinding.RemediationPlanChanges.IfNullOrWhitespaceFallbackTo(_localizer[TEXT_EMPTY]), "RemediationPlanExecuted".ToSentence(), updateFinding.RemediationPlanExecuted.ToBoolean()]);
				if (updateFinding.RemediationOwner.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "RemediationOwner".ToSentence(), updateFinding.RemediationOwner.IfNullOrWhitespaceFallbackTo(_localizer[TEXT_EMPTY]), "Evaluation", Enum.GetName(typeof(FindingEvaluationEnum), updateFinding.Evaluation)]);
			}

			// Repeats the creation rule for completed findings, so a completed update must keep a
			// description and an owner.
			if (updateFinding.Status.Equals(FindingStatusEnum.Completed) && updateFinding.RemediateFinding.ToBoolean())
			{
				if (updateFinding.RemediationDescription.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "RemediationDescription".ToSentence(), updateFinding.RemediationDescription.IfNullOrWhitespaceFallbackTo(_localizer[TEXT_EMPTY]), "Evaluation", Enum.GetName(typeof(FindingEvaluationEnum), updateFinding.Evaluation)]);
				if (updateFinding.RemediationOwner.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "RemediationOwner".ToSentence(), updateFinding.RemediationOwner.IfNullOrWhitespaceFallbackTo(_localizer[TEXT_EMPTY]), "Evaluation", Enum.GetName(typeof(FindingEvaluationEnum), updateFinding.Evaluation)]);
			}

			if (updateFinding.Status.Equals(FindingStatusEnum.Completed) && updateFinding.Reviewers.Any(reviewer => !reviewer.Approved))
				throw new UpdateConflictException(_localizer[TEXT_NOT_ALL_REVIEWERS_HAVE_APPROVED]);

			// Reviewers already stored on the finding are checked only when their approval flag
			// changes; reviewers added by this update only when they come approved. A change is
			// allowed only when the reviewer is the current user, so nobody can approve or
			// withdraw approval for someone else.
			updateFinding.Reviewers.Where(addedReviewer => addedReviewer.Approved && updatedFinding.Reviewers.All(existingReviewer => !existingReviewer.UserID.Equals(addedReviewer.UserId))).ToList()
			.ForEach(addedReviewer =>
			{
				// The name in the message comes from the incoming reviewer, since this reviewer
				// has no stored record yet.
				if (!addedReviewer.UserId.Equals(_userService.GetCurrentUser().Result.UserID)) throw new UpdateConflictException(_localizer[TEXT_NOT_AUTHORIZED_APPROVED, addedReviewer.DisplayName]);
			});

			// Walks the stored reviewers to find the ones whose approval flag this update changes.
			updatedFinding.Reviewers.ToList()
			.ForEach(existingReviewer =>
			{
				// Matches by user ID; a stored reviewer that is missing from the update gives
				// null.
				var updatedReviewer = updateFinding.Reviewers.FirstOrDefault(x => x.UserId.Equals(existingReviewer.UserID));

				// A removed reviewer or an unchanged flag needs no permission check, so the loop
				// moves on.
				if (updatedReviewer.IsNull() || updatedReviewer.Approved.Equals(existingReviewer.Approved)) return;

				// The current user is fetched only when a flag has really changed.
				var currentUserId = _userService.GetCurrentUser().Result.UserID;

				if (!updatedReviewer.UserId.Equals(currentUserId)) throw new UpdateConflictException(_localizer[TEXT_NOT_AUTHORIZED_APPROVED, existingReviewer.DisplayName]);
			});

			// Moving to review or completion needs a fuller record. Here the message arguments are
			// the field label, the empty text, "Status" and the status name in sentence form.
			if (updateFinding.Status.Equals(FindingStatusEnum.InReview)
				|| updateFinding.Status.Equals(FindingStatusEnum.Completed))
			{
				if (updateFinding.Nature.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, _localizer[TEXT_FINDING_NATURE], _localizer[TEXT_EMPTY], "Status", Enum.GetName(typeof(FindingStatusEnum), updateFinding.Status).ToSentence()]);

				if (updateFinding.Magnitude.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, _localizer[TEXT_FINDING_MAGNITUDE], _localizer[TEXT_EMPTY], "Status", Enum.GetName(typeof(FindingStatusEnum), updateFinding.Status).ToSentence()]);

				// Deficiencies also need a deficiency type and primary factors before review.
				if (updateFinding.Evaluation.Equals(FindingEvaluationEnum.Deficiency))
				{
					if (updateFinding.DeficiencyType.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "DeficiencyType".ToSentence(), _localizer[TEXT_EMPTY], "Status", Enum.GetName(typeof(FindingStatusEnum), updateFinding.Status).ToSentence()]);
					if (updateFinding.PrimaryFactors.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "PrimaryFactors".ToSentence(), _localizer[TEXT_EMPTY], "Status", Enum.GetName(typeof(FindingStatusEnum), updateFinding.Status).ToSentence()]);
				}

				// For review or completion with remediation, the description, owner, execution
				// flag and operating-effectiveness test result must all be filled.
				if (updateFinding.RemediateFinding.ToBoolean())
				{
					if (updateFinding.RemediationDescription.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "RemediationDescription".ToSentence(), _localizer[TEXT_EMPTY], "Status", Enum.GetName(typeof(FindingStatusEnum), updateFinding.Status).ToSentence()]);
					if (updateFinding.RemediationOwner.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "RemediationOwner".ToSentence(), _localizer[TEXT_EMPTY], "Status", Enum.GetName(typeof(FindingStatusEnum), updateFinding.Status).ToSentence()]);
					if (updateFinding.RemediationPlanExecuted.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "RemediationPlanExecuted".ToSentence(), _localizer[TEXT_EMPTY], "Status", Enum.GetName(typeof(FindingStatusEnum), updateFinding.Status).ToSentence()]);
					if (updateFinding.RemediationTestOperatingEffectiveness.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "RemediationTestOperatingEffectiveness".ToSentence(), _localizer[TEXT_EMPTY], "Status", Enum.GetName(typeof(FindingStatusEnum), updateFinding.Status).ToSentence()]);
					if (updateFinding.RemediationTestOperatingEffectiveness.IsNullOrWhiteSpace()) throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, "RemediationTestOperatingEffectiveness".ToSentence(), _localizer[TEXT_EMPTY], "Status", Enum.GetName(typeof(FindingStatusEnum), updateFinding.Status).ToSentence()]);
				}
			}
		}

		#region Service Method Implementations

		/// <summary>
		/// Creates a Finding
		/// </summary>
		public async Task<Finding> CreateFinding(NewFinding newFinding)
		{
			// The frozen-period check runs first, so nothing is validated or loaded for a frozen
			// period.
			await _evaluationPeriodRepository.ValidateIsNotFrozen(newFinding.EvaluationPeriodID);
			ValidateNewFinding(newFinding);

			// The trimmed listing is used only to compare names, so names only have to be unique
			// within one evaluation period.
			var trimmedExistingFindings = _repository.GetAllFindings(newFinding.EvaluationPeriodID, isTrimmed: true).Result.ToList();

			// An exact name match with any finding in the period rejects the create before the
			// repository writes anything.
			if (trimmedExistingFindings.Any(finding => finding.Name.Equals(newFinding.Name))) throw new UpdateConflictException(_sharedLocalizer[TEXT_NAME_TAKEN, newFinding.Name]);
			return await _repository.CreateFinding(newFinding);
		}

		/// <summary>
		/// Deletes a Finding
		/// </summary>
		public async Task DeleteFinding(Guid id, bool softDelete = true)
		{
			// The finding is loaded to find its evaluation period and reviewers; the caller
			// supplies only the ID.
			var findingToDelete = await _repository.GetFinding(id);

			await _evaluationPeriodRepository.ValidateIsNotFrozen(findingToDelete.EvaluationPeriodID);

			// Any approved reviewer blocks the delete; the message names the finding's evaluation
			// type.
			if (findingToDelete.Reviewers.Any(reviewer => reviewer.Approved)) throw new ConflictException(_localizer[TEXT_DELETE_CONFLICT_USERS_APPROVED, findingToDelete.Evaluation.EnumToString()]);

			// Items still linked to the finding also block the delete, and this is checked only
			// after the approval check passes.
			if (await _repository.HasRelatedItems(id))
				throw new ConflictException(_localizer[RELATED_ITEMS_FOUND]);

			// Soft delete is the default, and RestoreFinding below brings such a finding back.
			await _repository.DeleteFinding(id, softDelete);
		}

		/// <summary>
		/// Restores a deleted Finding
		/// </summary>
		public async Task RestoreFinding(Guid id)
		{
			// The stored finding is loaded only to check its period before the restore.
			var findingToDelete = await _repository.GetFinding(id);
			await _evaluationPeriodRepository.ValidateIsNotFrozen(findingToDelete.EvaluationPeriodID);
			await _repository.RestoreFinding(id);
		}

		/// <summary>
		/// Returns a Finding based on the finding ID
		/// </summary>
		public async Task<Finding> GetFinding(Guid id)
		{
			// Passes straight to the repository with no checks.
			return await _repository.GetFinding(id);
		}

		/// <summary>
		/// Gets all Findings associated to a Component
		/// </summary>
		public async Task<IEnumerable<Finding>> GetAllComponentFindings(Guid componentID)
		{
			// Passes straight to the repository, keyed by component.
			return await _repository.GetAllComponentFindings(componentID);
		}

		/// <summary>
		/// Updates a Finding
		/// </summary>
		public async Task UpdateFinding(UpdateFinding updateFinding)
		{
			// The frozen check uses the period ID sent in the update, not the one stored on the
			// finding.
			await _evaluationPeriodRepository.ValidateIsNotFrozen(updateFinding.EvaluationPeriodID);
			ValidateUpdateFinding(updateFinding);

			var trimmedExistingFindings = _repository.GetAllFindings(updateFinding.EvaluationPeriodID, isTrimmed: true).Result.ToList();
			// Expects the finding to be in the listing for that period; First throws
			// InvalidOperationException if no entry has this ID.
			var nameChanged = updateFinding.Name != trimmedExistingFindings.First(x => x.ID == updateFinding.ID).Name;

			// The finding's own entry would always match its unchanged name, so uniqueness is
			// checked only on rename. For example, renaming "F-1" to "F-2" fails if another
			// finding in the period is already called "F-2".
			if (nameChanged && trimmedExistingFindings.Any(finding => finding.Name.Equals(updateFinding.Name))) throw new UpdateConflictException(_sharedLocalizer[TEXT_NAME_TAKEN, updateFinding.Name]);

			// Only reached after the frozen, validation and name checks all pass.
			await _repository.UpdateFinding(updateFinding);
		}

		/// <summary>
		/// Gets the next available Finding identifier based on the provided Evaluation Period ID
		/// </summary>
		public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
		{
			// The identifier is worked out entirely by the repository for the given period.
			return await _repository.GetNextAvailableIdentifier(evaluationPeriodID);
		}

		/// <summary>
		/// Gets all currently supported Finding status types
		/// </summary>
		public Task<IEnumerable<FindingStatus>> GetStatusTypes()
		{
			// The list order is the order of the status workflow, ending with review and
			// completion. Each label is localized and then formatted with ToSentence(true).
			var findingStatusTypes = new List<FindingStatus>()
			{
				new FindingStatus{ Label = _localizer[TEXT_ASSESSMENT_IN_PROGRESS].ToString().ToSentence(true), Type = FindingStatusEnum.AssessmentInProgress },
				new FindingStatus{ Label = _localizer[TEXT_ROOT_CAUSE_IN_PROGRESS].ToString().ToSentence(true), Type = FindingStatusEnum.RootCauseInProgress },
				new FindingStatus{ Label = _localizer[TEXT_REMEDIATION_IN_PROGRESS].ToString().ToSentence(true), Type = FindingStatusEnum.RemediationInProgress },
				new FindingStatus{ Label = _localizer[TEXT_NEEDS_FURTHER_REMEDIATION].ToString().ToSentence(true), Type = FindingStatusEnum.NeedsFurtherRemediation },
				new FindingStatus{ Label = _localizer[TEXT_TESTING_IN_PROGRESS].ToString().ToSentence(true), Type = FindingStatusEnum.TestingInProgress },
				new FindingStatus{ Label = _localizer[TEXT_IN_REVIEW].ToString().ToSentence(true), Type = FindingStatusEnum.InReview },
				new FindingStatus{ Label = _localizer[TEXT_COMPLETED].ToString().ToSentence(true), Type = FindingStatusEnum.Completed }
			};

			// Built synchronously and returned as a completed task.
			return Task.FromResult((IEnumerable<FindingStatus>)findingStatusTypes);
		}

		/// <summary>
		/// Gets all currently supported Finding nature types
		/// </summary>
		public Task<IEnumerable<FindingNature>> GetNatureTypes()
		{
			// The labels use the same localize-then-ToSentence(true) pattern as the status types.
			var findingNatureTypes = new List<FindingNature>()
			{
				new FindingNature{ Label = _localizer[TEXT_QUALITY_OBJECTIVE].ToString().ToSentence(true), Type = FindingNatureEnum.QualityObjective },
				new FindingNature{ Label = _localizer[TEXT_QUALITY_RISK].ToString().ToSentence(true), Type = FindingNatureEnum.QualityRisk },
				new FindingNature{ Label = _localizer[TEXT_QUALITY_RESPONSE].ToString().ToSentence(true), Type = FindingNatureEnum.QualityResponse },
			};

			return Task.FromResult((IEnumerable<FindingNature>)findingNatureTypes);
		}

		/// <summary>
		/// Gets all currently supported Finding evaluation types
		/// </summary>
		public Task<IEnumerable<FindingEvaluation>> GetEvaluationTypes()
		{
			// The finding label comes from the shared localizer and the deficiency label from this
			// service's own; neither gets the ToSentence formatting.
			var findingEvaluationTypes = new List<FindingEvaluation>()
			{
				new FindingEvaluation{ Label = _sharedLocalizer[TEXT_FINDING], Type = FindingEvaluationEnum.Finding },
				new FindingEvaluation{ Label = _localizer[TEXT_DEFICIENCY], Type = FindingEvaluationEnum.Deficiency },
			};

			return Task.FromResult((IEnumerable<FindingEvaluation>)findingEvaluationTypes);
		}

		/// <summary>
		/// Gets all currently supported Finding deficiency types
		/// </summary>
		public Task<IEnumerable<FindingDeficiencyType>> GetDeficiencyTypes()
		{
			// Design and operating are the two choices, and a deficiency must have one of them
			// filled before it goes to review.
			var findingDeficiencyTypes = new List<FindingDeficiencyType>()
			{
				new FindingDeficiencyType{ Label = _localizer[TEXT_DESIGN], Type = FindingDeficiencyTypeEnum.Design },
				new FindingDeficiencyType{ Label = _localizer[TEXT_OPERATING], Type = FindingDeficiencyTypeEnum.Operating },
			};

			return Task.FromResult((IEnumerable<FindingDeficiencyType>)findingDeficiencyTypes);
		}

		/// <summary>
		/// Gets all findings based on the provided Evaluation Period ID
		/// </summary>
		public async Task<IEnumerable<Finding>> GetAllFindings(Guid evaluationPeriodID)
		{
			// Asks for untrimmed findings, unlike the trimmed listing that create and update use
			// only for name checks.
			return await _repository.GetAllFindings(evaluationPeriodID, isTrimmed: false);
		}

		/// <summary>
		/// Returns all Reviewers and Preparers for Findings for the specified Evaluation period
		/// </summary>
		public async Task<IEnumerable<Owner>> GetAllFindingOwnersAndReviewers(Guid evaluationPeriodID)
		{
			// Passes straight to the repository for the given period.
			return await _repository.GetAllFindingOwnersAndReviewers(evaluationPeriodID);
		}

		#endregion Service Method Implementations

		#endregion Methods
	}
}
