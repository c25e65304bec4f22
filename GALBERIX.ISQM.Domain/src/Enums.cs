/*
 * Shared enums for the domain. They cover change kinds, item and relationship types, statuses,
 * evaluation answers, notification types and triggers, rating scales, roles and sort keys. Most
 * members take implicit values counting from 0 in declaration order, so inserting or reordering a
 * member renumbers every member after it. A few enums set explicit values, which stay fixed
 * regardless of order.
 */
namespace GALBERIX.ISQM.Domain
{
    /// <summary>
    /// Create is 0, counting up to RollForward at 7.
    /// </summary>
    public enum AuditChangeTypeEnum
    {
        Create,
        Update,
        Delete,
        SoftDelete,
        Restore,
        Freeze,
        UnFreeze,
        RollForward
    }

    public enum AutomationTypeEnum
    {
        Manual,
        Automated,
        ManualITDependent
    }

    /// <summary>
    /// Values run from 0 to 11; the trailing comma after the last member is legal and adds nothing.
    /// </summary>
    public enum BarGraphSegmentObjectTypeEnum
    {

        RiskLevel,
        ResponseType,
        TestStatus,
        FindingEvaluation,
        FindingStatus,
        RemediationStatus,
        UserFindingStatus,
        ComponentsWithRisks,
        ComponentActivitiesWithRisks,
        PreventativeVsDetectiveResponseBarGraphData,
        CumulativeResponseBarGraphData,
        ManualVsAutomatedResponseBarGraphData,
    }

    public enum ChangeLogOrderBy
    {
        LoggedDate,
        LoggedBy,
        EntityType,
        ChangeType,
    }

    /// <summary>
    /// None is 2, not 0, so an unset answer reads as Satisfied.
    /// </summary>
    public enum ComponentEvaluatorAnswerEnum
    {
        Satisfied,
        IssuesIdentified,
        None
    }

    public enum ComponentOrderBy
    {
        Title,
        Description,
        Number
    }

    public enum EvaluationPeriodOrderBy
    {
        Description,
        StartDate,
        EndDate

    }

    public enum EvaluationTypeEnum
    {
        Component,
        Operational,
        SoQM
    }

    public enum FindingDeficiencyTypeEnum
    {
        Design,
        Operating
    }

    public enum FindingEvaluationEnum
    {
         Finding,
         Deficiency
    }

    public enum FindingNatureEnum
    {
         QualityObjective,
         QualityRisk,
         QualityResponse
    }

    /// <summary>
    /// AssessmentInProgress is 0, counting up to Completed at 6.
    /// </summary>
    public enum FindingStatusEnum
    {
        AssessmentInProgress,
        RootCauseInProgress,
        RemediationInProgress,
        NeedsFurtherRemediation,
        TestingInProgress,
        InReview,
        Completed
    }

    public enum GetFileType
    {
        Imported,
        Template,
        Instructions
    }

    public enum ImportFileOrderBy
    {
        Name,
        Description,
        CreatedDate,
        CreatedByID
    }

    public enum ItemRelationshipTypeEnum
    {
        Parent,
        Related
    }

    /// <summary>
    /// Component through Finding are 0 to 7 and match UserItemTypeFilterEnum by name and value. The
    /// Parent members follow at 8 to 12.
    /// </summary>
    public enum ItemTypeEnum
    {
        Component,
        Process,
        Objective,
        Requirement,
        Risk,
        Response,
        Test,
        Finding,
        ParentObjective,
        ParentRequirement,
        ParentRisk,
        ParentResponse,
        ParentTest
    }

