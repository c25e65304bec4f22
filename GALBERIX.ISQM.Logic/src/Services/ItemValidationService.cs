using GALBERIX.ISQM.Logic.Extensions;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic.Services
{
    /// <summary>
    /// Checks the delete or update of an item before its service hands it to the repository
    /// </summary>
    public class ItemValidationService<TUpdate>
    {
        private readonly Func<Guid, Task<bool>> _hasRelatedItems;

        public ItemValidationService(Func<Guid, Task<bool>> hasRelatedItems)
        {
            _hasRelatedItems = hasRelatedItems;
        }

        /// <summary>
        /// An item that other items still relate to cannot be deleted
        /// </summary>
        public async Task ValidateForDelete(Guid id)
        {
            if (await _hasRelatedItems(id))
                throw new BusinessLogicException("Cannot delete because other items are related to this item");
        }

        /// <summary>
        /// The repository validates the update itself; no further rule applies here
        /// </summary>
        public Task ValidateForUpdate(TUpdate update)
        {
            return Task.CompletedTask;
        }
    }
}
