using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Read;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public interface IAuditControlChangeRepository
    {
        /// <summary>
        /// This will log a change to the change log database
        /// </summary>
        /// <param name="changeType">The type of change</param>
        /// <param name="domainObject">the object that was changed</param>
        public Task LogEntityChange<T>(AuditChangeTypeEnum changeType, T domainObject, T currentDomainObject = default);

        /// <summary>
        /// This will log a set of change to the change log database (optimized)
        /// </summary>
        /// <param name="changeType">The type of change</param>
        /// <param name="domainObjects">the objects that were changed</param>
        public Task BatchLogEntityChanges<T>(AuditChangeTypeEnum changeType, IEnumerable<T> domainObjects, IEnumerable<T> currentDomainObjects = null);

        /// <summary>
        /// This will log a set of child entity changes (relationships, standards, citations, owners) and, when asked, the parent's update
        /// </summary>
        public Task BatchLogChildEntityChanges<T>(IEnumerable<T> childEntities, AuditChangeTypeEnum changeType, bool logChildEntities = true, bool logParentEntity = false, object parentEntity = null, object parentEntityUnmodified = null);

        /// <summary>
        /// Get all the change logs that match the given params. This will NOT use pagination. 
        /// </summary>
        /// <param name="searchParameters">the search params - what year, what user?</param>
        public Task<IEnumerable<DTOModels.ChangeLog>> GetAll(string searchParameters = null);

        /// <summary>
        /// Get all the change logs that match the given params. This will use pagination. 
        /// </summary>
        /// <param name="page">The zero index of the page</param>
        /// <param name="pageSize">The size of the page</param>
        /// <param name="searchParameters">the search params - what year, what user?</param>
        public Task<ReadAllChangeLogs> GetAll(int page = 0, int pageSize = 20, string searchParameters = null, ChangeLogOrderBy orderBy = ChangeLogOrderBy.LoggedDate, bool isDescending = true);
    }
}
