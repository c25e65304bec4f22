using AutoMapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public class ApplicationPermissionRepository : IApplicationPermissionRepository
    {
        #region DI CTOR
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        private readonly INotificationRepository _notificationRepository;

        public ApplicationPermissionRepository(IConnectionStringService connectionStringService,
                          IMapper mapper,
                          IIdentityService identityService,
                          IAuditControlChangeRepository auditControlChangeRepository,
                          INotificationRepository notificationRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _auditControlChangeRepository = auditControlChangeRepository;
            _notificationRepository = notificationRepository;
        }
        #endregion

        #region Public Methods
        public async Task<bool> IsAppAdminRoleAssigned(Roles newApplicationPermissionRole)
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                return await context.ApplicationPermissions.AnyAsync(x => x.RoleId == (int)newApplicationPermissionRole && !x.IsDeleted);
            }
        }

        /// <summary>
        /// The user's display name and email are taken from the directory. The user is told of the
        /// role they were given.
        /// </summary>
        public async Task<Domain.ApplicationPermission> CreateApplicationPermission(NewApplicationPermission newApplicationPermission)
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                await using (var transaction = await context.Database.BeginTransactionAsync())
                {
                    var myUserID = await _identityService.GetMyUserID();
                    var user = await _identityService.GetUserByID(newApplicationPermission.UserId);

                    DTOModels.ApplicationPermission newDTO = _mapper.Map<DTOModels.ApplicationPermission>(newApplicationPermission);
                    newDTO.Id = Guid.NewGuid();
                    newDTO.DisplayName = user?.DisplayName;
                    newDTO.Email = user?.Mail;
                    newDTO.CreatedById = myUserID;
                    newDTO.LastModifiedById = myUserID;
                    newDTO.LastModifiedDate = DateTime.Now.ToUniversalTime();
                    newDTO.CreatedDate = newDTO.LastModifiedDate;

                    try
                    {
                        await context.ApplicationPermissions.AddAsync(newDTO);
                        await context.SaveChangesAsync();
                        await transaction.CommitAsync();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex);
                        await transaction.RollbackAsync();
                        throw;
                    }

                    Domain.ApplicationPermission returnObj = _mapper.Map<Domain.ApplicationPermission>(newDTO);

                    await _notificationRepository.CreateUserNotification(new[] { returnObj.UserId }, returnObj, NotificationTypeEnum.UserRole, NotificationTriggerConditionEnum.UserRole_Created, null);

                    await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Create, returnObj);

                    return returnObj;
                }
            }
        }

        /// <summary>
        /// Ordered by display name. A page size below 1 returns every row.
        /// </summary>
        public async Task<ReadAllApplicationPermissions> GetAllApplicationPermissions(int page = 0, int pageSize = -1, bool getSoftDeleted = false)
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                var query = context.ApplicationPermissions.Where(x => x.IsDeleted == getSoftDeleted).OrderBy(x => x.DisplayName);
                var totalPermissions = await query.CountAsync();
                var existing = pageSize > 0 ? await query.Skip(page * pageSize).Take(pageSize).ToListAsync() : await query.ToListAsync();

                return new ReadAllApplicationPermissions
                {
                    ApplicationPermissions = existing.Select(x => _mapper.Map<Domain.ApplicationPermission>(x)).ToList(),
                    Page = page,
                    TotalPermissions = totalPermissions
                };
            }
        }

        public async Task<Domain.ApplicationPermission> GetApplicationPermission(Guid id)
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                var existing = await context.ApplicationPermissions.FindAsync(id);

                if (existing.IsNull()) throw new NotFoundException();

                return _mapper.Map<Domain.ApplicationPermission>(existing);
            }
        }

        /// <summary>
        /// A permission that is not deleted is preferred over a deleted one of the same user.
        /// </summary>
        public async Task<Domain.ApplicationPermission> GetApplicationPermissionByUserId(Guid userId)
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                var existing = await context.ApplicationPermissions.Where(x => x.UserId == userId).OrderBy(x => x.IsDeleted).FirstOrDefaultAsync();

                return existing.IsNull() ? null : _mapper.Map<Domain.ApplicationPermission>(existing);
            }
        }

        public async Task UpdateApplicationPermission(UpdateApplicationPermission updatePermission)
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                await using (var transaction = await context.Database.BeginTransactionAsync())
                {
                    var existing = await context.ApplicationPermissions.FindAsync(updatePermission.ID);

                    if (existing.IsNull()) throw new NotFoundException();

                    var existingUnmodified = _mapper.Map<DTOModels.ApplicationPermission>(existing);

                    existing.RoleId = (int)updatePermission.Role;
                    existing.LastModifiedById = await _identityService.GetMyUserID();
                    existing.LastModifiedDate = DateTime.Now.ToUniversalTime();

                    context.ApplicationPermissions.Update(existing);

                    await context.SaveChangesAsync();
                    await transaction.CommitAsync();

                    await _notificationRepository.CreateUserNotification(new[] { existing.UserId }, _mapper.Map<Domain.ApplicationPermission>(existing), NotificationTypeEnum.UserRole, NotificationTriggerConditionEnum.UserRole_Updated, null);

                    await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Update, existing, existingUnmodified);
                }
            }
        }

        /// <summary>
        /// Only a soft delete tells the user, because a hard delete leaves no permission row to
        /// address the notification to.
        /// </summary>
        public async Task DeleteApplicationPermission(Guid id, bool softDelete = true)
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                await using (var transaction = await context.Database.BeginTransactionAsync())
                {
                    var existing = await context.ApplicationPermissions.FindAsync(id);

                    if (existing.IsNull()) throw new NotFoundException();

                    var existingUnmodified = _mapper.Map<DTOModels.ApplicationPermission>(existing);

                    if (softDelete)
                    {
                        existing.LastModifiedById = await _identityService.GetMyUserID();
                        existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                        existing.IsDeleted = true;
                    }
                    else
                    {
                        context.ApplicationPermissions.Remove(existing);
                        existing = null;
                    }

                    await context.SaveChangesAsync();
                    await transaction.CommitAsync();

                    if (softDelete)
                        await _notificationRepository.CreateUserNotification(new[] { existing.UserId }, _mapper.Map<Domain.ApplicationPermission>(existing), NotificationTypeEnum.UserRole, NotificationTriggerConditionEnum.UserRole_Deleted, null);

                    await _auditControlChangeRepository.LogEntityChange(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
                }
            }
        }

        public async Task RestoreApplicationPermission(Guid id)
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                var existing = await context.ApplicationPermissions.FindAsync(id);

                if (existing.IsNull()) throw new NotFoundException();

                var existingUnmodified = _mapper.Map<DTOModels.ApplicationPermission>(existing);

                existing.LastModifiedById = await _identityService.GetMyUserID();
                existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                existing.IsDeleted = false;

                context.ApplicationPermissions.Update(existing);
                await context.SaveChangesAsync();

                await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Restore, existing, existingUnmodified);
            }
        }

        public async Task<IEnumerable<Domain.Role>> GetRoles()
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                var existing = await context.Roles.OrderBy(x => x.Id).ToListAsync();

                return existing.Select(x => _mapper.Map<Domain.Role>(x)).ToList();
            }
        }

        /// <summary>
        /// The user IDs of every permission that is not deleted.
        /// </summary>
        public async Task<IEnumerable<Guid>> GetAppUserIds()
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                return await context.ApplicationPermissions.Where(x => !x.IsDeleted).Select(x => x.UserId).Distinct().ToListAsync();
            }
        }

        public async Task<IEnumerable<Domain.ApplicationPermission>> SearchApplicationPermissionsByEmail(string email)
        {
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                var existing = await context.ApplicationPermissions.Where(x => !x.IsDeleted && x.Email.Contains(email)).OrderBy(x => x.Email).ToListAsync();

                return existing.Select(x => _mapper.Map<Domain.ApplicationPermission>(x)).ToList();
            }
        }

        public async Task<IEnumerable<ExportApplicationPermission>> ExportAllApplicationPermissions()
        {
            ReadAllApplicationPermissions permissions = await GetAllApplicationPermissions();

            return permissions.ApplicationPermissions.Select(x => _mapper.Map<ExportApplicationPermission>(x)).ToList();
        }
        #endregion
    }
}