    /// <summary>
    /// Default through Evaluation_InitalEvaluationComplete run 0 to 20. Evaluation_Deleted is
    /// pinned at 30 and Evaluation_Created at 22. Members after those count on from 22, so
    /// EvaluationPeriod_Created is 23 and UserRole_Updated is 29, and no member has 21.
    /// </summary>
    public enum NotificationTriggerConditionEnum
    {
        Default,
        //Item Notifications
        Item_Created,
        Item_Updated,
        Item_Deleted,
        Item_OwnerChange,
        //System Notifications
        Test_Created,
        Test_ReviewerTesterAdded,
        Test_ReviewerTesterDueDateApproaching,
        Test_ReviewerTesterDueDateToday,
        Test_ReviewerTesterDueDatePastDue,
        Finding_Created,
        Finding_ElevatedToDeficiency,
        Finding_RelationshipAdded,
        Finding_ReviewerAdded,
        Evaluation_AllComponentsEvaluated,
        Evaluation_AllOperationalEvaluated,
        Evaluation_DueDateApproaching,
        Evaluation_EvaluationPeriodEnded,
        Evaluation_EvaluationPeriodEndedOneMonthAgo,
        Evaluation_EvaluatorAdded,
        Evaluation_InitalEvaluationComplete,
        /// <summary>
        /// Inserting two or more members above this line pushes the implicit run into 22, where it
        /// would share a value with Evaluation_Created. A new member after UserRole_Updated would
        /// take 30, Evaluation_Deleted's value.
        /// </summary>
        Evaluation_Deleted = 30,
        Evaluation_Created = 22,

        EvaluationPeriod_Created,
        EvaluationPeriod_Deleted,
        EvaluationPeriod_Locked,
        EvaluationPeriod_RolledForward,

        UserRole_Created,
        UserRole_Deleted,
        UserRole_Updated,
    }

    /// <summary>
    /// All is 0, so an unset notification type reads as All.
    /// </summary>
    public enum NotificationTypeEnum
    {
        All,
        System,
        Admin,
        Component,
        Process,
        Objective,
        Risk,
        Requirement,
        Response,
        Test,
        Finding,
        Evaluation,
        EvaluationPeriod,
        UserRole
    }

    /// <summary>
    /// Default is 0 and Type1 to Type9 are 1 to 9; SignificanceOfEffectTypeEnum uses the same
    /// layout.
    /// </summary>
    public enum PossibilityOfOccurrenceTypeEnum
    {
        Default,
        Type1,
        Type2,
        Type3,
        Type4,
        Type5,
        Type6,
        Type7,
        Type8,
        Type9
    }

    public enum PreventionTypeEnum
    {
        Preventative,
        Detective
    }

    /// <summary>
    /// Ascends from NotAchieved at 0 to Achieved at 2.
    /// </summary>
    public enum ReasonableAssuranceEnum
    {
        NotAchieved,
        ConditionallyAchieved,
        Achieved
    }

    public enum ResponseTypeEnum
    {
        Policy,
        Procedure,
        Control
    }

    /// <summary>
    /// Values sit symmetric around Moderate at 0, from -4 to 4. Comparing the numbers therefore
    /// orders the levels, for example Small (-1) is below Significant (1).
    /// </summary>
    public enum RiskLevelTypeEnum
    {
        Lowest = -4,
        Lower = -3,
        VerySmall = -2,
        Small = -1,
        Moderate = 0,
        Significant = 1,
        Serious = 2,
        Extreme = 3,
        Highest = 4,
    }

    /// <summary>
    /// Values are explicit, so order does not affect them. SystemAdministrator is 0 and is what an
    /// unset Roles holds, and ApplicationAdministrator sits below it at -1.
    /// </summary>
    public enum Roles
    {
        ApplicationAdministrator = -1,
        SystemAdministrator = 0,
        Editor = 1,
        ItemOwner = 2,
        Reader = 3,
        ReportReader = 4,
        Deleted = 117,
    }

    public enum SignificanceOfEffectTypeEnum
    {
        Default,
        Type1,
        Type2,
        Type3,
        Type4,
        Type5,
        Type6,
        Type7,
        Type8,
        Type9
    }

    /// <summary>
    /// NotStarted is 0, counting up to Closed at 5.
    /// </summary>
    public enum TestStatusEnum
    {
        NotStarted,
        InProgress,
        ReadyForReview,
        Reviewed,
        Completed,
        Closed
    }
}
