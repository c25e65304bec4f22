/*
 * Sets up AutoMapper maps between the domain's input, entity and read types. Import types map one
 * step to their New counterpart, and New types map to entities, so an import runs through two
 * mappings. Maps are one-way, so each direction needs its own entry. Properties match by name.
 */
using AutoMapper;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Comment;
using GALBERIX.ISQM.Domain.Comment.Create;
using GALBERIX.ISQM.Domain.Comment.Read;
using GALBERIX.ISQM.Domain.Comment.Update;
using GALBERIX.ISQM.Domain.Import;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Domain.File;

namespace GALBERIX.ISQM.Domain.Mapping
{
    public class MappingProfiles : Profile
    {
        public MappingProfiles()
        {
            CreateMap<NewEvaluationPeriod, EvaluationPeriod>();
            CreateMap<NewApplicationPermission, ApplicationPermission>();
            CreateMap<NewComponent, Component>();
            // ImportComponent becomes a NewComponent, which the entry above then maps to a
            // Component.
            CreateMap<ImportComponent, NewComponent>();
            CreateMap<NewObjective, Objective>();
            CreateMap<ImportObjective, NewObjective>();
            CreateMap<NewProcess, Process>();
            CreateMap<ImportProcess, NewProcess>();
            CreateMap<NewRequirement, Requirement>();
            CreateMap<ImportRequirement, NewRequirement>();
            // Owners map from both new and update shapes into the same Owner entity.
            CreateMap<NewOwner, Owner>();
            CreateMap<UpdateOwner, Owner>();
            CreateMap<NewRisk, Risk>();
            CreateMap<ImportRisk, NewRisk>();
            CreateMap<NewResponse, Response>();
            CreateMap<ImportResponse, NewResponse>();
            CreateMap<NewUser, User>();
            // One NewUser shape serves as the source for both User and TestUser.
            CreateMap<NewUser, TestUser>();
            CreateMap<NewTest, Test>();
            CreateMap<ImportTest, NewTest>();
            // The File prefix names the types in the File namespace.
            CreateMap<NewImportFile, File.ImportFile>();
            CreateMap<NewTestFile, File.TestFile>();
            CreateMap<NewExternalFile, File.ExternalFile>();
            CreateMap<NewRemediationFile, File.RemediationFile>();
            CreateMap<NewFinding, Finding>();
            // Finding maps to UpdateFinding and back. On the way back Reviewers is ignored, so
            // mapping onto an existing Finding leaves its Reviewers as they are.
            CreateMap<Finding, UpdateFinding>();
            CreateMap<UpdateFinding, Finding>().ForMember(finding => finding.Reviewers, memberConfigurationExpression => memberConfigurationExpression.Ignore());
            CreateMap<NewFindingReviewer, FindingReviewer>();
            CreateMap<NewEvaluation, Evaluation>();
            CreateMap<NewEvaluationComponent, EvaluationComponent>();
            CreateMap<NewEvaluator, Evaluator>();
            // Comment.Comment names the class, because plain Comment here resolves to the
            // namespace of the same name.
            CreateMap<NewComment, Comment.Comment>();
            CreateMap<UpdateComment, Comment.Comment>();
            CreateMap<Comment.Comment, ReadComment>();
            CreateMap<NewReply, Reply>();
            CreateMap<UpdateReply, Reply>();
            CreateMap<Reply, ReadReply>();
        }
    }
}
