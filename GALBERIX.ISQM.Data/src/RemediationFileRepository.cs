/*
 * Keeps remediation files for a finding, with the file bytes in blob storage through IBlobService
 * and a metadata row in the RemediationFiles table. Each method opens its own ApplicationContext,
 * so no tracked entity is shared between calls. Upload maps a NewRemediationFile to the DTO, then
 * fills in the id, blob URL, creator and UTC creation time before saving and auditing a Create.
 * Reads map DTOs back to RemediationFile through AutoMapper, and only the finding-wide list hides
 * soft-deleted rows and adds creator display names. Deletes and restores pass both the changed
 * entity and a copy mapped before the change to the audit repository.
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
using NewRemediationFile = GALBERIX.ISQM.Domain.Create.NewRemediationFile;
using RemediationFile = GALBERIX.ISQM.Domain.File.RemediationFile;

namespace GALBERIX.ISQM.Data
{
    public class RemediationFileRepository : IRemediationFileRepository
    {
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IBlobService _blobService;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;

        public RemediationFileRepository(IConnectionStringService connectionStringService, IMapper mapper,
            IIdentityService identityService, IBlobService blobService, IAuditControlChangeRepository auditControlChangeRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _blobService = blobService;
            _auditControlChangeRepository = auditControlChangeRepository;
        }

        public async Task<RemediationFile> UploadRemediationFile(Guid findingID, IFormFile uploadedFile)
        {
            try
            {
                await using var context = new ApplicationContext(_connectionStringService);
                // For an upload named "report.v2.pdf", the name becomes "report.v2" and the
                // extension becomes ".pdf", with the dot included.
                var fileName = Path.GetFileNameWithoutExtension(uploadedFile.FileName);
                var extension = Path.GetExtension(uploadedFile.FileName);

                // checking for duplicate filenames of existing records
                var existingFiles = await context.RemediationFiles.Where(remediationFile => remediationFile.FindingId == findingID).ToListAsync();
                // The comparison runs in memory after ToListAsync and is case-sensitive, so
                // "Report" and "report" are not treated as duplicates.
                if (existingFiles.Any(x => x.Name.Equals(fileName)))
                {
                    // Adds an underscore and a 14-digit UTC timestamp. The name is checked only
                    // once, and the suffix only changes from one second to the next.
                    fileName = $"{fileName}_{DateTime.UtcNow:yyyyMMddHHmmss}";
                }

                var newRemediationFile = new NewRemediationFile
                {
                    FindingID = findingID,
                    ContentType = uploadedFile.ContentType,
                    Extension = extension,
                    Name = fileName,
                    
                };

                // The mapping supplies only the fields set above. Id, DataUrl, CreatedById and
                // CreatedDate are filled in afterwards.
                var newDTO = _mapper.Map<DTOModels.RemediationFile>(newRemediationFile);

                // The id is created before the upload because the blob is stored under the same
                // Guid as the row.
                newDTO.Id = Guid.NewGuid();
                newDTO.DataUrl = await _blobService.UploadRemediationFileToBlobAsync(newDTO.Id, uploadedFile);
                newDTO.CreatedById = await _identityService.GetMyUserID();
                newDTO.CreatedDate = DateTime.Now.ToUniversalTime();
                await context.RemediationFiles.AddAsync(newDTO);

                await context.SaveChangesAsync();

                // The audit entry is written only after the row is saved, and it is given null as
                // the previous state because a create has none.
                var returnObj = _mapper.Map<RemediationFile>(newDTO);

                await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Create, returnObj, null);

                return returnObj;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e);
                // A bare throw rethrows the exception after tracing it and keeps the original
                // stack trace.
                throw;
            }
        }

        /// <summary>
        /// Returns soft-deleted files too, unlike GetAllRemediationFiles below.
        /// </summary>
        public async Task<RemediationFile> GetRemediationFile(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var dto = await context.RemediationFiles.FindAsync(id);
            // A missing id raises NotFoundException rather than returning null.
            if (dto.IsNull()) throw new NotFoundException();

            var result = _mapper.Map<RemediationFile>(dto);

            return result;
        }

        public async Task<IEnumerable<RemediationFile>> GetRemediationFiles(IEnumerable<Guid> ids)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            try
            {
                // The filter runs over rows, so each matching row appears once even if its id is
                // repeated in ids.
                var dtos = await context.RemediationFiles
                    .Where(remediationFile => ids.Any(id => id.Equals(remediationFile.Id)))
                    .ToListAsync();
                // An empty match is reported as NotFoundException rather than an empty list. Ids
                // that are missing are skipped silently as long as at least one id matches.
                // Soft-deleted files are found too, as GetProcessFiles finds them.
                if (dtos.Count.IsZero()) throw new NotFoundException();

                var result = _mapper.Map<IEnumerable<RemediationFile>>(dtos);

                return result;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.Write(e);
                throw;
            }
        }

        public async Task<IEnumerable<RemediationFile>> GetAllRemediationFiles(Guid findingID)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            // This filter is the only read in this class that excludes soft-deleted rows.
            var existingRemediationFiles = await context.RemediationFiles
                    .Where(remediationFile => remediationFile.FindingId == findingID && remediationFile.IsDeleted == false)
                    .ToListAsync();

            var result = _mapper.Map<IEnumerable<RemediationFile>>(existingRemediationFiles);

            // Makes one identity lookup per file and waits for each one synchronously, then copies
            // that user's DisplayName onto the result.
            result.ToList().ForEach(remediationFile =>
                remediationFile.CreatedByDisplayName = _identityService.GetUserByID(remediationFile.CreatedById.ToGuid()).Result.DisplayName);

            // Sorts the newest uploads first.
            return result.OrderByDescending(remediationFile => remediationFile.CreatedDate);
        }

        public async Task DeleteRemediationFile(Guid id, bool softDelete = true)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // The transaction covers only the save. The audit entry is written after the commit,
            // so if the audit fails the delete still stands.
            await using var transaction = await context.Database.BeginTransactionAsync();

            var existing = await context.RemediationFiles.FindAsync(id);
            // This copy is taken before IsDeleted changes, so the audit gets the earlier state.
            var existingUnmodified = _mapper.Map<DTOModels.RemediationFile>(existing);

            if (existing.IsNull()) throw new NotFoundException();

            // A soft delete keeps both the row and the blob. A hard delete removes only the row,
            // and this method does not touch the blob.
            if (softDelete) existing.IsDeleted = true;
            else context.RemediationFiles.Remove(existing);

            await context.SaveChangesAsync();
            await transaction.CommitAsync();
            await _auditControlChangeRepository.LogEntityChange(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        public async Task BatchDeleteRemediationFiles(IEnumerable<Guid> ids, bool softDelete)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();

            // Ids with no matching row are skipped, and ids that match nothing at all still lead
            // to a save and an audit entry with an empty list.
            var existing = await context.RemediationFiles.Where(remediationFile => ids.Any(id => id.Equals(remediationFile.Id))).ToListAsync();
            var existingUnmodified = _mapper.Map<IEnumerable<DTOModels.RemediationFile>>(existing);

            if (existing.IsNull()) throw new NotFoundException();

            // The entities are the tracked instances, so setting the flag through the copied list
            // still marks them as modified for SaveChangesAsync.
            if (softDelete) existing.ToList().ForEach(remediationFile => remediationFile.IsDeleted = true);
            else context.RemediationFiles.RemoveRange(existing);

            await context.SaveChangesAsync();
            await transaction.CommitAsync();
            // The whole list and the whole pre-change list are audited as a single entry.
            await _auditControlChangeRepository.LogEntityChange(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        public async Task RestoreRemediationFile(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var existing = await context.RemediationFiles.FindAsync(id);
            var existingUnmodified = _mapper.Map<DTOModels.RemediationFile>(existing);

            if (existing == null)
                throw new NotFoundException();

            // Restore uses no transaction, and it writes the audit entry before the change is
            // saved.
            existing.IsDeleted = false;
            context.RemediationFiles.Update(existing);
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Update, existing, existingUnmodified);
            await context.SaveChangesAsync();
        }
    }
}
