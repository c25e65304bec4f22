-- ISQM database schema (T-SQL). Embedded in the Site as GT.ISQM.Site.Resources.GT.ISQM.Database.dacpac and deployed
-- by Startup through DacServices when the ApplicationPermission table is missing.

CREATE TABLE [dbo].[EvaluationPeriod] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Description] nvarchar(200) NULL,
    [StartDate] datetime2 NOT NULL,
    [EndDate] datetime2 NOT NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL,
    [IsFrozen] bit NOT NULL,
    [Evaluated] bit NOT NULL,
    [HasRolledForward] bit NOT NULL
);

CREATE TABLE [dbo].[Component] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [EvaluationPeriodId] uniqueidentifier NOT NULL,
    [Number] int NOT NULL,
    [Name] nvarchar(200) NULL,
    [Description] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[Process] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [EvaluationPeriodId] uniqueidentifier NOT NULL,
    [Name] nvarchar(200) NULL,
    [Identifier] nvarchar(50) NULL,
    [Description] nvarchar(max) NULL,
    [Narrative] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[Objective] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [EvaluationPeriodId] uniqueidentifier NOT NULL,
    [Name] nvarchar(200) NULL,
    [Identifier] nvarchar(50) NULL,
    [Description] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL,
    [Version] nvarchar(max) NULL,
    [Category] nvarchar(max) NULL,
    [OptimisticLockField] int NOT NULL
);

CREATE TABLE [dbo].[Requirement] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [EvaluationPeriodId] uniqueidentifier NOT NULL,
    [Name] nvarchar(200) NULL,
    [Identifier] nvarchar(50) NULL,
    [Description] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[Risk] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [EvaluationPeriodId] uniqueidentifier NOT NULL,
    [RiskLevelId] uniqueidentifier NOT NULL,
    [ResidualRiskLevelId] uniqueidentifier NULL,
    [PossibilityOfOccurrenceId] uniqueidentifier NULL,
    [SignificanceOfEffectId] uniqueidentifier NULL,
    [Name] nvarchar(200) NULL,
    [Identifier] nvarchar(50) NULL,
    [Description] nvarchar(max) NULL,
    [PossibilityOfOccurrence] int NOT NULL,
    [SignificanceOfEffect] int NOT NULL,
    [AssessmentRationale] nvarchar(max) NULL,
    [IdentificationDate] datetime2 NOT NULL,
    [IdentificationReason] nvarchar(max) NULL,
    [DeactivationDate] datetime2 NULL,
    [DeactivationReason] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL,
    [Status] int NOT NULL,
    [AssertionLink] uniqueidentifier NULL,
    [Nature] nvarchar(max) NULL,
    [IsSignificantRisk] bit NOT NULL
);

