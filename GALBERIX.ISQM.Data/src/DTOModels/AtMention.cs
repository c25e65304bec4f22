/*
 * Links a parent item, by ParentId, to the identifier held in AtMention1.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class AtMention
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public Guid AtMention1 { get; set; }
    }
}
