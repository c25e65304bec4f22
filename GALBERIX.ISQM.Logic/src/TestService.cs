/*
 * Applies rules to the creation, update, deletion and restoring of tests within an evaluation
 * period, and leaves storage to the test repository. Each write first asks the evaluation period
 * repository to confirm that the period is not frozen. When isBase is false, the write then runs
 * the status consistency checks. It then rejects a due date later than the period's end and a name
 * already used in that period. Broken rules surface as UpdateConflictException or
 * ConflictException, with localized messages. Reads pass straight to the repository, except the
 * status list, which is built here.
 */
using GALBERIX.ISQM.Core.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.Extensions.Localization;

namespace GALBERIX.ISQM.Logic
{
    public class TestService : ITestService
    {
        private readonly ITestRepository _repository;
        private readonly IEvaluationPeriodRepository _evaluationPeriodRepository;
        private readonly IFindingRepository _findingRepository;

        /// <summary>
        /// Supplies the service's own messages: save conflicts, due dates, related items and status
        /// labels.
        /// </summary>
        private IStringLocalizer<TestService> _localizer;
        /// <summary>
        /// Used only for the duplicate-name message, which comes from the shared translations.
        /// </summary>
        IStringLocalizer<SharedTranslations> _sharedLocalizer;

        /// <summary>
        /// These constants are resource keys, not display text; each is looked up through a
        /// localizer, and any extra indexer arguments fill the message's placeholders in order.
        /// </summary>
        private const string TEXT_SAVE_CONFLICT = "TEXT_SAVE_CONFLICT";
        private const string TEXT_NOT_STARTED = "TEXT_NOT_STARTED";
        private const string TEXT_IN_PROGRESS = "TEXT_IN_PROGRESS";
        private const string TEXT_READY_FOR_REVIEW = "TEXT_READY_FOR_REVIEW";
        private const string TEXT_REVIEWED = "TEXT_REVIEWED";
        private const string TEXT_COMPLETED = "TEXT_COMPLETED";
        private const string TEXT_CLOSED = "TEXT_CLOSED";
        private const string TEXT_NAME_TAKEN = "TEXT_NAME_TAKEN";
        private const string RELATED_ITEMS_FOUND = "RELATED_ITEMS_FOUND";
        private const string TEXT_EMPTY = "TEXT_EMPTY";
        private const string TEXT_YES = "TEXT_YES";
        private const string TEXT_DUE_DATE_CONFLICT = "TEXT_DUE_DATE_CONFLICT";

        public TestService(ITestRepository repository, IStringLocalizer<TestService> localizer, IEvaluationPeriodRepository evaluationPeriodRepository, IFindingRepository findingRepository, IStringLocalizer<SharedTranslations> sharedLocalizer)
        {
            _repository = repository;
            _localizer = localizer;
            _evaluationPeriodRepository = evaluationPeriodRepository;
            _findingRepository = findingRepository;
            _sharedLocalizer = sharedLocalizer;
        }

