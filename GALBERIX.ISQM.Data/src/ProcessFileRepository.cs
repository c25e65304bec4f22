/*
 * Stores and retrieves file records attached to a process, with the file content held in blob
 * storage and the metadata held in the ProcessFiles table. Upload names the file, pushes the
 * content to blob storage, saves the row and then writes an audit entry. Reads map stored rows to
 * ExternalFile and fill in ParentID from ProcessId. Delete, batch delete and restore change the
 * IsDeleted flag or remove rows, passing the audit repository the changed entity together with a
 * mapped copy taken before the change. Each method opens and disposes its own ApplicationContext,
 * so calls share no database state beyond the injected services.
 */
using AutoMapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public class ProcessFileRepository : IProcessFileRepository
    {
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IBlobService _blobService;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;

        public ProcessFileRepository(IConnectionStringService connectionStringService, IMapper mapper, IIdentityService identityService,
            IBlobService blobService, IAuditControlChangeRepository auditControlChangeRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _blobService = blobService;
            _auditControlChangeRepository = auditControlChangeRepository;
        }

        public async Task<ExternalFile> UploadProcessFile(Guid processID, IFormFile uploadedFile)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            try
            {
                // Check existing status document to avoid same file names
                var fileName = Path.GetFileNameWithoutExtension(uploadedFile.FileName);
                var extension = Path.GetExtension(uploadedFile.FileName);
                var existingFiles = await context.ProcessFiles.Where(processFile => processFile.ProcessId == processID).ToListAsync();
                if (existingFiles.Any(x => x.Name.Equals(fileName)))
                {
                    // A clash turns "report" into "report_" followed by the 14-digit UTC
                    // timestamp, and the extension stays separate.
                    fileName += string.Format("_{0:yyyyMMddHHmmss}", DateTime.UtcNow);
                }

                // Save data to database
                var newProcessFile = new NewExternalFile()
                {
                    ParentID = processID,
                    ContentType = uploadedFile.ContentType,
                    Extension = extension,
                    Name = fileName
                };
                var newDTO = _mapper.Map<ProcessFile>(newProcessFile);
                newDTO.Id = Guid.NewGuid(); // Match Filename in Blob Storage with Database ID 
                newDTO.ProcessId = processID;
                // DataUrl is whatever location the blob service returns for content stored under
                // the new Id.
                newDTO.DataUrl = await _blobService.UploadProcessFileToBlobAsync(newDTO.Id, uploadedFile);
                newDTO.CreatedById = await _identityService.GetMyUserID();
                // The creation time is converted to UTC, which matches the UTC timestamp used in
                // the name suffix.
                newDTO.CreatedDate = DateTime.Now.ToUniversalTime();
                await context.ProcessFiles.AddAsync(newDTO);
                await context.SaveChangesAsync();

                // note -- this return is saying ProcessFile is an ExternalFile, which is awkward
                var returnObj = _mapper.Map<ExternalFile>(newDTO);

                // The audit entry is written only after SaveChangesAsync has returned, and it
                // records the mapped ExternalFile rather than the entity.
                await this._auditControlChangeRepository.LogEntityChange<ExternalFile>(AuditChangeTypeEnum.Create, returnObj);

                return returnObj;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                // A bare throw rethrows the exception with its original stack after tracing it.
                throw;
            }
        }

        public async Task<ExternalFile> GetProcessFile(Guid id)
        {
            // local variables
            ProcessFile dto;
            ExternalFile result;

            // validate parameters and/or get the necessary data
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                // FindAsync applies no IsDeleted filter, so soft-deleted files are returned here
                // too.
                dto = await context.ProcessFiles.FindAsync(id);
                if (dto.IsNull()) throw new NotFoundException();
            }

            // prepare the result for return
            result = _mapper.Map<ExternalFile>(dto);
            // ParentID is always set from the row's ProcessId after mapping.
            result.ParentID = dto.ProcessId;
            return result;
        }

        public async Task<IEnumerable<ExternalFile>> GetProcessFiles(IEnumerable<Guid> ids)
        {
            // local variables
            List<ProcessFile> dtos;
            List<ExternalFile> results;

            // validate parameters and/or get the necessary data
            await using var context = new ApplicationContext(_connectionStringService);
            var found = await context.ProcessFiles.Where(processFile => ids.Any(id => id.Equals(processFile.Id))).ToListAsync();
            dtos = found;
            // NotFoundException is thrown only when none of the ids match, so a partial match
            // returns just the rows that were found.
            if (dtos.Count.IsZero()) throw new NotFoundException();

            // prepare the results for return
            results = _mapper.Map<IEnumerable<ExternalFile>>(dtos).ToList();
            // Each mapped result gets its ParentID from the row with the same ID, so the mapped ID
            // must equal the entity Id for First to succeed.
            results.ForEach(result => { result.ParentID = dtos.First(x => x.Id.Equals(result.ID)).ProcessId; });
            return results;
        }

        public async Task<IEnumerable<ExternalFile>> GetAllProcessFiles(Guid processID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            var existingProcessFiles = await context.ProcessFiles
                .Where(processFile => processFile.ProcessId == processID && !processFile.IsDeleted).ToListAsync();

            var result = _mapper.Map<IEnumerable<ExternalFile>>(existingProcessFiles);
            result.ToList().ForEach(processFile =>
            {
                // Each creator lookup is awaited synchronously through Result, one identity call
                // per file, and its DisplayName is stored on the mapped object.
                processFile.CreatedByDisplayName = _identityService.GetUserByID(processFile.CreatedById.ToGuid()).Result.DisplayName;
            });

            // Newest files come first.
            return result.OrderByDescending(processFile => processFile.CreatedDate);
        }

        /// <summary>
        /// Soft delete is the default. Passing false removes the row instead of flagging it.
        /// </summary>
        public async Task DeleteProcessFile(Guid id, bool softDelete = true)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            ProcessFile existing = await context.ProcessFiles.FindAsync(id);

            // A mapped copy is taken before the change so the audit entry can hold the previous
            // values next to the modified entity.
            var existingUnmodified = _mapper.Map<ProcessFile>(existing);

            if (existing.IsNull()) throw new NotFoundException();
            if (softDelete) existing.IsDeleted = true;
            else context.ProcessFiles.Remove(existing);

            await context.SaveChangesAsync();
            // The transaction commits before the audit call, so the delete is kept whatever the
            // audit logging does.
            await transaction.CommitAsync();

            // The change type follows softDelete, so soft and hard deletes are recorded
            // differently.
            await this._auditControlChangeRepository.LogEntityChange<ProcessFile>(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        public async Task BatchDeleteProcessFiles(IEnumerable<Guid> ids, bool softDelete)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var existing = await context.ProcessFiles
                .Where(processFile => ids.Any(id => id.Equals(processFile.Id))).ToListAsync();

            var existingUnmodified = _mapper.Map<IEnumerable<ProcessFile>>(existing);

            if (existing.IsNull()) throw new NotFoundException();
            // For a soft delete, every matched row is flagged and saved in a single
            // SaveChangesAsync inside the transaction.
            if (softDelete) existing.ToList().ForEach(processFile => { processFile.IsDeleted = true; });
            else context.ProcessFiles.RemoveRange(existing);

            await context.SaveChangesAsync();
            await transaction.CommitAsync();

            // The audit repository receives the whole list, once with the new values and once with
            // the snapshot mapped before the change.
            await this._auditControlChangeRepository.LogEntityChange<IEnumerable<ProcessFile>>(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        public async Task RestoreProcessFile(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var existing = await context.ProcessFiles.FindAsync(id);

            var existingUnmodified = _mapper.Map<ProcessFile>(existing);

            if (existing == null) throw new NotFoundException();

            // Restoring only clears IsDeleted. The name and the blob content are left as they
            // were.
            existing.IsDeleted = false;
            context.ProcessFiles.Update(existing);
            await this._auditControlChangeRepository.LogEntityChange<ProcessFile>(AuditChangeTypeEnum.Restore, existing, existingUnmodified);
            await context.SaveChangesAsync();
        }
    }
}
