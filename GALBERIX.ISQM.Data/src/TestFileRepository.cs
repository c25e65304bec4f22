/*
 * Manages the files attached to a test. An upload stores the file content through the blob
 * service, saves a metadata row and logs an audit entry. Reads return mapped TestFile objects.
 * Deletion either flags the row as deleted or removes both the blob and the row, and restore
 * clears that flag. Each method opens and disposes its own ApplicationContext, so no tracked
 * entities carry over between calls. The mapper converts NewTestFile, the data-layer TestFile row
 * and the domain TestFile into one another.
 */
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.File;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public class TestFileRepository : ITestFileRepository
    {
        private readonly IConnectionStringService _connectionStringService;
        private readonly AutoMapper.IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IBlobService _blobService;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;

        public TestFileRepository(IConnectionStringService connectionStringService, AutoMapper.IMapper mapper, IIdentityService identityService
            , IBlobService blobService, IAuditControlChangeRepository auditControlChangeRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _blobService = blobService;
            _auditControlChangeRepository = auditControlChangeRepository;
        }

        public async Task<TestFile> UploadTestFile(Guid testID, IFormFile uploadedFile)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var fileName = Path.GetFileNameWithoutExtension(uploadedFile.FileName);
            var extension = Path.GetExtension(uploadedFile.FileName);

            // The query does not filter on IsDeleted, so soft-deleted files also count when
            // checking for a repeated name.
            var existingFiles = await context.TestFiles.Where(testFile => testFile.TestId == testID).ToListAsync();
            // The name is compared without its extension, using case-sensitive string equality. A
            // clash appends the UTC time formatted as yyyyMMddHHmmss, so "report" becomes
            // "report_" followed by fourteen digits.
            if (existingFiles.Any(x => x.Name.Equals(fileName))) { fileName = $"{fileName}_{DateTime.UtcNow:yyyyMMddHHmmss}"; }

            var newTestFile = new NewTestFile
            {
                TestID = testID,
                FileType = uploadedFile.ContentType,
                Extension = extension,
                Name = fileName
            };

            var newDTO = _mapper.Map<GALBERIX.ISQM.Data.DTOModels.TestFile>(newTestFile);
            // The Id is set before the upload because the blob service receives it together with
            // the file.
            newDTO.Id = Guid.NewGuid();
            newDTO.DataUrl = await _blobService.UploadTestFileToBlobAsync(newDTO.Id, uploadedFile);
            newDTO.CreatedById = await _identityService.GetMyUserID();
            newDTO.CreatedDate = DateTime.Now.ToUniversalTime();

            await context.TestFiles.AddAsync(newDTO);
            await context.SaveChangesAsync();

            // The audit entry is written only after the row has been saved, and it receives the
            // domain object rather than the data row.
            var returnObj = _mapper.Map<TestFile>(newDTO);


            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Create, returnObj);

            return returnObj;
        }

        public async Task<TestFile> GetTestFile(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            var dto = await context.TestFiles.FindAsync(id);

            // GetTestFile does not check IsDeleted, so a soft-deleted file is still returned here.
            if (dto.IsNull())
                throw new NotFoundException();

            TestFile result = _mapper.Map<TestFile>(dto);

            return result;
        }

        public async Task<IEnumerable<TestFile>> GetAllTestFiles(Guid testID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Soft-deleted files are left out of this list.
            var existingTestFiles = await context.TestFiles.Where(testFile => testFile.TestId.Equals(testID) && !testFile.IsDeleted).ToListAsync();

            IEnumerable<TestFile> result = _mapper.Map<IEnumerable<TestFile>>(existingTestFiles);

            // Each file's creator is looked up one at a time to fill in the display name, and the
            // code waits on each lookup before moving on.
            result.ToList().ForEach(testFile => { testFile.CreatedByDisplayName = _identityService.GetUserByID(testFile.CreatedById.ToGuid()).Result.DisplayName; });

            // Files are returned newest first by CreatedDate.
            return result.OrderByDescending(testFile => testFile.CreatedDate);
        }

        public async Task DeleteTestFile(Guid id, bool softDelete = true)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            await using var transaction = await context.Database.BeginTransactionAsync();

            var existing = await context.TestFiles.FindAsync(id);
            // The copy taken before any change serves as the audit's before-state.
            var existingUnmodified = _mapper.Map<GALBERIX.ISQM.Data.DTOModels.TestFile>(existing);

            if (existing.IsNull())
                throw new NotFoundException();

            // A soft delete keeps the blob and the row, which lets RestoreTestFile undo it. A hard
            // delete removes the blob first and then the row.
            if (softDelete)
                existing.IsDeleted = true;
            else
            {
                await _blobService.DeleteTestFileFromBlobAsync(_mapper.Map<TestFile>(existing));
                context.TestFiles.Remove(existing);
            }

            await context.SaveChangesAsync();

            await transaction.CommitAsync();
            // Logging happens after the commit, so the audit records the deletion only once it is
            // saved.
            await _auditControlChangeRepository.LogEntityChange(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        public async Task RestoreTestFile(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var existing = await context.TestFiles.FindAsync(id);
            // The snapshot is taken before IsDeleted changes so the audit can compare the two
            // states.
            var existingUnmodified = _mapper.Map<GALBERIX.ISQM.Data.DTOModels.TestFile>(existing);

            if (existing == null)
                throw new NotFoundException();

            existing.IsDeleted = false;

            // Update marks the whole entity as modified, and SaveChangesAsync below writes the
            // cleared flag.
            context.TestFiles.Update(existing);

            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Restore, existing, existingUnmodified);

            await context.SaveChangesAsync();
        }
    }
}