CREATE TABLE [dbo].[Response] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [EvaluationPeriodId] uniqueidentifier NOT NULL,
    [Name] nvarchar(200) NULL,
    [Identifier] nvarchar(50) NULL,
    [Description] nvarchar(max) NULL,
    [ResponseType] int NOT NULL,
    [ResponseDetails] nvarchar(max) NULL,
    [ExternalDocumentReference] nvarchar(max) NULL,
    [IsSpecificResponse] bit NOT NULL,
    [ImplementationDate] datetime2 NOT NULL,
    [ImplementationReason] nvarchar(max) NULL,
    [DeactivationDate] datetime2 NULL,
    [DeactivationReason] nvarchar(max) NULL,
    [InformationProducedBySystem] nvarchar(max) NULL,
    [InformationSystem] nvarchar(max) NULL,
    [Frequency] nvarchar(max) NULL,
    [AutomationType] int NULL,
    [PreventionType] int NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[Test] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [EvaluationPeriodId] uniqueidentifier NOT NULL,
    [Identifier] nvarchar(50) NULL,
    [Name] nvarchar(200) NULL,
    [Description] nvarchar(max) NULL,
    [StartDate] datetime2 NULL,
    [DueDate] datetime2 NULL,
    [CompletedDate] datetime2 NULL,
    [ClosedDate] datetime2 NULL,
    [SelfMonitored] bit NOT NULL,
    [Status] int NOT NULL,
    [DesignEffectiveness] bit NULL,
    [OperatingEffectiveness] bit NULL,
    [Conclusion] bit NULL,
    [AdditionalInformation] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[Finding] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [EvaluationPeriodId] uniqueidentifier NOT NULL,
    [Identifier] nvarchar(50) NULL,
    [Name] nvarchar(200) NULL,
    [Description] nvarchar(max) NULL,
    [Status] int NOT NULL,
    [Nature] int NULL,
    [Evaluation] int NOT NULL,
    [RemediateFinding] bit NULL,
    [Magnitude] nvarchar(max) NULL,
    [OtherFactors] nvarchar(max) NULL,
    [CompensatingResponses] nvarchar(max) NULL,
    [OtherInformation] nvarchar(max) NULL,
    [DeficiencyType] int NULL,
    [PrimaryFactors] nvarchar(max) NULL,
    [SecondaryFactors] nvarchar(max) NULL,
    [RelevantInformation] nvarchar(max) NULL,
    [DiscreteObservations] nvarchar(max) NULL,
    [RemediationDescription] nvarchar(max) NULL,
    [RemediationOwner] nvarchar(max) NULL,
    [RemediationPlanExecuted] bit NULL,
    [RemediationPlanChanges] nvarchar(max) NULL,
    [RemediationTestDesignEffectiveness] bit NULL,
    [RemediationTestOperatingEffectiveness] bit NULL,
    [RemediationTestAdditionalInformation] nvarchar(max) NULL,
    [RemediationFailureComments] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[Evaluation] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Name] nvarchar(200) NULL,
    [EvaluationPeriodId] uniqueidentifier NOT NULL,
    [AsAtDate] datetime2 NOT NULL,
    [ComponentsEvaluated] bit NOT NULL,
    [ComponentsEvaluatedDate] datetime2 NULL,
    [OperationalEvaluated] bit NOT NULL,
    [OperationalEvaluatedDate] datetime2 NULL,
    [SOQMEvaluated] bit NOT NULL,
    [SOQMEvaluatedDate] datetime2 NULL,
    [OperationalConclusion] int NULL,
    [OperationalExceptions] nvarchar(max) NULL,
    [SOQMConclusion] int NULL,
    [SOQMExceptions] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[EvaluationComponent] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [EvaluationId] uniqueidentifier NOT NULL,
    [ComponentId] uniqueidentifier NOT NULL,
    [ComponentName] nvarchar(200) NULL,
    [ComponentEvaluated] bit NOT NULL,
    [UserId] uniqueidentifier NULL,
    [QualityObjectivesConclusion] int NULL,
    [ObjectivesExceptions] nvarchar(max) NULL,
    [RisksConclusion] int NULL,
    [RisksExceptions] nvarchar(max) NULL,
    [ResponsesConclusion] int NULL,
    [ResponsesExceptions] nvarchar(max) NULL,
    [TestsConclusion] int NULL,
    [TestsExceptions] nvarchar(max) NULL,
    [DeficienciesConclusion] int NULL,
    [ComponentConclusion] int NULL,
    [ConclusionExceptions] nvarchar(max) NULL,
    [HasIncompleteDeficiencies] bit NOT NULL,
    [HasCompletedDeficiencies] bit NOT NULL,
    [HasFindings] bit NOT NULL,
    [NoFindingsOrDeficiencies] bit NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL
);

CREATE TABLE [dbo].[Evaluator] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [UserId] uniqueidentifier NOT NULL,
    [UserDisplayName] nvarchar(256) NULL,
    [EvaluationId] uniqueidentifier NOT NULL,
    [ComponentId] uniqueidentifier NULL,
    [IsPrimary] bit NOT NULL,
    [Approved] bit NOT NULL,
    [ApprovalDate] datetime2 NULL,
    [EvaluationType] int NOT NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL
);

