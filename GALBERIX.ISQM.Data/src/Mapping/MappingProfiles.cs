/*
 * Registers AutoMapper maps between the data-layer models (the Data* aliases over DTOModels), the
 * domain models, their create and update request models, and the report, export and per-user
 * shapes. All of it happens in the profile constructor. AutoMapper reads these maps when the
 * profile is added to a mapper configuration, and callers then convert objects through IMapper.
 * Most maps match members by name alone. Explicit member rules cover renamed keys (ProcessId,
 * TestId or FindingId to ParentID, and FileType to or from ContentType), casts between stored
 * integers or bytes and enums, null-to-empty defaults, names taken from linked rows, and joined
 * name strings. The response report export expects each bar graph label to occur exactly once,
 * because Single throws on zero or several matches.
 */
using AutoMapper;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.AdminContentSearch;
using GALBERIX.ISQM.Domain.Comment;
using GALBERIX.ISQM.Domain.Comment.Read;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Domain.Report;
using GALBERIX.ISQM.Domain.UserItemManagement;
using System;
using System.Data.SqlClient;
using System.Linq;
using DataApplicationSetting = GALBERIX.ISQM.Data.DTOModels.ApplicationSetting;
using DataApplicationPermission = GALBERIX.ISQM.Data.DTOModels.ApplicationPermission;
using DataRole = GALBERIX.ISQM.Data.DTOModels.Role;
using DataRelatedItemRow = GALBERIX.ISQM.Data.DTOModels.RelatedItemRow;
using DataComment = GALBERIX.ISQM.Data.DTOModels.Comment;
using DataReply = GALBERIX.ISQM.Data.DTOModels.Reply;
using DataAtMention = GALBERIX.ISQM.Data.DTOModels.AtMention;
using DataComponent = GALBERIX.ISQM.Data.DTOModels.Component;
using DataProcess = GALBERIX.ISQM.Data.DTOModels.Process;
using DataObjective = GALBERIX.ISQM.Data.DTOModels.Objective;
using DataRequirement = GALBERIX.ISQM.Data.DTOModels.Requirement;
using DataRisk = GALBERIX.ISQM.Data.DTOModels.Risk;
using DataResponse = GALBERIX.ISQM.Data.DTOModels.Response;
using DataTest = GALBERIX.ISQM.Data.DTOModels.Test;
using DataTestReviewer = GALBERIX.ISQM.Data.DTOModels.TestReviewer;
using DataTestTester = GALBERIX.ISQM.Data.DTOModels.TestTester;
using DataFinding = GALBERIX.ISQM.Data.DTOModels.Finding;
using DataImportFile = GALBERIX.ISQM.Data.DTOModels.ImportFile;
using DataTestFile = GALBERIX.ISQM.Data.DTOModels.TestFile;
using DataRemediationFile = GALBERIX.ISQM.Data.DTOModels.RemediationFile;
using DataRemediationTestFile = GALBERIX.ISQM.Data.DTOModels.RemediationTestFile;
using DataProcessFile = GALBERIX.ISQM.Data.DTOModels.ProcessFile;
using DataFindingReviewer = GALBERIX.ISQM.Data.DTOModels.FindingReviewer;
using DataNotification = GALBERIX.ISQM.Data.DTOModels.Notification;
using DataUserNotification = GALBERIX.ISQM.Data.DTOModels.UserNotification;
using DataEvaluation = GALBERIX.ISQM.Data.DTOModels.Evaluation;
using DataEvaluationComponent = GALBERIX.ISQM.Data.DTOModels.EvaluationComponent;
using DataEvaluator = GALBERIX.ISQM.Data.DTOModels.Evaluator;
using DataEvaluationPeriod = GALBERIX.ISQM.Data.DTOModels.EvaluationPeriod;
using DataStandard = GALBERIX.ISQM.Data.DTOModels.Standard;
using DataRequirementOwner = GALBERIX.ISQM.Data.DTOModels.RequirementOwner;
using DataRequirementCitation = GALBERIX.ISQM.Data.DTOModels.RequirementCitation;
using DataRequirementStandard = GALBERIX.ISQM.Data.DTOModels.RequirementStandard;
using DataRiskLevel = GALBERIX.ISQM.Data.DTOModels.RiskLevel;
using DataPossibilityOfOccurrence = GALBERIX.ISQM.Data.DTOModels.PossibilityOfOccurrence;
using DataSignificanceOfEffect = GALBERIX.ISQM.Data.DTOModels.SignificanceOfEffect;
using DataComplexRiskLevelMap = GALBERIX.ISQM.Data.DTOModels.ComplexRiskLevelMap;
using DataCitation = GALBERIX.ISQM.Data.DTOModels.Citation;
using DataChangeLog = GALBERIX.ISQM.Data.DTOModels.ChangeLog;
using DataImportError = GALBERIX.ISQM.Data.DTOModels.ImportError;
using DataItemRelationship = GALBERIX.ISQM.Data.DTOModels.ItemRelationship;
using DomainComponent = GALBERIX.ISQM.Domain.Component;
using DomainProcess = GALBERIX.ISQM.Domain.Process;
using DomainObjective = GALBERIX.ISQM.Domain.Objective;
using DomainRequirement = GALBERIX.ISQM.Domain.Requirement;
using DomainResponse = GALBERIX.ISQM.Domain.Response;
using DomainTest = GALBERIX.ISQM.Domain.Test;
using DomainTestReviewer = GALBERIX.ISQM.Domain.TestUser;
using DomainTestTester = GALBERIX.ISQM.Domain.TestUser;
using DomainRisk = GALBERIX.ISQM.Domain.Risk;
using DomainFinding = GALBERIX.ISQM.Domain.Finding;
using DomainFindingReviewer = GALBERIX.ISQM.Domain.FindingReviewer;
using DomainStandard = GALBERIX.ISQM.Domain.Standard;
using DomainRiskLevel = GALBERIX.ISQM.Domain.RiskLevel;
using DomainPossibilityOfOccurrence = GALBERIX.ISQM.Domain.PossibilityOfOccurrence;
using DomainSignificanceOfEffect = GALBERIX.ISQM.Domain.SignificanceOfEffect;
using DomainComplexRiskLevelMap = GALBERIX.ISQM.Domain.ComplexRiskLevelMap;
using DomainCitation = GALBERIX.ISQM.Domain.Citation;
using DomainNotification = GALBERIX.ISQM.Domain.Notification;
using DomainUserNotification = GALBERIX.ISQM.Domain.UserNotification;
using DomainEvaluation = GALBERIX.ISQM.Domain.Evaluation;
using DomainEvaluationComponent = GALBERIX.ISQM.Domain.EvaluationComponent;
using DomainEvaluator = GALBERIX.ISQM.Domain.Evaluator;
using DomainEvaluationPeriod = GALBERIX.ISQM.Domain.EvaluationPeriod;
using DomainExternalFile = GALBERIX.ISQM.Domain.File.ExternalFile;
using DomainRemediationFile = GALBERIX.ISQM.Domain.File.RemediationFile;
using DomainImportFile = GALBERIX.ISQM.Domain.File.ImportFile;
using DomainTestFile = GALBERIX.ISQM.Domain.File.TestFile;
using Domain = GALBERIX.ISQM.Domain;

