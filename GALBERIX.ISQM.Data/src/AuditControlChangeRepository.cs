/*
 * Records changes to entities as ChangeLog rows and reads them back with search, sorting and
 * paging. The three logging methods turn their arguments into (change type, after, before) triples
 * and pass them to SaveChangeLogs. SaveChangeLogs gives every row in one call the same user,
 * display name and UTC time, and writes them all in one transaction. NewChangeLog serialises each
 * side to JSON. Both GetAll overloads filter through Search; the unpaged one returns everything
 * newest first, while the paged one counts the matches before it orders and slices.
 */
using AutoMapper;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Read;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Writes and reads the change log. Each entry holds the changed entity serialised as JSON
    /// before (PreviousValue) and after (CurrentValue) the change.
    /// </summary>
    public class AuditControlChangeRepository : IAuditControlChangeRepository
    {
        #region Properties

        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;

        /// <summary>
        /// Json.NET's ReferenceLoopHandling.Ignore leaves out a property that leads back to an
        /// object already being written, so entities with back-references serialise instead of
        /// throwing; the settings are static and shared by every instance.
        /// </summary>
        private static readonly JsonSerializerSettings _serializerSettings = new() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
        #endregion

        #region Constructor
        public AuditControlChangeRepository(IConnectionStringService connectionStringService, IMapper mapper, IIdentityService identityService)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Builds one entry. Callers pass the entity as it is after the change first and as it was
        /// before second; either may be null (nothing after a hard delete, nothing before a create).
        /// </summary>
        private static DTOModels.ChangeLog NewChangeLog(AuditChangeTypeEnum changeType, object current, object previous, Guid myUserID, string myName, DateTime loggedDate)
        {
            // Key and type come from whichever side exists, preferring the after-side: after a
            // hard delete current is null and previous supplies them; when both are null the key
            // is Guid.Empty and the type null.
            object entity = current ?? previous;

            return new DTOModels.ChangeLog
            {
                Id = Guid.NewGuid(),
                EntityKey = entity?.GetPropertyValueByName<Guid>("ID") ?? Guid.Empty,
                EntityType = entity?.GetType().Name,
                ChangeType = changeType.EnumToString(),
                CurrentValue = current.IsNull() ? null : JsonConvert.SerializeObject(current, _serializerSettings),
                PreviousValue = previous.IsNull() ? null : JsonConvert.SerializeObject(previous, _serializerSettings),
                LoggedById = myUserID,
                LoggedBy = myName,
                LoggedDate = loggedDate
            };
        }

        private async Task SaveChangeLogs(IEnumerable<(AuditChangeTypeEnum changeType, object current, object previous)> changes)
        {
            await using ApplicationContext context = new(_connectionStringService);
            await using IDbContextTransaction transaction = await context.Database.BeginTransactionAsync();

            // The identity service supplies only the user ID; the display name is looked up
            // separately, and it is null when the user has no ApplicationPermissions row.
            Guid myUserID = await _identityService.GetMyUserID();
            string myName = await context.ApplicationPermissions.Where(x => x.UserId == myUserID).Select(x => x.DisplayName).FirstOrDefaultAsync();
            // One timestamp for the whole call, so every row of a batch carries the same
            // LoggedDate.
            DateTime loggedDate = DateTime.Now.ToUniversalTime();

            try
            {
                // All rows are added first and saved with one SaveChangesAsync, so a batch is
                // stored completely or not at all.
                foreach (var change in changes)
                    await context.ChangeLogs.AddAsync(NewChangeLog(change.changeType, change.current, change.previous, myUserID, myName, loggedDate));

                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch (Exception e)
            {
                // The exception is traced and the transaction rolled back, then rethrown unchanged
                // so the caller sees the original failure.
                Trace.WriteLine(e);
                await transaction.RollbackAsync();
                throw;
            }
        }

        /// <summary>
        /// A search matches the user, the entity type or the change type anywhere in the text, or
        /// the year of the logged date when the search is a number.
        /// </summary>
        private static IQueryable<DTOModels.ChangeLog> Search(IQueryable<DTOModels.ChangeLog> changeLogs, string searchParameters)
        {
            // A null or blank search returns the query unfiltered.
            if (searchParameters.IsNullOrWhiteSpace()) return changeLogs;

            // When the parse fails, year stays 0, which no stored date has, so only the text tests
            // can match; a search of digits such as 5 also compares the year with 5.
            int.TryParse(searchParameters, out int year);

            // The text tests are substring matches on each column, combined with OR, so one match
            // in any column is enough.
            return changeLogs.Where(x => x.LoggedBy.Contains(searchParameters) || x.EntityType.Contains(searchParameters) || x.ChangeType.Contains(searchParameters) || x.LoggedDate.Value.Year == year);
        }
        #endregion

        #region Public methods

        public async Task LogEntityChange<T>(AuditChangeTypeEnum changeType, T domainObject, T currentDomainObject = default)
        {
            // The first argument is logged as the value after the change and the second as the
            // value before it.
            await SaveChangeLogs(new[] { (changeType, (object)domainObject, (object)currentDomainObject) });
        }

        /// <summary>
        /// The second list, when given, is paired with the first by position.
        /// </summary>
        public async Task BatchLogEntityChanges<T>(AuditChangeTypeEnum changeType, IEnumerable<T> domainObjects, IEnumerable<T> currentDomainObjects = null)
        {
            // Materialised once so that ElementAtOrDefault indexes a list rather than
            // re-enumerating the sequence for every element.
            List<T> previousObjects = currentDomainObjects?.ToList();

            // Pairing example: with three objects in the first list and two in the second, the
            // third entry gets default of T (null for a class) as its before-value; with no second
            // list, every entry gets null.
            await SaveChangeLogs(domainObjects.Select((domainObject, index) => (changeType, (object)domainObject, previousObjects.IsNull() ? null : (object)previousObjects.ElementAtOrDefault(index))).ToList());
        }

        /// <summary>
        /// Logs each child entity (for example a relationship, standard, citation or owner row)
        /// with the change type and, when asked, the parent as updated from its unmodified state.
        /// </summary>
        public async Task BatchLogChildEntityChanges<T>(IEnumerable<T> childEntities, AuditChangeTypeEnum changeType, bool logChildEntities = true, bool logParentEntity = false, object parentEntity = null, object parentEntityUnmodified = null)
        {
            var changes = new List<(AuditChangeTypeEnum changeType, object current, object previous)>();

            if (logChildEntities)
                changes.AddRange(childEntities.Select(child => changeType == AuditChangeTypeEnum.Delete ? (changeType, (object)null, (object)child) : (changeType, (object)child, (object)null)));

            // The parent is logged only when asked and when at least one side exists, always as an
            // Update, whatever changeType says.
            if (logParentEntity && (parentEntity.IsNotNull() || parentEntityUnmodified.IsNotNull()))
                changes.Add((AuditChangeTypeEnum.Update, parentEntity, parentEntityUnmodified));

            // With nothing to log, no connection or transaction is opened.
            if (changes.Any())
                await SaveChangeLogs(changes);
        }

        public async Task<IEnumerable<DTOModels.ChangeLog>> GetAll(string searchParameters = null)
        {
            await using ApplicationContext context = new(_connectionStringService);

            // Unpaged, newest first, using the same Search filter as the paged overload.
            return await Search(context.ChangeLogs, searchParameters).OrderByDescending(x => x.LoggedDate).ToListAsync();
        }

        public async Task<ReadAllChangeLogs> GetAll(int page = 0, int pageSize = 20, string searchParameters = null, ChangeLogOrderBy orderBy = ChangeLogOrderBy.LoggedDate, bool isDescending = true)
        {
            await using ApplicationContext context = new(_connectionStringService);

            IQueryable<DTOModels.ChangeLog> changeLogs = Search(context.ChangeLogs, searchParameters);
            // Counted after the search but before paging, so TotalLogs is the number of matches,
            // not the size of the page.
            int totalLogs = await changeLogs.CountAsync();

            // Any orderBy value without its own case falls back to LoggedDate.
            changeLogs = orderBy switch
            {
                ChangeLogOrderBy.LoggedBy => isDescending ? changeLogs.OrderByDescending(x => x.LoggedBy) : changeLogs.OrderBy(x => x.LoggedBy),
                ChangeLogOrderBy.EntityType => isDescending ? changeLogs.OrderByDescending(x => x.EntityType) : changeLogs.OrderBy(x => x.EntityType),
                ChangeLogOrderBy.ChangeType => isDescending ? changeLogs.OrderByDescending(x => x.ChangeType) : changeLogs.OrderBy(x => x.ChangeType),
                _ => isDescending ? changeLogs.OrderByDescending(x => x.LoggedDate) : changeLogs.OrderBy(x => x.LoggedDate)
            };

            // page is zero-based: page 2 with pageSize 20 skips 40 rows and returns rows 41 to 60,
            // or fewer at the end.
            List<DTOModels.ChangeLog> dto = await changeLogs.Skip(page * pageSize).Take(pageSize).ToListAsync();

            // Rows are mapped to domain change logs only after the query has run.
            return new ReadAllChangeLogs
            {
                ChangeLogs = dto.Select(x => _mapper.Map<Domain.ChangeLog>(x)).ToList(),
                Page = page,
                TotalLogs = totalLogs
            };
        }
        #endregion
    }
}