CREATE TABLE [dbo].[ComponentOwner] ([ComponentId] uniqueidentifier NOT NULL, [UserId] uniqueidentifier NOT NULL, [IsPrimary] bit NOT NULL, PRIMARY KEY ([ComponentId], [UserId]));
CREATE TABLE [dbo].[ProcessOwner] ([ProcessId] uniqueidentifier NOT NULL, [UserId] uniqueidentifier NOT NULL, [IsPrimary] bit NOT NULL, PRIMARY KEY ([ProcessId], [UserId]));
CREATE TABLE [dbo].[ObjectiveOwner] ([ObjectiveId] uniqueidentifier NOT NULL, [UserId] uniqueidentifier NOT NULL, [IsPrimary] bit NOT NULL, PRIMARY KEY ([ObjectiveId], [UserId]));
CREATE TABLE [dbo].[RequirementOwner] ([RequirementId] uniqueidentifier NOT NULL, [UserId] uniqueidentifier NOT NULL, [IsPrimary] bit NOT NULL, PRIMARY KEY ([RequirementId], [UserId]));
CREATE TABLE [dbo].[RiskOwner] ([RiskId] uniqueidentifier NOT NULL, [UserId] uniqueidentifier NOT NULL, [IsPrimary] bit NOT NULL, PRIMARY KEY ([RiskId], [UserId]));
CREATE TABLE [dbo].[ResponseOwner] ([ResponseId] uniqueidentifier NOT NULL, [UserId] uniqueidentifier NOT NULL, [IsPrimary] bit NOT NULL, PRIMARY KEY ([ResponseId], [UserId]));
CREATE TABLE [dbo].[FindingOwner] ([FindingId] uniqueidentifier NOT NULL, [UserId] uniqueidentifier NOT NULL, PRIMARY KEY ([FindingId], [UserId]));
CREATE TABLE [dbo].[TestReviewer] ([TestId] uniqueidentifier NOT NULL, [UserId] uniqueidentifier NOT NULL, [Approved] bit NULL, [ApprovedDate] datetime2 NULL, PRIMARY KEY ([TestId], [UserId]));
CREATE TABLE [dbo].[TestTester] ([TestId] uniqueidentifier NOT NULL, [UserId] uniqueidentifier NOT NULL, [Approved] bit NULL, [ApprovedDate] datetime2 NULL, PRIMARY KEY ([TestId], [UserId]));
CREATE TABLE [dbo].[ObjectiveStandard] ([ObjectiveId] uniqueidentifier NOT NULL, [StandardId] uniqueidentifier NOT NULL, PRIMARY KEY ([ObjectiveId], [StandardId]));
CREATE TABLE [dbo].[Citation] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [StandardId] uniqueidentifier NOT NULL, [Name] nvarchar(200) NULL);
CREATE TABLE [dbo].[ObjectiveCitation] ([ObjectiveId] uniqueidentifier NOT NULL, [CitationId] uniqueidentifier NOT NULL, PRIMARY KEY ([ObjectiveId], [CitationId]),
    CONSTRAINT [FK_ObjectiveCitation_Citation] FOREIGN KEY ([CitationId]) REFERENCES [dbo].[Citation] ([Id]) ON DELETE CASCADE);
CREATE TABLE [dbo].[RequirementStandard] ([RequirementId] uniqueidentifier NOT NULL, [StandardId] uniqueidentifier NOT NULL, PRIMARY KEY ([RequirementId], [StandardId]));
CREATE TABLE [dbo].[RequirementCitation] ([RequirementId] uniqueidentifier NOT NULL, [CitationId] uniqueidentifier NOT NULL, PRIMARY KEY ([RequirementId], [CitationId]),
    CONSTRAINT [FK_RequirementCitation_Citation] FOREIGN KEY ([CitationId]) REFERENCES [dbo].[Citation] ([Id]) ON DELETE CASCADE);


CREATE TABLE [dbo].[FindingReviewer] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [FindingId] uniqueidentifier NOT NULL,
    [EvaluationPeriodId] uniqueidentifier NOT NULL,
    [UserId] uniqueidentifier NOT NULL,
    [DisplayName] nvarchar(256) NULL,
    [Approved] bit NOT NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[ItemRelationship] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [SourceId] uniqueidentifier NOT NULL,
    [SourceType] nvarchar(50) NULL,
    [TargetId] uniqueidentifier NOT NULL,
    [TargetType] nvarchar(50) NULL,
    [RelationshipType] nvarchar(50) NULL,
    [Ordinal] tinyint NULL,
    [RelationshipDescription] uniqueidentifier NULL
);
CREATE TABLE [dbo].[RelationshipType] ([Id] nvarchar(50) NOT NULL PRIMARY KEY, [Description] nvarchar(200) NULL);
CREATE TABLE [dbo].[RelationshipDescription] ([ID] uniqueidentifier NOT NULL PRIMARY KEY, [Description] nvarchar(200) NULL);
CREATE INDEX [IX_ItemRelationship_SourceId] ON [dbo].[ItemRelationship] ([SourceId]);
CREATE INDEX [IX_ItemRelationship_TargetId] ON [dbo].[ItemRelationship] ([TargetId]);

