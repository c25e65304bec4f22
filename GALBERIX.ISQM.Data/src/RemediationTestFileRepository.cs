/*
 * Keeps remediation test files for a finding, with the file bytes in blob storage and a metadata
 * row in the RemediationTestFiles table, shown to callers as NewExternalFile and ExternalFile.
 * These domain types carry the finding id as ParentID, so each method copies it to or from the
 * DTO's FindingId by hand. Upload, listing, soft delete and restore follow the same steps as the
 * remediation file repository. Reading a single file also downloads its blob content, and a hard
 * delete removes the blob as well as the row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DTOModels = GALBERIX.ISQM.Data.DTOModels;
using AutoMapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using NewExternalFile = GALBERIX.ISQM.Domain.Create.NewExternalFile;
using ExternalFile = GALBERIX.ISQM.Domain.File.ExternalFile;

namespace GALBERIX.ISQM.Data
{
    public class RemediationTestFileRepository : IRemediationTestFileRepository
    {
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IBlobService _blobService;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;

        public RemediationTestFileRepository(IConnectionStringService connectionStringService, IMapper mapper,
            IIdentityService identityService, IBlobService blobService, IAuditControlChangeRepository auditControlChangeRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _blobService = blobService;
            _auditControlChangeRepository = auditControlChangeRepository;
        }

        public async Task<ExternalFile> UploadRemediationTestFile(Guid findingID, IFormFile uploadedFile)
        {
            try
            {
                await using var context = new ApplicationContext(_connectionStringService);
                var fileName = Path.GetFileNameWithoutExtension(uploadedFile.FileName);
                var extension = Path.GetExtension(uploadedFile.FileName);

                // checking for duplicate filenames of existing records
                var existingFiles = await context.RemediationTestFiles.Where(testFile => testFile.FindingId == findingID).ToListAsync();
                // Soft-deleted files are included in this check, and the name comparison is
                // case-sensitive. A match gets the same one-second UTC timestamp suffix.
                if (existingFiles.Any(x => x.Name.Equals(fileName)))
                {
                    fileName = $"{fileName}_{DateTime.UtcNow:yyyyMMddHHmmss}";
                }

                var newRemediationTestFile = new NewExternalFile
                {
                    ParentID = findingID,
                    ContentType = uploadedFile.ContentType,
                    Extension = extension,
                    Name = fileName
                };

                // Id, FindingId, DataUrl, CreatedById and CreatedDate are all set after the
                // mapping.
                var newDTO = _mapper.Map<DTOModels.RemediationTestFile>(newRemediationTestFile);

                newDTO.Id = Guid.NewGuid();
                // FindingId is set here from ParentID, so the row is tied to the finding whatever
                // the mapping does with ParentID.
                newDTO.FindingId = newRemediationTestFile.ParentID;
                // The blob is keyed by newDTO.Id. GetRemediationTestFile and
                // DeleteRemediationTestFile later use that same id to download or delete it.
                newDTO.DataUrl = await _blobService.UploadRemediationTestFileToBlobAsync(newDTO.Id, uploadedFile);
                newDTO.CreatedById = await _identityService.GetMyUserID();
                newDTO.CreatedDate = DateTime.Now.ToUniversalTime();
                await context.RemediationTestFiles.AddAsync(newDTO);
                await context.SaveChangesAsync();

                var returnObj = _mapper.Map<ExternalFile>(newDTO);

                await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Create, returnObj, null);

                return returnObj;
            }
            catch (Exception exception)
            {
                // Debug.WriteLine only emits in builds that define DEBUG, while Trace.WriteLine
                // depends on TRACE.
                System.Diagnostics.Debug.WriteLine(exception.GetAllInnerExceptionMessagesToString(false));
                System.Diagnostics.Trace.WriteLine(exception);
                throw;
            }
        }

        public async Task<ExternalFile> GetRemediationTestFile(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var dto = await context.RemediationTestFiles.FindAsync(id);
            // Soft-deleted files are also returned here, because FindAsync does not filter on
            // IsDeleted.
            if (dto.IsNull()) throw new NotFoundException();

            var result = _mapper.Map<ExternalFile>(dto);

            result.ParentID = dto.FindingId;

            // Every single-file read downloads the whole blob into Content.
            result.Content = await _blobService.DownloadBlobRemediationTestFileAsync(id);

            return result;
        }

        public async Task<IEnumerable<ExternalFile>> GetAllRemediationTestFiles(Guid findingID)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var existingRemediationTestFiles = await context.RemediationTestFiles
                .Where(testFile => testFile.FindingId.Equals(findingID) && testFile.IsDeleted == false)
                .ToListAsync();

            // The result is materialized with ToList so that the ParentID and display-name changes
            // below stay on the objects that are returned.
            var result = _mapper.Map<IEnumerable<ExternalFile>>(existingRemediationTestFiles).ToList();

            result.ForEach(externalFile =>
            {
                // Finds the source row by matching Id, because ParentID is filled in by hand
                // rather than by the mapping.
                externalFile.ParentID = existingRemediationTestFiles
                    .First(existingRemediationTestFile => existingRemediationTestFile.Id == externalFile.ID).FindingId;

                // Makes one synchronous identity lookup per file.
                externalFile.CreatedByDisplayName = _identityService.GetUserByID(externalFile.CreatedById.ToGuid()).Result.DisplayName;
            });


            return result.OrderByDescending(testFile => testFile.CreatedDate);
        }

        public async Task DeleteRemediationTestFile(Guid id, bool softDelete = true)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();

            var existing = await context.RemediationTestFiles.FindAsync(id);
            // This copy is taken before any change is made, so the audit records the state before
            // the delete.
            var existingUnmodified = _mapper.Map<DTOModels.RemediationTestFile>(existing);

            if (existing.IsNull()) throw new NotFoundException();

            // A soft delete keeps the blob, so RestoreRemediationTestFile can bring the file back.
            if (softDelete) existing.IsDeleted = true;
            else
            {
                // The blob is deleted before the row removal is saved, and the transaction covers
                // only the database change.
                await _blobService.DeleteRemediationTestFileFromBlobAsync(id);
                context.RemediationTestFiles.Remove(existing);
            }

            await context.SaveChangesAsync();
            await transaction.CommitAsync();
            // The audit entry is written after the commit, so a failed audit does not undo the
            // delete.
            await _auditControlChangeRepository.LogEntityChange(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        public async Task RestoreRemediationTestFile(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var existing = await context.RemediationTestFiles.FindAsync(id);
            var existingUnmodified = _mapper.Map<DTOModels.RemediationTestFile>(existing);

            if (existing == null)
                throw new NotFoundException();

            // IsDeleted is cleared and Update marks the entity as modified. The audit entry is
            // written before SaveChangesAsync, and no transaction is used.
            existing.IsDeleted = false;
            context.RemediationTestFiles.Update(existing);
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Update, existing, existingUnmodified);
            await context.SaveChangesAsync();
        }
    }
}
