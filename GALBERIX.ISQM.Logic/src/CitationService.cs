/*
 * Keeps citations with unique names. Create and rename look up an existing citation by name first
 * and refuse a clash. Reads reject an empty GUID or a blank name. Delete and list pass straight
 * through to the citation repository.
 */
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface ICitationService
    {
        Task<Citation> CreateCitation(NewCitation newCitation);
        Task DeleteCitation(Guid id);
        Task<IEnumerable<Citation>> GetAllCitations();
        Task<Citation> GetCitation(Guid id);
        Task<Citation> GetCitation(string name);
        Task UpdateCitation(UpdateCitation citation);
    }

    public class CitationService : ICitationService
    {
        private readonly ICitationRepository _repository;

        public CitationService(ICitationRepository repository)
        {
            _repository = repository;
        }

        public async Task<Citation> CreateCitation(NewCitation newCitation)
        {
            // A blank name is reported as ArgumentNullException even when it is empty or
            // whitespace rather than null.
            if (newCitation.Name.IsNullOrWhiteSpace())
                throw new ArgumentNullException(nameof(newCitation.Name));

            // Any citation that the repository's name lookup returns blocks the create.
            var citation = await _repository.GetCitation(newCitation.Name);

            if (citation != null)
            {
                throw new Exception("Citation already exists");
            }

            return await _repository.CreateCitation(newCitation);
        }

        public async Task DeleteCitation(Guid id)
        {
            await _repository.DeleteCitation(id);
        }

        public async Task<IEnumerable<Citation>> GetAllCitations()
        {
            return await _repository.GetAllCitations();
        }

        public async Task<Citation> GetCitation(Guid id)
        {
            // Guid.Empty is rejected as if no ID had been given.
            if (id == Guid.Empty)
                throw new ArgumentNullException(nameof(id));

            return await _repository.GetCitation(id);
        }

        public async Task<Citation> GetCitation(string name)
        { 
            if (name.IsNullOrWhiteSpace())
                throw new ArgumentNullException(nameof(name));

            return await _repository.GetCitation(name);
        }

        public async Task UpdateCitation(UpdateCitation citation)
        {
            // An unknown ID fails with InvalidOperationException before any name check.
            var original = await _repository.GetCitation(citation.ID);

            if (original == null)
                throw new InvalidOperationException($"Unable to find Citation: {citation.ID}");

            // When the name is unchanged (a case-sensitive string Equals), the duplicate lookup is
            // skipped, so saving a citation under its own name passes. Renaming "A" to "B" while
            // "B" exists throws.
            var existingCitation = original.Name.Equals(citation.Name) ? null : await _repository.GetCitation(citation.Name);

            if (existingCitation != null)
            {
                throw new Exception("Citation with that name already exists");
            }
            
            await _repository.UpdateCitation(citation);
        }
    }
}
