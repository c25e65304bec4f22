using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.OrgChart;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public interface IBaseRepository
    {
        /// <summary>
        /// get whether a node has related items
        /// </summary>
        /// <param name="id"></param>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public Task<bool> HasRelatedItems(Guid id, ItemTypeEnum itemType);
    }
}
