namespace GALBERIX.ISQM.Site.Services
{
    using Domain;
    using Models;
    using System.Threading.Tasks;
    using System.Collections.Generic;

    /// <summary>
    /// Defines the <see cref="INavigationService" />.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// The GetDefaultNavItems.
        /// </summary>
        /// <param name="active">The active<see cref="string"/>.</param>
        /// <param name="role">The role<see cref="Roles?"/>.</param>
        /// <returns>The <see cref="Task{IEnumerable{NavItem}}"/>.</returns>
        Task<IEnumerable<NavItem>> GetDefaultNavItems(string active, Roles? role = null);
    }
}