        /// <summary>
        /// Runs the status consistency rules before a test is first stored, and throws on the first
        /// rule broken; it returns normally when the test passes. It is called only from CreateTest
        /// when isBase is false.
        /// </summary>
        private void ValidateNewTest(NewTest newTest)
        {
            // A NotStarted or InProgress test must not carry a conclusion; for example, InProgress
            // with Conclusion true is rejected here. The four message arguments are the field
            // name, its value, the field it conflicts with and that field's value.
            if ((newTest.Status.Equals(TestStatusEnum.NotStarted) || newTest.Status.Equals(TestStatusEnum.InProgress)) && !newTest.Conclusion.IsNull())
                throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(newTest.Conclusion)), newTest.Conclusion.ToString().IfNullOrWhitespaceFallbackTo("Blank"), Core.Extensions.StringExtensions.ToSentence(nameof(newTest.Status)), Enum.GetName(typeof(TestStatusEnum), newTest.Status)]);

            // Every status other than NotStarted needs a start date, so a ReadyForReview test with
            // no start date fails here.
            if (!newTest.Status.Equals(TestStatusEnum.NotStarted) && newTest.StartDate.IsNullOrDefault())
                throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(newTest.StartDate)), newTest.StartDate, Core.Extensions.StringExtensions.ToSentence(nameof(newTest.Status)), Enum.GetName(typeof(TestStatusEnum), newTest.Status)]);

            // As on update, the effectiveness and conclusion rules apply only to a test created as
            // Reviewed, Completed or Closed.
            if (!(newTest.Status.Equals(TestStatusEnum.Reviewed) || newTest.Status.Equals(TestStatusEnum.Closed) || newTest.Status.Equals(TestStatusEnum.Completed)))
                return;

            // The branches below form an else-if chain, so only the first matching rule reports. A
            // test that breaks several rules shows one message per save. Its order is: conclusion
            // true with a false effectiveness, then missing operating effectiveness, then a
            // missing true conclusion, then a missing finding.
            if ((!newTest.DesignEffectiveness.ToBoolean() || !newTest.OperatingEffectiveness.ToBoolean()) && newTest.Conclusion.ToBoolean().Equals(true))
            {
                // Names each effectiveness flag that is not true, so the message lists exactly the
                // fields that contradict a true conclusion.
                List<string> falseProperties = new List<string>();
                if (!newTest.DesignEffectiveness.ToBoolean())
                    falseProperties.Add(Core.Extensions.StringExtensions.ToSentence(nameof(newTest.DesignEffectiveness)));
                if (!newTest.OperatingEffectiveness.ToBoolean())
                    falseProperties.Add(Core.Extensions.StringExtensions.ToSentence(nameof(newTest.OperatingEffectiveness)));
                // One flag is shown alone; two are joined with " & ", so both false yields the
                // design name, " & ", then the operating name.
                string propertiesWithIssues = falseProperties.Count == 1 ? falseProperties.First() : falseProperties.ToSeparatedValues(" & ");
                throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(newTest.Conclusion)), newTest.Conclusion, propertiesWithIssues, "False"]);
            }
            else if (newTest.DesignEffectiveness.ToBoolean() && newTest.OperatingEffectiveness.IsNull())
            {
                // Design effectiveness true with no operating effectiveness recorded means the
                // test is not finished, whatever the conclusion says.
                throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(newTest.OperatingEffectiveness)), newTest.OperatingEffectiveness, Core.Extensions.StringExtensions.ToSentence(nameof(newTest.DesignEffectiveness)), newTest.DesignEffectiveness]);
            }
            else if (newTest.DesignEffectiveness.ToBoolean() && newTest.OperatingEffectiveness.ToBoolean() && !newTest.Conclusion.ToBoolean().Equals(true))
            {
                // Both flags true demand a true conclusion; a false or missing conclusion is
                // reported, with an empty value printed as "Blank".
                throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(newTest.Conclusion)), newTest.Conclusion.ToString().IfNullOrWhitespaceFallbackTo("Blank"), Core.Extensions.StringExtensions.ToSentence(nameof(newTest.DesignEffectiveness)) + " & " + Core.Extensions.StringExtensions.ToSentence(nameof(newTest.OperatingEffectiveness)), "True"]);
            }

            else if ((!newTest.DesignEffectiveness.ToBoolean() || (!newTest.OperatingEffectiveness.IsNull() && !newTest.OperatingEffectiveness.ToBoolean())) && newTest.FindingID.IsNull())
            {
                // A false effectiveness is accepted only when a finding is linked, so this branch
                // reports the missing FindingID together with the flags that are false.
                List<string> falseProperties = new List<string>();
                if (!newTest.DesignEffectiveness.ToBoolean())
                    falseProperties.Add(Core.Extensions.StringExtensions.ToSentence(nameof(newTest.DesignEffectiveness)));
                if (!newTest.OperatingEffectiveness.ToBoolean())
                    falseProperties.Add(Core.Extensions.StringExtensions.ToSentence(nameof(newTest.OperatingEffectiveness)));
                string propertiesWithIssues = falseProperties.Count == 1 ? falseProperties.First() : falseProperties.ToSeparatedValues(" & ");
                if (!newTest.Status.Equals(TestStatusEnum.InProgress))
                    throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(newTest.Status)), Enum.GetName(typeof(TestStatusEnum), newTest.Status) ?? "", propertiesWithIssues, "False"]);
                throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(newTest.FindingID)), newTest.FindingID, propertiesWithIssues, "False"]);
            }
        }

        /// <summary>
        /// Holds the same status and effectiveness rules as ValidateNewTest, and adds a check when
        /// closing a test. It is async only because the closing check loads findings from the
        /// repository. UpdateTest calls it only when isBase is false.
        /// </summary>
        private async Task ValidateUpdateTest(UpdateTest updateTest)
        {
            // Same rule as on creation: an early-stage status cannot carry a conclusion.
            if ((updateTest.Status.Equals(TestStatusEnum.NotStarted) || updateTest.Status.Equals(TestStatusEnum.InProgress)) && !updateTest.Conclusion.IsNull())
                throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.Conclusion)), updateTest.Conclusion.ToString().IfNullOrWhitespaceFallbackTo("Blank"), Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.Status)), Enum.GetName(typeof(TestStatusEnum), updateTest.Status)]);

            // Any status past NotStarted needs a start date, as on creation.
            if (!updateTest.Status.Equals(TestStatusEnum.NotStarted) && updateTest.StartDate.IsNullOrDefault())
                throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.StartDate)), updateTest.StartDate, Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.Status)), Enum.GetName(typeof(TestStatusEnum), updateTest.Status)]);

            // The effectiveness and conclusion rules apply only once a test reaches Reviewed,
            // Completed or Closed. ReadyForReview and earlier states may hold partial results.
            if (updateTest.Status.Equals(TestStatusEnum.Reviewed) || updateTest.Status.Equals(TestStatusEnum.Closed) || updateTest.Status.Equals(TestStatusEnum.Completed))
            {
                // Example: Reviewed with design true, operating false and conclusion true lands
                // here, and the message names only operating effectiveness.
                if ((!updateTest.DesignEffectiveness.ToBoolean() || !updateTest.OperatingEffectiveness.ToBoolean()) && updateTest.Conclusion.ToBoolean().Equals(true))
                {
                    List<string> falseProperties = new List<string>();
                    if (!updateTest.DesignEffectiveness.ToBoolean())
                        falseProperties.Add(Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.DesignEffectiveness)));
                    if (!updateTest.OperatingEffectiveness.ToBoolean())
                        falseProperties.Add(Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.OperatingEffectiveness)));
                    string propertiesWithIssues = falseProperties.Count == 1 ? falseProperties.First() : falseProperties.ToSeparatedValues(" & ");
                    throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.Conclusion)), updateTest.Conclusion, propertiesWithIssues, "False"]);
                }
                else if (updateTest.DesignEffectiveness.ToBoolean() && updateTest.OperatingEffectiveness.IsNull())
                {
                    throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.OperatingEffectiveness)), updateTest.OperatingEffectiveness, Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.DesignEffectiveness)), updateTest.DesignEffectiveness]);
                }
                else if (updateTest.DesignEffectiveness.ToBoolean() && updateTest.OperatingEffectiveness.ToBoolean() && !updateTest.Conclusion.ToBoolean().Equals(true))
                {
                    throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.Conclusion)), updateTest.Conclusion.ToString().IfNullOrWhitespaceFallbackTo("Blank"), Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.DesignEffectiveness)) + " & " + Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.OperatingEffectiveness)), "True"]);
                }

                else if ((!updateTest.DesignEffectiveness.ToBoolean() || (!updateTest.OperatingEffectiveness.IsNull() && !updateTest.OperatingEffectiveness.ToBoolean())) && updateTest.FindingID.IsNull())
                {
                    List<string> falseProperties = new List<string>();
                    if (!updateTest.DesignEffectiveness.ToBoolean())
                        falseProperties.Add(Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.DesignEffectiveness)));
                    if (!updateTest.OperatingEffectiveness.ToBoolean())
                        falseProperties.Add(Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.OperatingEffectiveness)));
                    string propertiesWithIssues = falseProperties.Count == 1 ? falseProperties.First() : falseProperties.ToSeparatedValues(" & ");
                    if (!updateTest.Status.Equals(TestStatusEnum.InProgress))
                        throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.Status)), Enum.GetName(typeof(TestStatusEnum), updateTest.Status), propertiesWithIssues, "False"]);
                    throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.FindingID)), updateTest.FindingID, propertiesWithIssues, "False"]);
                }
            }

            // Closing a test requires every related finding to be Completed. Each finding is
            // loaded one at a time. All non-completed finding IDs are collected first, so one
            // error lists every blocking finding instead of only the first.
            if (updateTest.Status.Equals(TestStatusEnum.Closed))
            {
                // Because this runs after the effectiveness chain, any effectiveness conflict is
                // reported before unfinished findings are checked.
                List<string> unfinishedFindingIDs = new List<string>();
                foreach (var relatedFinding in updateTest.RelatedFindings)
                {
                    // Findings are awaited one after another, so the number of repository calls
                    // grows with the number of related findings.
                    var finding = await _findingRepository.GetFinding(relatedFinding.ItemID);
                    if (finding.Status != FindingStatusEnum.Completed)
                        unfinishedFindingIDs.Add(relatedFinding.ItemID.ToString());
                }

                // Example: three related findings, two not Completed, gives one error whose third
                // argument holds those two IDs joined with ", ".
                if (unfinishedFindingIDs.Count > 0)
                    throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT, Core.Extensions.StringExtensions.ToSentence(nameof(updateTest.Status)), Enum.GetName(typeof(TestStatusEnum), updateTest.Status), string.Join(", ", unfinishedFindingIDs), "False"]);
            }
        }

        /// <summary>
        /// Creates a test after the frozen-period check, the optional status rules, the due date
        /// check and the name check, in that order. The first failure throws, and nothing is
        /// stored.
        /// </summary>
        public async Task<Test> CreateTest(NewTest newTest, bool isBase = true)
        {
            // Runs first, so a frozen period rejects the request before any other rule is
            // evaluated.
            await _evaluationPeriodRepository.ValidateIsNotFrozen(newTest.EvaluationPeriodID);

            // When isBase is true, the status and effectiveness rules are skipped entirely; only
            // the period, due date and name checks apply.
            if (!isBase)
                ValidateNewTest(newTest);

            if (!newTest.DueDate.IsNull())
            {
                // Blocks on the task with .Result instead of awaiting it; the period is loaded
                // only when a due date is present.
                var evaluationPeriod = _evaluationPeriodRepository.GetEvaluationPeriod(newTest.EvaluationPeriodID).Result;
                // A due date on the period's end date is allowed, and only a later date is
                // rejected, as in UpdateTest.
                if (evaluationPeriod.EndDate < newTest.DueDate.ToDateTime())
                    throw new UpdateConflictException(_localizer[TEXT_DUE_DATE_CONFLICT, newTest.DueDate.ToDateTime().ToShortDateString(), evaluationPeriod.EndDate.ToShortDateString()]);
            }

            // Passes true as the second argument, whereas the public GetAllTests passes false; the
            // result is used only for the name comparison.
            var trimmedExistingTests = _repository.GetAllTests(newTest.EvaluationPeriodID, true).Result.ToList();

            //Check if the name is already taken.
            if (trimmedExistingTests.Any(test => test.Name.Equals(newTest.Name)))
                throw new UpdateConflictException(_sharedLocalizer[TEXT_NAME_TAKEN, newTest.Name]);
            // Returns the repository's stored Test, not the NewTest passed in.
            return await _repository.CreateTest(newTest);
        }

        /// <summary>
        /// Stores a batch of tests without the status, due date or name checks that CreateTest
        /// applies.
        /// </summary>
        public async Task<IEnumerable<Test>> BatchCreateTests(IEnumerable<NewTest> newTests)
        {
            // Only the first item's period is checked for freezing; an empty sequence makes First
            // throw InvalidOperationException before the repository is reached.
            await _evaluationPeriodRepository.ValidateIsNotFrozen(newTests.First().EvaluationPeriodID);
            return await _repository.BatchCreateTests(newTests);
        }

        /// <summary>
        /// Loads the test to find its period, checks that the period is not frozen, refuses when
        /// related items exist, and only then deletes. softDelete is passed through unchanged.
        /// </summary>
        public async Task DeleteTest(Guid id, bool softDelete = true)
        {
            // The test is loaded first because the frozen check needs its EvaluationPeriodID,
            // which the caller does not supply.
            var item = await _repository.GetTest(id);
            await _evaluationPeriodRepository.ValidateIsNotFrozen(item.EvaluationPeriodID);

            // Throws ConflictException rather than UpdateConflictException, so callers can tell a
            // blocked delete apart from a rule conflict on save.
            if (await _repository.HasRelatedItems(id))
                throw new ConflictException(_localizer[RELATED_ITEMS_FOUND]);

            await _repository.DeleteTest(id, softDelete);
        }

        /// <summary>
        /// Restores a test only when its period is not frozen; unlike DeleteTest, it makes no check
        /// on related items.
        /// </summary>
        public async Task RestoreTest(Guid id)
        {
            var item = await _repository.GetTest(id);
            await _evaluationPeriodRepository.ValidateIsNotFrozen(item.EvaluationPeriodID);

            await _repository.RestoreTest(id);
        }

        public async Task<Test> GetTest(Guid id)
        {
            return await _repository.GetTest(id);
        }

        /// <summary>
        /// Updates a test after the frozen-period check, the optional status rules (which may await
        /// finding lookups), the due date check and the name check. The repository is called only
        /// if all of them pass.
        /// </summary>
        public async Task UpdateTest(UpdateTest updateTest, bool isBase = true)
        {
            await _evaluationPeriodRepository.ValidateIsNotFrozen(updateTest.EvaluationPeriodID);

            if (!isBase)
                await ValidateUpdateTest(updateTest);

            if (!updateTest.DueDate.IsNull())
            {
                var evaluationPeriod = _evaluationPeriodRepository.GetEvaluationPeriod(updateTest.EvaluationPeriodID).Result;
                // As in CreateTest, a due date on the period end date is allowed.
                if (evaluationPeriod.EndDate < updateTest.DueDate.ToDateTime())
                    throw new UpdateConflictException(_localizer[TEXT_DUE_DATE_CONFLICT, updateTest.DueDate.ToDateTime().ToShortDateString(), evaluationPeriod.EndDate.ToShortDateString()]);
            }

            // The existing list must contain the test being updated; First throws
            // InvalidOperationException when no entry has a matching ID.
            var trimmedExistingTests = _repository.GetAllTests(updateTest.EvaluationPeriodID, true).Result.ToList();
            // Compares against the stored name so that saving a test under its own unchanged name
            // is not reported as taken.
            var nameChanged = updateTest.Name != trimmedExistingTests.First(x => x.ID == updateTest.ID).Name;
            // When the name has changed, the test's own entry still holds the old name, so any
            // match found comes from another test. The comparison is exact and case-sensitive.
            if (nameChanged)
            {
                //Check if the name is already taken.
                if (trimmedExistingTests.Any(test => test.Name.Equals(updateTest.Name)))
                    throw new UpdateConflictException(_sharedLocalizer[TEXT_NAME_TAKEN, updateTest.Name]);
            }

            // Reached only after every check above has passed; the repository receives the
            // UpdateTest as given.
            await _repository.UpdateTest(updateTest);
        }

        /// <summary>
        /// Delegates to the repository, which alone decides the identifier format for the given
        /// period.
        /// </summary>
        public async Task<String> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            return await _repository.GetNextAvailableIdentifier(evaluationPeriodID);
        }

        /// <summary>
        /// Builds the status list in memory, with localized labels, and wraps it in a completed
        /// task, so nothing is awaited.
        /// </summary>
        public Task<IEnumerable<TestStatus>> GetStatusTypes()
        {
            // The list order follows the lifecycle from NotStarted to Closed; callers that show it
            // in order rely on this sequence.
            var statuses = new List<TestStatus>()
            {
                new TestStatus(){Label = _localizer[TEXT_NOT_STARTED].ToString().ToSentence(true), Type = TestStatusEnum.NotStarted},
                new TestStatus(){Label = _localizer[TEXT_IN_PROGRESS].ToString().ToSentence(true), Type = TestStatusEnum.InProgress},
                new TestStatus(){Label = _localizer[TEXT_READY_FOR_REVIEW].ToString().ToSentence(true), Type = TestStatusEnum.ReadyForReview},
                new TestStatus(){Label = _localizer[TEXT_REVIEWED].ToString().ToSentence(true), Type = TestStatusEnum.Reviewed},
                new TestStatus(){Label = _localizer[TEXT_COMPLETED].ToString().ToSentence(true), Type = TestStatusEnum.Completed},
                new TestStatus(){Label = _localizer[TEXT_CLOSED].ToString().ToSentence(true), Type = TestStatusEnum.Closed}
            };

            return Task.FromResult(statuses.AsEnumerable());
        }


        /// <summary>
        /// Passes false as the second argument, unlike the name checks, which pass true.
        /// </summary>
        public async Task<IEnumerable<Test>> GetAllTests(Guid evaluationPeriodID)
        {
            return await _repository.GetAllTests(evaluationPeriodID, false);
        }

        /// <summary>
        /// Delegates to the repository and returns the owners it reports for the given period.
        /// </summary>
        public async Task<IEnumerable<Owner>> GetAllTesters(Guid evaluationPeriodID)
        {
            return await _repository.GetAllTesters(evaluationPeriodID);
        }
    }
}
