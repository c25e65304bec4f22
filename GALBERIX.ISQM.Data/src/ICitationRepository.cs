using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Domain.Update;

namespace GALBERIX.ISQM.Data
{
    public interface ICitationRepository
    {
        /// <summary>
        /// This will retrieve all the Citations
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<Citation>> GetAllCitations();

        /// <summary>
        /// This will create a Citation
        /// </summary>
        /// <param name="newCitation"></param>
        /// <returns></returns>
        public Task<Citation> CreateCitation(NewCitation newCitation);

        /// <summary>
        /// Batch create of citations.
        /// </summary>
        /// <param name="newCitations"></param>
        /// <returns></returns>
        public Task<IEnumerable<Citation>> BatchCreateCitations(IEnumerable<NewCitation> newCitations);

        /// <summary>
        /// This will delete a Citation by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task DeleteCitation(Guid id);


        /// <summary>
        /// This will retrieve a Citation by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task<Citation> GetCitation(Guid id);

        /// <summary>
        /// This will retrieve a Citation by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Task<Citation> GetCitation(string name);

        /// <summary>
        /// This will retrieve the Citations with the given ids
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public Task<IEnumerable<Citation>> GetCitations(IEnumerable<Guid> ids);

        public Task UpdateCitation(UpdateCitation citation);

        /// <summary>
        /// get whether a node has related items
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task<bool> HasRelatedItems(Guid id);
    }
}
