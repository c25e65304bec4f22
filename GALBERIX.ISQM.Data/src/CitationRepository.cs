/*
 * Stores and reads citation records through Entity Framework Core, using AutoMapper to map between
 * database DTOs and domain objects. Each method opens its own ApplicationContext from the
 * connection string service and disposes it at the end, so no tracked entities are shared between
 * calls. Writes save first and only then call the audit repository, so a failed save throws before
 * any audit entry is written. Lookups by ID throw NotFoundException when no row matches, but the
 * lookup by name does not.
 */
using AutoMapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public class CitationRepository : ICitationRepository
    {
        #region Properties

        /// <summary>
        /// Handed to every new ApplicationContext, so each call builds its context from this
        /// service.
        /// </summary>
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Receives Create, Update and Delete entries after the matching save has completed.
        /// </summary>
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        #endregion

        #region Constructor
        public CitationRepository(IConnectionStringService connectionStringService, IMapper mapper, IAuditControlChangeRepository auditControlChangeRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _auditControlChangeRepository = auditControlChangeRepository;
        }

        #endregion

        #region Public methods

        public async Task<IEnumerable<Domain.Citation>> GetAllCitations()
        {
            await using ApplicationContext context = new(_connectionStringService);

            List<DTOModels.Citation> dto = await context.Citations.ToListAsync();
            // The list is loaded once, but mapping and sorting are deferred and run again each
            // time the returned sequence is enumerated.
            return dto.Select(x => _mapper.Map<Domain.Citation>(x)).OrderBy(x => x.Name); //Order by name - rather than creation date
        }

        public async Task<Domain.Citation> CreateCitation(NewCitation newCitation)
        {
            await using ApplicationContext context = new(_connectionStringService);

            //Create a new DTO and give it a new ID
            DTOModels.Citation newDTO = _mapper.Map<DTOModels.Citation>(newCitation);
            // Any ID the mapper copied from the input is overwritten, so this method always
            // inserts a new row, unlike the batch path.
            newDTO.Id = Guid.NewGuid();

            //Save new DTO and return
            await context.Citations.AddAsync(newDTO);

            //Save changes
            await context.SaveChangesAsync();

            // Mapped from the saved DTO so the result and the audit entry carry the generated ID.
            Domain.Citation returnObj = _mapper.Map<Domain.Citation>(newDTO);

            //Log Change
            await _auditControlChangeRepository.LogEntityChange(Domain.AuditChangeTypeEnum.Create, returnObj);
            return returnObj;
        }

        public async Task<IEnumerable<Domain.Citation>> BatchCreateCitations(IEnumerable<NewCitation> newCitations)
        {
            await using ApplicationContext context = new(_connectionStringService);

            // Wraps the single SaveChangesAsync so that either all new rows are stored or, after a
            // failure, none are.
            await using IDbContextTransaction transaction = await context.Database.BeginTransactionAsync();

            // Collects every input, new or already stored, in input order. After commit, the audit
            // call keeps only entries whose ID matches no input ID. For inputs with IDs A and
            // Empty, A is returned but not logged, while the generated ID is logged. The input
            // sequence is enumerated again for that filter.
            List<Domain.Citation> citations = new();

            try
            {
                //bulk operations not supported by SQL EF Core Provider
                foreach (NewCitation newCitation in newCitations)
                {
                    //Create a new DTO and give it a new ID; a citation sent with its ID is stored already and only returned
                    DTOModels.Citation newDTO = _mapper.Map<DTOModels.Citation>(newCitation);
                    // Guid.Empty marks a citation without an ID. Anything else is treated as
                    // existing and is not added to the context.
                    if (newDTO.Id == Guid.Empty)
                    {
                        newDTO.Id = Guid.NewGuid();

                        //Save new DTO and return
                        await context.Citations.AddAsync(newDTO);
                    }
                    citations.Add(_mapper.Map<Domain.Citation>(newDTO));
                }

                //Save changes
                await context.SaveChangesAsync();

                //best effort basis
                await transaction.CommitAsync();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                // Nothing is logged on failure, and rethrowing keeps the original exception and
                // stack trace for the caller.
                await transaction.RollbackAsync();
                throw;
            }

            //Log Changes
            await _auditControlChangeRepository.BatchLogEntityChanges(Domain.AuditChangeTypeEnum.Create, citations.Where(citation => newCitations.All(newCitation => newCitation.ID != citation.ID)));

            return citations;
        }

        public async Task DeleteCitation(Guid id)
        {
            //Get the specified entity
            await using ApplicationContext context = new(_connectionStringService);
            // FindAsync returns an entity already tracked by this context if there is one,
            // otherwise it queries by primary key.
            DTOModels.Citation existing = await context.Citations.FindAsync(id);

            //Entity not found - throw
            if (existing.IsNull())
            {
                throw new NotFoundException();
            }

            //Remove entity
            context.Citations.Remove(existing);

            await context.SaveChangesAsync();

            //Log change
            await _auditControlChangeRepository.LogEntityChange(Domain.AuditChangeTypeEnum.Delete, existing);
        }

        public async Task<Domain.Citation> GetCitation(Guid id)
        {
            //Get DTO
            await using ApplicationContext context = new(_connectionStringService);
            DTOModels.Citation dto = await context.Citations.FindAsync(id);

            //Check DTO not null - if null throw
            if (dto.IsNull())
            {
                throw new NotFoundException();
            }

            return _mapper.Map<Domain.Citation>(dto);
        }

        public async Task<Domain.Citation> GetCitation(string name)
        {
            //Get DTO
            await using ApplicationContext context = new(_connectionStringService);
            // No NotFoundException here. When no name matches, FirstOrDefaultAsync yields null and
            // that null is passed to the mapper.
            DTOModels.Citation dto = await context.Citations.FirstOrDefaultAsync(citation => citation.Name == name);

            return _mapper.Map<Domain.Citation>(dto);
        }

        public async Task<IEnumerable<Domain.Citation>> GetCitations(IEnumerable<Guid> ids)
        {
            await using ApplicationContext context = new(_connectionStringService);

            // Contains is translated into a database-side membership test. IDs with no row are
            // skipped without error, an empty ID list gives an empty result, and the result order
            // need not follow the ID order.
            List<DTOModels.Citation> dto = await context.Citations.Where(citation => ids.Contains(citation.Id)).ToListAsync();
            return dto.Select(x => _mapper.Map<Domain.Citation>(x)).ToList();
        }

        public async Task UpdateCitation(UpdateCitation updated)
        {
            //Get Existing DTO
            await using ApplicationContext context = new(_connectionStringService);
            DTOModels.Citation existing = await context.Citations.FindAsync(updated.ID);
            // Snapshot of the values as loaded, taken before the assignments below so the audit
            // entry can compare the old and new state.
            DTOModels.Citation existingUnmodified = existing.IsNull() ? null : (DTOModels.Citation)context.Entry(existing).OriginalValues.ToObject();

            //Check Entity Exists
            if (existing.IsNull())
            {
                throw new NotFoundException();
            }

            // Only Name and StandardId are copied from the update. Other columns keep their stored
            // values.
            existing.Name = updated.Name;
            existing.StandardId = updated.StandardID;

            //Save DTO
            context.Citations.Update(existing);

            await context.SaveChangesAsync();

            //Log Change
            await _auditControlChangeRepository.LogEntityChange(Domain.AuditChangeTypeEnum.Update, existing, existingUnmodified);
        }

        public async Task<bool> HasRelatedItems(Guid id)
        {
            //Get Citation
            Domain.Citation existingCitation = await GetCitation(id);
            // GetCitation throws NotFoundException for an unknown ID, so this method throws too
            // instead of returning false.
            Guid relatedStandardID = existingCitation.StandardID;

            // A fresh context is needed because GetCitation disposed its own.
            await using ApplicationContext context = new(_connectionStringService);

            // Related items are found through the citation's standard, so any objective or
            // requirement linked to that standard counts. Both queries always run.
            bool hasObjectives = await context.ObjectiveStandards.AnyAsync(x => x.StandardId == relatedStandardID);
            bool hasRequirements = await context.RequirementStandards.AnyAsync(x => x.StandardId == relatedStandardID);

            return hasObjectives || hasRequirements;
        }
        #endregion
    }
}
