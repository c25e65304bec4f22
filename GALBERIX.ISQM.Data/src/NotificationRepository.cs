/*
 * Builds, stores and queries notifications together with one UserNotification row per recipient,
 * which carries that recipient's dismissed and email-sent flags. On the create path,
 * CreateUserNotification derives a name from the trigger and calls CreateNotification.
 * CreateNotification loads the app URL into an instance field, builds localized content and a
 * hyperlink through SetNotificationContentByTriggerConditions and SetNotificationHyperlink, and
 * reuses any stored notification with identical item, type, trigger, content and hyperlink. It
 * then attaches recipient rows, falling back to every non-deleted user when no recipients are
 * given. Reads, dismissals, updates and deletes go through the EF context; listing and email-sent
 * marking use Dapper raw SQL.
 */
using AutoMapper;
using Dapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Resources;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Each public method opens its own ApplicationContext or SqlConnection, so no database state
    /// outlives a call. The one instance field that changes between calls is
    /// APPLICATION_SETTING_APP_URL.
    /// </summary>
    public class NotificationRepository : INotificationRepository
    {
        #region [ Properties ] 
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IStringLocalizer<SharedTranslations> _localizer;
        private readonly IIdentityService _identityService;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        /// <summary>
        /// Starts empty and is assigned only in CreateNotification, from the first
        /// ApplicationSettings row. SetNotificationHyperlink prefixes every link with it, so links
        /// built before any CreateNotification call on this instance begin with an empty base.
        /// </summary>
        private string APPLICATION_SETTING_APP_URL = "";
        /// <summary>
        /// These are resource keys passed to _localizer. Each branch below supplies the format
        /// arguments that key expects, in a fixed order such as name, then date.
        /// </summary>
        private const string NOTIFICATION_ITEM_CREATED = "NOTIFICATION_ITEM_CREATED";
        private const string NOTIFICATION_ITEM_DELETED = "NOTIFICATION_ITEM_DELETED";
        private const string NOTIFICATION_ITEM_UPDATED = "NOTIFICATION_ITEM_UPDATED";
        private const string NOTIFICATION_ITEM_OWNERSHIP_CHANGE = "NOTIFICATION_ITEM_OWNERSHIP_CHANGE";
        private const string NOTIFICATION_EVALUATION_CREATED = "NOTIFICATION_EVALUATION_CREATED";
        private const string NOTIFICATION_EVALUATION_ALL_COMPONENT_EVALUATED = "NOTIFICATION_EVALUATION_ALL_COMPONENT_EVALUATED";
        private const string NOTIFICATION_EVALUATION_ALL_OPERATIONAL_EVALUATED = "NOTIFICATION_EVALUATION_ALL_OPERATIONAL_EVALUATED";
        private const string NOTIFICATION_EVALUATION_DUE_DATE_APPROACHING = "NOTIFICATION_EVALUATION_DUE_DATE_APPROACHING";
        private const string NOTIFICATION_EVALUATION_EVALUATION_PERIOD_ENDED = "NOTIFICATION_EVALUATION_EVALUATION_PERIOD_ENDED";
        private const string NOTIFICATION_EVALUATION_EVALUATOR_ADDED = "NOTIFICATION_EVALUATION_EVALUATOR_ADDED";
        private const string NOTIFICATION_EVALUATION_INITIAL_EVALUATION_COMPLETED = "NOTIFICATION_EVALUATION_INITIAL_EVALUATION_COMPLETED";
        private const string NOTIFICATION_EVALUATION_PERIOD_CREATED = "NOTIFICATION_EVALUATION_PERIOD_CREATED";
        private const string NOTIFICATION_EVALUATION_PERIOD_DELETED = "NOTIFICATION_EVALUATION_PERIOD_DELETED";
        private const string NOTIFICATION_EVALUATION_PERIOD_LOCKED = "NOTIFICATION_EVALUATION_PERIOD_LOCKED";
        private const string NOTIFICATION_EVALUATION_PERIOD_ROLLED_FORWARD = "NOTIFICATION_EVALUATION_PERIOD_ROLLED_FORWARD";
        private const string NOTIFICATION_FINDING_CREATED = "NOTIFICATION_FINDING_CREATED";
        private const string NOTIFICATION_FINDING_ELEVATED_TO_DEFICIENCY = "NOTIFICATION_FINDING_ELEVATED_TO_DEFICIENCY";
        private const string NOTIFICATION_FINDING_REVIEWER_ADDED = "NOTIFICATION_FINDING_REVIEWER_ADDED";
        private const string NOTIFICATION_TEST_CREATED = "NOTIFICATION_TEST_CREATED";
        private const string NOTIFICATION_TEST_NO_DUE_DATE = "NOTIFICATION_TEST_NO_DUE_DATE";
        private const string NOTIFICATION_TEST_REVIEWER_TESTER_ADDED = "NOTIFICATION_TEST_REVIEWER_TESTER_ADDED";
        private const string NOTIFICATION_TEST_REVIEWER_TESTER_DUE_DATE_APPROACHING = "NOTIFICATION_TEST_REVIEWER_TESTER_DUE_DATE_APPROACHING";
        private const string NOTIFICATION_TEST_REVIEWER_TESTER_DUE_DATE_TODAY = "NOTIFICATION_TEST_REVIEWER_TESTER_DUE_DATE_TODAY";
        private const string NOTIFICATION_TEST_REVIEWER_TESTER_ONE_DAY_PAST_DUE_DATE = "NOTIFICATION_TEST_REVIEWER_TESTER_ONE_DAY_PAST_DUE_DATE";
        private const string NOTIFICATION_TEST_REVIEWER_TESTER_ONE_WEEK_PAST_DUE_DATE = "NOTIFICATION_TEST_REVIEWER_TESTER_ONE_WEEK_PAST_DUE_DATE";
        private const string NOTIFICATION_TEST_REVIEWER_TESTER_ONE_MONTH_PAST_DUE_DATE = "NOTIFICATION_TEST_REVIEWER_TESTER_ONE_MONTH_PAST_DUE_DATE";
        private const string NOTIFICATION_USER_ROLE_ASSIGNED = "NOTIFICATION_USER_ROLE_ASSIGNED";
        private const string NOTIFICATION_USER_ROLE_REMOVED = "NOTIFICATION_USER_ROLE_REMOVED";
        /// <summary>
        /// Property names read from the untyped item objects through GetPropertyValueByName, so any
        /// item passed in must expose the properties its notification type needs.
        /// </summary>
        private const string PROPERTY_ID = "ID";
        private const string PROPERTY_NAME = "Name";
        private const string PROPERTY_DUE_DATE = "DueDate";
        private const string PROPERTY_AS_AT_DATE = "AsAtDate";
        private const string PROPERTY_DESCRIPTION = "Description";
        private const string PROPERTY_ROLE = "Role";
        private const string PROPERTY_STATUS = "Status";
        private const string PROPERTY_OWNERS = "Owners";
        private const string PROPERTY_EVALUATION_COMPONENTS = "EvaluationComponents";
        private const string PROPERTY_EVALUATORS = "Evaluators";
        /// <summary>
        /// Day thresholds used to bucket a past-due test into one of three reminder texts. They
        /// double as the labels of the switch that picks the text.
        /// </summary>
        private const int DAY = 1;
        private const int WEEK = 7;
        private const int MONTH = 30;
        #endregion [ Properties ]

        public NotificationRepository(IConnectionStringService connectionStringService, IMapper mapper, IIdentityService identityService,
            IAuditControlChangeRepository auditControlChangeRepository, IStringLocalizer<SharedTranslations> localizer)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _auditControlChangeRepository = auditControlChangeRepository;
            _localizer = localizer;
        }

        #region [ Private Methods ]
        /// <summary>
        /// Resolves creator and last-modifier display names from the permission list the caller
        /// preloaded, without touching the database. The first row with a matching UserId wins, and
        /// "Unknown" is used when none matches.
        /// </summary>
        private void SetUserBaseMetaData(Notification returnObj, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            var createdBy = existingAppPermissions
                .FirstOrDefault(x => x.UserId == returnObj.CreatedById);
            returnObj.CreatedByDisplayName = createdBy?.DisplayName ?? "Unknown";

            var modifiedBy = existingAppPermissions
                .FirstOrDefault(x => x.UserId == returnObj.LastModifiedById);
            returnObj.LastModifiedByDisplayName = modifiedBy?.DisplayName ?? "Unknown";
        }
        /// <summary>
        /// Picks the URL shape from the notification type alone. System, Admin, EvaluationPeriod
        /// and UserRole get an empty string because they have no item page. Any type not listed,
        /// such as NotificationTypeEnum.All, throws ArgumentOutOfRangeException.
        /// </summary>
        private string SetNotificationHyperlink(Notification notification, object item)
        {
            var hyperlink = string.Empty;
            switch (notification.NotificationType)
            {
                case NotificationTypeEnum.System:
                case NotificationTypeEnum.Admin:
                case NotificationTypeEnum.EvaluationPeriod:
                case NotificationTypeEnum.UserRole:
                    break;
                case NotificationTypeEnum.Risk:
                case NotificationTypeEnum.Response:
                case NotificationTypeEnum.Component:
                case NotificationTypeEnum.Process:
                case NotificationTypeEnum.Objective:
                case NotificationTypeEnum.Requirement:
                case NotificationTypeEnum.Test:
                    // For these item types, the link opens the generic view page with the type's
                    // EnumToString text and the item's ID property as query values.
                    var itemIdPascalCase = item.GetPropertyValueByName(PROPERTY_ID);
                    hyperlink = $"{APPLICATION_SETTING_APP_URL}/item/view?itemType={notification.NotificationType.EnumToString()}&itemID={itemIdPascalCase}";
                    break;
                // Findings link to the edit page rather than the view page, using the same query
                // shape.
                case NotificationTypeEnum.Finding:
                    var itemIdCamelCase = item.GetPropertyValueByName(PROPERTY_ID);
                    hyperlink = $"{APPLICATION_SETTING_APP_URL}/item/edit?itemType={notification.NotificationType.EnumToString()}&itemID={itemIdCamelCase}";
                    break;
                // Evaluations use a path segment instead of query values, giving
                // "{base}/evaluation/view/{id}".
                case NotificationTypeEnum.Evaluation:
                    var itemId = item.GetPropertyValueByName(PROPERTY_ID);
                    hyperlink = $"{APPLICATION_SETTING_APP_URL}/evaluation/view/{itemId}";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return hyperlink;
        }
        /// <summary>
        /// Each of the three overloads maps its input to a fresh domain Notification and delegates
        /// to the overload that does the work. The caller receives that mapped copy, not its own
        /// object, so it must copy Content and Hyperlink back itself, as CreateNotification does.
        /// </summary>
        private Notification SetNotificationContentByTriggerConditions(NewNotification notification, object item, object itemBeforeModification = null)
        {
            var mappedNotification = _mapper.Map<Notification>(notification);
            return SetNotificationContentByTriggerConditions(mappedNotification, item, itemBeforeModification);
        }
        private Notification SetNotificationContentByTriggerConditions(DTOModels.Notification notification, object item, object itemBeforeModification = null)
        {
            var mappedNotification = _mapper.Map<Notification>(notification);
            return SetNotificationContentByTriggerConditions(mappedNotification, item, itemBeforeModification);
        }
        private Notification SetNotificationContentByTriggerConditions(UpdateNotification notification, object item, object itemBeforeModification = null)
        {
            var mappedNotification = _mapper.Map<Notification>(notification);
            return SetNotificationContentByTriggerConditions(mappedNotification, item, itemBeforeModification);
        }
        /// <summary>
        /// Resets Content, sets Hyperlink, then chooses a localized text by type and trigger. A
        /// trigger not handled inside a type's inner switch leaves Content as an empty string
        /// rather than failing. An unhandled type throws.
        /// </summary>
        private Notification SetNotificationContentByTriggerConditions(Notification notification, object item, object itemBeforeModification = null)
        {
            // With no item there is nothing to read names or IDs from. The notification is
            // returned as mapped, keeping whatever Content and Hyperlink it already had.
            if (item.IsNull()) return notification;
            notification.Content = string.Empty;
            // The hyperlink is built before the type switch, so an unsupported type throws from
            // SetNotificationHyperlink before content is considered.
            notification.Hyperlink = SetNotificationHyperlink(notification, item);
            switch (notification.NotificationType)
            {
                case NotificationTypeEnum.System:
                case NotificationTypeEnum.Admin:
                    break;
                case NotificationTypeEnum.Risk:
                case NotificationTypeEnum.Response:
                case NotificationTypeEnum.Component:
                case NotificationTypeEnum.Process:
                case NotificationTypeEnum.Objective:
                case NotificationTypeEnum.Requirement:
                    var itemName1 = item.GetPropertyValueByName(PROPERTY_NAME);
                    switch (notification.NotificationTriggerCondition)
                    {
                        case NotificationTriggerConditionEnum.Item_Created:
                            notification.Content = _localizer[NOTIFICATION_ITEM_CREATED, itemName1];
                            break;
                        case NotificationTriggerConditionEnum.Item_Updated:
                            notification.Content = _localizer[NOTIFICATION_ITEM_UPDATED, itemName1];
                            break;
                        case NotificationTriggerConditionEnum.Item_Deleted:
                            notification.Content = _localizer[NOTIFICATION_ITEM_DELETED, itemName1];
                            break;
                        case NotificationTriggerConditionEnum.Item_OwnerChange:
                            // Reads Owners from both the current item and itemBeforeModification,
                            // so callers raising Item_OwnerChange must pass the unmodified item.
                            // Each owner name is reformatted with
                            // FormatUserDisplayNameToFirstNameLeads and joined with ", ".
                            var currentURLOwners = item.GetPropertyValueByName<IEnumerable<Owner>>(PROPERTY_OWNERS).ToList().Select(owner => owner.DisplayName.FormatUserDisplayNameToFirstNameLeads()).ToList();
                            var currentURLOwnersSeparated = currentURLOwners.ToSeparatedValues(", ");
                            var previousURLOwners = itemBeforeModification.GetPropertyValueByName<IEnumerable<Owner>>(PROPERTY_OWNERS).ToList().Select(owner => owner.DisplayName.FormatUserDisplayNameToFirstNameLeads()).ToList();
                            var previousURLOwnersSeparated = previousURLOwners.ToSeparatedValues(", ");
                            notification.Content = _localizer[NOTIFICATION_ITEM_OWNERSHIP_CHANGE, itemName1, previousURLOwnersSeparated, currentURLOwnersSeparated];
                            break;
                    }
                    break;
                case NotificationTypeEnum.Test:
                    var itemNameCamelCase = item.GetPropertyValueByName(PROPERTY_NAME);
                    var itemDueDate = item.GetPropertyValueByName(PROPERTY_DUE_DATE);
                    // A missing due date, or one equal to the default DateTime rendered as a
                    // string, is replaced by the localized no-due-date text. That text has
                    // backslashes and double quotes stripped and is then sentence-cased. Any other
                    // value is parsed and re-rendered as a short date in the current culture.
                    if (itemDueDate.IsNull() || itemDueDate.Equals(new DateTime().ToString())) itemDueDate = _localizer[NOTIFICATION_TEST_NO_DUE_DATE].ToString().Replace("\\", "").Replace("\"", "").ToSentence(true);
                    else
                    {
                        var tempDueDate = itemDueDate.ToDateTime();
                        itemDueDate = tempDueDate.ToShortDateString();
                    }
                    switch (notification.NotificationTriggerCondition)
                    {
                        case NotificationTriggerConditionEnum.Test_Created:
                            notification.Content = _localizer[NOTIFICATION_TEST_CREATED, itemNameCamelCase, itemDueDate];
                            break;
                        case NotificationTriggerConditionEnum.Test_ReviewerTesterAdded:
                            notification.Content = _localizer[NOTIFICATION_TEST_REVIEWER_TESTER_ADDED, itemNameCamelCase, itemDueDate];
                            break;
                        case NotificationTriggerConditionEnum.Test_ReviewerTesterDueDateApproaching:
                            notification.Content = _localizer[NOTIFICATION_TEST_REVIEWER_TESTER_DUE_DATE_APPROACHING, itemNameCamelCase, itemDueDate];
                            break;
                        case NotificationTriggerConditionEnum.Test_ReviewerTesterDueDatePastDue:
                            var today30 = DateTime.UtcNow;
                            // Whole days past due, measured from now in UTC against the due date
                            // converted to UTC. TimeSpan.Days truncates, so 2.9 days counts as 2.
                            var dueDate = (int) today30.Subtract(itemDueDate.ToDateTime().ToUniversalTime()).Days;
                            // Snaps the day count onto a bucket: above 30 becomes 30, 8 to 29
                            // becomes 7, 2 to 6 becomes 1, and 1, 7 and 30 pass through unchanged.
                            // For example, 45 gives the one-month text, 10 the one-week text and 3
                            // the one-day text. A count of 0 or less stays as it is.
                            var daysPastDueDate = dueDate > MONTH ? MONTH : dueDate > WEEK && dueDate < MONTH ? WEEK : dueDate > DAY && dueDate < WEEK ? DAY : dueDate;
                            // Only the bucket values 1, 7 and 30 produce text. Any other value
                            // keeps the empty Content set above.
                            notification.Content = daysPastDueDate switch
                            {
                                DAY => _localizer[NOTIFICATION_TEST_REVIEWER_TESTER_ONE_DAY_PAST_DUE_DATE, itemNameCamelCase].ToString(),
                                WEEK => _localizer[NOTIFICATION_TEST_REVIEWER_TESTER_ONE_WEEK_PAST_DUE_DATE, itemNameCamelCase].ToString(),
                                MONTH => _localizer[NOTIFICATION_TEST_REVIEWER_TESTER_ONE_MONTH_PAST_DUE_DATE, itemNameCamelCase].ToString(),
                                _ => notification.Content
                            };
                            break;
                        case NotificationTriggerConditionEnum.Test_ReviewerTesterDueDateToday:
                            notification.Content = _localizer[NOTIFICATION_TEST_REVIEWER_TESTER_DUE_DATE_TODAY, itemNameCamelCase].ToString();
                            break;
                        case NotificationTriggerConditionEnum.Item_Deleted:
                            notification.Content = _localizer[NOTIFICATION_ITEM_DELETED, itemNameCamelCase];
                            break;
                    }
                    break;
                case NotificationTypeEnum.Finding:
                    var itemNameFinding = item.GetPropertyValueByName(PROPERTY_NAME);
                    switch (notification.NotificationTriggerCondition)
                    {
                        // A relationship being added to a finding reuses the finding-created text.
                        case NotificationTriggerConditionEnum.Finding_Created:
                        case NotificationTriggerConditionEnum.Finding_RelationshipAdded:
                            notification.Content = _localizer[NOTIFICATION_FINDING_CREATED, itemNameFinding];
                            break;
                        case NotificationTriggerConditionEnum.Finding_ReviewerAdded:
                            // Status is read as FindingStatusEnum and converted to sentence-cased
                            // text for the message.
                            var findingStatus = item.GetPropertyValueByName<FindingStatusEnum>(PROPERTY_STATUS).EnumToString().ToSentence(true);
                            notification.Content = _localizer[NOTIFICATION_FINDING_REVIEWER_ADDED, itemNameFinding, findingStatus];
                            break;
                        case NotificationTriggerConditionEnum.Finding_ElevatedToDeficiency:
                            notification.Content = _localizer[NOTIFICATION_FINDING_ELEVATED_TO_DEFICIENCY, itemNameFinding];
                            break;
                        case NotificationTriggerConditionEnum.Item_Deleted:
                            notification.Content = _localizer[NOTIFICATION_ITEM_DELETED, itemNameFinding];
                            break;
                    }
                    break;
                case NotificationTypeEnum.Evaluation:
                    var itemNameEvaluation = item.GetPropertyValueByName(PROPERTY_NAME);
                    // AsAtDate is parsed and reformatted as a short date for every evaluation
                    // trigger. This includes the triggers whose text takes no arguments, so every
                    // evaluation item must carry a parseable AsAtDate.
                    var asAtDate = item.GetPropertyValueByName(PROPERTY_AS_AT_DATE);
                    var asAtDateFormatted = asAtDate.ToDateTime();
                    asAtDate = asAtDateFormatted.ToShortDateString();
                    switch (notification.NotificationTriggerCondition)
                    {
                        case NotificationTriggerConditionEnum.Evaluation_Created:
                            notification.Content = _localizer[NOTIFICATION_EVALUATION_CREATED, itemNameEvaluation, asAtDate];
                            break;
                        case NotificationTriggerConditionEnum.Evaluation_AllComponentsEvaluated:
                            notification.Content = _localizer[NOTIFICATION_EVALUATION_ALL_COMPONENT_EVALUATED, itemNameEvaluation, asAtDate];
                            break;
                        case NotificationTriggerConditionEnum.Evaluation_AllOperationalEvaluated:
                            notification.Content = _localizer[NOTIFICATION_EVALUATION_ALL_OPERATIONAL_EVALUATED, itemNameEvaluation, asAtDate];
                            break;
                        case NotificationTriggerConditionEnum.Evaluation_DueDateApproaching:
                            notification.Content = _localizer[NOTIFICATION_EVALUATION_DUE_DATE_APPROACHING];
                            break;
                        // A period that has ended and one that ended a month ago share the same
                        // text.
                        case NotificationTriggerConditionEnum.Evaluation_EvaluationPeriodEnded:
                        case NotificationTriggerConditionEnum.Evaluation_EvaluationPeriodEndedOneMonthAgo:
                            notification.Content = _localizer[NOTIFICATION_EVALUATION_EVALUATION_PERIOD_ENDED];
                            break;
                        case NotificationTriggerConditionEnum.Evaluation_EvaluatorAdded:
                            notification.Content = _localizer[NOTIFICATION_EVALUATION_EVALUATOR_ADDED, itemNameEvaluation, asAtDate];
                            break;

                        case NotificationTriggerConditionEnum.Evaluation_InitalEvaluationComplete:
                            // Evaluators must be a List<UpdateEvaluator> on the item.
                            // Enumerable.First throws InvalidOperationException when no evaluator
                            // has IsPrimary set.
                            var evaluators = item.GetPropertyValueByName<List<UpdateEvaluator>>(PROPERTY_EVALUATORS);
                            var userDisplayName = evaluators.First(evaluator => evaluator.IsPrimary).UserDisplayName.FormatUserDisplayNameToFirstNameLeads();
                            notification.Content = _localizer[NOTIFICATION_EVALUATION_INITIAL_EVALUATION_COMPLETED, userDisplayName];
                            break;
                        // Deleted evaluations reuse the generic item-deleted text with the
                        // evaluation's name.
                        case NotificationTriggerConditionEnum.Evaluation_Deleted:
                            notification.Content = _localizer[NOTIFICATION_ITEM_DELETED, itemNameEvaluation];
                            break;
                    }
                    break;
                case NotificationTypeEnum.EvaluationPeriod:
                    // Evaluation periods are identified in messages by their Description, not a
                    // Name property.
                    var itemNameEvalPeriod = item.GetPropertyValueByName(PROPERTY_DESCRIPTION);
                    switch (notification.NotificationTriggerCondition)
                    {
                        case NotificationTriggerConditionEnum.EvaluationPeriod_Created:
                            notification.Content = _localizer[NOTIFICATION_EVALUATION_PERIOD_CREATED, itemNameEvalPeriod];
                            break;
                        case NotificationTriggerConditionEnum.EvaluationPeriod_Deleted:
                            notification.Content = _localizer[NOTIFICATION_EVALUATION_PERIOD_DELETED, itemNameEvalPeriod];
                            break;
                        case NotificationTriggerConditionEnum.EvaluationPeriod_Locked:
                            notification.Content = _localizer[NOTIFICATION_EVALUATION_PERIOD_LOCKED, itemNameEvalPeriod];
                            break;
                        case NotificationTriggerConditionEnum.EvaluationPeriod_RolledForward:
                            notification.Content = _localizer[NOTIFICATION_EVALUATION_PERIOD_ROLLED_FORWARD, itemNameEvalPeriod];
                            break;

                    }
                    break;
                case NotificationTypeEnum.UserRole:
                    // Created and Updated both produce the assigned-role text with the role
                    // sentence-cased. Removal carries no role argument.
                    var newRole = item.GetPropertyValueByName(PROPERTY_ROLE);
                    switch (notification.NotificationTriggerCondition)
                    {
                        case NotificationTriggerConditionEnum.UserRole_Updated:
                        case NotificationTriggerConditionEnum.UserRole_Created:
                            notification.Content = _localizer[NOTIFICATION_USER_ROLE_ASSIGNED, newRole.ToSentence(true)];
                            break;
                        case NotificationTriggerConditionEnum.UserRole_Deleted:
                            notification.Content = _localizer[NOTIFICATION_USER_ROLE_REMOVED];
                            break;
                    }
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
            return notification;
        }
        #endregion [ Private Methods ]

        /// <summary>
        /// Runs all inserts in one transaction, so a failure partway leaves neither the
        /// notification nor its recipient rows. The audit entry is written only after a commit that
        /// actually inserted rows.
        /// </summary>
        public async Task<Notification> CreateNotification(NewNotification newNotification, object item = null, object unmodifiedItem = null)
        {
            await using ApplicationContext context = new(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            // Must be set before content is generated, because SetNotificationHyperlink reads this
            // field. First throws if ApplicationSettings is empty.
            APPLICATION_SETTING_APP_URL = context.ApplicationSettings.First().AppUrl;
            var myUserID = await _identityService.GetMyUserID();
            // Loaded once, unfiltered, before the try block. It serves both the creator and
            // modifier display names and the email and display name copied onto each recipient
            // row.
            var existingAppPermissions = context.ApplicationPermissions.ToList();
            var newDTO = _mapper.Map<DTOModels.Notification>(newNotification);

            // A fresh id is assigned even when an identical notification is found later; in that
            // case newDTO.Id is overwritten with the stored id.
            newDTO.Id = Guid.NewGuid();
            newDTO.CreatedById = myUserID;
            newDTO.LastModifiedById = myUserID;
            newDTO.LastModifiedDate = DateTime.Now.ToUniversalTime();
            newDTO.CreatedDate = newDTO.LastModifiedDate;

            // Passes the DTO, so the DTO overload maps it to a separate domain object. The
            // generated Content and Hyperlink are then copied back onto the DTO before it is saved
            // or compared.
            var returnObj = SetNotificationContentByTriggerConditions(newDTO, item, unmodifiedItem);
            newDTO.Content = returnObj.Content;
            newDTO.Hyperlink = returnObj.Hyperlink;
            SetUserBaseMetaData(returnObj, existingAppPermissions);

            // A null UserIDs becomes an empty list, and duplicate ids collapse to one.
            var newUserNotificationIDs = newNotification.UserIDs.IsNull() ? new List<Guid>() : newNotification.UserIDs.Distinct().ToList();
            try
            {
                // Deduplication key: the same item, type, trigger, generated content and
                // hyperlink. A repeat event for the same item with an identical message reuses the
                // stored row instead of inserting another.
                var existing = await context.Notifications.Include(notification => notification.UserNotifications)
                    .FirstOrDefaultAsync(notification => notification.ItemId == newNotification.ItemID
                                                         && notification.NotificationType == (int) newNotification.NotificationType
                                                         && notification.TriggerCondition == (int) newNotification.NotificationTriggerCondition
                                                         && notification.Content == newDTO.Content
                                                         && notification.Hyperlink == newDTO.Hyperlink);
                /* start notification doesn't exist */
                if (existing.IsNull())
                {
                    await context.Notifications.AddAsync(newDTO);
                    await context.SaveChangesAsync();
                }
                else
                {
                    // New recipient rows must point at the stored notification, so its id replaces
                    // the freshly generated one.
                    newDTO.Id = existing.Id;
                    var existingUserNotificationIDs = existing.UserNotifications.Select(x => x.UserId).ToList();
                    // Keeps only requested users not yet linked. For example, requested {A, B}
                    // against existing {B} leaves {A}.
                    newUserNotificationIDs = newUserNotificationIDs.Where(newwUserNotificationID => existingUserNotificationIDs.All(existingUserNotificationID => !existingUserNotificationID.Equals(newwUserNotificationID))).ToList();
                    // Every requested user already has a row, so the method commits and returns at
                    // once, skipping the audit log.
                    if (newUserNotificationIDs.Count.IsZero())
                    {
                        await transaction.CommitAsync();
                        return returnObj;
                    }
                }

                // An empty list here can only happen for a newly inserted notification with no
                // requested users, because the reuse path above returned early. Such notifications
                // go to everyone.
                if (!newUserNotificationIDs.Count.IsZero())
                {
                    var newUserNotifications = new List<DTOModels.UserNotification>();
                    newUserNotificationIDs.ForEach(userID =>
                    {
                        // Enumerable.First throws InvalidOperationException when a requested user
                        // has no permission row, which aborts and rolls back the whole create.
                        var familiarUser = existingAppPermissions.First(applicationPermission => applicationPermission.UserId.Equals(userID));
                        var newUserNotification = new DTOModels.UserNotification
                        {
                            NotificationId = newDTO.Id,
                            UserId = userID,
                            Email = familiarUser.Email,
                            DisplayName = familiarUser.DisplayName
                        };
                        newUserNotifications.Add(newUserNotification);
                    });
                    context.UserNotifications.AddRange(newUserNotifications);
                    await context.SaveChangesAsync();
                }
                else
                {
                    // Broadcast case: one row for every user id that has a non-deleted permission
                    // row. Distinct keeps it to one row per user.
                    var existingUsers = context.ApplicationPermissions.Where(user => !user.IsDeleted).ToList();
                    var newUserNotifications = new List<DTOModels.UserNotification>();
                    existingUsers.Select(applicationPermission => applicationPermission.UserId).Distinct().ToList().ForEach(userID =>
                    {
                        // Email and display name come from the first row for that user in the
                        // full, unfiltered list loaded earlier.
                        var familiarUser = existingAppPermissions.First(x => x.UserId.Equals(userID));
                        var newUserNotification = new DTOModels.UserNotification
                        {
                            NotificationId = newDTO.Id,
                            UserId = userID,
                            Email = familiarUser.Email,
                            DisplayName = familiarUser.DisplayName
                        };
                        newUserNotifications.Add(newUserNotification);
                    });
                    context.UserNotifications.AddRange(newUserNotifications);
                    await context.SaveChangesAsync();
                }

                await transaction.CommitAsync();
            }
            catch (Exception e)
            {
                // The exception is written to Trace, the transaction is rolled back, and the
                // original exception is rethrown. The audit log below is not reached.
                Trace.WriteLine(e);
                await transaction.RollbackAsync();
                throw;
            }
            // The audit entry records the domain object returned to the caller, not the saved DTO.
            await _auditControlChangeRepository.LogEntityChange<Notification>(AuditChangeTypeEnum.Create, returnObj);
            return returnObj;
        }

        /// <summary>
        /// Wraps a single recipient into the general overload's shape. The notification name comes
        /// from the trigger text split on '_': the first two parts are sentence-cased and joined
        /// with ": ". A trigger text with no underscore makes index [1] throw
        /// IndexOutOfRangeException.
        /// </summary>
        public async Task<Notification> CreateUserNotification(Guid userID, object item, NotificationTypeEnum type, NotificationTriggerConditionEnum trigger, object unmodifiedItem = null)
        {
            var notificationName = trigger.EnumToString()?.Split('_');
            var notification = new NewNotification
            {
                UserIDs = new List<Guid> { userID },
                ItemID = item.GetPropertyValueByName(PROPERTY_ID).ToGuid(),
                NotificationType = type,
                NotificationTriggerCondition = trigger,
                Name = notificationName![0].ToSentence(true) + ": " + notificationName[1].ToSentence(true)
            };
            return await CreateNotification(notification, item, unmodifiedItem);
        }
        /// <summary>
        /// Same as the single-user overload, but the id collection is passed on as given.
        /// Duplicates are removed in CreateNotification, and an empty collection causes a broadcast
        /// when the notification is new.
        /// </summary>
        public async Task<Notification> CreateUserNotification(IEnumerable<Guid> userIDs, object item, NotificationTypeEnum type, NotificationTriggerConditionEnum trigger, object unmodifiedItem = null)
        {
            var notificationName = trigger.EnumToString()?.Split('_');
            var notification = new NewNotification
            {
                UserIDs = userIDs,
                ItemID = item.GetPropertyValueByName(PROPERTY_ID).ToGuid(),
                NotificationType = type,
                NotificationTriggerCondition = trigger,
                Name = notificationName![0].ToSentence(true) + ": " + notificationName[1].ToSentence(true)
            };
            return await CreateNotification(notification, item, unmodifiedItem);
        }

        /// <summary>
        /// Flips the caller-specified user's dismissed flag rather than setting it, so calling
        /// twice restores the original state. The notification's last-modified fields record the
        /// signed-in user, who may differ from userId.
        /// </summary>
        public async Task ReadNotification(Guid id, Guid userId)
        {
            await using ApplicationContext context = new(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var existing = await context.Notifications.FindAsync(id);
            // NotFoundException is thrown before any change when the notification id is unknown.
            if (existing.IsNull()) throw new NotFoundException();
            var myUserID = await _identityService.GetMyUserID();
            existing.LastModifiedById = myUserID;
            existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
            // FirstAsync throws when userId has no row for this notification. The tracked change
            // to existing is saved in the same SaveChangesAsync below.
            var userNotification = await context.UserNotifications.FirstAsync(notification => notification.NotificationId.Equals(existing.Id) && notification.UserId.Equals(userId));
            userNotification.IsDismissed = !userNotification.IsDismissed;
            context.Update(userNotification);
            await context.SaveChangesAsync();
            await transaction.CommitAsync();
        }

        /// <summary>
        /// Marks every row of the user as dismissed in a single save, without a transaction.
        /// NotFoundException signals that the user has no notifications at all.
        /// </summary>
        public async Task ReadAllNotifications(Guid userId)
        {
            await using ApplicationContext context = new(_connectionStringService);
            var existingUserNotifications = await context.UserNotifications.Where(notification => notification.UserId.Equals(userId)).ToListAsync();
            if (existingUserNotifications.Count.IsZero()) throw new NotFoundException();
            existingUserNotifications.ForEach(parsedExistingUserNotification => { parsedExistingUserNotification.IsDismissed = true; });
            context.UserNotifications.UpdateRange(existingUserNotifications);
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Sets EmailSent on every unsent row for all users, not only on rows returned by an
        /// earlier GetUnsentEmailNotifications call. Rows added between the two calls are marked as
        /// sent too.
        /// </summary>
        public async Task MarkEmailsSent()
        {
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());
            var sqlRaw = "UPDATE UserNotification SET EmailSent=1 WHERE EmailSent=0;";
            var result = await connection.ExecuteAsync(sqlRaw, commandType: CommandType.Text);
        }

        /// <summary>
        /// Deletes the notification for all recipients, not just the caller. Only a user who is one
        /// of its recipients may do so.
        /// </summary>
        public async Task DeleteNotification(Guid id)
        {
            await using ApplicationContext context = new(_connectionStringService);
            var currentUserID = await _identityService.GetMyUserID();
            var existing = await context.Notifications.FindAsync(id);
            var existingUnmodified = _mapper.Map<DTOModels.Notification>(existing);
            if (existing.IsNull()) throw new NotFoundException();

            // Acts as the permission check: a caller without their own row gets NotFoundException
            // and nothing is removed.
            var existingCurrentUserNotification = await context.UserNotifications.Where(notification => notification.UserId.Equals(currentUserID) && notification.NotificationId == id).ToListAsync();
            if (existingCurrentUserNotification.Count.IsZero()) throw new NotFoundException();
            // All recipients' rows are removed explicitly before the parent notification, and both
            // removals are saved in one SaveChangesAsync.
            var existingUserNotifications = await context.UserNotifications.Where(x => x.NotificationId == id).ToListAsync();
            context.UserNotifications.RemoveRange(existingUserNotifications);
            context.Notifications.Remove(existing);
            await context.SaveChangesAsync();
            // The mapped copy taken before removal serves as the unmodified state for the audit
            // entry.
            await _auditControlChangeRepository.LogEntityChange<DTOModels.Notification>(AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        /// <summary>
        /// Purges notifications created at or before a cutoff of now minus olderThanDays. For
        /// example, 30 removes anything created 30 or more days ago in UTC. No recipient or
        /// permission check applies.
        /// </summary>
        public async Task DeleteNotifications(int olderThanDays)
        {
            await using ApplicationContext context = new(_connectionStringService);
            var ageDate = DateTime.UtcNow.AddDays(olderThanDays * -1);
            // The matching rows are loaded into memory and then removed in one SaveChangesAsync;
            // nothing is saved when none match.
            var notificationsToDelete = context.Notifications.Where(x => x.CreatedDate <= ageDate).ToList();
            if (notificationsToDelete?.Any() == true)
            {
                context.Notifications.RemoveRange(notificationsToDelete);
                await context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Returns one notification with creator and modifier display names resolved, plus every
        /// recipient row. NotFoundException is thrown for an unknown id.
        /// </summary>
        public async Task<Notification> GetNotification(Guid id)
        {
            await using ApplicationContext context = new(_connectionStringService);
            var dto = await context.Notifications.FindAsync(id);
            if (dto.IsNull()) throw new NotFoundException();
            var existingAppPermissions = context.ApplicationPermissions.ToList();
            var returnObj = _mapper.Map<Notification>(dto);
            SetUserBaseMetaData(returnObj, existingAppPermissions);
            returnObj.UserNotifications = _mapper.Map<List<UserNotification>>(await context.UserNotifications.Where(notification => notification.NotificationId.Equals(id)).ToListAsync());
            return returnObj;
        }

        /// <summary>
        /// Overwrites Name, Content and NotificationType, leaving Hyperlink and TriggerCondition as
        /// they were. It marks every existing recipient as not dismissed, adds rows for new
        /// recipients, and never removes recipients missing from UserIDs.
        /// </summary>
        public async Task UpdateNotification(UpdateNotification updateNotification)
        {
            try
            {
                await using ApplicationContext context = new(_connectionStringService);
                await using var transaction = await context.Database.BeginTransactionAsync();
                var existing = await context.Notifications.Include(notification => notification.UserNotifications).FirstOrDefaultAsync(notification => notification.Id == updateNotification.ID);
                // A copy of the row is taken before any field changes, for the audit entry's
                // before state.
                var existingUnmodified = _mapper.Map<DTOModels.Notification>(existing);
                var existingAppPermissions = context.ApplicationPermissions.ToList();
                existing.Name = updateNotification.Name;
                existing.Content = updateNotification.Content;
                existing.NotificationType = (int) updateNotification.NotificationType;
                var myUserID = await _identityService.GetMyUserID();
                existing.LastModifiedById = myUserID;
                existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                context.Notifications.Update(existing);

                var newUserNotificationIDs = updateNotification.UserIDs.IsNull() ? new List<Guid>() : updateNotification.UserIDs.Distinct().ToList();
                var existingUserNotification = existing.UserNotifications.Where(x => x.NotificationId.Equals(updateNotification.ID)).ToList();
                // Resetting IsDismissed makes the updated notification show as unread again for
                // everyone already linked.
                existingUserNotification.ForEach(userNotification => { userNotification.IsDismissed = false; });
                context.UserNotifications.UpdateRange(existingUserNotification);
                await context.SaveChangesAsync();

                var existingUserNotificationIDs = existingUserNotification.Select(x => x.UserId).ToList();
                // Keeps only requested users who are not yet linked. For example, requested {A, B}
                // against existing {A} adds a row for B only.
                newUserNotificationIDs = newUserNotificationIDs.Where(newwUserNotificationID => existingUserNotificationIDs.All(existingUserNotificationID => !existingUserNotificationID.Equals(newwUserNotificationID))).ToList();
                if (!newUserNotificationIDs.Count.IsZero())
                {
                    var newUserNotifications = new List<DTOModels.UserNotification>();
                    newUserNotificationIDs.ForEach(userID =>
                    {
                        // ensure notification user is in the application permissions list
                        var familiarUser = existingAppPermissions.First(x => x.UserId.Equals(userID));
                        var newUserNotification = new DTOModels.UserNotification
                        {
                            NotificationId = updateNotification.ID,
                            UserId = userID,
                            Email = familiarUser.Email,
                            DisplayName = familiarUser.DisplayName
                        };
                        newUserNotifications.Add(newUserNotification);
                    });
                    await context.UserNotifications.AddRangeAsync(newUserNotifications);
                    await context.SaveChangesAsync();
                }
                await transaction.CommitAsync();
                // Logged only after commit. The catch below traces and rethrows without an
                // explicit rollback, leaving the uncommitted transaction to be disposed.
                await _auditControlChangeRepository.LogEntityChange<DTOModels.Notification>(AuditChangeTypeEnum.Update, existing, existingUnmodified);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                throw;
            }

        }

        /// <summary>
        /// Collects notifications that still have recipients without a sent email, trimmed to just
        /// those recipients. MarkEmailsSent is the matching call that flags them afterwards.
        /// </summary>
        public async Task<List<Notification>> GetUnsentEmailNotifications()
        {
            await using ApplicationContext context = new(_connectionStringService);
            var payload = await context.Notifications.Include(notification => notification.UserNotifications).Where(x => x.UserNotifications.Any(userNotification => !userNotification.EmailSent)).ToListAsync();
            payload.ForEach(notification =>
            {
                notification.UserNotifications = notification.UserNotifications.Where(userNotification => !userNotification.EmailSent).ToList();
                // Each kept row's Notification reference is cleared, so the rows no longer point
                // back at their parent when they are mapped.
                notification.UserNotifications.ToList().ForEach(userNotification => { userNotification.Notification = null; });
            });
            var mappedPayload = new List<Notification>();
            payload.ForEach(notification =>
            {
                var mappedNotification = _mapper.Map<Notification>(notification);
                // Recipient rows are mapped separately and assigned explicitly, so each result
                // carries only the unsent rows kept above.
                mappedNotification.UserNotifications = _mapper.Map<IEnumerable<UserNotification>>(notification.UserNotifications).ToList();
                mappedPayload.Add(mappedNotification);
            });
            return mappedPayload;
        }

        /// <summary>
        /// Lists one user's notifications, newest first, with optional read-state and type filters.
        /// For example, GetBy Read with a specific type produces " WHERE u.IsDismissed=1 AND
        /// n.NotificationType=&lt;type as int&gt;". Only integer values from the enums are placed
        /// into the SQL text; the user id is sent as a parameter.
        /// </summary>
        public async Task<IEnumerable<Notification>> GetAllNotifications(GetAllNotifications request)
        {
            var filter = string.Empty;
            if (request.GetBy != NotificationGetBy.All)
                filter = $" WHERE u.IsDismissed={(request.GetBy == NotificationGetBy.Read ? 1 : 0)}";
            if (request.Type != NotificationTypeEnum.All)
                filter += string.IsNullOrEmpty(filter) ? $" WHERE n.NotificationType={(int) request.Type}" : $" AND n.NotificationType={(int) request.Type}";

            try
            {
                await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());
                // Column aliases match the domain Notification's property names, so Dapper can map
                // by name. TriggerCondition becomes NotificationTriggerCondition, CreatedDate
                // becomes StartDate and IsDismissed becomes HasBeenRead.
                var sqlRaw = $@"
                  SELECT n.ID
	                  ,n.ItemID
                      ,n.Name
                      ,n.Content
                      ,n.Hyperlink
                      ,n.NotificationType
                      ,n.TriggerCondition AS NotificationTriggerCondition
                      ,n.CreatedDate AS StartDate
	                  ,u.IsDismissed AS HasBeenRead
                  FROM Notification n
                  JOIN UserNotification u ON u.NotificationID = n.ID AND u.UserID = @userId
                  {filter}
                  ORDER BY n.CreatedDate DESC
                 ";
                var userNotifications = await connection.QueryAsync<Notification>(sqlRaw, new {userId = request.UserID}, commandType: CommandType.Text);
                foreach (var userNotification in userNotifications)
                    userNotification.Name = userNotification.Name.ToSentence(true);
                return userNotifications;
            }
            catch (Exception)
            {
                // Any failure, including a connection or SQL error, is swallowed and returned as
                // an empty list, so callers cannot tell an error from having no notifications.
                return new List<Notification>();
            }
        }
    }
}