CREATE TABLE [dbo].[Standard] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Name] nvarchar(200) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[RiskLevel] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Name] nvarchar(200) NULL,
    [Type] int NOT NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[PossibilityOfOccurrence] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Name] nvarchar(200) NULL,
    [Type] int NOT NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[SignificanceOfEffect] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Name] nvarchar(200) NULL,
    [Type] int NOT NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[ComplexRiskLevelMap] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [PossibilityOfOccurrenceId] uniqueidentifier NOT NULL,
    [SignificanceOfEffectId] uniqueidentifier NOT NULL,
    [RiskLevelId] uniqueidentifier NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[Role] ([Id] int NOT NULL PRIMARY KEY, [RoleName] nvarchar(100) NULL);

CREATE TABLE [dbo].[ApplicationPermission] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [UserId] uniqueidentifier NOT NULL,
    [RoleId] int NOT NULL,
    [DisplayName] nvarchar(256) NULL,
    [Email] nvarchar(256) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL,
    [IsDeleted] bit NOT NULL,
    [LastLoginDate] datetime2 NULL
);

CREATE TABLE [dbo].[ApplicationSetting] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [UseComplexRisks] bit NOT NULL,
    [AppUrl] nvarchar(max) NULL,
    [PrimaryColor] nvarchar(max) NULL,
    [BrandingImageDataUrl] nvarchar(max) NULL,
    [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL
);

CREATE TABLE [dbo].[License] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [LicenseKey] uniqueidentifier NOT NULL);

CREATE TABLE [dbo].[ProcessFile] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY, [ProcessId] uniqueidentifier NOT NULL,
    [Name] nvarchar(200) NULL, [ContentType] nvarchar(200) NULL, [Extension] nvarchar(50) NULL, [DataUrl] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[TestFile] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY, [TestId] uniqueidentifier NOT NULL,
    [Name] nvarchar(200) NULL, [FileType] nvarchar(200) NULL, [Extension] nvarchar(50) NULL, [DataUrl] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[RemediationFile] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY, [FindingId] uniqueidentifier NOT NULL,
    [Name] nvarchar(200) NULL, [FileType] nvarchar(200) NULL, [Extension] nvarchar(50) NULL, [DataUrl] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[RemediationTestFile] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY, [FindingId] uniqueidentifier NOT NULL,
    [Name] nvarchar(200) NULL, [ContentType] nvarchar(200) NULL, [Extension] nvarchar(50) NULL, [DataUrl] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[ImportFile] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY, [EvaluationPeriodId] uniqueidentifier NOT NULL,
    [Name] nvarchar(200) NULL, [Description] nvarchar(max) NULL, [FileType] nvarchar(200) NULL, [Extension] nvarchar(50) NULL, [DataUrl] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [IsDeleted] bit NOT NULL
);

CREATE TABLE [dbo].[ImportError] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Ordinal] int NOT NULL,
    [FileName] nvarchar(200) NULL,
    [ErrorDescription] nvarchar(max) NULL,
    [CreatedById] uniqueidentifier NOT NULL,
    [CreatedByName] nvarchar(256) NULL,
    [CreatedDate] datetime2 NULL
);

CREATE TABLE [dbo].[Comment] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [State] tinyint NOT NULL,
    [ResolvedOn] datetime2 NULL,
    [ResolvedBy] uniqueidentifier NULL,
    [Content] nvarchar(max) NULL,
    [ObjectId] uniqueidentifier NOT NULL,
    [Category] tinyint NULL,
    [UserId] uniqueidentifier NOT NULL,
    [PostedOn] datetime2 NOT NULL
);

CREATE TABLE [dbo].[Reply] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [ParentCommentId] uniqueidentifier NOT NULL,
    [ObjectId] uniqueidentifier NOT NULL,
    [Content] nvarchar(max) NULL,
    [UserId] uniqueidentifier NOT NULL,
    [PostedOn] datetime2 NOT NULL
);

CREATE TABLE [dbo].[AtMention] ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [ParentId] uniqueidentifier NOT NULL, [AtMention] uniqueidentifier NOT NULL);

CREATE TABLE [dbo].[Notification] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [ItemId] uniqueidentifier NULL,
    [Name] nvarchar(200) NULL,
    [Content] nvarchar(max) NULL,
    [Hyperlink] nvarchar(max) NULL,
    [NotificationType] int NULL,
    [TriggerCondition] int NULL,
    [CreatedById] uniqueidentifier NULL, [CreatedDate] datetime2 NULL, [LastModifiedById] uniqueidentifier NULL, [LastModifiedDate] datetime2 NULL
);