namespace GALBERIX.ISQM.Data.Mapping
{
    /// <summary>
    /// Holds no state of its own beyond the maps its constructor registers, so it can be added to
    /// any number of mapper configurations.
    /// </summary>
    public class MappingProfiles : Profile
    {
        /// <summary>
        /// Every CreateMap call is one-way, so a pair needed in both directions appears as two
        /// calls. Asking IMapper for a source and destination pair that is not registered here
        /// fails at run time with a missing type map error rather than falling back to copying.
        /// </summary>
        public MappingProfiles()
        {
            // A map from a type to itself lets a caller use Map(source, existing) to copy one
            // setting row's values onto another instance of the same type, member by member by
            // name. Most data models below get the same kind of self map.
            CreateMap<DataApplicationSetting, DataApplicationSetting>();
            // Null branding values become empty strings, so the domain setting never carries null
            // for these two members. For example, a stored row with PrimaryColor null yields
            // PrimaryColor "", while a stored "#336699" passes through unchanged.
            CreateMap<DataApplicationSetting, Domain.ApplicationSetting>()
                .ForMember(x => x.BrandingImageDataUrl, x => x.MapFrom(y => y.BrandingImageDataUrl ?? string.Empty))
                .ForMember(x => x.PrimaryColor, x => x.MapFrom(y => y.PrimaryColor ?? string.Empty));

            // Evaluation periods map both ways between the data and domain models and between the
            // data model and the create model. All of these use name matching with no renamed
            // members.
            CreateMap<DataEvaluationPeriod, DataEvaluationPeriod>();
            CreateMap<DataEvaluationPeriod, Domain.EvaluationPeriod>();
            CreateMap<Domain.EvaluationPeriod, DataEvaluationPeriod>();
            CreateMap<Domain.Create.NewEvaluationPeriod, DataEvaluationPeriod>();
            CreateMap<DataEvaluationPeriod, Domain.Create.NewEvaluationPeriod>();

            // The list item is filled from the data row by name. Row members the list item lacks
            // are dropped, and list item members with no same-named source keep their defaults.
            CreateMap<DataEvaluationPeriod, EvaluationPeriodListItem>();

            // <summary>
            //     <!-- APPLICATION PERMISSION DTO to APPLICATION PERMISSION EF -->
            //     </summary>
            #region Application Permissions

            CreateMap<DataApplicationPermission, DataApplicationPermission>();

            // The stored integer RoleId becomes the domain Role enum through AutoMapper's
            // integer-to-enum conversion. For example, RoleId 3 becomes the member whose
            // underlying value is 3.
            CreateMap<DataApplicationPermission, Domain.ApplicationPermission>()
                .ForMember(x => x.Role, x => x.MapFrom(y => y.RoleId));

            // Casting the enum writes its underlying integer into RoleId, the inverse of the map
            // above. A permission read and then written back therefore keeps the same key.
            CreateMap<Domain.ApplicationPermission, DataApplicationPermission>()
                .ForMember(x => x.RoleId, x => x.MapFrom(y => (int)y.Role));

            // Ignoring Role keeps name matching from carrying the request's Role enum onto the
            // destination's Role member. The role travels only through RoleId, which is set from
            // the enum's integer value.
            CreateMap<Domain.Create.NewApplicationPermission, DataApplicationPermission>()
                .ForMember(x => x.RoleId, x => x.MapFrom(y => (int)y.Role))
                .ForMember(x => x.Role, x => x.Ignore());

            // RoleType is the row's Id cast to Roles, so role rows must use ids equal to the enum
            // values. For example, a row with Id 2 gives the Roles member with value 2.
            CreateMap<DataRole, Domain.Role>()
                .ForMember(x => x.RoleType, x => x.MapFrom(y => (Domain.Roles)y.Id));
            #endregion



            #region Related Items

            // Owners is skipped, so the mapped row keeps whatever Owners the destination object
            // starts with. Any code that needs owners on the row has to set them after mapping.
            CreateMap<DataRelatedItemRow, Domain.AdminContentSearch.RelatedItemRow>()
                .ForMember(x => x.Owners, y => y.Ignore());
            #endregion

            #region Component

            // Components set the pattern that objectives, processes, risks, responses and tests
            // repeat. Each gets a self map for copying onto an existing row, data and domain maps
            // in both directions, and create-model maps in both directions, all by member name.
            CreateMap<DataComponent, DataComponent>();
            CreateMap<DataComponent, DomainComponent>();
            CreateMap<DomainComponent, DataComponent>();
            CreateMap<Domain.Create.NewComponent, DataComponent>();
            CreateMap<DataComponent, Domain.Create.NewComponent>();

            // Update models map onto both the domain and the data component. Map(update,
            // existingRow) then overwrites the row's same-named members and leaves members the
            // update lacks as they were.
            CreateMap<Domain.Update.UpdateComponent, DomainComponent>();
            CreateMap<Domain.Update.UpdateComponent, DataComponent>();
            CreateMap<DomainComponent, Domain.Update.UpdateComponent>();
            CreateMap<DomainComponent, Domain.Update.UpdateComponent>();

            #endregion

            #region Objective

            // Objectives get the same set of maps as components, including maps from both the
            // domain and the data model back to the update model.
            CreateMap<DataObjective, DataObjective>();
            CreateMap<DataObjective, DomainObjective>();
            CreateMap<DomainObjective, DataObjective>();
            CreateMap<Domain.Create.NewObjective, DataObjective>();
            CreateMap<DataObjective, Domain.Create.NewObjective>();

            CreateMap<Domain.Update.UpdateObjective, DomainObjective>();
            CreateMap<Domain.Update.UpdateObjective, DataObjective>();
            CreateMap<DomainObjective, Domain.Update.UpdateObjective>();
            CreateMap<DataObjective, Domain.Update.UpdateObjective>();
            #endregion

            #region Process

            // Processes follow the same pattern, with name matching in every direction and no
            // member rules.
            CreateMap<DataProcess, DataProcess>();
            CreateMap<DataProcess, DomainProcess>();
            CreateMap<DomainProcess, DataProcess>();
            CreateMap<Domain.Create.NewProcess, DataProcess>();
            CreateMap<DataProcess, Domain.Create.NewProcess>();

            CreateMap<Domain.Update.UpdateProcess, DomainProcess>();
            CreateMap<Domain.Update.UpdateProcess, DataProcess>();
            CreateMap<DomainProcess, Domain.Update.UpdateProcess>();
            CreateMap<DataProcess, Domain.Update.UpdateProcess>();
            #endregion

            #region Requirement

            // These are the element maps the requirement map below depends on. Each owner,
            // standard or citation join row becomes the matching domain object by member name.
            CreateMap<DataRequirementOwner, Domain.Owner>();
            CreateMap<DataRequirementStandard, Domain.Standard>();
            CreateMap<DataRequirementCitation, Domain.Citation>();

            CreateMap<DataRequirement, DataRequirement>();
            // The data model keeps its join rows under Requirement* names, while the domain model
            // calls them Owners, Standards and Citations. Each list is therefore mapped element by
            // element with the three maps above. For example, a requirement with two
            // RequirementOwners rows yields two Owners.
            CreateMap<DataRequirement, DomainRequirement>()
                .ForMember(x => x.Owners, src => src.MapFrom(opt => opt.RequirementOwners))
                .ForMember(x => x.Standards, src => src.MapFrom(opt => opt.RequirementStandards))
                .ForMember(x => x.Citations, src => src.MapFrom(opt => opt.RequirementCitations));

            CreateMap<DomainRequirement, DataProcess>();
            // The create model maps to and from the data requirement by name. The join lists are
            // not renamed here, so they carry over only where names match.
            CreateMap<Domain.Create.NewRequirement, DataRequirement>();
            CreateMap<DataRequirement, Domain.Create.NewRequirement>();

            // Requirement update models map onto the domain and data requirements and back, by
            // member name only. Unlike the data-to-domain map, they have no rule renaming the join
            // lists.
            CreateMap<Domain.Update.UpdateRequirement, DomainRequirement>();
            CreateMap<Domain.Update.UpdateRequirement, DataRequirement>();
            CreateMap<DomainRequirement, Domain.Update.UpdateRequirement>();
            CreateMap<DataRequirement, Domain.Update.UpdateRequirement>();
            #endregion

            #region Risk

            // Risks use the shared pattern: a self map, data and domain maps both ways, create
            // maps both ways and update maps, with no member rules.
            CreateMap<DataRisk, DataRisk>();
            CreateMap<DataRisk, DomainRisk>();
            CreateMap<DomainRisk, DataRisk>();
            CreateMap<Domain.Create.NewRisk, DataRisk>();
            CreateMap<DataRisk, Domain.Create.NewRisk>();

            CreateMap<Domain.Update.UpdateRisk, DomainRisk>();
            CreateMap<Domain.Update.UpdateRisk, DataRisk>();
            CreateMap<DomainRisk, Domain.Update.UpdateRisk>();
            CreateMap<DataRisk, Domain.Update.UpdateRisk>();
            #endregion

            #region Response

            // Responses use the same shared pattern, with every direction matched purely by name.
            CreateMap<DataResponse, DataResponse>();
            CreateMap<DataResponse, DomainResponse>();
            CreateMap<DomainResponse, DataResponse>();
            CreateMap<Domain.Create.NewResponse, DataResponse>();
            CreateMap<DataResponse, Domain.Create.NewResponse>();

            CreateMap<Domain.Update.UpdateResponse, DomainResponse>();
            CreateMap<Domain.Update.UpdateResponse, DataResponse>();
            CreateMap<DomainResponse, Domain.Update.UpdateResponse>();
            CreateMap<DataResponse, Domain.Update.UpdateResponse>();
            #endregion

            #region Test

            // Tests use the shared pattern. The reviewer and tester element maps below are what
            // let the test's user lists convert.
            CreateMap<DataTest, DataTest>();
            CreateMap<DataTest, DomainTest>();
            CreateMap<DomainTest, DataTest>();
            CreateMap<Domain.Create.NewTest, DataTest>();
            CreateMap<DataTest, Domain.Create.NewTest>();

            // Both aliases name Domain.TestUser, so reviewer join rows and tester join rows become
            // the same domain type.
            CreateMap<DataTestReviewer, DomainTestReviewer>();
            CreateMap<DataTestTester, DomainTestTester>();

            // Test update models map onto domain and data tests and back, so Map(update, existing)
            // changes only the members the update shares by name.
            CreateMap<Domain.Update.UpdateTest, DomainTest>();
            CreateMap<Domain.Update.UpdateTest, DataTest>();
            CreateMap<DomainTest, Domain.Update.UpdateTest>();
            CreateMap<DataTest, Domain.Update.UpdateTest>();

            #endregion

            #region Standard

            // Standards register only these four maps. There is no update-model map and no map
            // from data back to the create model.
            CreateMap<DataStandard, DataStandard>();
            CreateMap<DataStandard, DomainStandard>();
            CreateMap<DomainStandard, DataStandard>();
            CreateMap<Domain.Create.NewStandard, DataStandard>();
            #endregion

            #region Risk Assessment Life Cycle Blocks

            #region Risk Level

            // Risk levels map every way among the data, domain, create and update models, again by
            // name alone, so any of them can be copied onto another.
            CreateMap<DataRiskLevel, DataRiskLevel>();
            CreateMap<DataRiskLevel, DomainRiskLevel>();
            CreateMap<DomainRiskLevel, DataRiskLevel>();

            CreateMap<Domain.Update.UpdateRiskLevel, DataRiskLevel>();
            CreateMap<DataRiskLevel, Domain.Update.UpdateRiskLevel>();

            CreateMap<Domain.Create.NewRiskLevel, DataRiskLevel>();
            CreateMap<DataRiskLevel, Domain.Create.NewRiskLevel>();

            CreateMap<Domain.Update.UpdateRiskLevel, DomainRiskLevel>();
            CreateMap<DomainRiskLevel, Domain.Update.UpdateRiskLevel>();

            CreateMap<Domain.Create.NewRiskLevel, DomainRiskLevel>();
            CreateMap<DomainRiskLevel, Domain.Create.NewRiskLevel>();

            #endregion

            #region Possibility Of Occurrence

            // Possibilities of occurrence map among data, domain, create and update models in both
            // directions, all by member name.
            CreateMap<DataPossibilityOfOccurrence, DataPossibilityOfOccurrence>();
            CreateMap<DataPossibilityOfOccurrence, DomainPossibilityOfOccurrence>();
            CreateMap<DomainPossibilityOfOccurrence, DataPossibilityOfOccurrence>();

            CreateMap<Domain.Create.NewPossibilityOfOccurrence, DataPossibilityOfOccurrence>();
            CreateMap<Domain.Update.UpdatePossibilityOfOccurrence, DataPossibilityOfOccurrence>();

            CreateMap<DataPossibilityOfOccurrence, Domain.Create.NewPossibilityOfOccurrence>();
            CreateMap<DataPossibilityOfOccurrence, Domain.Update.UpdatePossibilityOfOccurrence>();

            CreateMap<Domain.Create.NewPossibilityOfOccurrence, DomainPossibilityOfOccurrence>();
            CreateMap<Domain.Update.UpdatePossibilityOfOccurrence, DomainPossibilityOfOccurrence>();

            CreateMap<DomainPossibilityOfOccurrence, Domain.Create.NewPossibilityOfOccurrence>();
            CreateMap<DomainPossibilityOfOccurrence, Domain.Update.UpdatePossibilityOfOccurrence>();

            #endregion

            #region Significance Of Effect

            // Significances of effect have the same full set of maps as possibilities of
            // occurrence, with no member rules.
            CreateMap<DataSignificanceOfEffect, DataSignificanceOfEffect>();
            CreateMap<DataSignificanceOfEffect, DomainSignificanceOfEffect>();
            CreateMap<DomainSignificanceOfEffect, DataSignificanceOfEffect>();

            CreateMap<Domain.Create.NewSignificanceOfEffect, DataSignificanceOfEffect>();
            CreateMap<Domain.Update.UpdateSignificanceOfEffect, DataSignificanceOfEffect>();

            CreateMap<DataSignificanceOfEffect, Domain.Create.NewSignificanceOfEffect>();
            CreateMap<DataSignificanceOfEffect, Domain.Update.UpdateSignificanceOfEffect>();

            CreateMap<Domain.Create.NewSignificanceOfEffect, DomainSignificanceOfEffect>();
            CreateMap<Domain.Update.UpdateSignificanceOfEffect, DomainSignificanceOfEffect>();

            CreateMap<DomainSignificanceOfEffect, Domain.Create.NewSignificanceOfEffect>();
            CreateMap<DomainSignificanceOfEffect, Domain.Update.UpdateSignificanceOfEffect>();

            #endregion

            #region Complex Risk Level Map

            // The complex risk level map registers data and domain in both directions,
            // create-model maps to data and domain, and update-model maps to and from data.
            CreateMap<DataComplexRiskLevelMap, DataComplexRiskLevelMap>();
            CreateMap<DataComplexRiskLevelMap, DomainComplexRiskLevelMap>();
            CreateMap<DomainComplexRiskLevelMap, DataComplexRiskLevelMap>();

            CreateMap<Domain.Create.NewComplexRiskLevelMap, DataComplexRiskLevelMap>();
            CreateMap<Domain.Create.NewComplexRiskLevelMap, DomainComplexRiskLevelMap>();

            CreateMap<Domain.Update.UpdateComplexRiskLevelMap, DataComplexRiskLevelMap>();
            CreateMap<DataComplexRiskLevelMap, Domain.Update.UpdateComplexRiskLevelMap>();

            #endregion

            #endregion

            #region Citation
            /// <summary>
            ///     Specific ORM Models
            /// </summary>
            CreateMap<DataCitation, DataCitation>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain DTO Model
            /// </summary>
            CreateMap<DataCitation, DomainCitation>();

            /// <summary>
            ///     Domain DTO Model to Data - DTO ORM Model
            /// </summary>
            CreateMap<DomainCitation, DataCitation>();

            /// <summary>
            ///     Domain New DTO Model to Data - DTO ORM Model
            /// </summary>
            CreateMap<Domain.Create.NewCitation, DataCitation>();
            #endregion
            #region Change Log
            /// <summary>
            ///     Data - DTO ORM Model to Domain DTO Model
            /// </summary>
            CreateMap<DataChangeLog, Domain.ChangeLog>();
            #endregion

            #region ImportFile

            // There are no member rules here, so only same-named members carry over between an
            // import row and the generic external file.
            CreateMap<DataImportFile, DomainExternalFile>();
            CreateMap<DomainExternalFile, DataImportFile>();
            CreateMap<Domain.Create.NewExternalFile, DataImportFile>();

            // The test file row becomes a generic external file by name here. The keyed version
            // with TestId to ParentID is registered further down.
            CreateMap<DataTestFile, DomainExternalFile>();
            CreateMap<DomainExternalFile, DataTestFile>();
            CreateMap<Domain.Create.NewExternalFile, DataTestFile>();

            CreateMap<DataRemediationFile, DomainExternalFile>();
            CreateMap<DomainExternalFile, DataRemediationFile>();
            CreateMap<Domain.Create.NewExternalFile, DataRemediationFile>();

            CreateMap<DataRemediationTestFile, DomainExternalFile>();
            CreateMap<DomainExternalFile, DataRemediationTestFile>();
            CreateMap<Domain.Create.NewExternalFile, DataRemediationTestFile>();

            // The process file row keys its parent as ProcessId, while the generic file uses
            // ParentID, so the key is renamed in both directions. For example, a row with
            // ProcessId 42 reads as ParentID 42, and a new file with ParentID 42 is stored with
            // ProcessId 42.
            CreateMap<DataProcessFile, DomainExternalFile>()
                .ForMember(dest => dest.ParentID, opt => opt.MapFrom(src => src.ProcessId));
            CreateMap<DomainExternalFile, DataProcessFile>()
                .ForMember(dest => dest.ProcessId, opt => opt.MapFrom(src => src.ParentID));
            CreateMap<Domain.Create.NewExternalFile, DataProcessFile>()
                .ForMember(dest => dest.ProcessId, opt => opt.MapFrom(src => src.ParentID));

            // The typed test file maps to and from the test file row by name, and the create model
            // maps to the row.
            CreateMap<DataTestFile, DomainTestFile>();
            CreateMap<DomainTestFile, DataTestFile>();
            CreateMap<Domain.Create.NewTestFile, DataTestFile>();

            // The typed import file maps both ways with the import row. The list item is then
            // taken from the typed domain file rather than from the row.
            CreateMap<DataImportFile, DomainImportFile>();
            CreateMap<DomainImportFile, DataImportFile>();
            CreateMap<Domain.Create.NewImportFile, DataImportFile>();
            CreateMap<DomainImportFile, ImportFileListItem>();

            CreateMap<DataImportFile, Domain.File.ExternalFile>();
            CreateMap<Domain.File.ExternalFile, DataImportFile>();
            // The create model names the media type ContentType, while the import row stores it as
            // FileType, so the value is copied across the rename. For example, "application/pdf"
            // in ContentType lands in FileType.
            CreateMap<Domain.Create.NewExternalFile, DataImportFile>()
                .ForMember(dest => dest.FileType, opt => opt.MapFrom(src => src.ContentType));

            // A test file row's TestId becomes the generic ParentID, so callers can treat test
            // attachments like other parented files.
            CreateMap<DataTestFile, DomainExternalFile>()
                .ForMember(dest => dest.ParentID, opt => opt.MapFrom(src => src.TestId));
            // The reverse rule writes ParentID back into TestId, so a generic file mapped onto a
            // test row keeps its parent test.
            CreateMap<DomainExternalFile, DataTestFile>()
                .ForMember(dest => dest.TestId, opt => opt.MapFrom(src => src.ParentID));
            // The create model's ContentType is stored in the test row's FileType.
            CreateMap<Domain.Create.NewExternalFile, DataTestFile>()
                .ForMember(dest => dest.FileType, opt => opt.MapFrom(src => src.ContentType));

            // A remediation file row is keyed by FindingId, which becomes ParentID. For example, a
            // row with FindingId 7 reads back as ParentID 7.
            CreateMap<DataRemediationFile, DomainExternalFile>()
                .ForMember(dest => dest.ParentID, opt => opt.MapFrom(src => src.FindingId));
            // ParentID is written back into FindingId when a generic file is mapped onto a
            // remediation row.
            CreateMap<DomainExternalFile, DataRemediationFile>()
                .ForMember(dest => dest.FindingId, opt => opt.MapFrom(src => src.ParentID));
            // The create model's ContentType is copied into the remediation row's FileType.
            CreateMap<Domain.Create.NewExternalFile, DataRemediationFile>()
                .ForMember(dest => dest.FileType, opt => opt.MapFrom(src => src.ContentType));

            // Remediation test file rows are also keyed by FindingId, which becomes ParentID and
            // is renamed back in the reverse map.
            CreateMap<DataRemediationTestFile, DomainExternalFile>()
                .ForMember(dest => dest.ParentID, opt => opt.MapFrom(src => src.FindingId));
            CreateMap<DomainExternalFile, DataRemediationTestFile>()
                .ForMember(dest => dest.FindingId, opt => opt.MapFrom(src => src.ParentID));
            // This map has no member rules, so FileType and FindingId receive values only if the
            // create model has members with those names.
            CreateMap<Domain.Create.NewExternalFile, DataRemediationTestFile>();

            CreateMap<DataProcessFile, DomainExternalFile>()
                .ForMember(dest => dest.ParentID, opt => opt.MapFrom(src => src.ProcessId));
            CreateMap<DomainExternalFile, DataProcessFile>()
                .ForMember(dest => dest.ProcessId, opt => opt.MapFrom(src => src.ParentID));
            CreateMap<Domain.Create.NewExternalFile, DataProcessFile>()
                .ForMember(dest => dest.ProcessId, opt => opt.MapFrom(src => src.ParentID));

            // The typed remediation file keeps the name ContentType, so the rename runs in both
            // directions. A stored FileType therefore reads back unchanged as ContentType.
            CreateMap<DataRemediationFile, DomainRemediationFile>()
                .ForMember(dest => dest.ContentType, opt => opt.MapFrom(src => src.FileType));
            CreateMap<DomainRemediationFile, DataRemediationFile>()
                .ForMember(dest => dest.FileType, opt => opt.MapFrom(src => src.ContentType));
            // The new remediation file's ContentType is stored in FileType.
            CreateMap<Domain.Create.NewRemediationFile, DataRemediationFile>()
                .ForMember(dest => dest.FileType, opt => opt.MapFrom(src => src.ContentType));

            CreateMap<DataTestFile, DomainTestFile>();
            CreateMap<DomainTestFile, DataTestFile>();
            CreateMap<Domain.Create.NewTestFile, DataTestFile>();

            // The remediation test row becomes a typed remediation file with no member rules.
            // Unlike the remediation-file map above, its FileType reaches ContentType only if the
            // names match.
            CreateMap<DataRemediationTestFile, DomainRemediationFile>();
            CreateMap<DomainExternalFile, DataRemediationFile>();
            CreateMap<Domain.Create.NewRemediationFile, DataRemediationFile>()
                .ForMember(dest => dest.FileType, opt => opt.MapFrom(src => src.ContentType));

            #endregion

            #region Finding

            // Findings get self maps for both the data and the domain model. Map(source, existing)
            // can therefore copy one finding onto another of the same type.
            CreateMap<DataFinding, DataFinding>();
            CreateMap<DataFinding, DomainFinding>();
            CreateMap<DomainFinding, DataFinding>();
            CreateMap<DomainFinding, DomainFinding>();

            // The create model maps to and from the data finding by name.
            CreateMap<Domain.Create.NewFinding, DataFinding>();
            CreateMap<DataFinding, Domain.Create.NewFinding>();

            // A stored finding becomes an update model by member name, with no member rules.
            CreateMap<DataFinding, Domain.Update.UpdateFinding>();

            // A self map on the update model lets one update's values be copied onto another
            // update instance.
            CreateMap<Domain.Update.UpdateFinding, Domain.Update.UpdateFinding>();
            CreateMap<Domain.Update.UpdateFinding, DataFinding>();
            // The relationship lists are ignored. Mapping an update onto an existing domain
            // finding therefore changes only its other same-named members and keeps its Owners,
            // Reviewers, and related component, objective, test, response and risk lists as they
            // were.
            CreateMap<Domain.Update.UpdateFinding, DomainFinding>()
                .ForMember(dest => dest.Owners, opt => opt.Ignore())
                .ForMember(dest => dest.Reviewers, opt => opt.Ignore())
                .ForMember(dest => dest.RelatedComponents, opt => opt.Ignore())
                .ForMember(dest => dest.RelatedObjectives, opt => opt.Ignore())
                .ForMember(dest => dest.RelatedTests, opt => opt.Ignore())
                .ForMember(dest => dest.RelatedResponses, opt => opt.Ignore())
                .ForMember(dest => dest.RelatedRisks, opt => opt.Ignore());

            // A domain finding maps back to the update model by name. Its relationship lists carry
            // over only if the update model has members with the same names.
            CreateMap<DomainFinding, Domain.Update.UpdateFinding>();
            CreateMap<DataFinding, Domain.Update.UpdateFinding>();

            // Finding reviewers map among the data, domain, create and update models. Data, domain
            // and update each get a self map.
            CreateMap<DataFindingReviewer, DataFindingReviewer>();
            CreateMap<DataFindingReviewer, DomainFindingReviewer>();
            CreateMap<DomainFindingReviewer, DataFindingReviewer>();
            CreateMap<DomainFindingReviewer, DomainFindingReviewer>();
            CreateMap<DomainFindingReviewer, Domain.Update.UpdateFindingReviewer>();

            // The create model maps to and from the data reviewer row by name.
            CreateMap<Domain.Create.NewFindingReviewer, DataFindingReviewer>();
            CreateMap<DataFindingReviewer, Domain.Create.NewFindingReviewer>();

            // The update model maps to and from the data row and onto the domain reviewer by name.
            CreateMap<DataFindingReviewer, Domain.Update.UpdateFindingReviewer>();
            CreateMap<Domain.Update.UpdateFindingReviewer, DataFindingReviewer>();
            CreateMap<Domain.Update.UpdateFindingReviewer, DomainFindingReviewer>();
            CreateMap<Domain.Update.UpdateFindingReviewer, Domain.Update.UpdateFindingReviewer>();

            #endregion

            #region Notification
            /// <summary>
            ///     Specific ORM Models
            /// </summary>
            CreateMap<DataNotification, DataNotification>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain DTO Model
            /// </summary>
            CreateMap<DataNotification, DomainNotification>()
                .ForMember(dest => dest.NotificationType, x => x.MapFrom(src => (Domain.NotificationTypeEnum)src.NotificationType))
                .ForMember(dest => dest.NotificationTriggerCondition, x => x.MapFrom(src => (Domain.NotificationTriggerConditionEnum)src.TriggerCondition));


            /// <summary>Domain DTO Model to Data - DTO ORM Model</summary>
            CreateMap<DomainNotification, DataNotification>()
                .ForMember(dest => dest.NotificationType, opt => opt.MapFrom(src => (int?)src.NotificationType))
                .ForMember(dest => dest.TriggerCondition, opt => opt.MapFrom(src => (int?)src.NotificationTriggerCondition));

            // The data model stores the notification type and trigger as nullable integers, so the
            // create model's enums are cast to int?. NotificationTriggerCondition is stored under
            // the data name TriggerCondition. For example, an enum member with value 1 is stored
            // as 1.
            CreateMap<Domain.Create.NewNotification, DataNotification>()
                .ForMember(dest => dest.NotificationType, opt => opt.MapFrom(src => (int?)src.NotificationType))
                .ForMember(dest => dest.TriggerCondition, opt => opt.MapFrom(src => (int?)src.NotificationTriggerCondition));
            // This direction has no member rules, so only same-named members carry over. No rule
            // leads the row's TriggerCondition into NotificationTriggerCondition.
            CreateMap<DataNotification, Domain.Create.NewNotification>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain Update Model
            /// </summary>
            CreateMap<DataNotification, Domain.Update.UpdateNotification>();

            /// <summary>
            ///     Domain Update Model to Data - DTO ORM Model
            /// </summary>
            CreateMap<Domain.Update.UpdateNotification, DataNotification>();

            /// <summary>
            ///     Domain Update Model to Domain DTO Model
            /// </summary>
            CreateMap<Domain.Update.UpdateNotification, DomainNotification>();

            /// <summary>
            ///     Domain DTO Model to Domain Update Model
            /// </summary>
            CreateMap<DomainNotification, Domain.Update.UpdateNotification>();

            /// <summary>
            ///     Domain New DTO Model to Domain DTO Model
            /// </summary>
            CreateMap<Domain.Create.NewNotification, DomainNotification>();

            /// <summary>
            ///     Domain DTO Model to Domain New DTO Model
            /// </summary>
            CreateMap<DomainNotification, Domain.Create.NewNotification>();

            #endregion

            #region User Notification
            /// <summary>
            ///     Specific ORM Models
            /// </summary>
            CreateMap<DataUserNotification, DataUserNotification>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain DTO Model
            /// </summary>
            CreateMap<DataUserNotification, DomainUserNotification>();

            /// <summary>
            ///     Domain DTO Model to Data - DTO ORM Model
            /// </summary>
            CreateMap<DomainUserNotification, DataUserNotification>();
            #endregion
            #region Evaluation

            #region Evaluation

            /// <summary>
            ///     Specific ORM Models
            /// </summary>
            CreateMap<DataEvaluation, DataEvaluation>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain DTO Model
            /// </summary>
            CreateMap<DataEvaluation, DomainEvaluation>();

            /// <summary>
            ///     Domain DTO Model to Data - DTO ORM Model
            /// </summary>
            CreateMap<DomainEvaluation, DataEvaluation>();

            /// <summary>
            ///     Domain New Model to Data - DTO ORM Model
            /// </summary>
            CreateMap<Domain.Create.NewEvaluation, DataEvaluation>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain New Model
            /// </summary>
            CreateMap<DataEvaluation, Domain.Create.NewEvaluation>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain Update Model
            /// </summary>
            CreateMap<DataEvaluation, Domain.Update.UpdateEvaluation>();

            /// <summary>
            ///     Domain Update Model to Data DTO Model
            /// </summary>
            CreateMap<Domain.Update.UpdateEvaluation, DataEvaluation>();

            /// <summary>
            ///     Domain Update Model to Domain DTO Model
            /// </summary>
            CreateMap<Domain.Update.UpdateEvaluation, DomainEvaluation>();

            /// <summary>
            ///     Domain Update Model to Data DTO Model
            /// </summary>
            CreateMap<Domain.Update.UpdateEvaluation, DataEvaluation>();

            /// <summary>
            ///     Domain DTO Model to Domain Update Model
            /// </summary>
            CreateMap<DomainEvaluation, Domain.Update.UpdateEvaluation>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain Update Model
            /// </summary>
            CreateMap<DataEvaluation, Domain.Update.UpdateEvaluation>();

            #endregion

            #region Evaluation Component

            /// <summary>
            ///     Specific ORM Models
            /// </summary>
            CreateMap<DataEvaluationComponent, DataEvaluationComponent>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain DTO Model
            /// </summary>
            CreateMap<DataEvaluationComponent, DomainEvaluationComponent>();

            /// <summary>
            ///     Domain DTO Model to Data - DTO ORM Model
            /// </summary>
            CreateMap<DomainEvaluationComponent, DataEvaluationComponent>();

            /// <summary>
            ///     Domain New Model to Data - DTO ORM Model
            /// </summary>
            CreateMap<Domain.Create.NewEvaluationComponent, DataEvaluationComponent>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain New Model
            /// </summary>
            CreateMap<DataEvaluationComponent, Domain.Create.NewEvaluationComponent>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain Update Model
            /// </summary>
            CreateMap<DataEvaluationComponent, Domain.Update.UpdateEvaluationComponent>();

            /// <summary>
            ///     Domain Update Model to Data DTO Model
            /// </summary>
            CreateMap<Domain.Update.UpdateEvaluationComponent, DataEvaluationComponent>();

            #endregion

            #region Evaluator

            /// <summary>
            ///     Specific ORM Models
            /// </summary>
            CreateMap<DataEvaluator, DataEvaluator>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain DTO Model
            /// </summary>
            CreateMap<DataEvaluator, DomainEvaluator>();

            /// <summary>
            ///     Domain DTO Model to Data - DTO ORM Model
            /// </summary>
            CreateMap<DomainEvaluator, DataEvaluator>();

            /// <summary>
            ///     Domain New Model to Data - DTO ORM Model
            /// </summary>
            CreateMap<Domain.Create.NewEvaluator, DataEvaluator>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain New Model
            /// </summary>
            CreateMap<DataEvaluator, Domain.Create.NewEvaluator>();

            /// <summary>
            ///     Data - DTO ORM Model to Domain Update Model
            /// </summary>
            CreateMap<DataEvaluator, Domain.Update.UpdateEvaluator>();

            /// <summary>
            ///     Domain Update Model to Data DTO Model
            /// </summary>
            CreateMap<Domain.Update.UpdateEvaluator, DataEvaluator>();

            #endregion

            #endregion

            #region Reporting
            // Report rows are built from data rows by member name. Members the report row has and
            // the data row lacks keep their defaults.
            CreateMap<DataComponent, ComponentData>();
            CreateMap<DataObjective, ObjectiveData>();
            CreateMap<DataProcess, ProcessData>();
            CreateMap<DataResponse, ResponseData>();
            // The report shows risk levels as text, so both columns take the Name of the linked
            // RiskLevel and ResidualRiskLevel rows. AutoMapper guards member chains in MapFrom
            // expressions, so a null link gives a null column instead of an exception.
            CreateMap<DataRisk, RiskData>()
                .ForMember(dest => dest.RiskLevel, opt => opt.MapFrom(src => src.RiskLevel.Name))
                .ForMember(dest => dest.ResidualRiskLevel, opt => opt.MapFrom(src => src.ResidualRiskLevel.Name));

            // Tests, findings and requirements become report rows with no member rules.
            CreateMap<DataTest, TestData>();
            CreateMap<DataFinding, FindingData>();
            CreateMap<DataRequirement, RequirementData>();
            #endregion

            #region ImportError

            // Import errors get a self map and a data-to-domain map, both by member name.
            CreateMap<DataImportError, DataImportError>();
            CreateMap<DataImportError, Domain.ImportError>();
            #endregion


            #region Export/Import Mappings


            // Each export shape maps in both directions, so exported records can be read back into
            // data rows. Everything here relies on name matching, so a member renamed on only one
            // side is left unset after the round trip.
            CreateMap<DataEvaluationPeriod, ExportEvaluationPeriod>();
            CreateMap<ExportEvaluationPeriod, DataEvaluationPeriod>();

            CreateMap<DataComponent, ExportComponent>();
            CreateMap<ExportComponent, DataComponent>();
            CreateMap<DataProcess, ExportProcess>();
            CreateMap<ExportProcess, DataProcess>();
            CreateMap<DataObjective, ExportObjective>();
            CreateMap<ExportObjective, DataObjective>();
            CreateMap<DataRequirement, ExportRequirement>();
            CreateMap<ExportRequirement, DataRequirement>();
            CreateMap<DataRisk, ExportRisk>();
            CreateMap<ExportRisk, DataRisk>();
            CreateMap<DataResponse, ExportResponse>();
            CreateMap<ExportResponse, DataResponse>();
            CreateMap<DataTest, ExportTest>();
            CreateMap<ExportTest, DataTest>();
            CreateMap<DataFinding, ExportFinding>();
            CreateMap<ExportFinding, DataFinding>();
            // Item relationships export and import by name, like the item rows above them.
            CreateMap<DataItemRelationship, ExportItemRelationship>();
            CreateMap<ExportItemRelationship, DataItemRelationship>();

            // Permissions are exported from the domain model, which holds the role as the Role
            // enum, rather than from the data row's RoleId.
            CreateMap<Domain.ApplicationPermission, ExportApplicationPermission>();
            CreateMap<ExportApplicationPermission, Domain.ApplicationPermission>();

            //Reports
            CreateMap<RequirementsReportTableRow, ExportRequirementsReportTableRow>();
            // The requirements report and its table rows map in both directions by name.
            CreateMap<ExportRequirementsReportTableRow, RequirementsReportTableRow>();
            CreateMap<RequirementsReport, ExportRequirementsReport>();
            CreateMap<ExportRequirementsReport, RequirementsReport>();

            // The test status report and its rows round-trip by name with no member rules.
            CreateMap<TestStatusViewReport, ExportTestStatusViewReport>();
            CreateMap<ExportTestStatusViewReport, TestStatusViewReport>();
            CreateMap<TestStatusViewReportTableRow, ExportTestStatusViewReportTableRow>();
            CreateMap<ExportTestStatusViewReportTableRow, TestStatusViewReportTableRow>();

            // The objectives report and its rows round-trip by name.
            CreateMap<ObjectivesReport, ExportObjectivesReport>();
            CreateMap<ExportObjectivesReport, ObjectivesReport>();
            CreateMap<ObjectivesReportTableRow, ExportObjectivesReportTableRow>();
            CreateMap<ExportObjectivesReportTableRow, ObjectivesReportTableRow>();

            // The findings report itself maps both ways by name. Its rows are the part with a
            // custom rule.
            CreateMap<FindingsReport, ExportFindingsReport>();
            CreateMap<ExportFindingsReport, FindingsReport>();
            // AssociatedItem holds the names of the row's associated items, joined as the other reports join them.
            CreateMap<FindingsReportTableRow, ExportFindingsReportTableRow>().ForMember(dest => dest.AssociatedItem, opt => opt.MapFrom(src => string.Join(" | ", src.AssociatedItems.Select(item => item.Name))));
            // The reverse row map has no rule, so AssociatedItem is not split back into
            // AssociatedItems.
            CreateMap<ExportFindingsReportTableRow, FindingsReportTableRow>();

            // The deficiencies report maps both ways by name.
            CreateMap<DeficienciesReport, ExportDeficienciesReport>();
            CreateMap<ExportDeficienciesReport, DeficienciesReport>();
            // AssociatedItem becomes one string of the associated item names separated by " | ".
            // For example, items named "Policy A" and "Test B" give "Policy A | Test B", and an
            // empty list gives "".
            CreateMap<DeficienciesReportTableRow, ExportDeficienciesReportTableRow>().ForMember(dest => dest.AssociatedItem, opt => opt.MapFrom(src => string.Join(" | ", src.AssociatedItems.Select(item => item.Name))));
            // The reverse row map has no rule, so the joined AssociatedItem text is not turned
            // back into a list.
            CreateMap<ExportDeficienciesReportTableRow, DeficienciesReportTableRow>();

            CreateMap<RemediationDetailsReport, ExportRemediationDetailsReport>();
            CreateMap<ExportRemediationDetailsReport, RemediationDetailsReport>();
            // Remediation detail rows join their associated item names with " | ", the same way as
            // deficiency rows.
            CreateMap<RemediationDetailsReportTableRow, ExportRemediationDetailsReportTableRow>().ForMember(dest => dest.AssociatedItem, opt => opt.MapFrom(src => string.Join(" | ", src.AssociatedItems.Select(item => item.Name))));
            CreateMap<ExportRemediationDetailsReportTableRow, RemediationDetailsReportTableRow>();

            // The risk heat map report and its rows map both ways by name.
            CreateMap<RiskHeatMapReport, ExportRiskHeatMapReport>();
            CreateMap<ExportRiskHeatMapReport, RiskHeatMapReport>();
            CreateMap<RiskHeatMapReportTableRow, ExportRiskHeatMapReportTableRow>();
            CreateMap<ExportRiskHeatMapReportTableRow, RiskHeatMapReportTableRow>();

            // Each bar graph segment's count goes to the summary column named as its label.
            CreateMap<ResponseReport, ExportResponseReport>()
                .ForMember(dest => dest.Policy, opt => opt.MapFrom(src => src.CumulativeResponseBarGraphData.Single(segment => segment.Label == nameof(ResponseTypeEnum.Policy)).Value))
                .ForMember(dest => dest.Procedure, opt => opt.MapFrom(src => src.CumulativeResponseBarGraphData.Single(segment => segment.Label == nameof(ResponseTypeEnum.Procedure)).Value))
                .ForMember(dest => dest.Control, opt => opt.MapFrom(src => src.CumulativeResponseBarGraphData.Single(segment => segment.Label == nameof(ResponseTypeEnum.Control)).Value))
                .ForMember(dest => dest.Preventative, opt => opt.MapFrom(src => src.PreventativeVsDetectiveResponseBarGraphData.Single(segment => segment.Label == nameof(PreventionTypeEnum.Preventative)).Value))
                .ForMember(dest => dest.Detective, opt => opt.MapFrom(src => src.PreventativeVsDetectiveResponseBarGraphData.Single(segment => segment.Label == nameof(PreventionTypeEnum.Detective)).Value))
                .ForMember(dest => dest.Manual, opt => opt.MapFrom(src => src.ManualVsAutomatedResponseBarGraphData.Single(segment => segment.Label == nameof(AutomationTypeEnum.Manual)).Value))
                .ForMember(dest => dest.Automated, opt => opt.MapFrom(src => src.ManualVsAutomatedResponseBarGraphData.Single(segment => segment.Label == nameof(AutomationTypeEnum.Automated)).Value))
                .ForMember(dest => dest.ManualITDependent, opt => opt.MapFrom(src => src.ManualVsAutomatedResponseBarGraphData.Single(segment => segment.Label == nameof(AutomationTypeEnum.ManualITDependent)).Value));
            // The reverse direction has no member rules, so the per-label totals are not rebuilt
            // into the bar graph lists. Only same-named members come back.
            CreateMap<ExportResponseReport, ResponseReport>();
            // Response report rows map both ways by name.
            CreateMap<ResponseReportTableRow, ExportResponseReportTableRow>();
            CreateMap<ExportResponseReportTableRow, ResponseReportTableRow>();


            #endregion
            #region Comments

            // Data to domain model
            CreateMap<DataComment, Domain.Comment.Comment>()
                .ForMember(src => src.Category, dest => dest.MapFrom(src => (Domain.Comment.CommentObjectCategory)src.Category))
                .ForMember(dest => dest.State, opt => opt.MapFrom(src => (Domain.Comment.CommentState)src.State));

            // Comments store Category and State as numbers. Reading them into ReadComment casts
            // each to its enum, so a State of 1 becomes the CommentState member with value 1.
            CreateMap<DataComment, ReadComment>()
                .ForMember(src => src.Category, dest => dest.MapFrom(src => (Domain.Comment.CommentObjectCategory)src.Category))
                .ForMember(dest => dest.State, opt => opt.MapFrom(src => (Domain.Comment.CommentState)src.State));

            // Domain model to data
            CreateMap<Domain.Comment.Comment, DataComment>()
                .ForMember(src => src.Category, dest => dest.MapFrom(src => (byte?)src.Category))
                .ForMember(dest => dest.State, opt => opt.MapFrom(src => (byte)src.State));

            // Dashboard comments apply the same two casts as the other read models.
            CreateMap<DataComment, Domain.Comment.Read.ReadDashboardComment>()
                .ForMember(src => src.Category, dest => dest.MapFrom(src => (Domain.Comment.CommentObjectCategory)src.Category))
                .ForMember(dest => dest.State, opt => opt.MapFrom(src => (Domain.Comment.CommentState)src.State));

            // Domain model to data
            CreateMap<Domain.Comment.Create.NewComment, DataComment>();
            // Create and update comment models map by name. They have no enum rules, so only
            // members with matching names and convertible types carry over.
            CreateMap<Domain.Comment.Update.UpdateComment, DataComment>();


            // Reply
            CreateMap<DataReply, Domain.Comment.Reply>();
            // Replies map from data into both the domain and the read model by member name.
            CreateMap<DataReply, Domain.Comment.Read.ReadReply>();

            // Domain model to data
            CreateMap<Domain.Comment.Reply, DataReply>();
            // New and domain replies map onto the data reply row by name.
            CreateMap<Domain.Comment.Create.NewReply, DataReply>();

            // Update replies map onto the data row by name, so Map(update, existing) changes only
            // shared members.
            CreateMap<Domain.Comment.Update.UpdateReply, DataReply>();

            // At-mentions are only read from data into the domain model. This profile registers no
            // map in the other direction.
            CreateMap<DataAtMention, Domain.Comment.AtMention>();
            #endregion
            #region UserItemManagement
            // Each data row maps both ways with its per-user shape by name. Process rows appear as
            // UserComponentActivity.
            CreateMap<DataComponent, UserComponent>();
            CreateMap<UserComponent, DataComponent>();
            CreateMap<DataProcess, UserComponentActivity>();
            CreateMap<UserComponentActivity, DataProcess>();
            CreateMap<DataObjective, UserObjective>();
            CreateMap<UserObjective, DataObjective>();
            CreateMap<DataRequirement, UserRequirement>();
            CreateMap<UserRequirement, DataRequirement>();
            // The user risk carries the level as its Name and its Type cast to RiskLevelTypeEnum.
            // For example, a RiskLevel with Type 2 gives the enum member with value 2.
            CreateMap<DataRisk, UserRisk>()
                .ForMember(domainUserRisk => domainUserRisk.RiskLevelLabel, configurationExpression => configurationExpression.MapFrom(risk => risk.RiskLevel.Name))
                .ForMember(domainUserRisk => domainUserRisk.RiskLevelType, configurationExpression => configurationExpression.MapFrom(risk => (RiskLevelTypeEnum)risk.RiskLevel.Type));
            // No rules run in this direction, so RiskLevelLabel and RiskLevelType are not written
            // back to the risk's linked RiskLevel.
            CreateMap<UserRisk, DataRisk>();
            // Responses, tests and findings map both ways with their per-user shapes, with no
            // member rules.
            CreateMap<DataResponse, UserResponse>();
            CreateMap<UserResponse, DataResponse>();
            CreateMap<DataTest, UserTest>();
            CreateMap<UserTest, DataTest>();
            CreateMap<DataFinding, UserFinding>();
            CreateMap<UserFinding, DataFinding>();
            #endregion
        }
    }
}
