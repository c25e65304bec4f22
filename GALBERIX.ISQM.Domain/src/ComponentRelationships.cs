/*
 * Declares a class with only an explicit parameterless constructor and no members.
 */
namespace GALBERIX.ISQM.Domain
{
    public class ComponentRelationships
    {
        public ComponentRelationships()
        {
        }
    }
}
