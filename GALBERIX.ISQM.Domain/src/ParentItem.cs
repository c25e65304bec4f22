namespace GALBERIX.ISQM.Domain
{
    /// <summary>
    /// Item that holds some entity as its target (e.g. the component a process belongs to).
    /// </summary>
    public class ParentItem : RelatedItem
    {
        public string RelationshipDescription { get; set; }
    }
}
