/*
 * Stores import workbooks for an evaluation period and keeps a log of import errors. Each method
 * opens its own ApplicationContext, so no tracked state carries from one call to the next. Writes
 * run inside a database transaction, and the audit record goes to IAuditControlChangeRepository
 * only after that transaction commits. An upload sends the content to IBlobService under the row's
 * new id before the row is saved, while DeleteFile only flags the row. Creator display names come
 * from loading every ApplicationPermission and matching on user id.
 */
using AutoMapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.File;
using GALBERIX.ISQM.Domain.Read;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Import workbooks uploaded for an evaluation period (the content is kept in blob storage under the file's
    /// id) and the errors logged while importing them.
    /// </summary>
    public class ImportFileRepository : IImportFileRepository
    {
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IBlobService _blobService;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;

        public ImportFileRepository(IConnectionStringService connectionStringService, IMapper mapper, IIdentityService identityService,
            IBlobService blobService, IAuditControlChangeRepository auditControlChangeRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _blobService = blobService;
            _auditControlChangeRepository = auditControlChangeRepository;
        }

        /// <summary>
        /// Resolves a user id against a permission list the caller has already loaded, so a whole
        /// page of files needs one query for all names. A user with no matching permission row
        /// shows as Unknown.
        /// </summary>
        private static string DisplayName(List<DTOModels.ApplicationPermission> existingAppPermissions, Guid? userId)
        {
            return existingAppPermissions.FirstOrDefault(x => x.UserId == userId)?.DisplayName ?? "Unknown";
        }

        public async Task<ImportFile> UploadFile(Guid evaluationPeriodID, IFormFile uploadedFile, string fileDescription = null)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();

            // As with process files, a name already used in the period gets a UTC timestamp appended.
            var fileName = Path.GetFileNameWithoutExtension(uploadedFile.FileName);
            // The check does not filter on IsDeleted, so a name held only by a soft-deleted file
            // still gets the suffix. For example, a second Budget.xlsx in the same period is
            // stored as Budget_ followed by fourteen digits in yyyyMMddHHmmss form.
            if (await context.ImportFiles.AnyAsync(x => x.EvaluationPeriodId == evaluationPeriodID && x.Name == fileName))
                fileName += string.Format("_{0:yyyyMMddHHmmss}", DateTime.UtcNow);

            // Name holds the file name without its extension, and Extension holds the extension:
            // Budget.xlsx gives Name Budget and Extension .xlsx.
            var newDTO = new DTOModels.ImportFile
            {
                Id = Guid.NewGuid(), // Match Filename in Blob Storage with Database ID
                EvaluationPeriodId = evaluationPeriodID,
                Name = fileName,
                Description = fileDescription,
                FileType = uploadedFile.ContentType,
                Extension = Path.GetExtension(uploadedFile.FileName),
                CreatedById = await _identityService.GetMyUserID(),
                CreatedDate = DateTime.Now.ToUniversalTime()
            };
            // The blob is written before the row is added so that its URL can be stored on the
            // row. The transaction covers only the database write.
            newDTO.DataUrl = await _blobService.UploadImportFileToBlobAsync(newDTO.Id, uploadedFile);

            await context.ImportFiles.AddAsync(newDTO);
            await context.SaveChangesAsync();
            await transaction.CommitAsync();

            // The audit entry is written after the commit, so an exception from it leaves the
            // stored file in place and still propagates to the caller.
            var returnObj = _mapper.Map<ImportFile>(newDTO);
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Create, returnObj);
            return returnObj;
        }

        public async Task<ImportFile> GetFile(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // FindAsync looks up by key alone, so a soft-deleted file is still returned here.
            var dto = await context.ImportFiles.FindAsync(id);
            if (dto.IsNull()) throw new NotFoundException();

            var returnObj = _mapper.Map<ImportFile>(dto);
            returnObj.CreatedByDisplayName = DisplayName(context.ApplicationPermissions.ToList(), dto.CreatedById);
            return returnObj;
        }

        /// <summary>
        /// One page (zero based) of the period's files, searched in name and description.
        /// </summary>
        public async Task<ReadAllImportFiles> GetAllFiles(Guid evaluationPeriodID, int page, int pageSize, string searchParameters, ImportFileOrderBy importFileOrderBy, bool isDescending)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // A null search matches every file; otherwise the text must occur in the name or the
            // description. Soft-deleted files never appear.
            var query = context.ImportFiles.Where(x => x.EvaluationPeriodId == evaluationPeriodID && !x.IsDeleted &&
                                                       (searchParameters == null || x.Name.Contains(searchParameters) || x.Description.Contains(searchParameters)));
            // The key is typed as object so one expression can hold string, id and date keys. Any
            // order value other than the three named ones sorts by creation date.
            Expression<Func<DTOModels.ImportFile, object>> orderBy = importFileOrderBy switch
            {
                ImportFileOrderBy.Name => x => x.Name,
                ImportFileOrderBy.Description => x => x.Description,
                ImportFileOrderBy.CreatedByID => x => x.CreatedById,
                _ => x => x.CreatedDate
            };
            query = isDescending ? query.OrderByDescending(orderBy) : query.OrderBy(orderBy);

            var existingAppPermissions = context.ApplicationPermissions.ToList();
            // page is zero based: page 2 with pageSize 20 skips 40 rows and takes the next 20.
            // Rows are mapped to ImportFile first and from there to the list item type, so both
            // mappings must exist.
            var files = _mapper.Map<List<ImportFileListItem>>(_mapper.Map<List<ImportFile>>(await query.Skip(page * pageSize).Take(pageSize).ToListAsync()));
            files.ForEach(file => file.CreatedByDisplayName = DisplayName(existingAppPermissions, file.CreatedById));

            // TotalImportFiles counts the whole filtered query rather than the page, so a caller
            // can work out the number of pages.
            return new ReadAllImportFiles { ImportFiles = files, Page = page, TotalImportFiles = await query.CountAsync() };
        }

        public async Task<IEnumerable<ImportFile>> GetAllFileNames(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Returns whole ImportFile objects, not just their names, for the undeleted files in
            // name order.
            return _mapper.Map<List<ImportFile>>(await context.ImportFiles.Where(x => x.EvaluationPeriodId == evaluationPeriodID && !x.IsDeleted).OrderBy(x => x.Name).ToListAsync());
        }

        /// <summary>
        /// A soft delete; the blob is the caller's to remove.
        /// </summary>
        public async Task DeleteFile(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var existing = await context.ImportFiles.FindAsync(id);
            if (existing.IsNull()) throw new NotFoundException();

            // The copy is taken before IsDeleted is set, so the audit entry has both the earlier
            // and the later state. A file that is already deleted is found and flagged again
            // rather than reported as missing.
            var existingUnmodified = _mapper.Map<ImportFile>(existing);
            existing.IsDeleted = true;
            await context.SaveChangesAsync();
            await transaction.CommitAsync();

            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.SoftDelete, _mapper.Map<ImportFile>(existing), existingUnmodified);
        }

        /// <summary>
        /// One row per message, numbered from 1 in the order given, under the file name and the current user.
        /// </summary>
        public async Task LogImportFileErrors(IEnumerable<string> errorLog, string fileName)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            // One user and one timestamp serve the whole batch, so every row of a log shares
            // CreatedDate. GetAllImportFileErrors relies on this to keep a log's rows together.
            var myUserID = await _identityService.GetMyUserID();
            var myName = await _identityService.GetMyName();
            var now = DateTime.Now.ToUniversalTime();

            // Ordinal is the position plus one, so a log of three messages gets 1, 2 and 3. An
            // empty log adds no rows but still commits and passes an empty list to the audit.
            var errors = errorLog.Select((error, index) => new DTOModels.ImportError { Id = Guid.NewGuid(), Ordinal = index + 1, FileName = fileName, ErrorDescription = error, CreatedById = myUserID, CreatedByName = myName, CreatedDate = now }).ToList();
            context.ImportErrors.AddRange(errors);
            await context.SaveChangesAsync();
            await transaction.CommitAsync();

            await _auditControlChangeRepository.BatchLogEntityChanges(AuditChangeTypeEnum.Create, errors);
        }

        /// <summary>
        /// Every logged error, newest first, in their order within each log.
        /// </summary>
        public async Task<IEnumerable<ImportError>> GetAllImportFileErrors()
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Rows are not filtered by file, user or period. Two logs written at the same instant
            // would share a CreatedDate and be interleaved by ordinal.
            return _mapper.Map<List<ImportError>>(await context.ImportErrors.OrderByDescending(x => x.CreatedDate).ThenBy(x => x.Ordinal).ToListAsync());
        }
    }
}