CREATE TABLE [dbo].[UserNotification] (
    [NotificationId] uniqueidentifier NOT NULL,
    [UserId] uniqueidentifier NOT NULL,
    [DisplayName] nvarchar(256) NULL,
    [Email] nvarchar(256) NULL,
    [IsDismissed] bit NOT NULL,
    [EmailSent] bit NOT NULL,
    PRIMARY KEY ([NotificationId], [UserId]),
    CONSTRAINT [FK_UserNotification_Notification] FOREIGN KEY ([NotificationId]) REFERENCES [dbo].[Notification] ([Id]) ON DELETE CASCADE
);

CREATE TABLE [dbo].[ChangeLog] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [EntityKey] uniqueidentifier NOT NULL,
    [CurrentValue] nvarchar(max) NULL,
    [ChangeType] nvarchar(50) NULL,
    [EntityType] nvarchar(200) NULL,
    [PreviousValue] nvarchar(max) NULL,
    [LoggedBy] nvarchar(256) NULL,
    [LoggedById] uniqueidentifier NULL,
    [LoggedDate] datetime2 NULL
);

CREATE TABLE [dbo].[DataProtectionKeys] ([Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [FriendlyName] nvarchar(max) NULL, [Xml] nvarchar(max) NULL);
GO

-- Every item with its type name (the names CommentObjectCategory gives: a process is a ComponentActivity).
CREATE VIEW [dbo].[ReadItems] AS
    SELECT [Id], [EvaluationPeriodId], [Name], CAST([Number] AS nvarchar(50)) AS [Identifier], [Description], 'Component' AS [ItemType] FROM [dbo].[Component] WHERE [IsDeleted] = 0
    UNION ALL SELECT [Id], [EvaluationPeriodId], [Name], [Identifier], [Description], 'ComponentActivity' FROM [dbo].[Process] WHERE [IsDeleted] = 0
    UNION ALL SELECT [Id], [EvaluationPeriodId], [Name], [Identifier], [Description], 'Objective' FROM [dbo].[Objective] WHERE [IsDeleted] = 0
    UNION ALL SELECT [Id], [EvaluationPeriodId], [Name], [Identifier], [Description], 'Requirement' FROM [dbo].[Requirement] WHERE [IsDeleted] = 0
    UNION ALL SELECT [Id], [EvaluationPeriodId], [Name], [Identifier], [Description], 'Risk' FROM [dbo].[Risk] WHERE [IsDeleted] = 0
    UNION ALL SELECT [Id], [EvaluationPeriodId], [Name], [Identifier], [Description], 'Response' FROM [dbo].[Response] WHERE [IsDeleted] = 0
    UNION ALL SELECT [Id], [EvaluationPeriodId], [Name], [Identifier], [Description], 'Test' FROM [dbo].[Test] WHERE [IsDeleted] = 0
    UNION ALL SELECT [Id], [EvaluationPeriodId], [Name], [Identifier], [Description], 'Finding' FROM [dbo].[Finding] WHERE [IsDeleted] = 0;
GO

-- Parent/child pairs: 'Parent' relationships keep their direction, 'Related' ones are read from the dependent item.
CREATE VIEW [dbo].[ReadItemRelationship] AS
    SELECT ir.[SourceId] AS [ParentId], p.[Name] AS [ParentName], p.[Identifier] AS [ParentIdentifier], p.[Description] AS [ParentDescription], ir.[SourceType] AS [ParentType],
           ir.[TargetId] AS [ChildId], c.[Name] AS [ChildName], c.[Identifier] AS [ChildIdentifier], c.[Description] AS [ChildDescription], ir.[TargetType] AS [ChildType],
           CAST(COALESCE(ir.[Ordinal], 0) AS int) AS [Ordinal], c.[EvaluationPeriodId]
    FROM [dbo].[ItemRelationship] ir JOIN [dbo].[ReadItems] p ON p.[Id] = ir.[SourceId] JOIN [dbo].[ReadItems] c ON c.[Id] = ir.[TargetId]
    WHERE ir.[RelationshipType] = 'Parent'
    UNION ALL
    SELECT ir.[TargetId], p.[Name], p.[Identifier], p.[Description], ir.[TargetType],
           ir.[SourceId], c.[Name], c.[Identifier], c.[Description], ir.[SourceType],
           CAST(COALESCE(ir.[Ordinal], 0) AS int), c.[EvaluationPeriodId]
    FROM [dbo].[ItemRelationship] ir JOIN [dbo].[ReadItems] p ON p.[Id] = ir.[TargetId] JOIN [dbo].[ReadItems] c ON c.[Id] = ir.[SourceId]
    WHERE ir.[RelationshipType] = 'Related';
GO

-- The items of each evaluation period, as CommentRepository.GetCommentCounts reads them.
CREATE VIEW [dbo].[EngagementHierarchy] AS
    SELECT [EvaluationPeriodId] AS [EngagementID], [Id] AS [ChildID] FROM [dbo].[ReadItems];
GO

-- Lookup rows the code expects.
INSERT INTO [dbo].[ApplicationSetting] ([Id], [UseComplexRisks], [AppUrl]) VALUES ('00000000-0000-0000-0000-000000000001', 0, N'https://127.0.0.1:5001');

INSERT INTO [dbo].[Role] ([Id], [RoleName]) VALUES (-1, N'ApplicationAdministrator'), (0, N'SystemAdministrator'), (1, N'Editor'), (2, N'ItemOwner'), (3, N'Reader'), (4, N'ReportReader'), (117, N'Deleted');

INSERT INTO [dbo].[RelationshipType] ([Id], [Description]) VALUES (N'Parent', N'Parent'), (N'Related', N'Related');

INSERT INTO [dbo].[RiskLevel] ([Id], [Name], [Type], [IsDeleted]) VALUES
    ('00000000-0000-0000-0001-000000000001', N'Low', -1, 0),
    ('00000000-0000-0000-0001-000000000002', N'Moderate', 0, 0),
    ('00000000-0000-0000-0001-000000000003', N'High', 1, 0);

INSERT INTO [dbo].[PossibilityOfOccurrence] ([Id], [Name], [Type], [IsDeleted]) VALUES
    ('00000000-0000-0000-0002-000000000001', N'Remote', 0, 0),
    ('00000000-0000-0000-0002-000000000002', N'Possible', 1, 0),
    ('00000000-0000-0000-0002-000000000003', N'Likely', 2, 0);

INSERT INTO [dbo].[SignificanceOfEffect] ([Id], [Name], [Type], [IsDeleted]) VALUES
    ('00000000-0000-0000-0003-000000000001', N'Minor', 0, 0),
    ('00000000-0000-0000-0003-000000000002', N'Moderate', 1, 0),
    ('00000000-0000-0000-0003-000000000003', N'Major', 2, 0);

-- The complex risk grid: possibility type + significance type 0-1 Low, 2 Moderate, 3-4 High.
INSERT INTO [dbo].[ComplexRiskLevelMap] ([Id], [PossibilityOfOccurrenceId], [SignificanceOfEffectId], [RiskLevelId], [IsDeleted]) VALUES
    ('00000000-0000-0000-0004-000000000011', '00000000-0000-0000-0002-000000000001', '00000000-0000-0000-0003-000000000001', '00000000-0000-0000-0001-000000000001', 0),
    ('00000000-0000-0000-0004-000000000012', '00000000-0000-0000-0002-000000000001', '00000000-0000-0000-0003-000000000002', '00000000-0000-0000-0001-000000000001', 0),
    ('00000000-0000-0000-0004-000000000013', '00000000-0000-0000-0002-000000000001', '00000000-0000-0000-0003-000000000003', '00000000-0000-0000-0001-000000000002', 0),
    ('00000000-0000-0000-0004-000000000021', '00000000-0000-0000-0002-000000000002', '00000000-0000-0000-0003-000000000001', '00000000-0000-0000-0001-000000000001', 0),
    ('00000000-0000-0000-0004-000000000022', '00000000-0000-0000-0002-000000000002', '00000000-0000-0000-0003-000000000002', '00000000-0000-0000-0001-000000000002', 0),
    ('00000000-0000-0000-0004-000000000023', '00000000-0000-0000-0002-000000000002', '00000000-0000-0000-0003-000000000003', '00000000-0000-0000-0001-000000000003', 0),
    ('00000000-0000-0000-0004-000000000031', '00000000-0000-0000-0002-000000000003', '00000000-0000-0000-0003-000000000001', '00000000-0000-0000-0001-000000000002', 0),
    ('00000000-0000-0000-0004-000000000032', '00000000-0000-0000-0002-000000000003', '00000000-0000-0000-0003-000000000002', '00000000-0000-0000-0001-000000000003', 0),
    ('00000000-0000-0000-0004-000000000033', '00000000-0000-0000-0002-000000000003', '00000000-0000-0000-0003-000000000003', '00000000-0000-0000-0001-000000000003', 0);
