/*
 * Stores and reads standards, the three risk scales, and the map that gives each pair of
 * possibility of occurrence and significance of effect a risk level. Each public method opens its
 * own ApplicationContext. The generic helpers reach columns by name through EF.Property and the
 * change tracker, so one helper serves every scale. Creates, updates and deletes run in a
 * transaction and are passed to the audit repository only after commit, so a write that fails logs
 * nothing. The TypeIsNotInUse, HasRelatedItems and HasMinimumRemaining methods only answer
 * questions; none of the write methods in this class calls them.
 */
using AutoMapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Standards, risk levels, possibilities of occurrence, significances of effect and the complex
    /// risk level map. The four scales share one shape (Id, Name, Type where they have one, the
    /// created/modified metadata and IsDeleted), so their reads and writes go through the generic
    /// helpers below. An update also carries IsDeleted, which is how a soft deleted entry is restored.
    /// </summary>
    public class DefaultRepository : IDefaultRepository
    {
        #region Properties
        /// <summary>
        /// The fewest possibilities of occurrence (or significances of effect) a delete may leave.
        /// </summary>
        private const int MINIMUM_REMAINING = 1;

        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        /// <summary>
        /// Receives one entry after each committed create, update or delete made through the
        /// generic helpers.
        /// </summary>
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        #endregion

        #region Constructor
        public DefaultRepository(IConnectionStringService connectionStringService, IMapper mapper, IIdentityService identityService, IAuditControlChangeRepository auditControlChangeRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _auditControlChangeRepository = auditControlChangeRepository;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Works through the change tracker by property name, so every name used must be a mapped
        /// property of the entity; on a new row it also replaces whatever Id the mapper produced
        /// with a fresh Guid.
        /// </summary>
        private static void SetMetadata(ApplicationContext context, object dto, Guid myUserID, bool isNew)
        {
            var entry = context.Entry(dto);
            // One value of now is used for both stamps, so a new row's created and modified times
            // are equal, in UTC.
            DateTime now = DateTime.Now.ToUniversalTime();

            if (isNew)
            {
                entry.Property("Id").CurrentValue = Guid.NewGuid();
                entry.Property("CreatedById").CurrentValue = myUserID;
                entry.Property("CreatedDate").CurrentValue = now;
            }

            entry.Property("LastModifiedById").CurrentValue = myUserID;
            entry.Property("LastModifiedDate").CurrentValue = now;
        }

        /// <summary>
        /// The entries not deleted, ordered by type (or by name where there is no type).
        /// </summary>
        private async Task<IEnumerable<TDomain>> GetAll<TDto, TDomain>(Func<ApplicationContext, IQueryable<TDto>> set, string orderBy) where TDto : class
        {
            await using ApplicationContext context = new(_connectionStringService);

            // orderBy must name a mapped column; filtering and ordering run in the database, and
            // mapping to the domain type happens afterwards in memory.
            List<TDto> dto = await set(context).Where(x => !EF.Property<bool>(x, "IsDeleted")).OrderBy(x => EF.Property<object>(x, orderBy)).ToListAsync();

            return dto.Select(x => _mapper.Map<TDomain>(x)).ToList();
        }

        private async Task<TDomain> Get<TDto, TDomain>(Func<ApplicationContext, DbSet<TDto>> set, Guid id) where TDto : class
        {
            await using ApplicationContext context = new(_connectionStringService);
            // FindAsync looks only at the key, so a soft deleted entry is still returned here;
            // only a missing ID raises NotFoundException.
            TDto dto = await set(context).FindAsync(id);

            if (dto.IsNull()) throw new NotFoundException();

            return _mapper.Map<TDomain>(dto);
        }

        /// <summary>
        /// As for citations, no exception is raised when nothing has this name; null is returned.
        /// </summary>
        private async Task<TDomain> Get<TDto, TDomain>(Func<ApplicationContext, DbSet<TDto>> set, string name) where TDto : class
        {
            await using ApplicationContext context = new(_connectionStringService);
            // Soft deleted entries are skipped here, unlike in the lookup by ID, and the name must
            // match exactly as the database compares it.
            TDto dto = await set(context).FirstOrDefaultAsync(x => EF.Property<string>(x, "Name") == name && !EF.Property<bool>(x, "IsDeleted"));

            return dto.IsNull() ? default : _mapper.Map<TDomain>(dto);
        }

        /// <summary>
        /// addRelated lets a caller add rows that belong with the new entry in the same transaction.
        /// </summary>
        private async Task<TDomain> Create<TDto, TDomain>(Func<ApplicationContext, DbSet<TDto>> set, object newItem, Action<ApplicationContext, TDto> addRelated = null) where TDto : class
        {
            await using ApplicationContext context = new(_connectionStringService);
            await using IDbContextTransaction transaction = await context.Database.BeginTransactionAsync();

            // The mapped DTO gets its Id and created and modified stamps from SetMetadata before
            // it is added, so addRelated can already use newDTO.Id.
            TDto newDTO = _mapper.Map<TDto>(newItem);
            SetMetadata(context, newDTO, await _identityService.GetMyUserID(), true);

            try
            {
                await set(context).AddAsync(newDTO);
                // Rows added by addRelated are saved by the same SaveChangesAsync, so the entry
                // and its related rows are committed together or rolled back together.
                addRelated?.Invoke(context, newDTO);

                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                await transaction.RollbackAsync();
                throw;
            }

            // Mapped from the saved DTO, so the returned object carries the generated Id and the
            // metadata stamps.
            TDomain returnObj = _mapper.Map<TDomain>(newDTO);
            // Logged only after commit, as a create with no before-value; an exception from
            // logging reaches the caller even though the row is already committed.
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Create, returnObj);

            return returnObj;
        }

        /// <summary>
        /// Applies every update to its stored entry in one transaction; one missing entry rolls
        /// back them all.
        /// </summary>
        private async Task Update<TDto, TUpdate>(Func<ApplicationContext, DbSet<TDto>> set, IEnumerable<TUpdate> updates, Func<TUpdate, Guid> idOf, Action<TDto, TUpdate> apply) where TDto : class
        {
            await using ApplicationContext context = new(_connectionStringService);
            await using IDbContextTransaction transaction = await context.Database.BeginTransactionAsync();

            Guid myUserID = await _identityService.GetMyUserID();
            // The two lists grow in step: existingUnmodified[i] holds the state of existing[i]
            // before apply ran, and the audit call pairs them by position.
            List<TDto> existing = new();
            List<TDto> existingUnmodified = new();

            try
            {
                foreach (TUpdate updated in updates)
                {
                    // FindAsync also finds soft deleted entries, which is what lets an update with
                    // IsDeleted false restore one.
                    TDto dto = await set(context).FindAsync(idOf(updated));

                    if (dto.IsNull()) throw new NotFoundException();

                    // Taken before apply runs, it becomes the before-value in the audit log.
                    existingUnmodified.Add(_mapper.Map<TDto>(dto));
                    // apply copies the requested fields first; SetMetadata then stamps the
                    // modifier and the time on the same tracked entity.
                    apply(dto, updated);
                    SetMetadata(context, dto, myUserID, false);
                    existing.Add(dto);
                }

                // All updates are saved together, so one NotFoundException in the loop leaves the
                // database unchanged for the whole batch.
                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                await transaction.RollbackAsync();
                throw;
            }

            // After commit the batch is logged as updates, with the after-states first and the
            // before-states second; an empty batch commits nothing and still reaches this call
            // with two empty lists.
            await _auditControlChangeRepository.BatchLogEntityChanges(AuditChangeTypeEnum.Update, existing, existingUnmodified);
        }

        private async Task Delete<TDto>(Func<ApplicationContext, DbSet<TDto>> set, Guid id, bool softDelete) where TDto : class
        {
            await using ApplicationContext context = new(_connectionStringService);
            await using IDbContextTransaction transaction = await context.Database.BeginTransactionAsync();

            // An entry that is already soft deleted is still found, so it can be soft deleted
            // again or removed for good.
            TDto existing = await set(context).FindAsync(id);

            if (existing.IsNull()) throw new NotFoundException();

            // The state before the delete, logged as the before-value in either case.
            TDto existingUnmodified = _mapper.Map<TDto>(existing);

            if (softDelete)
            {
                // A soft delete keeps the row, sets the flag and stamps the modifier and the time.
                context.Entry(existing).Property("IsDeleted").CurrentValue = true;
                SetMetadata(context, existing, await _identityService.GetMyUserID(), false);
            }
            else
            {
                set(context).Remove(existing);
                // After a hard delete there is no after-state, so the audit entry gets a null
                // after-value and takes its key and type from the before-value.
                existing = null;
            }

            await context.SaveChangesAsync();
            await transaction.CommitAsync();

            // The change type follows softDelete: SoftDelete or Delete.
            await _auditControlChangeRepository.LogEntityChange(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        /// <summary>
        /// The given types must differ from one another and from the type of every entry that is
        /// not deleted and not among those given (a new entry has an empty ID).
        /// </summary>
        private async Task<bool> TypesAreNotInUse<TDto>(Func<ApplicationContext, DbSet<TDto>> set, IEnumerable<(Guid ID, int Type)> items) where TDto : class
        {
            // Materialised so that the given sequence is enumerated once.
            var given = items.ToList();

            await using ApplicationContext context = new(_connectionStringService);
            // Only the Id and Type of entries that are not deleted are loaded, then compared in
            // memory.
            var stored = await set(context).Where(x => !EF.Property<bool>(x, "IsDeleted")).Select(x => new { Id = EF.Property<Guid>(x, "Id"), Type = EF.Property<int>(x, "Type") }).ToListAsync();

            // Example with stored A of type 1 and B of type 2: moving A alone to type 2 fails
            // because B is not among those given; swapping A to 2 and B to 1 in one call passes
            // because both stored rows are among those given; two new entries that both ask for
            // type 3 fail the Distinct test, since one distinct value is not equal to a count of
            // two.
            return given.Select(x => x.Type).Distinct().Count() == given.Count
                && !stored.Any(x => !given.Any(item => item.ID == x.Id) && given.Any(item => item.Type == x.Type));
        }

        private async Task<bool> HasMinimumRemaining<TDto>(Func<ApplicationContext, DbSet<TDto>> set, Guid id) where TDto : class
        {
            await using ApplicationContext context = new(_connectionStringService);

            // Counts the entries that are not deleted other than id: when id is the only one left,
            // the count is 0 and the result is false; an id that is already deleted does not lower
            // the count.
            return await set(context).CountAsync(x => !EF.Property<bool>(x, "IsDeleted") && EF.Property<Guid>(x, "Id") != id) >= MINIMUM_REMAINING;
        }
        #endregion

        #region Standards
        public async Task<IEnumerable<Standard>> GetAllStandards()
        {
            // Standards have no Type column, so they are ordered by Name.
            return await GetAll<DTOModels.Standard, Standard>(context => context.Standards, "Name");
        }

        public async Task<Standard> CreateStandard(NewStandard newStandard)
        {
            return await Create<DTOModels.Standard, Standard>(context => context.Standards, newStandard);
        }

        public async Task DeleteStandard(Guid id, bool softDelete = true)
        {
            await Delete(context => context.Standards, id, softDelete);
        }

        public async Task<Standard> GetStandard(Guid id)
        {
            return await Get<DTOModels.Standard, Standard>(context => context.Standards, id);
        }

        public async Task<Standard> GetStandard(string name)
        {
            return await Get<DTOModels.Standard, Standard>(context => context.Standards, name);
        }

        public async Task UpdateStandard(UpdateStandard standard)
        {
            // Only Name and IsDeleted are applied; an update that sets IsDeleted to false restores
            // a soft deleted standard.
            await Update(context => context.Standards, new[] { standard }, x => x.ID, (DTOModels.Standard dto, UpdateStandard x) => { dto.Name = x.Name; dto.IsDeleted = x.IsDeleted; });
        }

        public async Task<bool> StandardHasRelatedItems(Guid id)
        {
            await using ApplicationContext context = new(_connectionStringService);

            // The three tables are queried one after another and the checks stop at the first hit;
            // these queries do not filter on any deletion flag.
            return await context.Citations.AnyAsync(x => x.StandardId == id)
                || await context.ObjectiveStandards.AnyAsync(x => x.StandardId == id)
                || await context.RequirementStandards.AnyAsync(x => x.StandardId == id);
        }
        #endregion

        #region RiskLevels
        public async Task<IEnumerable<RiskLevel>> GetAllRiskLevels()
        {
            return await GetAll<DTOModels.RiskLevel, RiskLevel>(context => context.RiskLevels, "Type");
        }

        public async Task<RiskLevel> CreateRiskLevel(NewRiskLevel newRiskLevel)
        {
            return await Create<DTOModels.RiskLevel, RiskLevel>(context => context.RiskLevels, newRiskLevel);
        }

        public async Task DeleteRiskLevel(Guid id, bool softDelete = true)
        {
            await Delete(context => context.RiskLevels, id, softDelete);
        }

        public async Task<RiskLevel> GetRiskLevel(Guid id)
        {
            return await Get<DTOModels.RiskLevel, RiskLevel>(context => context.RiskLevels, id);
        }

        public async Task<RiskLevel> GetRiskLevel(string name)
        {
            return await Get<DTOModels.RiskLevel, RiskLevel>(context => context.RiskLevels, name);
        }

        public async Task UpdateRiskLevel(UpdateRiskLevel riskLevel)
        {
            // A single update goes through the batch path and its single transaction.
            await BatchUpdateRiskLevels(new[] { riskLevel });
        }

        public async Task BatchUpdateRiskLevels(IEnumerable<UpdateRiskLevel> riskLevels)
        {
            // The enum is stored as its int value; no check for a duplicate type is made here.
            await Update(context => context.RiskLevels, riskLevels, x => x.ID, (DTOModels.RiskLevel dto, UpdateRiskLevel x) => { dto.Name = x.Name; dto.Type = (int)x.Type; dto.IsDeleted = x.IsDeleted; });
        }

        public async Task SwapRiskLevelType(Guid swapFrom, Guid swapTo)
        {
            // Both reads go by ID, so either missing ID raises NotFoundException before anything
            // changes, and soft deleted levels are accepted.
            RiskLevel from = await GetRiskLevel(swapFrom);
            RiskLevel to = await GetRiskLevel(swapTo);

            // The lambda reads the types captured before the update, so the first assignment
            // cannot affect the second: if from has type 1 and to has type 3, from becomes 3 and
            // to becomes 1, both in one transaction.
            await Update(context => context.RiskLevels, new[] { from, to }, x => x.ID, (DTOModels.RiskLevel dto, RiskLevel x) => dto.Type = (int)(x.ID == swapFrom ? to.Type : from.Type));
        }

        /// <summary>
        /// Risks that are not deleted (by risk level or residual risk level) and cells of the
        /// complex risk level map whose possibility and significance are not deleted count as related.
        /// </summary>
        public async Task<bool> RiskLevelHasRelatedItems(Guid id)
        {
            await using ApplicationContext context = new(_connectionStringService);

            // The risk query runs first and the map query only when it finds nothing; the nested
            // Any calls are evaluated in the database, per cell.
            return await context.Risks.AnyAsync(x => !x.IsDeleted && (x.RiskLevelId == id || x.ResidualRiskLevelId == id))
                || await context.ComplexRiskLevelMaps.AnyAsync(x => !x.IsDeleted && x.RiskLevelId == id
                    && context.PossibilityOfOccurrences.Any(p => !p.IsDeleted && p.Id == x.PossibilityOfOccurrenceId)
                    && context.SignificanceOfEffects.Any(s => !s.IsDeleted && s.Id == x.SignificanceOfEffectId));
        }

        /// <summary>
        /// The base level is the one of the default type, Moderate.
        /// </summary>
        public async Task<bool> RiskLevelIsBase(Guid id)
        {
            // An unknown ID raises NotFoundException from GetRiskLevel rather than returning
            // false.
            return (await GetRiskLevel(id)).Type == RiskLevelTypeEnum.Moderate;
        }

        public async Task<bool> RiskLevelTypeIsNotInUse(RiskLevel riskLevel)
        {
            // The array binds to the IEnumerable<RiskLevel> overload below.
            return await RiskLevelTypeIsNotInUse(new[] { riskLevel });
        }

        public async Task<bool> RiskLevelTypeIsNotInUse(UpdateRiskLevel riskLevel)
        {
            return await RiskLevelTypeIsNotInUse(new[] { riskLevel });
        }

        public async Task<bool> RiskLevelTypeIsNotInUse(IEnumerable<UpdateRiskLevel> riskLevels)
        {
            return await TypesAreNotInUse(context => context.RiskLevels, riskLevels.Select(x => (x.ID, (int)x.Type)));
        }

        public async Task<bool> RiskLevelTypeIsNotInUse(NewRiskLevel riskLevel)
        {
            return await RiskLevelTypeIsNotInUse(new[] { riskLevel });
        }

        public async Task<bool> RiskLevelTypeIsNotInUse(IEnumerable<NewRiskLevel> riskLevels)
        {
            // A new level has no ID yet, so Guid.Empty matches no stored row and every stored
            // level that is not deleted counts against its type.
            return await TypesAreNotInUse(context => context.RiskLevels, riskLevels.Select(x => (Guid.Empty, (int)x.Type)));
        }

        public async Task<bool> RiskLevelTypeIsNotInUse(IEnumerable<RiskLevel> riskLevels)
        {
            return await TypesAreNotInUse(context => context.RiskLevels, riskLevels.Select(x => (x.ID, (int)x.Type)));
        }
        #endregion

        #region ComplexRiskLevelMaps
        /// <summary>
        /// The cells whose possibility of occurrence and significance of effect are both not
        /// deleted, with their labels and types, ordered by possibility then significance.
        /// </summary>
        public async Task<IEnumerable<ComplexRiskLevelMap>> GetAllComplexRiskLevelMaps()
        {
            await using ApplicationContext context = new(_connectionStringService);

            // All four sets are loaded whole and joined in memory.
            var possibilities = await context.PossibilityOfOccurrences.Where(x => !x.IsDeleted).ToListAsync();
            var significances = await context.SignificanceOfEffects.Where(x => !x.IsDeleted).ToListAsync();
            // Risk levels are read without the IsDeleted filter, so a cell that points to a soft
            // deleted level still shows its label and type.
            var riskLevels = await context.RiskLevels.ToListAsync();
            var maps = await context.ComplexRiskLevelMaps.Where(x => !x.IsDeleted).ToListAsync();

            // Both joins are inner joins, so a cell whose possibility or significance is deleted
            // or missing drops out.
            return maps.Join(possibilities, map => map.PossibilityOfOccurrenceId, possibility => possibility.Id, (map, possibility) => new { map, possibility })
                       .Join(significances, output => output.map.SignificanceOfEffectId, significance => significance.Id, (output, significance) =>
                       {
                           var returnObj = _mapper.Map<ComplexRiskLevelMap>(output.map);
                           var riskLevel = riskLevels.FirstOrDefault(x => x.Id == output.map.RiskLevelId);

                           returnObj.PossibilityOfOccurrenceLabel = output.possibility.Name;
                           returnObj.PossibilityOfOccurrenceType = (PossibilityOfOccurrenceTypeEnum)output.possibility.Type;
                           returnObj.SignificanceOfEffectLabel = significance.Name;
                           returnObj.SignificanceOfEffectType = (SignificanceOfEffectTypeEnum)significance.Type;
                           // A cell with no matching risk level gets a null label and a null type
                           // instead of failing.
                           returnObj.RiskLevelLabel = riskLevel?.Name;
                           returnObj.RiskLevelType = (RiskLevelTypeEnum?)riskLevel?.Type;
                           return returnObj;
                       })
                       .OrderBy(x => x.PossibilityOfOccurrenceType)
                       .ThenBy(x => x.SignificanceOfEffectType)
                       .ToList();
        }

        public async Task<RiskLevel> MapComplexRiskLevel(PossibilityOfOccurrenceTypeEnum possibilityOfOccurrenceType, SignificanceOfEffectTypeEnum significanceOfEffectType)
        {
            await using ApplicationContext context = new(_connectionStringService);

            // The first entry of each scale that is not deleted and has the requested type; the
            // Guid overload then finds the cell.
            var possibility = await context.PossibilityOfOccurrences.FirstOrDefaultAsync(x => !x.IsDeleted && x.Type == (int)possibilityOfOccurrenceType);
            var significance = await context.SignificanceOfEffects.FirstOrDefaultAsync(x => !x.IsDeleted && x.Type == (int)significanceOfEffectType);

            // A type with no live entry on either scale raises NotFoundException.
            if (possibility.IsNull() || significance.IsNull()) throw new NotFoundException();

            return await MapComplexRiskLevel(possibility.Id, significance.Id);
        }

        public async Task<RiskLevel> MapComplexRiskLevel(int possibilityOfOccurrenceInt, int significanceOfEffectTypeInt)
        {
            // The ints are cast without a range check; a value with no matching entry finds
            // nothing and raises NotFoundException.
            return await MapComplexRiskLevel((PossibilityOfOccurrenceTypeEnum)possibilityOfOccurrenceInt, (SignificanceOfEffectTypeEnum)significanceOfEffectTypeInt);
        }

        /// <summary>
        /// A cell with no risk level assigned, like a missing cell, ends in NotFoundException.
        /// </summary>
        public async Task<RiskLevel> MapComplexRiskLevel(Guid possibilityOfOccurrenceID, Guid significanceOfEffectID)
        {
            await using ApplicationContext context = new(_connectionStringService);

            var map = await context.ComplexRiskLevelMaps.FirstOrDefaultAsync(x => !x.IsDeleted && x.PossibilityOfOccurrenceId == possibilityOfOccurrenceID && x.SignificanceOfEffectId == significanceOfEffectID);
            // The risk level lookup does not filter on IsDeleted, so a cell pointing at a soft
            // deleted level still returns it.
            var riskLevel = map.IsNull() ? null : await context.RiskLevels.FirstOrDefaultAsync(x => x.Id == map.RiskLevelId);

            if (riskLevel.IsNull()) throw new NotFoundException();

            return _mapper.Map<RiskLevel>(riskLevel);
        }

        /// <summary>
        /// Sets each risk's risk level (ID and entity) from the map cell of its possibility and
        /// significance; a risk without a cell keeps its level.
        /// </summary>
        public async Task<IEnumerable<DTOModels.Risk>> MapComplexRiskLevels(IEnumerable<DTOModels.Risk> risks)
        {
            // The list holds the caller's own Risk objects, so the changes below also show on
            // them, and the same objects are returned.
            List<DTOModels.Risk> returnval = risks.ToList();

            await using ApplicationContext context = new(_connectionStringService);
            var maps = await context.ComplexRiskLevelMaps.Where(x => !x.IsDeleted).ToListAsync();
            var riskLevels = await context.RiskLevels.ToListAsync();

            foreach (var risk in returnval)
            {
                var map = maps.FirstOrDefault(x => x.PossibilityOfOccurrenceId == risk.PossibilityOfOccurrenceId && x.SignificanceOfEffectId == risk.SignificanceOfEffectId);
                // With no cell, map?.RiskLevelId is null, no level matches, and the risk is
                // skipped.
                var riskLevel = riskLevels.FirstOrDefault(x => x.Id == map?.RiskLevelId);

                if (riskLevel.IsNull()) continue;

                // Both the foreign key and the navigation property are set, so the risk stays
                // consistent if it is saved through a context.
                risk.RiskLevelId = riskLevel.Id;
                risk.RiskLevel = riskLevel;
            }

            return returnval;
        }

        public async Task UpdateComplexRiskLevelMap(UpdateComplexRiskLevelMap complexRiskLevelMap)
        {
            await BatchUpdateComplexRiskLevelMap(new[] { complexRiskLevelMap });
        }

        public async Task BatchUpdateComplexRiskLevelMap(IEnumerable<UpdateComplexRiskLevelMap> updatedComplexRiskLevelMaps)
        {
            // Only the risk level of each cell changes; the RiskLevelId is not checked against the
            // risk levels here.
            await Update(context => context.ComplexRiskLevelMaps, updatedComplexRiskLevelMaps, x => x.ID, (DTOModels.ComplexRiskLevelMap dto, UpdateComplexRiskLevelMap x) => dto.RiskLevelId = x.RiskLevelId);
        }
        #endregion

        #region PossibilityOfOccurrences
        public async Task<IEnumerable<PossibilityOfOccurrence>> GetAllPossibilityOfOccurrences()
        {
            return await GetAll<DTOModels.PossibilityOfOccurrence, PossibilityOfOccurrence>(context => context.PossibilityOfOccurrences, "Type");
        }

        /// <summary>
        /// The map gets a cell, with no risk level yet, for the new entry and each significance of
        /// effect.
        /// </summary>
        public async Task<PossibilityOfOccurrence> CreatePossibilityOfOccurrence(NewPossibilityOfOccurrence newPossibilityOfOccurrence)
        {
            // Runs inside Create after the new row is added, so possibility.Id is already set; the
            // significances that are not deleted are read on the same context, and each new cell
            // copies the creation stamps with its RiskLevelId left unset. With three live
            // significances, three cells are added in the same transaction.
            return await Create<DTOModels.PossibilityOfOccurrence, PossibilityOfOccurrence>(context => context.PossibilityOfOccurrences, newPossibilityOfOccurrence,
                (context, possibility) => context.ComplexRiskLevelMaps.AddRange(context.SignificanceOfEffects.Where(x => !x.IsDeleted).ToList()
                    .Select(significance => new DTOModels.ComplexRiskLevelMap { Id = Guid.NewGuid(), PossibilityOfOccurrenceId = possibility.Id, SignificanceOfEffectId = significance.Id, CreatedById = possibility.CreatedById, CreatedDate = possibility.CreatedDate })));
        }

        public async Task DeletePossibilityOfOccurrence(Guid id, bool softDelete = true)
        {
            // The map cells of the entry are not touched; GetAllComplexRiskLevelMaps hides them
            // through its join while the entry is deleted, and they reappear if it is restored.
            await Delete(context => context.PossibilityOfOccurrences, id, softDelete);
        }

        public async Task<PossibilityOfOccurrence> GetPossibilityOfOccurrence(Guid id)
        {
            return await Get<DTOModels.PossibilityOfOccurrence, PossibilityOfOccurrence>(context => context.PossibilityOfOccurrences, id);
        }

        public async Task<PossibilityOfOccurrence> GetPossibilityOfOccurrence(string name)
        {
            return await Get<DTOModels.PossibilityOfOccurrence, PossibilityOfOccurrence>(context => context.PossibilityOfOccurrences, name);
        }

        public async Task UpdatePossibilityOfOccurrence(UpdatePossibilityOfOccurrence possibilityOfOccurrence)
        {
            await BatchUpdatePossibilityOfOccurrences(new[] { possibilityOfOccurrence });
        }

        public async Task BatchUpdatePossibilityOfOccurrences(IEnumerable<UpdatePossibilityOfOccurrence> possibilityOfOccurrences)
        {
            // Same fields as for risk levels; IsDeleted false restores an entry.
            await Update(context => context.PossibilityOfOccurrences, possibilityOfOccurrences, x => x.ID, (DTOModels.PossibilityOfOccurrence dto, UpdatePossibilityOfOccurrence x) => { dto.Name = x.Name; dto.Type = (int)x.Type; dto.IsDeleted = x.IsDeleted; });
        }

        public async Task<bool> PossibilityOfOccurrenceHasRelatedItems(Guid id)
        {
            await using ApplicationContext context = new(_connectionStringService);

            // Only risks that are not deleted count; map cells do not.
            return await context.Risks.AnyAsync(x => !x.IsDeleted && x.PossibilityOfOccurrenceId == id);
        }

        public async Task<bool> HasMinimumRemainingPossibilityOfOccurrences(Guid id)
        {
            // False when deleting id would leave no possibility of occurrence that is not deleted.
            return await HasMinimumRemaining(context => context.PossibilityOfOccurrences, id);
        }

        public async Task<bool> PossibilityOfOccurrenceTypeIsNotInUse(PossibilityOfOccurrence possibilityOfOccurrence)
        {
            // Each single-item overload wraps its argument in an array and reaches one of the list
            // overloads.
            return await PossibilityOfOccurrenceTypeIsNotInUse(new[] { possibilityOfOccurrence });
        }

        public async Task<bool> PossibilityOfOccurrenceTypeIsNotInUse(UpdatePossibilityOfOccurrence possibilityOfOccurrence)
        {
            return await PossibilityOfOccurrenceTypeIsNotInUse(new[] { possibilityOfOccurrence });
        }

        public async Task<bool> PossibilityOfOccurrenceTypeIsNotInUse(IEnumerable<UpdatePossibilityOfOccurrence> possibilityOfOccurrences)
        {
            return await TypesAreNotInUse(context => context.PossibilityOfOccurrences, possibilityOfOccurrences.Select(x => (x.ID, (int)x.Type)));
        }

        public async Task<bool> PossibilityOfOccurrenceTypeIsNotInUse(NewPossibilityOfOccurrence possibilityOfOccurrence)
        {
            return await PossibilityOfOccurrenceTypeIsNotInUse(new[] { possibilityOfOccurrence });
        }

        public async Task<bool> PossibilityOfOccurrenceTypeIsNotInUse(IEnumerable<NewPossibilityOfOccurrence> possibilityOfOccurrences)
        {
            // As for risk levels, a new entry uses Guid.Empty, so every stored entry that is not
            // deleted counts against its type.
            return await TypesAreNotInUse(context => context.PossibilityOfOccurrences, possibilityOfOccurrences.Select(x => (Guid.Empty, (int)x.Type)));
        }

        public async Task<bool> PossibilityOfOccurrenceTypeIsNotInUse(IEnumerable<PossibilityOfOccurrence> possibilityOfOccurrences)
        {
            return await TypesAreNotInUse(context => context.PossibilityOfOccurrences, possibilityOfOccurrences.Select(x => (x.ID, (int)x.Type)));
        }
        #endregion

        #region SignificanceOfEffects
        public async Task<IEnumerable<SignificanceOfEffect>> GetAllSignificanceOfEffects()
        {
            return await GetAll<DTOModels.SignificanceOfEffect, SignificanceOfEffect>(context => context.SignificanceOfEffects, "Type");
        }

        /// <summary>
        /// The map gets a cell, with no risk level yet, for the new entry and each possibility of
        /// occurrence.
        /// </summary>
        public async Task<SignificanceOfEffect> CreateSignificanceOfEffect(NewSignificanceOfEffect newSignificanceOfEffect)
        {
            // Mirror of the possibility case: one unassigned cell per possibility of occurrence
            // that is not deleted, added in the same transaction as the new entry.
            return await Create<DTOModels.SignificanceOfEffect, SignificanceOfEffect>(context => context.SignificanceOfEffects, newSignificanceOfEffect,
                (context, significance) => context.ComplexRiskLevelMaps.AddRange(context.PossibilityOfOccurrences.Where(x => !x.IsDeleted).ToList()
                    .Select(possibility => new DTOModels.ComplexRiskLevelMap { Id = Guid.NewGuid(), PossibilityOfOccurrenceId = possibility.Id, SignificanceOfEffectId = significance.Id, CreatedById = significance.CreatedById, CreatedDate = significance.CreatedDate })));
        }

        public async Task DeleteSignificanceOfEffect(Guid id, bool softDelete = true)
        {
            // Like a possibility of occurrence, deleting leaves its map cells in place.
            await Delete(context => context.SignificanceOfEffects, id, softDelete);
        }

        public async Task<SignificanceOfEffect> GetSignificanceOfEffect(Guid id)
        {
            return await Get<DTOModels.SignificanceOfEffect, SignificanceOfEffect>(context => context.SignificanceOfEffects, id);
        }

        public async Task<SignificanceOfEffect> GetSignificanceOfEffect(string name)
        {
            return await Get<DTOModels.SignificanceOfEffect, SignificanceOfEffect>(context => context.SignificanceOfEffects, name);
        }

        public async Task UpdateSignificanceOfEffect(UpdateSignificanceOfEffect significanceOfEffect)
        {
            await BatchUpdateSignificanceOfEffects(new[] { significanceOfEffect });
        }

        public async Task BatchUpdateSignificanceOfEffects(IEnumerable<UpdateSignificanceOfEffect> significanceOfEffects)
        {
            // Same fields as the other scales; IsDeleted false restores an entry.
            await Update(context => context.SignificanceOfEffects, significanceOfEffects, x => x.ID, (DTOModels.SignificanceOfEffect dto, UpdateSignificanceOfEffect x) => { dto.Name = x.Name; dto.Type = (int)x.Type; dto.IsDeleted = x.IsDeleted; });
        }

        public async Task<bool> SignificanceOfEffectHasRelatedItems(Guid id)
        {
            await using ApplicationContext context = new(_connectionStringService);

            // Only risks that are not deleted count; map cells do not.
            return await context.Risks.AnyAsync(x => !x.IsDeleted && x.SignificanceOfEffectId == id);
        }

        public async Task<bool> HasMinimumRemainingSignificanceOfEffects(Guid id)
        {
            // False when deleting id would leave no significance of effect that is not deleted.
            return await HasMinimumRemaining(context => context.SignificanceOfEffects, id);
        }

        public async Task<bool> SignificanceOfEffectTypeIsNotInUse(SignificanceOfEffect significanceOfEffect)
        {
            return await SignificanceOfEffectTypeIsNotInUse(new[] { significanceOfEffect });
        }

        public async Task<bool> SignificanceOfEffectTypeIsNotInUse(UpdateSignificanceOfEffect significanceOfEffect)
        {
            return await SignificanceOfEffectTypeIsNotInUse(new[] { significanceOfEffect });
        }

        public async Task<bool> SignificanceOfEffectTypeIsNotInUse(IEnumerable<UpdateSignificanceOfEffect> significanceOfEffects)
        {
            return await TypesAreNotInUse(context => context.SignificanceOfEffects, significanceOfEffects.Select(x => (x.ID, (int)x.Type)));
        }

        public async Task<bool> SignificanceOfEffectTypeIsNotInUse(NewSignificanceOfEffect significanceOfEffect)
        {
            return await SignificanceOfEffectTypeIsNotInUse(new[] { significanceOfEffect });
        }

        public async Task<bool> SignificanceOfEffectTypeIsNotInUse(IEnumerable<NewSignificanceOfEffect> significanceOfEffects)
        {
            // New entries use Guid.Empty, as for the other scales.
            return await TypesAreNotInUse(context => context.SignificanceOfEffects, significanceOfEffects.Select(x => (Guid.Empty, (int)x.Type)));
        }

        public async Task<bool> SignificanceOfEffectTypeIsNotInUse(IEnumerable<SignificanceOfEffect> significanceOfEffects)
        {
            return await TypesAreNotInUse(context => context.SignificanceOfEffects, significanceOfEffects.Select(x => (x.ID, (int)x.Type)));
        }
        #endregion

        #region Change summary
        /// <summary>
        /// The text of an update notification: who changed the item, then, when listChanges is
        /// set, one line per change that happened (null statements are skipped), and a line when
        /// the owners changed.
        /// </summary>
        public StringBuilder CreateUpdateChangeSummaryBuilder(string displayName, IEnumerable<string> changeStatements, bool listChanges, bool ownersChanged)
        {
            // The heading line; each later part is preceded by AppendLine, so the text never ends
            // with a line break.
            var builder = new StringBuilder($"{displayName} updated this item.");

            // Example: with listChanges set, statements of "Name changed.", null and "Type
            // changed.", and ownersChanged set, the result has four lines: the heading, the two
            // statements and "Owners updated."; when listChanges is false the statements are not
            // enumerated.
            if (listChanges)
                foreach (var statement in changeStatements.Where(x => !x.IsNullOrWhiteSpace()))
                    builder.AppendLine().Append(statement);

            // This line is added whether or not the change statements were listed.
            if (ownersChanged)
                builder.AppendLine().Append("Owners updated.");

            return builder;
        }
        #endregion
    }
}
